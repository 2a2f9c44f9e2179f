using System;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Writes the viewer's print pages into an Excel workbook of one sheet. As HandleExportCSV
    /// writes its lines, each band other than the page header and footer is one row holding its
    /// labels (header cells) and textboxes (number or text cells) in their order.
    /// </summary>
    public class ExcelHelper
    {
        public void Create(string strFileName, ReportMaxViewer viewer)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(strFileName, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = new CustomStylesheet();

                SheetData sheetData = new SheetData();
                int nRow = 0;
                int nColumns = 0;

                for (int i = 0; i < viewer.m_aPrintPages.Count; i++)
                {
                    ReportMaxPage PrintPage = viewer.m_aPrintPages[i];

                    for (int j = 0; j < PrintPage.m_aSections.Count; j++)
                    {
                        ReportMaxSection Section = PrintPage.m_aSections[j];

                        if (Section.m_nType != rmSectionType.rmPageHeader
                            && Section.m_nType != rmSectionType.rmPageFooter)
                        {
                            nRow++;
                            Row row = new Row() { RowIndex = (uint)nRow };
                            int nColumn = 0;

                            for (int k = 0; k < Section.m_aFields.Count; k++)
                            {
                                ReportMaxControl Control = Section.m_aFields[k];
                                if (Control.m_nType == rmReportFieldType.rmFieldLabel)
                                {
                                    ReportMaxLabel Label = Control as ReportMaxLabel;
                                    row.Append(new HeaderCell(ColumnName(nColumn++), Label.Text, nRow));
                                }
                                else if (Control.m_nType == rmReportFieldType.rmFieldText)
                                {
                                    ReportMaxTextbox Textbox = Control as ReportMaxTextbox;
                                    row.Append(CreateCell(Textbox, ColumnName(nColumn++), nRow));
                                }
                            }
                            sheetData.Append(row);
                            nColumns = Math.Max(nColumns, nColumn);
                        }
                    }
                }

                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                Worksheet worksheet = new Worksheet();
                if (nColumns > 0)
                {
                    worksheet.Append(new Columns(new CustomColumn(1, (uint)nColumns, 20)));
                }
                worksheet.Append(sheetData);
                worksheetPart.Worksheet = worksheet;

                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
                sheets.Append(new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Report" });
                workbookPart.Workbook.Save();
            }
        }

        // A textbox's text was formatted by SetData: a formatted number or currency goes back into
        // a number cell of two decimals, any other number into a number cell, and the rest (dates
        // too, whose formats are fixed patterns) stays text.
        private static Cell CreateCell(ReportMaxTextbox Textbox, string strColumn, int nRow)
        {
            double nValue;
            string strText = Textbox.Text;

            if (Textbox.Format != 0 && Textbox.FormatType <= rmFormatType.rmFormatCurrency
                && double.TryParse(strText, NumberStyles.Any, CultureInfo.CurrentCulture, out nValue))
            {
                return new FormatedNumberCell(strColumn, nValue.ToString(CultureInfo.InvariantCulture), nRow);
            }
            if (double.TryParse(strText, NumberStyles.Float, CultureInfo.CurrentCulture, out nValue))
            {
                return new NumberCell(strColumn, nValue.ToString(CultureInfo.InvariantCulture), nRow);
            }
            return new TextCell(strColumn, strText, nRow);
        }

        // 0 is "A", 25 is "Z", 26 is "AA".
        private static string ColumnName(int nColumn)
        {
            string strName = "";
            for (nColumn++; nColumn > 0; nColumn = (nColumn - 1) / 26)
            {
                strName = (char)('A' + (nColumn - 1) % 26) + strName;
            }
            return strName;
        }
    }
}
