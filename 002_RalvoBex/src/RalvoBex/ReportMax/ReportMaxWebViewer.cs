/*
 * An ASP.NET control that loads a report layout from a text file, runs it and writes the resulting
 * print pages as HTML. `LoadReportFromFile` reads the whole file, and `LoadReportFromMemory`
 * checks its header and hands the chosen PAGE block to `m_FilePage`. `OnPreRender` chains these
 * calls with `ExecuteReport` when `AutoExecute` is on. `Render` then draws whatever
 * `m_aPrintPages` holds at that moment, so the pages must be filled before rendering.
 * `InitializeSortedControls` rebuilds `m_aSortedControls` for one section, `PushSortedControls`
 * and `PopSortedControls` save and restore it, and `GetBuddyDiffHeight` reads it. The `Fire`
 * methods raise the sub-report events for callers.
 */
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Web.UI;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// The ASP.NET control: loads a layout (ReportFile, ReportIndex), runs it against the DataSet
    /// handed in by Report_SetDataSource into print pages, and renders every page as HTML.
    /// </summary>
    public partial class ReportMaxWebViewer : System.Web.UI.Control
    {
        #region Fields

        public List<ReportMaxControl> m_aPartialControls = new List<ReportMaxControl>();
        /// <summary>
        /// One section's fields, each listed once, in an order where a control that names a `Buddy`
        /// comes after that buddy. `InitializeSortedControls` rebuilds it from scratch each time.
        /// </summary>
        public List<ReportMaxControl> m_aSortedControls = new List<ReportMaxControl>();
        /// <summary>
        /// A snapshot of `m_aSortedControls` made by `PushSortedControls` and read back by
        /// `PopSortedControls`.
        /// </summary>
        public List<ReportMaxControl> m_aBackupSortedControls = new List<ReportMaxControl>();
        /// <summary>
        /// The pages `Render` draws, in list order, one bordered box per page.
        /// </summary>
        public List<ReportMaxPage> m_aPrintPages = new List<ReportMaxPage>();
        /// <summary>
        /// Set through `ReportFile`, and replaced by the path that was actually opened once
        /// `LoadReportFromFile` gets a reader.
        /// </summary>
        public string m_strReportFile = "";
        /// <summary>
        /// Zero-based position of the PAGE block to load; 0 picks the first block in the file.
        /// </summary>
        public int m_nReportIndex = 0;
        /// <summary>
        /// A single page object that is reused: each successful load sets its viewer link and
        /// script, and the object itself is never replaced.
        /// </summary>
        public ReportMaxPage m_FilePage = new ReportMaxPage();
        public int m_nAvailHeight = 0;
        public OleDbConnection m_ds = null;
        /// <summary>
        /// Defaults to true, so a page only has to set `ReportFile` for `OnPreRender` to load and
        /// run the report.
        /// </summary>
        public bool m_bAutoExecute = true;

        #endregion Fields

        #region Delegates and Events

        public event ReportStartHandler Report_Start;
        public event ReportSetDataSourceHandler Report_SetDataSource;
        public event ReportNewPageFormatHandler Report_NewPage_Format;
        public event ReportEndHandler Report_End;
        public event ReportReportHeaderFormatHandler Report_ReportHeader_Format;
        public event ReportReportFooterFormatHandler Report_ReportFooter_Format;
        public event ReportPageHeaderFormatHandler Report_PageHeader_Format;
        public event ReportPageFooterFormatHandler Report_PageFooter_Format;
        public event ReportGroupHeaderFormatHandler Report_GroupHeader_Format;
        public event ReportDetailFormatHandler Report_Detail_Format;

        public event SubReportLoadHandler SubReport_Load;
        public event SubReportStartHandler SubReport_Start;
        public event SubReportSetDataSourceHandler SubReport_SetDataSource;
        public event SubReportEndHandler SubReport_End;
        public event SubReportDetailFormatHandler SubReport_Detail_Format;
        public event SubReportReportHeaderFormatHandler SubReport_ReportHeader_Format;
        public event SubReportReportFooterFormatHandler SubReport_ReportFooter_Format;
        public event SubReportGroupHeaderFormatHandler SubReport_GroupHeader_Format;
        public event SubReportGroupFooterFormatHandler SubReport_GroupFooter_Format;

        /// <summary>
        /// Each `Fire` method invokes its event only when a handler is attached; invoking an event
        /// with no handlers would throw a `NullReferenceException`.
        /// </summary>
        public void FireSubReportLoadEvent(string strReport)
        {
            if (SubReport_Load != null) SubReport_Load(strReport);
        }

        public void FireSubReportStartEvent(string strReport, ReportMaxPage FilePage)
        {
            if (SubReport_Start != null) SubReport_Start(strReport, FilePage);
        }

        /// <summary>
        /// The `DataSet` travels by ref through the handler and back, so a replacement set by the
        /// handler reaches this method's caller.
        /// </summary>
        public void FireSubReportSetDataSourceEvent(string strReport, DataRow row, ref DataSet DataSet)
        {
            if (SubReport_SetDataSource != null) SubReport_SetDataSource(strReport, row, ref DataSet);
        }

        public void FireSubReportEndEvent(string strReport, ReportMaxPage PrintPage)
        {
            if (SubReport_End != null) SubReport_End(strReport, PrintPage);
        }

        public void FireSubReportDetailFormatEvent(string strReport, ReportMaxSection Section, DataRow row)
        {
            if (SubReport_Detail_Format != null) SubReport_Detail_Format(strReport, Section, row);
        }

        public void FireSubReportReportHeaderFormat(string strReport, ReportMaxPage FilePage)
        {
            if (SubReport_ReportHeader_Format != null) SubReport_ReportHeader_Format(strReport, FilePage);
        }

        public void FireSubReportReportFooterFormat(string strReport, ReportMaxPage FilePage)
        {
            if (SubReport_ReportFooter_Format != null) SubReport_ReportFooter_Format(strReport, FilePage);
        }

        public void FireSubReportGroupHeaderFormat(string strReport, ReportMaxSection Detail, DataRow row, string strGroupName)
        {
            if (SubReport_GroupHeader_Format != null) SubReport_GroupHeader_Format(strReport, Detail, row, strGroupName);
        }

        public void FireSubReportGroupFooterFormat(string strReport, ReportMaxSection Detail, DataRow row, string strGroupName)
        {
            if (SubReport_GroupFooter_Format != null) SubReport_GroupFooter_Format(strReport, Detail, row, strGroupName);
        }

        #endregion Delegates and Events

        #region Properties

        public bool AutoExecute
        {
            set { m_bAutoExecute = value; }
            get { return m_bAutoExecute; }
        }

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

        #endregion Properties

        #region Methods

        // The page's start: with AutoExecute the layout ReportFile names, relative to the page,
        // is loaded and run before the page renders.
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // An empty file name skips loading. Any nonzero load result skips execution: a file
            // error, an invalid layout, or -1 when the index has no page.
            if (m_bAutoExecute && m_strReportFile != "")
            {
                // `MapPathSecure` turns the page-relative name into a server file path before it
                // is opened.
                if (LoadReportFromFile(MapPathSecure(m_strReportFile), m_nReportIndex) == 0)
                {
                    ExecuteReport();
                }
            }
        }

        // Every print page as a box of the paper's size; its sections stack down from the top
        // margin and the page footer sits on the bottom margin, as ReportMaxViewer draws them.
        protected override void Render(HtmlTextWriter writer)
        {
            // Every `div` inside a page box is positioned absolutely, so control output lands at
            // exact pixel offsets. The `rmwvcss1` class clips text to one line and is not applied
            // in this method.
            writer.Write("<style type=\"text/css\">.rmwvpage div { position: absolute; } .rmwvcss1 { overflow: hidden; white-space: nowrap; }</style>");

            for (int i = 0; i < m_aPrintPages.Count; i++)
            {
                ReportMaxPage Page = m_aPrintPages[i];
                int nWidth = 0;
                int nHeight = 0;
                // Fills `nWidth` and `nHeight` with the page size, which is written out below as
                // pixel values.
                Common.GetPageSizeDims(Page, ref nWidth, ref nHeight);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmwvpage");
                // Relative positioning makes the page box the origin for its absolutely positioned
                // children.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "relative");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, nWidth.ToString() + "px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, nHeight.ToString() + "px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "solid");
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, "1px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "#ffffff");
                writer.AddStyleAttribute("margin-bottom", "20px");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                // Sections stack downward from the top margin. For example, with a top margin of
                // 50, a header of height 100 and a detail of height 200, the header starts at 50
                // and the detail at 150, and the next section starts at 350.
                int yTempPos = Page.m_nTopMargin;
                for (int j = 0; j < Page.m_aSections.Count; j++)
                {
                    ReportMaxSection Section = Page.m_aSections[j];
                    int nTop = yTempPos;
                    if (Section.m_nType == rmSectionType.rmPageFooter)
                    {
                        // A page footer is pinned to the bottom instead. With a page height of
                        // 1100, a footer height of 80 and a bottom margin of 40, its top is 1100 -
                        // 80 - 40 = 980.
                        nTop = nHeight - Section.m_nHeight - Page.m_nBottomMargin;
                    }
                    for (int k = 0; k < Section.m_aFields.Count; k++)
                    {
                        ReportMaxControl Control = Section.m_aFields[k];
                        // Control positions are relative to their section, so only the section's
                        // top is added; `m_nLeft` is used unchanged.
                        Control.Paint(this, writer, new System.Drawing.Rectangle(Control.m_nLeft, nTop + Control.m_nTop, Control.m_nWidth, Control.m_nHeight));
                    }
                    // Skipping the footer's height keeps any section after the footer continuing
                    // from where the earlier sections ended.
                    if (Section.m_nType != rmSectionType.rmPageFooter)
                    {
                        yTempPos += Section.m_nHeight;
                    }
                }

                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// Returns the stored gap of the first control in `m_aSortedControls` whose name matches,
        /// or 0 when none matches or the list is empty. The answer therefore depends on the last
        /// section given to `InitializeSortedControls`.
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

        public int LoadReportFromFile(string sReportFile, int nPageIndex)
        {
            int ret = 0;
            TextReader tr = null;

            try
            {
                // `StreamReader` detects the byte order mark, so a UTF-16 layout file is read as
                // text and the mark does not appear in the string.
                tr = new StreamReader(sReportFile);
            }
            catch (Exception)
            {
                // When the file cannot be opened, for example because it is missing or access is
                // denied, the method returns here and `m_strReportFile` keeps its old value.
                return (int)rmDataStatus.rmFileError;
            }

            // The check always passes, because the constructor either returns a reader or throws.
            if (tr != null)
            {
                string strData = tr.ReadToEnd();
                tr.Close();
                // only reset report file name if we are loading successfully
                m_strReportFile = sReportFile;
                // The method's result is whatever `LoadReportFromMemory` returns.
                ret = LoadReportFromMemory(strData, nPageIndex);
                strData = null;
            }

            return ret;
        }

        public int LoadReportFromMemory(string strData, int nPageIndex)
        {
            // The XML declaration, ending in CR LF, must sit at index 0; a match found later in
            // the text still counts as invalid.
            if (strData.IndexOf("<?xml version=\"1.0\" encoding=\"unicode\"?>\r\n", 0) != 0)
            {
                return (int)rmDataStatus.rmInvalidRMFile;
            }

            // A quick reject: the text must contain a REPORTMAX tag somewhere.
            if (strData.IndexOf("<REPORTMAX ") == -1)
            {
                return (int)rmDataStatus.rmInvalidRMFile;
            }

            int nPrevTextLen;
            // The declaration is 42 characters long, including its CR LF, so the REPORTMAX tag
            // must begin at index 42.
            nPrevTextLen = ("<?xml version=\"1.0\" encoding=\"unicode\"?>\r\n").Length;
            // The tag must follow the declaration exactly, with Compressed set to "0" or "1" and a
            // bare LF after it. For "1" the search start moves past the tag; for "0" it stays at
            // 42, and the later search for "<PAGE " simply scans from there.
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

            // Walks the PAGE blocks in file order, with `nIndex` counting them, until the wanted
            // one is reached or no complete block is left.
            for (; ; )
            {
                nPageStart = strData.IndexOf("<PAGE ", nPrevTextLen);
                // `nPageEnd` is the first "</PAGE>" after the current position, so it closes the
                // block that `nPageStart` opens.
                nPageEnd = strData.IndexOf("</PAGE>", nPrevTextLen);
                if ((nPageStart == -1) || (nPageEnd == -1))
                {
                    break;
                }
                strPage = strData.Substring(nPageStart);

                // "</PAGE>" is 7 characters, so the length covers the block through its closing
                // tag plus one more character. For example, with a start of 100 and an end of 500,
                // the length is 408 and takes indexes 100 to 507.
                strTmpScript = strPage.Substring(0, nPageEnd - nPageStart + 8);
                if (nIndex == nPageIndex)
                {
                    m_FilePage.m_Viewer = this;
                    m_FilePage.SetInfoScript(strTmpScript);
                    break;
                }

                // The next search starts just past that extra character.
                nPrevTextLen = nPageEnd + 8;
                nIndex++;
            }

            // No page of that index: nothing was loaded.
            if (nPageStart == -1 || nPageEnd == -1)
            {
                return -1;
            }
            strTmpScript = null;
            // 0 means the requested page was found and its script was handed to `m_FilePage`.
            return 0;
        }

        #endregion Methods

        /// <summary>
        /// Orders one section's fields so each control comes after the control named in its
        /// `Buddy`, and stores on each control its vertical gap below that buddy. Duplicates are
        /// found by reference. For example, fields [A, B→A, C→D, D] become [A, B, D, C]; if A has
        /// top 10 and height 20 and B has top 40, then B's gap is 40 - 30 = 10.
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
                        // A control without a buddy keeps its place in field order, with a gap of
                        // 0.
                        Control.m_nBuddyDiffHeight = 0;
                        m_aSortedControls.Add(Control);
                    }
                    else
                    {
                        bool bParentPinned = false;
                        for (int k = 0; k < m_aSortedControls.Count; ++k)
                        {
                            ReportMaxControl oBuddyControl = m_aSortedControls[k];
                            string strControlName = oBuddyControl.Name;
                            if (strControlName == strBuddyName)
                            {
                                bParentPinned = true;
                                int nPrevHeight = oBuddyControl.m_nTop + oBuddyControl.m_nHeight;
                                int nCurHeight = Control.m_nTop;
                                nBuddyDiffHeight = nCurHeight - nPrevHeight;
                                Control.m_nBuddyDiffHeight = nBuddyDiffHeight;
                                // Inserting right after the buddy means a later control with the
                                // same buddy ends up ahead of an earlier one: with B and E both
                                // tied to A, the result is [A, E, B].
                                m_aSortedControls.Insert(k + 1, Control);
                                break;
                            }
                        }

                        if (false == bParentPinned)
                        {
                            // If the buddy is not sorted yet, it is looked up among the section's
                            // fields and appended just before the control. When the outer loop
                            // reaches the buddy later, the `bFound` check skips it.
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

                        // A buddy name that matches no field in the section is treated like no
                        // buddy at all: gap 0, appended at the end.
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
        /// Copies only the references. The backup shares the control objects, so changes made to
        /// those controls after the push remain after a pop; only the list's membership and order
        /// are restored.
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
        /// Overwrites the current list with the snapshot. Without a previous push, the backup is
        /// still empty, so the sorted list ends up empty.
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
