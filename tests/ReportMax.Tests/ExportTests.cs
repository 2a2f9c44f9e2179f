/*
 * Exercises the viewer's PDF, Excel and CSV exports on a shared orders report, and on small
 * in-line reports for images, unpainted frames, cell types and CSV quoting. Each test writes into
 * its own temporary folder through NewFile, and Dispose deletes the viewer and that folder
 * afterwards. PDFs are read back with iTextSharp and inspected as raw content-stream operators,
 * Excel files are opened and schema-validated with the Open XML SDK, and CSV files are read as
 * lines. The final tests drive the toolbar's Export button and DisplayReport, with a timer filling
 * in the save dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    /// <summary>The exports of the orders report: 6 customers of 10 orders, 3 print pages.</summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a freshly executed orders
        /// report of 6 customers with 10 orders each.
        /// </summary>
        private readonly ReportMaxViewer m_Viewer = ViewerFixture.Run("orders.rmx", ViewerFixture.Orders(6, 10));

        /// <summary>
        /// A GUID-named folder keeps runs apart, and Dispose removes it recursively together with
        /// any files the test left.
        /// </summary>
        private readonly string m_strDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rm-export-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// This counter keeps file names within one test from repeating.
        /// </summary>
        private int m_nFiles = 0;

        public void Dispose()
        {
            m_Viewer.Dispose();
            Directory.Delete(m_strDir, true);
        }

        private string NewFile(string strExtension)
        {
            // The pre-increment makes the first name orders1 with the extension, then orders2, and
            // so on.
            return Path.Combine(m_strDir, "orders" + (++m_nFiles) + strExtension);
        }

        // The texts a PDF page shows: the strings of its content's Tj operators (the port has no text extractor).
        private static string PdfPageText(iTextSharp.text.pdf.PdfReader reader, int nPage)
        {
            // Code page 1252 maps each byte to one character. The pattern takes a parenthesised
            // string whose body is escaped pairs or any character other than a backslash or close
            // paren, followed by Tj. An escaped \) stays in the match with its backslash, and
            // strings drawn with TJ arrays or hex strings are not matched.
            string strContent = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(nPage));
            return string.Join("\n", Regex.Matches(strContent, @"\(((?:\\.|[^\\)])*)\)\s*Tj").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void PdfExportWritesEachPrintPageWithItsTexts()
        {
            string strFile = NewFile(".pdf");
            m_Viewer.HandleExportPDF(strFile);

            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(strFile);
            // The report has three print pages, and page 2 is 612 points wide, which is Letter's
            // 8.5 inches at 72 points an inch.
            Assert.Equal(3, reader.NumberOfPages);
            Assert.Equal(612f, reader.GetPageSize(2).Width);   // PageSize 18: letter
            string strPage1 = PdfPageText(reader, 1);
            string strPage3 = PdfPageText(reader, 3);
            // The order of the Tj strings checks reading order: title, column titles, first
            // customer, then its first two orders with quantities 1 and 2.
            Assert.Contains("Orders\nProduct\nQty\nCustomer:\nCustomer A\nProduct 1\n1\npcs\nProduct 2\n2", strPage1);
            Assert.Contains("Page 1 of 3", strPage1);
            // Customer F's last order is Product 60 with quantity 10, the sixtieth of 6 x 10, and
            // the report footer follows it.
            Assert.Contains("Product 60\n10\npcs\nEnd of orders", strPage3);
            reader.Close();
        }

        [Fact]
        public void PdfExportDrawsImagesAsImages()
        {
            // Two rows carry the same 8 x 8 PNG bytes in a byte-array column, so the detail band
            // runs twice.
            DataTable table = new DataTable("Photos");
            table.Columns.Add("Photo", typeof(byte[]));
            using (Bitmap bmp = new Bitmap(8, 8))
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.SetPixel(1, 1, System.Drawing.Color.Red);
                bmp.Save(ms, ImageFormat.Png);
                table.Rows.Add(ms.ToArray());
                table.Rows.Add(ms.ToArray());
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            string strFile = NewFile(".pdf");
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ds))
            {
                viewer.LoadReportFromMemory(ViewerFixture.Layout(ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.5, "",
                    "<IMAGE Name=\"imgPhoto\" DataField=\"Photo\" Left=\"0.1\" Top=\"0.1\" Width=\"0.3\" Height=\"0.3\"><IMG></IMG></IMAGE>")), 0);
                viewer.ExecuteReport();
                viewer.HandleExportPDF(strFile);
            }

            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(strFile);
            string strContent = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(1));
            // Each row's image must be drawn through an XObject Do operator, two in all.
            Assert.Equal(2, Regex.Matches(strContent, @"/\w+ Do\b").Count);
            reader.Close();
        }

        [Fact]
        public void PdfExportEndsThePathOfAFrameItDoesNotPaint()
        {
            // A transparent shape with no border over a label, and a checkbox (its frame: transparent, no border).
            string strFile = NewFile(".pdf");
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ViewerFixture.Orders(1, 1)))
            {
                viewer.LoadReportFromMemory(ViewerFixture.Layout(
                    ViewerFixture.Section("Header", rmSectionType.rmReportHeader, 0.5, "",
                        "<LABEL Name=\"lblUnder\" Text=\"under\" Left=\"0.1\" Top=\"0.1\" Width=\"1\" Height=\"0.25\" " + ViewerFixture.Font + "></LABEL>",
                        "<SHAPE Name=\"shpOver\" Type=\"0\" Left=\"0.1\" Top=\"0.1\" Width=\"1\" Height=\"0.3\" Transparent=\"1\" BorderStyle=\"0\"></SHAPE>"),
                    ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.3, "",
                        "<CHECKBOX Name=\"chkStock\" Caption=\"in stock\" Left=\"0.1\" Top=\"0\" Width=\"2\" Height=\"0.25\" " + ViewerFixture.Font + "></CHECKBOX>")), 0);
                viewer.ExecuteReport();
                viewer.HandleExportPDF(strFile);
            }

            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(strFile);
            string strContent = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(1));
            Assert.Contains("in stock", PdfPageText(reader, 1));
            reader.Close();
            // The content's operators, strings left out: a path begun is painted or ended (n) before any other operator.
            string[] aOperators = Regex.Split(Regex.Replace(strContent, @"\((?:\\.|[^\\)])*\)", " "), @"[\s\[\]<>]+")
                .Where(t => Regex.IsMatch(t, @"^[A-Za-z'""][A-Za-z*]*$")).ToArray();
            // strOpen names the path-construction operator seen while a path is open, and null
            // means no path is pending.
            string strOpen = null;
            foreach (string strOperator in aOperators)
            {
                // Construction operators open a path, and painting operators or n end it. W and W*
                // may sit between a path and its painting, and any other operator met while a path
                // is open fails the test. For example, re followed by Tf fails, while re W n
                // passes.
                if (Regex.IsMatch(strOperator, @"^(re|m|l|c|v|y|h)$")) strOpen = strOperator;
                else if (Regex.IsMatch(strOperator, @"^(S|s|f|F|f\*|B|B\*|b|b\*|n)$")) strOpen = null;
                else if (strOperator != "W" && strOperator != "W*") Assert.True(strOpen == null, "path begun with " + strOpen + " left open before " + strOperator);
            }
            // A path still open at the end of the stream also fails the test.
            Assert.Null(strOpen);
        }

        [Fact]
        public void ExcelExportWritesABandARowOfValidCells()
        {
            string strFile = NewFile(".xlsx");
            m_Viewer.HandleExportExcel(strFile);

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(strFile, false))
            {
                // The whole package must pass schema validation with no errors reported.
                Assert.Empty(new OpenXmlValidator().Validate(document));
                List<Row> rows = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().ToList();
                // There is one row per band: the report header, 6 customers each with a group
                // header and 10 detail rows (11 rows), and the report footer, giving 68.
                Assert.Equal(1 + 6 * 11 + 1, rows.Count);
                // Each cell is written as reference=text/style, with a missing StyleIndex read as
                // 0. In these rows, labels carry style 11 and textboxes style 0.
                Func<int, string> row = n => string.Join(",", rows[n].Elements<Cell>().Select(c => c.CellReference + "=" + c.InnerText + "/" + (c.StyleIndex ?? 0U)));
                Assert.Equal("A1=Orders/11", row(0));
                Assert.Equal("A2=Customer:/11,B2=Customer A/0", row(1));
                Assert.Equal("A3=Product 1/0,B3=1/0,C3=pcs/11", row(2));
                // The quantity in B3 must be a Number cell, not text.
                Assert.Equal(DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, rows[2].Elements<Cell>().ElementAt(1).DataType.Value);
                // Row index 67 is the 68th row, A68, which holds the report footer.
                Assert.Equal("A68=End of orders/11", row(67));
            }
        }

        /// <summary>
        /// Format 5 shows 1234.5 as 1,234.5, but the cell keeps the plain number with style 2. Text
        /// is written as an inline string with no style.
        /// </summary>
        [Theory]
        [InlineData(5, 0, "5/0/n")]                    // a plain number
        [InlineData(1234.5, 5, "1234.5/2/n")]          // a number formatted "1,234.5"
        [InlineData("Pen, blue", 0, "Pen, blue/0/inlineStr")]
        public void ExcelExportTurnsATextboxIntoANumberOrTextCell(object value, int nFormat, string strCell)
        {
            DataTable table = new DataTable("T");
            // The column takes the value's own type (int, double or string), so the textbox
            // receives a typed value rather than text.
            table.Columns.Add("Value", value.GetType());
            table.Rows.Add(value);
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            string strFile = NewFile(".xlsx");
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ds))
            {
                viewer.LoadReportFromMemory(ViewerFixture.Layout(ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.3, "",
                    "<TEXTBOX Name=\"txtValue\" DataField=\"Value\" Format=\"" + nFormat + "\" FormatType=\"0\" Left=\"0.1\" Top=\"0\" Width=\"2\" Height=\"0.25\" " + ViewerFixture.Font + "></TEXTBOX>")), 0);
                viewer.ExecuteReport();
                viewer.HandleExportExcel(strFile);
            }

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(strFile, false))
            {
                Cell cell = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().Single();
                // DataType's InnerText gives n for a number and inlineStr for inline text.
                Assert.Equal(strCell, cell.InnerText + "/" + (cell.StyleIndex ?? 0U) + "/" + cell.DataType.InnerText);
            }
        }

        [Fact]
        public void CsvExportWritesALineABandLeavingOutPageHeadersAndFooters()
        {
            string strFile = NewFile(".csv");
            m_Viewer.HandleExportCSV(strFile);

            string[] aLines = File.ReadAllLines(strFile);
            // The file has the same 68 lines as the Excel rows, because the page header's
            // Product,Qty and the page footer are left out.
            Assert.Equal(1 + 6 * 11 + 1, aLines.Length);
            Assert.Equal(new[] { "Orders", "Customer:,Customer A", "Product 1,1,pcs" }, aLines.Take(3));
            Assert.Equal(new[] { "Customer:,Customer F", "Product 51,1,pcs" }, aLines.Skip(56).Take(2));
            Assert.Equal("End of orders", aLines.Last());
            Assert.DoesNotContain(aLines, s => s.StartsWith("Page ") || s == "Product,Qty");
        }

        [Fact]
        public void CsvExportQuotesAValueHoldingACommaOrQuote()
        {
            DataSet ds = ViewerFixture.Orders(1, 1);
            // The product holds both a quote and a comma, so the field must be wrapped in quotes.
            ds.Tables[0].Rows[0]["Product"] = "Bolt \"M6\", zinc";
            string strFile = NewFile(".csv");
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ds))
            {
                viewer.LoadReportFromMemory(ViewerFixture.Layout(ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.3, "",
                    "<TEXTBOX Name=\"txtProduct\" DataField=\"Product\" Left=\"0\" Top=\"0\" Width=\"2\" Height=\"0.25\" " + ViewerFixture.Font + "></TEXTBOX>",
                    "<TEXTBOX Name=\"txtQty\" DataField=\"Qty\" Left=\"2\" Top=\"0\" Width=\"1\" Height=\"0.25\" " + ViewerFixture.Font + "></TEXTBOX>")), 0);
                viewer.ExecuteReport();
                viewer.HandleExportCSV(strFile);
            }
            // Bolt "M6", zinc becomes "Bolt ""M6"", zinc" with each inner quote doubled, followed
            // by the quantity 1 unquoted.
            Assert.Equal(new[] { "\"Bolt \"\"M6\"\", zinc\",1" }, File.ReadAllLines(strFile));
        }

        [Fact]
        public void ExportToAFolderThatIsNotThereReturnsMinusOne()
        {
            // Both exports into a folder that does not exist must return -1. A PDF to a real path
            // afterwards must still return 0, so the failure must leave the viewer usable.
            string strMissing = Path.Combine(m_strDir, "missing");
            Assert.Equal(-1, m_Viewer.HandleExportPDF(Path.Combine(strMissing, "orders.pdf")));
            Assert.Equal(-1, m_Viewer.HandleExportExcel(Path.Combine(strMissing, "orders.xlsx")));
            Assert.Equal(0, m_Viewer.HandleExportPDF(NewFile(".pdf")));
        }

        // Answers the next modal dialog (Mono's SaveFileDialog form) with a file name, as a person would.
        private static void AnswerSaveDialog(string strFileName)
        {
            // A WinForms timer ticks on the UI thread while the dialog's modal loop runs, so the
            // handler can reach the dialog's controls. It polls every 100 ms until a modal form is
            // open.
            Timer timer = new Timer() { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                timer.Stop();
                Control[] aControls = dialog.Controls.Cast<Control>().ToArray();
                // The exact type check leaves out controls derived from ComboBox, so only the
                // plain DropDown combo box is taken as the file-name box.
                ComboBox fileName = aControls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                Button save = aControls.OfType<Button>().FirstOrDefault(c => c.Text == "Save");
                if (fileName == null || save == null)
                {
                    dialog.DialogResult = DialogResult.Cancel;   // not the dialog expected: no file, the test fails
                    return;
                }
                // The name is typed and Save is clicked, so the dialog closes with this file as
                // its answer.
                fileName.Text = strFileName;
                save.PerformClick();
            };
            timer.Start();
        }

        [Theory]
        [InlineData(rmOutputType.rmOutputTypePDF, ".pdf", "%PDF")]
        [InlineData(rmOutputType.rmOutputTypeExcel, ".xlsx", "PK")]
        [InlineData(rmOutputType.rmOutputTypeCSV, ".csv", "Orders")]
        public void SaveButtonAndOutputTypeExportToTheChosenFile(rmOutputType nType, string strExtension, string strStart)
        {
            // The toolbar's Save button: DisplayReport(true) picks the export by the file's extension.
            string strFile = NewFile(strExtension);
            // The answerer must be armed before the click, because the click opens the modal
            // dialog and does not return until it is answered.
            AnswerSaveDialog(strFile);
            m_Viewer.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.ToolTipText == "Export").PerformClick();
            // Each format is recognised by how it starts: %PDF for a PDF, PK for an xlsx zip
            // container, and the report's first line for a CSV.
            Assert.StartsWith(strStart, File.ReadAllText(strFile));

            // OutputType, then DisplayReport(): DisplayReport(nType) asks for the file of that export.
            strFile = NewFile(strExtension);
            m_Viewer.OutputType = nType;
            AnswerSaveDialog(strFile);
            // The second export goes through OutputType and the parameterless DisplayReport, using
            // the same dialog answering as the button.
            m_Viewer.DisplayReport();
            Assert.StartsWith(strStart, File.ReadAllText(strFile));
        }
    }
}
