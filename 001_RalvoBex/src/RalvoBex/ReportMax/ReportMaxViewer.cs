/*
 * Hosts a report inside a Windows Forms control: it loads one page of a report definition from
 * text, then sends already built print pages to the printer or exports them to PDF, Excel or CSV.
 * Loading runs from a path through LoadReportFromFile into LoadReportFromMemory, which checks the
 * header and hands the chosen PAGE block to m_FilePage. DisplayReport picks an output handler from
 * either the stored output type or the extension of a file the user picks. The CSV export walks
 * m_aPrintPages, and the PDF export takes its page size from m_FilePage. Subreport events live in
 * private delegate fields behind public events, and the public Fire methods let report code raise
 * them. InitializeSortedControls orders a section's fields so each control follows its buddy, and
 * PushSortedControls and PopSortedControls save and restore that order.
 */
namespace RalvoBex.ReportMax
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Printing;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms.Design;
    using iTextSharp.text;
    using iTextSharp.text.pdf;

    public partial class ReportMaxViewer : System.Windows.Forms.UserControl
    {
        #region Fields

        public List<ReportMaxControl> m_aPartialControls = new List<ReportMaxControl>();
        /// <summary>
        /// Fields of one section, ordered by InitializeSortedControls so that a control with a
        /// buddy sits after it; GetBuddyDiffHeight searches this list by name.
        /// </summary>
        public List<ReportMaxControl> m_aSortedControls = new List<ReportMaxControl>();
        /// <summary>
        /// Snapshot of m_aSortedControls taken by PushSortedControls and copied back by
        /// PopSortedControls; only the order is saved, and the control objects are shared between
        /// both lists.
        /// </summary>
        public List<ReportMaxControl> m_aBackupSortedControls = new List<ReportMaxControl>();
        /// <summary>
        /// Pages ready for output; HandleExportCSV writes them in list order, and none of the
        /// methods here add to it.
        /// </summary>
        public List<ReportMaxPage> m_aPrintPages = new List<ReportMaxPage>();
        /// <summary>
        /// Path used by LoadReport and by the automatic load in OnCreateControl; LoadReportFromFile
        /// overwrites it once the file has been read, even if parsing then fails.
        /// </summary>
        public string m_strReportFile = "";
        /// <summary>
        /// Receives the PAGE block picked by LoadReportFromMemory, and supplies the page size index
        /// and orientation for the PDF document.
        /// </summary>
        public ReportMaxPage m_FilePage = new ReportMaxPage();
        /// <summary>
        /// When false, OnCreateControl hides the toolbar and stretches the vertical scroll bar over
        /// the space it used.
        /// </summary>
        public bool m_bShowToolbar = true;
        public float m_nZoomPercentage = 1.0f;
        public float m_nToolbarButtonIndex = -1;
        /// <summary>
        /// Read only in OnCreateControl, so it has to be set before the control is created to
        /// decide whether the automatic load and execute run.
        /// </summary>
        public bool m_bAutoExecute = true;
        public int m_nReportIndex = 0;
        /// <summary>
        /// The default, rmOutputTypeWindow, is a case DisplayReport handles by doing nothing.
        /// </summary>
        public rmOutputType m_nOutputType = rmOutputType.rmOutputTypeWindow;
        public int m_nAvailHeight = 0;
        public System.Data.OleDb.OleDbConnection m_ds = null;
        private int m_nCurrentPage = 0;
        private int m_nCurrentPrintPage = 0;
        private int m_nVerticalScroll = 0;
        private int m_nHorizontalScroll = 0;
        private bool m_bMouseDown = false;
        private System.Drawing.Rectangle m_rcGotoImage = System.Drawing.Rectangle.Empty;
        public bool m_bExportInProgress = false;
        public int m_nTotalExportSteps = 0;
        public int m_nCurrentExportStep = 0;

        /// <summary>
        /// Backing delegates for the public events below; each stays null until a handler is added,
        /// which is why every Fire method checks for null before invoking.
        /// </summary>
        private ReportStartHandler ReportStart;
        private ReportSetDataSourceHandler ReportSetDataSource;
        private ReportNewPageFormatHandler ReportNewPageFormat;
        private ReportReportHeaderFormatHandler ReportReportHeaderFormat;
        private ReportPageHeaderFormatHandler ReportPageHeaderFormat;
        private ReportGroupHeaderFormatHandler ReportGroupHeaderFormat;
        private ReportDetailFormatHandler ReportDetailFormat;
        private ReportPageFooterFormatHandler ReportPageFooterFormat;
        private ReportReportFooterFormatHandler ReportReportFooterFormat;
        private ReportEndHandler ReportEnd;
        private SubReportLoadHandler SubReportLoad;
        private SubReportStartHandler SubReportStart;
        private SubReportSetDataSourceHandler SubReportSetDataSource;
        private SubReportDetailFormatHandler SubReportDetailFormat;
        private SubReportReportHeaderFormatHandler SubReportReportHeaderFormat;
        private SubReportReportFooterFormatHandler SubReportReportFooterFormat;
        private SubReportGroupHeaderFormatHandler SubReportGroupHeaderFormat;
        private SubReportGroupFooterFormatHandler SubReportGroupFooterFormat;
        private SubReportEndHandler SubReportEnd;

        #endregion Fields

        #region Constructors

        public ReportMaxViewer()
        {
            InitializeComponent();
            // The go-to-page box starts on the first page.
            txtGotoPage.Text = "1";
        }

        #endregion Constructors

        #region Delegates and Events

        /// <summary>
        /// Each event uses explicit add and remove accessors that combine handlers into its private
        /// delegate field, so code inside the class can invoke that field directly.
        /// </summary>
        public event ReportStartHandler Report_Start
        {
            add { ReportStart += value; }
            remove { ReportStart -= value; }
        }

        public event ReportSetDataSourceHandler Report_SetDataSource
        {
            add { ReportSetDataSource += value; }
            remove { ReportSetDataSource -= value; }
        }

        public event ReportNewPageFormatHandler Report_NewPage_Format
        {
            add { ReportNewPageFormat += value; }
            remove { ReportNewPageFormat -= value; }
        }

        public event ReportReportHeaderFormatHandler Report_ReportHeader_Format
        {
            add { ReportReportHeaderFormat += value; }
            remove { ReportReportHeaderFormat -= value; }
        }

        public event ReportPageHeaderFormatHandler Report_PageHeader_Format
        {
            add { ReportPageHeaderFormat += value; }
            remove { ReportPageHeaderFormat -= value; }
        }

        public event ReportGroupHeaderFormatHandler Report_GroupHeader_Format
        {
            add { ReportGroupHeaderFormat += value; }
            remove { ReportGroupHeaderFormat -= value; }
        }

        public event ReportDetailFormatHandler Report_Detail_Format
        {
            add { ReportDetailFormat += value; }
            remove { ReportDetailFormat -= value; }
        }

        public event ReportPageFooterFormatHandler Report_PageFooter_Format
        {
            add { ReportPageFooterFormat += value; }
            remove { ReportPageFooterFormat -= value; }
        }

        public event ReportReportFooterFormatHandler Report_ReportFooter_Format
        {
            add { ReportReportFooterFormat += value; }
            remove { ReportReportFooterFormat -= value; }
        }

        public event ReportEndHandler Report_End
        {
            add { ReportEnd += value; }
            remove { ReportEnd -= value; }
        }

        public event SubReportLoadHandler SubReport_Load
        {
            add { SubReportLoad += value; }
            remove { SubReportLoad -= value; }
        }

        public event SubReportStartHandler SubReport_Start
        {
            add { SubReportStart += value; }
            remove { SubReportStart -= value; }
        }

        public event SubReportSetDataSourceHandler SubReport_SetDataSource
        {
            add { SubReportSetDataSource += value; }
            remove { SubReportSetDataSource -= value; }
        }

        public event SubReportEndHandler SubReport_End
        {
            add { SubReportEnd += value; }
            remove { SubReportEnd -= value; }
        }

        public event SubReportDetailFormatHandler SubReport_Detail_Format
        {
            add { SubReportDetailFormat += value; }
            remove { SubReportDetailFormat -= value; }
        }

        /// <summary>
        /// Raises SubReport_Load with the subreport's name when a handler is attached; with none
        /// attached nothing happens.
        /// </summary>
        public void FireSubReportLoadEvent(string strReport)
        {
            if (SubReportLoad != null)
            {
                SubReportLoad(strReport);
            }
        }

        public void FireSubReportStartEvent(string strReport, ReportMaxPage FilePage)
        {
            if (SubReportStart != null)
            {
                SubReportStart(strReport, FilePage);
            }
        }

        /// <summary>
        /// The data set is passed by reference so a handler can replace it, and the caller then
        /// sees the handler's data set rather than its own.
        /// </summary>
        public void FireSubReportSetDataSourceEvent(string strReport, DataRow row, ref DataSet DataSet)
        {
            if (SubReportSetDataSource != null)
            {
                SubReportSetDataSource(strReport, row, ref DataSet);
            }
        }

        public void FireSubReportEndEvent(string strReport, ReportMaxPage PrintPage)
        {
            if (SubReportEnd != null)
            {
                SubReportEnd(strReport, PrintPage);
            }
        }

        public void FireSubReportDetailFormatEvent(string strReport, ReportMaxSection Section, DataRow row)
        {
            if (SubReportDetailFormat != null)
            {
                SubReportDetailFormat(strReport, Section, row);
            }
        }

        public event SubReportReportHeaderFormatHandler SubReport_ReportHeader_Format
        {
            add { SubReportReportHeaderFormat += value; }
            remove { SubReportReportHeaderFormat -= value; }
        }

        public void FireSubReportReportHeaderFormat(string strReport, ReportMaxPage FilePage)
        {
            if (SubReportReportHeaderFormat != null)
            {
                SubReportReportHeaderFormat(strReport, FilePage);
            }
        }

        public event SubReportReportFooterFormatHandler SubReport_ReportFooter_Format
        {
            add { SubReportReportFooterFormat += value; }
            remove { SubReportReportFooterFormat -= value; }
        }

        public void FireSubReportReportFooterFormat(string strReport, ReportMaxPage FilePage)
        {
            if (SubReportReportFooterFormat != null)
            {
                SubReportReportFooterFormat(strReport, FilePage);
            }
        }

        public event SubReportGroupHeaderFormatHandler SubReport_GroupHeader_Format
        {
            add { SubReportGroupHeaderFormat += value; }
            remove { SubReportGroupHeaderFormat -= value; }
        }

        public void FireSubReportGroupHeaderFormat(string strReport, ReportMaxSection Detail, DataRow row, string strGroupName)
        {
            if (SubReportGroupHeaderFormat != null)
            {
                SubReportGroupHeaderFormat(strReport, Detail, row, strGroupName);
            }
        }

        public event SubReportGroupFooterFormatHandler SubReport_GroupFooter_Format
        {
            add { SubReportGroupFooterFormat += value; }
            remove { SubReportGroupFooterFormat -= value; }
        }

        public void FireSubReportGroupFooterFormat(string strReport, ReportMaxSection Detail, DataRow row, string strGroupName)
        {
            if (SubReportGroupFooterFormat != null)
            {
                SubReportGroupFooterFormat(strReport, Detail, row, strGroupName);
            }
        }

        #endregion Delegates and Events

        #region Properties

        public bool AutoExecute
        {
            set { m_bAutoExecute = value; }
            get { return m_bAutoExecute; }
        }

        /// <summary>
        /// The editor attribute makes the property grid show a file-open picker for this path at
        /// design time.
        /// </summary>
        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string ReportFile
        {
            set { m_strReportFile = value; }
            get { return m_strReportFile; }
        }

        public int ReportIndex
        {
            set { m_nReportIndex = value; }
            get { return m_nReportIndex; }
        }

        /// <summary>
        /// In design mode the setter stores rmOutputTypeWindow whatever is assigned and the getter
        /// returns it, so a printer or export type chosen in the designer is neither kept nor
        /// shown; at run time the value passes through unchanged.
        /// </summary>
        public rmOutputType OutputType
        {
            set
            {
                if (DesignMode)
                {
                    m_nOutputType = rmOutputType.rmOutputTypeWindow;
                    return;
                }

                m_nOutputType = value;
            }
            get
            {
                if (DesignMode)
                {
                    return rmOutputType.rmOutputTypeWindow;
                }
                return m_nOutputType;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Base creation runs first, then the automatic load, then toolbar hiding, then layout, so
        /// the layout pass sees the final toolbar state.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            if (m_bAutoExecute)
            {
                if (m_strReportFile != "")
                {
                    // ExecuteReport runs only when loading returns 0; a missing file or a page
                    // index past the last page skips it without any message.
                    if (LoadReportFromFile(m_strReportFile, m_nReportIndex) == 0)
                    {
                        ExecuteReport();
                    }
                }
            }

            if (false == m_bShowToolbar)
            {
                if (tbMain.Visible == true)
                {
                    tbMain.Visible = false;
                    vScrollBar.Top = 0;
                    // The scroll bar moves to the top and grows by the toolbar's height, so it
                    // fills the strip the hidden toolbar leaves.
                    vScrollBar.Height += tbMain.Height;
                }
            }

            // The size handler is called directly with a null sender so the layout runs once at
            // creation even if the size never changes.
            ReportMaxViewer_SizeChanged(null, new System.EventArgs());
        }

        /// <summary>
        /// With SelectExtension true the user picks a file and its extension chooses the export,
        /// compared in upper case so ".Pdf" and ".pdf" both give PDF; any other extension, or
        /// cancelling, exports nothing. With false the stored output type decides. The result is
        /// always 0, whatever the export returned.
        /// </summary>
        public int DisplayReport(bool SelectExtension)
        {
            if (SelectExtension)
            {
                SaveFileDialog FileDialog = new SaveFileDialog();
                FileDialog.AddExtension = true;
                FileDialog.CheckPathExists = true;
                FileDialog.OverwritePrompt = true;
                FileDialog.Title = "Export";
                FileDialog.Filter = "(PDF Files)|*.pdf|(Excel Files)|*.xlsx|(CSV Files)|*.csv||";
                if (FileDialog.ShowDialog() == DialogResult.OK)
                {
                    // For Sales.xlsx the upper-cased extension is ".XLSX", which calls the Excel
                    // export with the file name as the user typed it.
                    switch (Path.GetExtension(FileDialog.FileName.ToUpper()))
                    {
                        case ".XLSX":
                            HandleExportExcel(FileDialog.FileName);
                            break;
                        case ".CSV":
                            HandleExportCSV(FileDialog.FileName);
                            break;
                        case ".PDF":
                            HandleExportPDF(FileDialog.FileName);
                            break;
                    }
                }

            }
            else
            {
                DisplayReport(m_nOutputType);
            }

            return 0;
        }

        /// <summary>
        /// Printer, PDF, Excel and CSV each go to their handler; rmOutputTypeWindow and any value
        /// not listed do nothing. The handlers' results are dropped and 0 is returned.
        /// </summary>
        public int DisplayReport(rmOutputType nOutputType)
        {
            switch (nOutputType)
            {
                case rmOutputType.rmOutputTypePrinter:
                    HandlePrint(false);
                    break;
                case rmOutputType.rmOutputTypePDF:
                    HandleExportPDF();
                    break;
                case rmOutputType.rmOutputTypeExcel:
                    HandleExportExcel();
                    break;
                case rmOutputType.rmOutputTypeCSV:
                    HandleExportCSV();
                    break;
                case rmOutputType.rmOutputTypeWindow:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Asks for a PDF file name and exports to it; cancelling does nothing, and 0 comes back
        /// even when the export itself returned -1.
        /// </summary>
        public int HandleExportPDF()
        {
            SaveFileDialog FileDialog = new SaveFileDialog();
            FileDialog.AddExtension = true;
            FileDialog.CheckPathExists = true;
            FileDialog.DefaultExt = ".pdf";
            FileDialog.OverwritePrompt = true;
            FileDialog.Title = "Export to PDF";
            FileDialog.Filter = "(PDF Files)|*.pdf||";
            if (FileDialog.ShowDialog() == DialogResult.OK)
            {
                HandleExportPDF(FileDialog.FileName);
            }
            return 0;
        }

        /// <summary>
        /// Same pattern for Excel: cancelling exports nothing, and 0 is returned even when
        /// HandleExportExcel(string) gives -1.
        /// </summary>
        public int HandleExportExcel()
        {
            SaveFileDialog FileDialog = new SaveFileDialog();
            FileDialog.AddExtension = true;
            FileDialog.CheckPathExists = true;
            FileDialog.DefaultExt = ".xlsx";
            FileDialog.OverwritePrompt = true;
            FileDialog.Title = "Export to Excel";
            FileDialog.Filter = "(Excel Files)|*.xlsx||";
            if (FileDialog.ShowDialog() == DialogResult.OK)
            {
                HandleExportExcel(FileDialog.FileName);
            }
            return 0;
        }

        /// <summary>
        /// Same pattern for CSV; with AddExtension and DefaultExt set, a name typed without an
        /// extension gets ".csv" added.
        /// </summary>
        public int HandleExportCSV()
        {
            SaveFileDialog FileDialog = new SaveFileDialog();
            FileDialog.AddExtension = true;
            FileDialog.CheckPathExists = true;
            FileDialog.DefaultExt = ".csv";
            FileDialog.OverwritePrompt = true;
            FileDialog.Title = "Export to CSV";
            FileDialog.Filter = "(Comma Delimited Files)|*.csv||";
            if (FileDialog.ShowDialog() == DialogResult.OK)
            {
                HandleExportCSV(FileDialog.FileName);
            }
            return 0;
        }

        /// <summary>
        /// ExcelHelper builds the workbook from this viewer; any exception it throws is turned into
        /// -1, and success gives 0.
        /// </summary>
        public int HandleExportExcel(string strFileName)
        {
            try
            {
                ExcelHelper excelHelper = new ExcelHelper();
                excelHelper.Create(strFileName, this);
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Writes one CSV line per section of each print page, skipping page header and page footer
        /// sections. Only label and textbox fields give values; a section with none of them still
        /// writes an empty line. Errors from opening or writing the file are not caught here.
        /// </summary>
        public int HandleExportCSV(string strFileName)
        {
            StreamWriter sw = new StreamWriter(strFileName);

            for (int i = 0; i < m_aPrintPages.Count; i++)
            {
                ReportMaxPage PrintPage = m_aPrintPages[i];

                for (int j = 0; j < PrintPage.m_aSections.Count; j++)
                {
                    ReportMaxSection Section = PrintPage.m_aSections[j];

                    if (Section.SectionType != rmSectionType.rmPageHeader
                        && Section.SectionType != rmSectionType.rmPageFooter)
                    {
                        for (int k = 0; k < Section.m_aFields.Count; k++)
                        {
                            ReportMaxControl Control = Section.m_aFields[k];
                            if (Control.GetControlType() == rmReportFieldType.rmFieldLabel)
                            {
                                ReportMaxLabel Label = Control as ReportMaxLabel;
                                // The comma goes before each label or textbox whose index in the
                                // section is above 0, so a section holding the labels Name and
                                // Smith becomes the line Name,Smith.
                                if (k > 0)
                                {
                                    sw.Write(",");
                                }
                                sw.Write(CsvField(Label.Text));
                            }
                            else if (Control.GetControlType() == rmReportFieldType.rmFieldText)
                            {
                                ReportMaxTextbox Textbox = Control as ReportMaxTextbox;
                                if (k > 0)
                                {
                                    sw.Write(",");
                                }
                                sw.Write(CsvField(Textbox.Text));
                            }
                        }
                        sw.WriteLine();
                    }
                }
            }

            sw.Close();
            sw = null;
            return 0;
        }

        // A CSV field holding a comma, quote or line break goes in quotes, its quotes doubled.
        private static string CsvField(string strValue)
        {
            // For example a,b is written as "a,b" and the value say "hi" as "say ""hi""", while
            // plain text returns unchanged; strValue must not be null, since IndexOfAny is called
            // on it.
            if (strValue.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) == -1) return strValue;
            return "\"" + strValue.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Builds the whole PDF in a memory stream and only then creates the file, so an exception
        /// while exporting pages leaves no file on disk; the document size and orientation come
        /// from m_FilePage. Returns -1 if the file cannot be written and 0 otherwise.
        /// </summary>
        public int HandleExportPDF(string strFileName)
        {
            Document Document = new Document(Common.PageSizeIndexToEnum(m_FilePage, m_FilePage.m_nPageSizeIndex, m_FilePage.m_nOrientation));
            if (Document == null)
            {
                return -1;
            }

            MemoryStream ms = new MemoryStream();

            PdfWriter PdfWriter = PdfWriter.GetInstance(Document, ms);

            Document.Open();

            PdfContentByte cb = PdfWriter.DirectContent;

            // A Graphics for the screen, from window handle zero, is handed to ExportPagesToPDF
            // and disposed once the pages are written.
            Graphics g = Graphics.FromHwnd((IntPtr)0);

            ExportPagesToPDF(g, Document, PdfWriter, cb);

            cb = null;

            // Closing the document completes the PDF in the memory stream, so the bytes are copied
            // to the file only after this call.
            Document.Close();
            PdfWriter.Close();
            Document = null;
            g.Dispose();
            g = null;

            try
            {
                FileStream file = new FileStream(strFileName, FileMode.Create);
                // MemoryStream.ToArray still returns the bytes even if the stream was closed along
                // with the document.
                file.Write(ms.ToArray(), 0, ms.ToArray().Length);
                file.Close();
            }
            catch
            {
                return -1;
            }

            ms = null;

            return 0;
        }

        /// <summary>
        /// Uses the stored output type; see OutputType for the design-mode rule.
        /// </summary>
        public int DisplayReport()
        {
            return DisplayReport(m_nOutputType);
        }

        /// <summary>
        /// Reloads from the stored path and page index, returning the same codes as
        /// LoadReportFromFile.
        /// </summary>
        public int LoadReport()
        {
            return LoadReportFromFile(m_strReportFile, m_nReportIndex);
        }


        /// <summary>
        /// Returns the gap recorded for the first control in m_aSortedControls whose name matches,
        /// or 0 when none does, so it depends on InitializeSortedControls having run for the
        /// section in use. A control named Total with m_nBuddyDiffHeight 12 gives 12, and an
        /// unknown name gives 0.
        /// </summary>
        public int GetBuddyDiffHeight(string strBuddyName)
        {
            String strControlName;
            int nDiffHeight = 0;

            for (int i = 0; i < m_aSortedControls.Count; i++)
            {
                ReportMaxControl Control = m_aSortedControls[i];
                strControlName = Control.Name;
                if (strControlName == strBuddyName)
                {
                    nDiffHeight = Control.m_nBuddyDiffHeight;
                    break;
                }
            }
            return nDiffHeight;
        }

        /// <summary>
        /// Returns rmFileError as an int when the file cannot be opened; otherwise the whole file
        /// is read as text and parsed, and the parse result is returned.
        /// </summary>
        public int LoadReportFromFile(string sReportFile, int nPageIndex)
        {
            int ret = 0;
            TextReader tr = null;

            try
            {
                tr = new StreamReader(sReportFile);
            }
            catch (Exception)
            {
                return (int)rmDataStatus.rmFileError;
            }

            if (tr != null)
            {
                string strData = tr.ReadToEnd();
                tr.Close();
                // only reset report file name if we are loading successfully
                m_strReportFile = sReportFile;
                ret = LoadReportFromMemory(strData, nPageIndex);
                strData = null;
            }

            return ret;
        }

        /// <summary>
        /// The text must start exactly at position 0 with the XML declaration ending in CR LF, and
        /// the REPORTMAX tag with Compressed "0" or "1" must follow it directly; anything else
        /// returns rmInvalidRMFile. Only the "1" form moves the search start past that tag.
        /// </summary>
        public int LoadReportFromMemory(string strData, int nPageIndex)
        {
            if (strData.IndexOf("<?xml version=\"1.0\" encoding=\"unicode\"?>\r\n", 0) != 0)
            {
                return (int)rmDataStatus.rmInvalidRMFile;
            }

            if (strData.IndexOf("<REPORTMAX ") == -1)
            {
                return (int)rmDataStatus.rmInvalidRMFile;
            }

            int nPrevTextLen;
            nPrevTextLen = ("<?xml version=\"1.0\" encoding=\"unicode\"?>\r\n").Length;
            if (strData.IndexOf("<REPORTMAX Version=\"1.0\" Compressed=\"0\">\n", nPrevTextLen) != nPrevTextLen)
            {
                if (strData.IndexOf("<REPORTMAX Version=\"1.0\" Compressed=\"1\">\n", nPrevTextLen) == nPrevTextLen)
                {
                    nPrevTextLen += ("<REPORTMAX Version=\"1.0\" Compressed=\"1\">\n").Length;
                }
                else
                {
                    return (int)rmDataStatus.rmInvalidRMFile;
                }
            }

            string strPage = "";

            int nPageStart = 0;

            int nPageEnd = 0;
            int nIndex = 0;
            string strTmpScript = "";

            // PAGE blocks are counted from 0 in file order; each pass finds the next opening and
            // closing tag at or after nPrevTextLen and stops when either is missing.
            for (; ; )
            {
                nPageStart = strData.IndexOf("<PAGE ", nPrevTextLen);
                nPageEnd = strData.IndexOf("</PAGE>", nPrevTextLen);
                if ((nPageStart == -1) || (nPageEnd == -1))
                {
                    break;
                }
                strPage = strData.Substring(nPageStart);

                // The length nPageEnd - nPageStart + 8 covers the opening tag through the 7
                // characters of "</PAGE>" plus one more; with a page at 100 and its closing tag at
                // 150, the block is the 58 characters from 100 to 157.
                strTmpScript = strPage.Substring(0, nPageEnd - nPageStart + 8);
                if (nIndex == nPageIndex)
                {
                    // The viewer reference is set on m_FilePage before its script is parsed.
                    m_FilePage.m_Viewer = this;
                    m_FilePage.SetInfoScript(strTmpScript);
                    break;
                }

                // The next search starts just past that extra character, so the same page is not
                // found twice.
                nPrevTextLen = nPageEnd + 8;
                nIndex++;
            }

            // No page of that index: nothing was loaded.
            if (nPageStart == -1 || nPageEnd == -1)
            {
                // With two pages in the file, index 2 fails on the third search and gets -1, as
                // does a negative index, which never matches.
                return -1;
            }
            strTmpScript = null;
            return 0;
        }

        #endregion Methods

        /// <summary>
        /// Rebuilds m_aSortedControls from a section's fields so that each control with a buddy
        /// comes after that buddy, and m_nBuddyDiffHeight holds the vertical gap from the buddy's
        /// bottom edge to the control's top. Controls already placed, including buddies pulled in
        /// early, are skipped when met again, so each control appears once.
        /// </summary>
        private void InitializeSortedControls(ReportMaxSection Section)
        {
            int nBuddyDiffHeight;
            m_aSortedControls.Clear();
            bool bFound = false;
            for (int j = 0; j < Section.m_aFields.Count; j++)
            {
                ReportMaxControl Control = Section.m_aFields[j];

                bFound = false;
                // Skips a control that was already added early as some other control's buddy.
                for (int k = 0; k < m_aSortedControls.Count; k++)
                {
                    if (m_aSortedControls[k] == Control)
                    {
                        bFound = true;
                        break;
                    }
                }

                if (false == bFound)
                {
                    String strBuddyName = Control.Buddy;


                    if ("" == strBuddyName)
                    {
                        Control.m_nBuddyDiffHeight = 0;
                        m_aSortedControls.Add(Control);
                    }
                    else
                    {

                        // When the buddy is already sorted, the control goes straight after it, so
                        // controls sharing a buddy end up in reverse field order: A, then C, then
                        // D, both naming A, gives A, D, C.
                        bool bParentPinned = false;
                        for (int k = 0; k < m_aSortedControls.Count; ++k)
                        {
                            ReportMaxControl oBuddyControl = m_aSortedControls[k];
                            string strControlName = oBuddyControl.Name;
                            if (strControlName == strBuddyName)
                            {
                                bParentPinned = true;
                                // The gap is the control's top minus the buddy's bottom: buddy top
                                // 10 and height 20 with control top 40 gives 10, and overlapping
                                // controls give a negative gap.
                                int nPrevHeight = oBuddyControl.m_nTop + oBuddyControl.m_nHeight;
                                int nCurHeight = Control.m_nTop;
                                nBuddyDiffHeight = nCurHeight - nPrevHeight;
                                Control.m_nBuddyDiffHeight = nBuddyDiffHeight;
                                m_aSortedControls.Insert(k + 1, Control);
                                break;
                            }
                        }

                        // When the buddy comes later in the field list, it is pulled forward and
                        // added just before the control, and the found check skips it when the
                        // loop reaches it.
                        if (false == bParentPinned)
                        {
                            for (int k = 0; k < Section.m_aFields.Count; k++)
                            {
                                ReportMaxControl oBuddyControl = Section.m_aFields[k];
                                string strControlName = oBuddyControl.Name;
                                if (strControlName == strBuddyName)
                                {
                                    bParentPinned = true;
                                    int nPrevHeight = oBuddyControl.m_nTop + oBuddyControl.m_nHeight;
                                    int nCurHeight = Control.m_nTop;
                                    nBuddyDiffHeight = nCurHeight - nPrevHeight;
                                    Control.m_nBuddyDiffHeight = nBuddyDiffHeight;
                                    m_aSortedControls.Add(oBuddyControl);
                                    m_aSortedControls.Add(Control);
                                    break;
                                }
                            }
                        }

                        // A buddy name that matches no field in the section leaves the control
                        // with a gap of 0, appended in field order.
                        if (false == bParentPinned)
                        {
                            Control.m_nBuddyDiffHeight = 0;
                            m_aSortedControls.Add(Control);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the references in m_aSortedControls into the backup, replacing any earlier
        /// snapshot.
        /// </summary>
        private void PushSortedControls()
        {
            m_aBackupSortedControls.Clear();
            for (int i = 0; i < m_aSortedControls.Count; i++)
            {
                m_aBackupSortedControls.Add(m_aSortedControls[i]);
            }
        }

        /// <summary>
        /// Restores the order saved by the latest PushSortedControls; with no earlier push the
        /// backup is empty, and so the list ends up empty.
        /// </summary>
        private void PopSortedControls()
        {
            m_aSortedControls.Clear();
            for (int i = 0; i < m_aBackupSortedControls.Count; i++)
            {
                m_aSortedControls.Add(m_aBackupSortedControls[i]);
            }
        }
    }
}
