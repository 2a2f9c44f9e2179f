/*
 * Lays out group-header and detail sections onto print pages for one data row, and splits a
 * section over as many new pages as it needs when its controls don't fit. Both methods clone the
 * design-time section, let a format event handler cancel it, and call Format, which leaves the
 * controls that were cut off at the bottom in the shared m_aPartialControls list. While that list
 * has entries, they close the page with the page footer and start a new page from m_FilePage and
 * its page header. Each cut control is carried onto the new page as a piece that resumes where the
 * last one ended. Controls whose Buddy names a finished control are then added and the section is
 * formatted again. AddDetail also updates footer totals for every row and can move a keep-together
 * detail whole onto the next page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace RalvoBex.ReportMax
{
    public partial class ReportMaxWebViewer
    {
        #region "Partial Methods"

        /// <summary>
        /// Places one copy of the group header Section for row on NewPage and returns the page
        /// where the layout ends, which is a later page when the header spilled over. nPageHeight
        /// is the height each new page starts with in m_nAvailHeight, and strGroupName is only
        /// passed on to the Report_GroupHeader_Format handler.
        /// </summary>
        private ReportMaxPage AddGroupHeader(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight, string strGroupName)
        {
            // Sets up the sorted-control state for this section before any formatting. The
            // PushSortedControls/PopSortedControls pairs below keep it in place while page footers
            // and headers are formatted partway through.
            InitializeSortedControls(Section);

            ReportMaxControl newControl;
            List<ReportMaxControl> aControls = new List<ReportMaxControl>();

            // The design section is not placed itself: each page gets a fresh clone that SetData
            // and Format can change freely, so the template stays as designed for later rows and
            // pages.
            ReportMaxSection newSection = new ReportMaxSection();
            Section.Clone(newSection, true, false);
            NewPage.m_aSections.Add(newSection);

            // Binds the row before the event is raised, so the handler already sees the section's
            // data values.
            newSection.SetData(this, row);

            // The handler gets bCancel by ref. If it sets the flag, the whole layout stops with
            // ReportMaxCancelException instead of skipping just this header.
            bool bCancel = false;
            if (this.Report_GroupHeader_Format != null)
                Report_GroupHeader_Format(newSection, strGroupName, ref bCancel);
            if (bCancel == true)
                throw new ReportMaxCancelException();

            // Format can move on to further pages and hands back, by ref and as its result, the
            // page it ended on. It also fills m_aPartialControls with controls that did not fit in
            // m_nAvailHeight.
            NewPage = newSection.Format(this, row, ref NewPage);

            // Taken from the page the first piece ended on. It becomes the starting top for
            // continued subreports when the template has no page header.
            int nPageTop = NewPage.m_nTopMargin;

            // The overflow list is copied to a local list and cleared because the footer, header
            // and continuation Format calls below all use the same shared m_aPartialControls.
            for (int i = 0; i < m_aPartialControls.Count; i++)
            {
                aControls.Add(m_aPartialControls[i]);
            }
            m_aPartialControls.Clear();

            // Each pass adds one page. The loop ends after a pass whose Format leaves no control
            // cut off. For example, a textbox that needs about two and a half pages of height ends
            // its first piece on the current page, goes through a pass for page 2, and finishes on
            // a pass for page 3.
            while (aControls.Count > 0)
            {
                // Keeps the section piece on the page being closed, so that controls carried over
                // whole can be removed from it below.
                ReportMaxSection oldSection = newSection;
                // The current page is finished with its footer before the next page is created.
                ReportMaxSection pageFooter = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
                if (pageFooter != null)
                {
                    PushSortedControls();
                    AddPageFooter(NewPage, pageFooter, row, nPageHeight);
                    PopSortedControls();
                }

                // New pages are appended to m_aPrintPages in layout order, and the viewer
                // reference is set on each one.
                NewPage = new ReportMaxPage();
                NewPage.m_Viewer = this;
                m_aPrintPages.Add(NewPage);

                // Raised before m_FilePage is cloned into the new page, so whatever the handler
                // changes on m_FilePage can carry into this page. bCancel is still false here,
                // because any earlier true value has already thrown.
                if (this.Report_NewPage_Format != null)
                    Report_NewPage_Format(m_FilePage, ref bCancel);
                if (bCancel == true)
                    throw new ReportMaxCancelException();

                m_FilePage.Clone(NewPage, false);
                // Every new page starts with the full page height available, whatever the previous
                // page used up.
                m_nAvailHeight = nPageHeight;

                PushSortedControls();
                // nCurTop is 0 when a page header was placed and nPageTop otherwise. In this
                // method it is only used to position continued subreports.
                int nCurTop = nPageTop;
                newSection = Common.LocateSection(m_FilePage, rmSectionType.rmPageHeader);
                if (newSection != null)
                {
                    NewPage = AddPageHeader(NewPage, newSection, row, nPageHeight);
                    nCurTop = 0;
                }
                PopSortedControls();

                // The continuation piece is a clone with its first flag false, unlike the first
                // placement. The carried controls are then added to it one by one.
                newSection = new ReportMaxSection();
                Section.Clone(newSection, false, false);
                NewPage.m_aSections.Add(newSection);

                bool bDeleted = false;

                int i;
                for (i = 0; i < aControls.Count; i++)
                {
                    ReportMaxControl newField = aControls[i];
                    bDeleted = false;

                    // A control with a negative partial bound, or one whose piece runs exactly
                    // from 0 to m_nHeight (for example 0 to 300 on a 300-high control), is taken
                    // out of the section on the closed page, so it appears only on the new one.
                    // Any other control keeps its first piece on the old page.
                    if (newField.m_nPartialBegin < 0 || newField.m_nPartialEnd < 0 || (newField.m_nPartialBegin == 0 && newField.m_nPartialEnd == newField.m_nHeight))
                    {
                        for (int j = 0; j < oldSection.m_aFields.Count; j++)
                        {
                            if (oldSection.m_aFields[j] == newField)
                            {
                                oldSection.m_aFields.RemoveAt(j);
                                bDeleted = true;
                                break;
                            }
                        }
                    }

                    // Each case builds a new control of the same concrete type, copies newField
                    // into it, and makes it resume at newField.m_nPartialEnd, or at 0 when that is
                    // negative. m_nPartialEnd is set to -1 for the new piece. For example, a label
                    // cut at 180 continues with m_nPartialBegin 180. Types without a case, such as
                    // rmFieldList and rmFieldPageBreak, are not carried over.
                    switch (newField.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            ReportMaxCheckbox newCheckbox = new ReportMaxCheckbox();
                            newControl = newCheckbox;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newCheckbox.m_nPartialBegin = 0;
                            else
                                newCheckbox.m_nPartialBegin = newField.m_nPartialEnd;
                            newCheckbox.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newCheckbox);

                            break;
                        case rmReportFieldType.rmFieldImage:
                            ReportMaxImage newImage = new ReportMaxImage();
                            newControl = newImage;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newImage.m_nPartialBegin = 0;
                            else
                                newImage.m_nPartialBegin = newField.m_nPartialEnd;
                            newImage.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newImage);

                            break;
                        case rmReportFieldType.rmFieldChart:
                            ReportMaxChart newChart = new ReportMaxChart();
                            newControl = newChart;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newChart.m_nPartialBegin = 0;
                            else
                                newChart.m_nPartialBegin = newField.m_nPartialEnd;
                            newChart.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newChart);

                            break;
                        case rmReportFieldType.rmFieldLabel:
                            ReportMaxLabel newLabel = new ReportMaxLabel();
                            newControl = newLabel;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newLabel.m_nPartialBegin = 0;
                            else
                                newLabel.m_nPartialBegin = newField.m_nPartialEnd;
                            newLabel.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newLabel);

                            break;
                        case rmReportFieldType.rmFieldLine:
                            ReportMaxLine newLine = new ReportMaxLine();
                            newControl = newLine;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newLine.m_nPartialBegin = 0;
                            else
                                newLine.m_nPartialBegin = newField.m_nPartialEnd;
                            newLine.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newLine);

                            break;
                        case rmReportFieldType.rmFieldShape:
                            ReportMaxShape newShape = new ReportMaxShape();
                            newControl = newShape;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newShape.m_nPartialBegin = 0;
                            else
                                newShape.m_nPartialBegin = newField.m_nPartialEnd;
                            newShape.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newShape);

                            break;
                        case rmReportFieldType.rmFieldTable:
                            ReportMaxTable newTable = new ReportMaxTable();
                            newControl = newTable;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newTable.m_nPartialBegin = 0;
                            else
                                newTable.m_nPartialBegin = newField.m_nPartialEnd;
                            newTable.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newTable);

                            break;
                        case rmReportFieldType.rmFieldSubReport:
                            ReportMaxSubReport newSubreport = new ReportMaxSubReport();
                            newControl = newSubreport;

                            newField.Clone(ref newControl, false);
                            // Computed from the raw m_nPartialEnd before it is normalized below.
                            // This moves the subreport up by the height already printed. For
                            // example, with a page header (nCurTop 0) and a piece that ended at
                            // 180, m_nTop becomes -180.
                            newSubreport.m_nTop = nCurTop - newField.m_nPartialEnd;
                            if (newField.m_nPartialEnd < 0)
                                newSubreport.m_nPartialBegin = 0;
                            else
                                newSubreport.m_nPartialBegin = newField.m_nPartialEnd;
                            newSubreport.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newSubreport);

                            break;
                        case rmReportFieldType.rmFieldText:
                            ReportMaxTextbox newTextbox = new ReportMaxTextbox();
                            newControl = newTextbox;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newTextbox.m_nPartialBegin = 0;
                            else
                                newTextbox.m_nPartialBegin = newField.m_nPartialEnd;
                            newTextbox.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newTextbox);

                            break;
                        case rmReportFieldType.rmFieldBarcode:
                            ReportMaxBarcode newBarcode = new ReportMaxBarcode();
                            newControl = newBarcode;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newBarcode.m_nPartialBegin = 0;
                            else
                                newBarcode.m_nPartialBegin = newField.m_nPartialEnd;
                            newBarcode.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newBarcode);

                            break;
                        default:
                            break;
                    }
                    if (bDeleted)
                        newField = null;
                }

                // Saved before Format, so that if buddies are added below, the second Format
                // starts from the same available height as the first one.
                int nOldHeight = m_nAvailHeight;

                aControls.Clear();
                m_aPartialControls.Clear();

                // Lays out the carried pieces on the new page. Anything that still doesn't fit
                // goes back into m_aPartialControls for the next pass.
                NewPage = newSection.Format(this, row, ref NewPage);
                // Marks pieces that start at 0 as begun. It also finds the smallest top among the
                // section's controls, leaving out subreports and lists, which are positioned
                // separately.
                int nMinTop = System.Int32.MaxValue;
                for (int j = 0; j < newSection.m_aFields.Count; j++)
                {
                    if (newSection.m_aFields[j].m_nPartialBegin == 0)
                        newSection.m_aFields[j].m_bPartialBegan = true;

                    if (newSection.m_aFields[j].m_nType != rmReportFieldType.rmFieldSubReport &&
                         newSection.m_aFields[j].m_nType != rmReportFieldType.rmFieldList)
                    {
                        if (newSection.m_aFields[j].m_nTop < nMinTop)
                            nMinTop = newSection.m_aFields[j].m_nTop;
                    }
                }
                // Moves those controls up so the highest one sits at the section's top. For
                // example, tops 120 and 200 become 0 and 80, and the section height shrinks by 120
                // below.
                for (int j = 0; j < newSection.m_aFields.Count; j++)
                {
                    if (newSection.m_aFields[j].m_nType != rmReportFieldType.rmFieldSubReport &&
                         newSection.m_aFields[j].m_nType != rmReportFieldType.rmFieldList)
                    {
                        newSection.m_aFields[j].m_nTop -= nMinTop;
                    }
                }
                // nMinTop is still Int32.MaxValue when no control qualified. In that case no top
                // was shifted and the height must stay as it is.
                if (nMinTop != System.Int32.MaxValue)
                    newSection.m_nHeight -= nMinTop;

                // Buddies are looked up in the design-time Section that was passed in, not in the
                // formatted clone.
                ReportMaxSection groupHeader = Section;
                bool bAdded = false;
                // The count is taken before the loop, so buddies appended during the loop are not
                // scanned for buddies of their own in the same pass.
                int nFieldCount = newSection.m_aFields.Count;

                for (int j = 0; j < nFieldCount; j++)
                {
                    ReportMaxControl newField = newSection.m_aFields[j];
                    // For each piece that finished on this page, every template control whose
                    // Buddy equals its Name is cloned with the true flag and appended. If several
                    // controls name the same buddy, each one is added.
                    if (newField.m_bPartialFinished == true)
                    {
                        string strName = newField.Name;
                        for (int k = 0; k < groupHeader.m_aFields.Count; k++)
                        {
                            ReportMaxControl currentField = groupHeader.m_aFields[k];
                            string strBuddy = currentField.Buddy;
                            if (strBuddy == strName)
                            {
                                switch (currentField.m_nType)
                                {
                                    case rmReportFieldType.rmFieldCheckbox:
                                        {
                                            ReportMaxCheckbox newCheckbox = new ReportMaxCheckbox();
                                            newControl = newCheckbox;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newCheckbox);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldImage:
                                        {
                                            ReportMaxImage newImage = new ReportMaxImage();
                                            newControl = newImage;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newImage);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldChart:
                                        {
                                            ReportMaxChart newChart = new ReportMaxChart();
                                            newControl = newChart;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newChart);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldLabel:
                                        {
                                            ReportMaxLabel newLabel = new ReportMaxLabel();
                                            newControl = newLabel;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newLabel);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldPageBreak:
                                        {
                                            ReportMaxPageBreak newPagebreak = new ReportMaxPageBreak();
                                            newControl = newPagebreak;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newPagebreak);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldSubReport:
                                        {
                                            ReportMaxSubReport newSubreport = new ReportMaxSubReport();
                                            newControl = newSubreport;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newSubreport);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldText:
                                        {
                                            ReportMaxTextbox newTextbox = new ReportMaxTextbox();
                                            newControl = newTextbox;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newTextbox);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldBarcode:
                                        {
                                            ReportMaxBarcode newBarcode = new ReportMaxBarcode();
                                            newControl = newBarcode;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newBarcode);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldShape:
                                        {
                                            ReportMaxShape newShape = new ReportMaxShape();
                                            newControl = newShape;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newShape);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldTable:
                                        {
                                            ReportMaxTable newTable = new ReportMaxTable();
                                            newControl = newTable;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newTable);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldLine:
                                        {
                                            ReportMaxLine newLine = new ReportMaxLine();
                                            newControl = newLine;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newLine);

                                            break;
                                        }
                                }
                                // This is set even when the buddy's type has no case above, and
                                // that alone is enough to force the second Format.
                                bAdded = true;
                            }
                        }
                    }
                }
                // Formats the whole section again with the buddies included. The available height
                // goes back to its value before the first Format, and both overflow lists are
                // emptied, so overflow from the first attempt is not carried forward twice.
                if (bAdded)
                {
                    m_nAvailHeight = nOldHeight;
                    aControls.Clear();
                    m_aPartialControls.Clear();

                    NewPage = newSection.Format(this, row, ref NewPage);
                }

                // Whatever the last Format left cut off becomes the work for the next pass. An
                // empty list ends the loop.
                aControls.Clear();

                for (int k = 0; k < m_aPartialControls.Count; k++)
                {
                    aControls.Add(m_aPartialControls[k]);
                }
                m_aPartialControls.Clear();
            }

            // Returns the last page used, so the caller continues the layout there.
            aControls.Clear();
            aControls = null;

            return NewPage;
        }

        /// <summary>
        /// Places one detail Section for row on NewPage and returns the page where the layout ends.
        /// It first adds the row to the running totals of footer textboxes. A Report_Detail_Format
        /// handler can cancel the layout by setting bCancel, which throws ReportMaxCancelException.
        /// </summary>
        private ReportMaxPage AddDetail(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight)
        {
            ReportMaxControl newControl;

            // Totals are kept on the textboxes of the m_FilePage template's page, group and report
            // footer sections. They keep adding up over every detail row placed so far, until
            // other code reads or resets them.
            for (int n = 0; n < m_FilePage.m_aSections.Count; n++)
            {
                ReportMaxSection currentSection = m_FilePage.m_aSections[n];
                if (currentSection.m_nType == rmSectionType.rmPageFooter ||
                    currentSection.m_nType == rmSectionType.rmGroupFooter ||
                    currentSection.m_nType == rmSectionType.rmReportFooter)
                {
                    for (int i = 0; i < currentSection.m_aFields.Count; i++)
                    {
                        ReportMaxControl currentField = currentSection.m_aFields[i];
                        if (currentField.m_nType == rmReportFieldType.rmFieldText)
                        {
                            ReportMaxTextbox textbox = (ReportMaxTextbox)currentField;
                            string strText = textbox.Text;
                            // Only textboxes whose Text contains one of the two tokens add a value
                            // to m_nTotalSum.
                            if (strText.IndexOf("[%SUM%]") > -1 || strText.IndexOf("[%AVERAGE%]") > -1)
                            {
                                string strFieldName = textbox.DataField;
                                // A textbox with an empty DataField has nothing to add, but it is
                                // still counted below.
                                if (strFieldName != "")
                                {
                                    // The DataRow indexer looks the column up by name, so a
                                    // DataField that is not a column of the row's table makes it
                                    // throw.
                                    object objValue = row[strFieldName];
                                    if (objValue != null)
                                    {
                                        string strValue;
                                        strValue = objValue.ToString();
                                        double dValue;
                                        // The value's text is parsed with Double.TryParse in the
                                        // current culture, and text that doesn't parse adds 0. For
                                        // example, values "12.5" and "7" bring the sum to 19.5,
                                        // while "n/a" leaves it unchanged.
                                        textbox.m_nTotalSum += (Double.TryParse(strValue, out dValue) ? dValue : 0);
                                        strValue = null;
                                    }
                                }
                            }
                            // Counted for every textbox in these footer sections, whether it has a
                            // token, a DataField or a value. After 10 rows, each such textbox has
                            // m_nTotalCount 10.
                            textbox.m_nTotalCount++;
                        }
                    }
                }
            }

            // The steps from here match the first placement in AddGroupHeader. The only difference
            // is that the Report_Detail_Format handler receives the data row itself.
            InitializeSortedControls(Section);

            List<ReportMaxControl> aControls = new List<ReportMaxControl>();

            ReportMaxSection newSection = new ReportMaxSection();
            Section.Clone(newSection, true, false);
            NewPage.m_aSections.Add(newSection);

            newSection.SetData(this, row);

            bool bCancel = false;
            if (this.Report_Detail_Format != null)
                Report_Detail_Format(newSection, row, ref bCancel);
            if (bCancel == true)
                throw new ReportMaxCancelException();

            NewPage = newSection.Format(this, row, ref NewPage);

            // Read from the page the first Format ended on, before any keep-together move. It is
            // used as nCurTop on continuation pages that have no page header.
            int nPageTop = NewPage.m_nTopMargin;

            // A keep-together detail that overflowed is not split here. Its clone is taken off the
            // page, the page is closed with its footer, and the detail is laid out again from the
            // top of a fresh page. If it still overflows there, the loop below splits it as usual.
            if (m_aPartialControls.Count > 0 && Section.m_bKeepTogether == true)
            {
                if (Section.m_bKeepTogether == true)
                {
                    // Removes the page's last section, which is the detail clone added before the
                    // first Format.
                    NewPage.m_aSections.RemoveAt(NewPage.m_aSections.Count - 1);
                }
                newSection = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
                if (newSection != null)
                {
                    AddPageFooter(NewPage, newSection, row, nPageHeight);
                }
                NewPage = new ReportMaxPage();
                NewPage.m_Viewer = this;

                m_aPrintPages.Add(NewPage);

                // Throws away the overflow from the abandoned attempt, so those controls are not
                // carried onto the new page.
                m_aPartialControls.Clear();

                if (this.Report_NewPage_Format != null)
                    Report_NewPage_Format(m_FilePage, ref bCancel);
                if (bCancel == true)
                    throw new ReportMaxCancelException();

                m_FilePage.Clone(NewPage, false);
                m_nAvailHeight = nPageHeight;

                // The page header is formatted between a push and a pop, so the sorted controls
                // prepared for this detail section are in place again for the second Format.
                PushSortedControls();
                newSection = Common.LocateSection(m_FilePage, rmSectionType.rmPageHeader);
                if (newSection != null)
                {
                    NewPage = AddPageHeader(NewPage, newSection, row, nPageHeight);
                }
                PopSortedControls();

                // Builds a fresh clone and raises Report_Detail_Format a second time for the same
                // row. bCancel is reset first, so the handler can cancel the new placement on its
                // own.
                newSection = new ReportMaxSection();
                Section.Clone(newSection, true, false);
                NewPage.m_aSections.Add(newSection);
                newSection.SetData(this, row);

                bCancel = false;
                if (this.Report_Detail_Format != null)
                    Report_Detail_Format(newSection, row, ref bCancel);
                if (bCancel == true)
                    throw new ReportMaxCancelException();

                NewPage = newSection.Format(this, row, ref NewPage);
            }

            // The split loop that follows matches the one in AddGroupHeader. The differences are
            // noted where they occur.
            for (int i = 0; i < m_aPartialControls.Count; i++)
            {
                aControls.Add(m_aPartialControls[i]);
            }
            m_aPartialControls.Clear();

            while (aControls.Count > 0)
            {
                ReportMaxSection oldSection = newSection;
                ReportMaxSection pageFooter = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
                if (pageFooter != null)
                {
                    PushSortedControls();
                    AddPageFooter(NewPage, pageFooter, row, nPageHeight);
                    PopSortedControls();
                }

                NewPage = new ReportMaxPage();
                NewPage.m_Viewer = this;
                m_aPrintPages.Add(NewPage);

                if (this.Report_NewPage_Format != null)
                    Report_NewPage_Format(m_FilePage, ref bCancel);
                if (bCancel == true)
                    throw new ReportMaxCancelException();

                m_FilePage.Clone(NewPage, false);
                m_nAvailHeight = nPageHeight;

                PushSortedControls();
                newSection = Common.LocateSection(m_FilePage, rmSectionType.rmPageHeader);
                int nCurTop = nPageTop;
                if (newSection != null)
                {
                    NewPage = AddPageHeader(NewPage, newSection, row, nPageHeight);
                    nCurTop = 0;
                }
                PopSortedControls();

                newSection = new ReportMaxSection();
                NewPage.m_aSections.Add(newSection);

                Section.Clone(newSection, false, false);

                bool bDeleted = false;

                int i;
                for (i = 0; i < aControls.Count; i++)
                {
                    ReportMaxControl newField = aControls[i];
                    bDeleted = false;

                    // Here a control is removed from the closed page's section only when one of
                    // its partial bounds is negative. A piece spanning the control's full height
                    // stays there.
                    if (newField.m_nPartialBegin < 0 || newField.m_nPartialEnd < 0)
                    {
                        for (int j = 0; j < oldSection.m_aFields.Count; j++)
                        {
                            if (oldSection.m_aFields[j] == newField)
                            {
                                oldSection.m_aFields.RemoveAt(j);
                                bDeleted = true;
                                break;
                            }
                        }
                    }

                    switch (newField.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            ReportMaxCheckbox newCheckbox = new ReportMaxCheckbox();
                            newControl = newCheckbox;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newCheckbox.m_nPartialBegin = 0;
                            else
                                newCheckbox.m_nPartialBegin = newField.m_nPartialEnd;
                            newCheckbox.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newCheckbox);

                            break;
                        case rmReportFieldType.rmFieldImage:
                            ReportMaxImage newImage = new ReportMaxImage();
                            newControl = newImage;

                            newField.Clone(ref newControl, false);
                            // In this method, continued images and charts are placed at nCurTop,
                            // which is 0 under a page header and nPageTop otherwise. In
                            // AddGroupHeader only subreports are repositioned.
                            newImage.Top = nCurTop;
                            if (newField.m_nPartialEnd < 0)
                                newImage.m_nPartialBegin = 0;
                            else
                                newImage.m_nPartialBegin = newField.m_nPartialEnd;
                            newImage.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newImage);

                            break;
                        case rmReportFieldType.rmFieldChart:
                            ReportMaxChart newChart = new ReportMaxChart();
                            newControl = newChart;

                            newField.Clone(ref newControl, false);
                            newChart.Top = nCurTop;
                            if (newField.m_nPartialEnd < 0)
                                newChart.m_nPartialBegin = 0;
                            else
                                newChart.m_nPartialBegin = newField.m_nPartialEnd;
                            newChart.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newChart);

                            break;
                        case rmReportFieldType.rmFieldLabel:
                            ReportMaxLabel newLabel = new ReportMaxLabel();
                            newControl = newLabel;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newLabel.m_nPartialBegin = 0;
                            else
                                newLabel.m_nPartialBegin = newField.m_nPartialEnd;
                            newLabel.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newLabel);

                            break;
                        case rmReportFieldType.rmFieldLine:
                            ReportMaxLine newLine = new ReportMaxLine();
                            newControl = newLine;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newLine.m_nPartialBegin = 0;
                            else
                                newLine.m_nPartialBegin = newField.m_nPartialEnd;
                            newLine.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newLine);

                            break;
                        case rmReportFieldType.rmFieldShape:
                            ReportMaxShape newShape = new ReportMaxShape();
                            newControl = newShape;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newShape.m_nPartialBegin = 0;
                            else
                                newShape.m_nPartialBegin = newField.m_nPartialEnd;
                            newShape.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newShape);

                            break;
                        case rmReportFieldType.rmFieldTable:
                            ReportMaxTable newTable = new ReportMaxTable();
                            newControl = newTable;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newTable.m_nPartialBegin = 0;
                            else
                                newTable.m_nPartialBegin = newField.m_nPartialEnd;
                            newTable.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newTable);

                            break;
                        case rmReportFieldType.rmFieldSubReport:
                            ReportMaxSubReport newSubreport = new ReportMaxSubReport();
                            newControl = newSubreport;

                            newField.Clone(ref newControl, false);
                            // As in AddGroupHeader, the raw m_nPartialEnd moves the subreport up
                            // by the height already printed. For example, nCurTop 0 and an end of
                            // 180 give m_nTop -180.
                            newSubreport.m_nTop = nCurTop - newField.m_nPartialEnd;
                            if (newField.m_nPartialEnd < 0)
                                newSubreport.m_nPartialBegin = 0;
                            else
                                newSubreport.m_nPartialBegin = newField.m_nPartialEnd;
                            newSubreport.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newSubreport);

                            break;
                        case rmReportFieldType.rmFieldText:
                            ReportMaxTextbox newTextbox = new ReportMaxTextbox();
                            newControl = newTextbox;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newTextbox.m_nPartialBegin = 0;
                            else
                                newTextbox.m_nPartialBegin = newField.m_nPartialEnd;
                            newTextbox.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newTextbox);

                            break;
                        case rmReportFieldType.rmFieldBarcode:
                            ReportMaxBarcode newBarcode = new ReportMaxBarcode();
                            newControl = newBarcode;

                            newField.Clone(ref newControl, false);
                            if (newField.m_nPartialEnd < 0)
                                newBarcode.m_nPartialBegin = 0;
                            else
                                newBarcode.m_nPartialBegin = newField.m_nPartialEnd;
                            newBarcode.m_nPartialEnd = -1;
                            newSection.m_aFields.Add(newBarcode);

                            break;
                        default:
                            break;
                    }
                    if (bDeleted)
                        newField = null;
                }

                // Saved before Format, so that a reformat after adding buddies measures from the
                // same available height.
                int nOldHeight = m_nAvailHeight;

                aControls.Clear();
                m_aPartialControls.Clear();

                NewPage = newSection.Format(this, row, ref NewPage);
                // Same normalization as for group headers: pieces starting at 0 are marked begun,
                // and non-subreport, non-list controls are moved up so the highest one sits at the
                // top.
                int nMinTop = System.Int32.MaxValue;
                for (int j = 0; j < newSection.m_aFields.Count; j++)
                {
                    if (newSection.m_aFields[j].m_nPartialBegin == 0)
                        newSection.m_aFields[j].m_bPartialBegan = true;

                    if (newSection.m_aFields[j].m_nType != rmReportFieldType.rmFieldSubReport &&
                         newSection.m_aFields[j].m_nType != rmReportFieldType.rmFieldList)
                    {
                        if (newSection.m_aFields[j].m_nTop < nMinTop)
                            nMinTop = newSection.m_aFields[j].m_nTop;
                    }
                }
                for (int j = 0; j < newSection.m_aFields.Count; j++)
                {
                    if (newSection.m_aFields[j].m_nType != rmReportFieldType.rmFieldSubReport &&
                         newSection.m_aFields[j].m_nType != rmReportFieldType.rmFieldList)
                    {
                        newSection.m_aFields[j].m_nTop -= nMinTop;
                    }
                }
                if (nMinTop != System.Int32.MaxValue)
                    newSection.m_nHeight -= nMinTop;

                // Buddies come from the detail section that Common.LocateSection finds in
                // m_FilePage, not from the Section argument.
                ReportMaxSection detail = Common.LocateSection(m_FilePage, rmSectionType.rmDetail);
                bool bAdded = false;
                int nFieldCount = newSection.m_aFields.Count;

                for (int j = 0; j < nFieldCount; j++)
                {
                    ReportMaxControl newField = newSection.m_aFields[j];
                    if (newField.m_bPartialFinished == true)
                    {
                        string strName = newField.Name;
                        for (int k = 0; k < detail.m_aFields.Count; k++)
                        {
                            ReportMaxControl currentField = detail.m_aFields[k];
                            string strBuddy = currentField.Buddy;
                            if (strBuddy == strName)
                            {
                                switch (currentField.m_nType)
                                {
                                    case rmReportFieldType.rmFieldCheckbox:
                                        {
                                            ReportMaxCheckbox newCheckbox = new ReportMaxCheckbox();
                                            newControl = newCheckbox;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newCheckbox);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldImage:
                                        {
                                            ReportMaxImage newImage = new ReportMaxImage();
                                            newControl = newImage;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newImage);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldChart:
                                        {
                                            ReportMaxChart newChart = new ReportMaxChart();
                                            newControl = newChart;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newChart);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldLabel:
                                        {
                                            ReportMaxLabel newLabel = new ReportMaxLabel();
                                            newControl = newLabel;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newLabel);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldPageBreak:
                                        {
                                            ReportMaxPageBreak newPagebreak = new ReportMaxPageBreak();
                                            newControl = newPagebreak;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newPagebreak);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldSubReport:
                                        {
                                            ReportMaxSubReport newSubreport = new ReportMaxSubReport();
                                            newControl = newSubreport;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newSubreport);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldText:
                                        {
                                            ReportMaxTextbox newTextbox = new ReportMaxTextbox();
                                            newControl = newTextbox;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newTextbox);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldBarcode:
                                        {
                                            ReportMaxBarcode newBarcode = new ReportMaxBarcode();
                                            newControl = newBarcode;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newBarcode);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldShape:
                                        {
                                            ReportMaxShape newShape = new ReportMaxShape();
                                            newControl = newShape;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newShape);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldTable:
                                        {
                                            ReportMaxTable newTable = new ReportMaxTable();
                                            newControl = newTable;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newTable);

                                            break;
                                        }
                                    case rmReportFieldType.rmFieldLine:
                                        {
                                            ReportMaxLine newLine = new ReportMaxLine();
                                            newControl = newLine;

                                            currentField.Clone(ref newControl, true);
                                            newSection.m_aFields.Add(newLine);

                                            break;
                                        }
                                }
                                bAdded = true;
                            }
                        }
                    }
                }
                // When buddies were added, the section is formatted again from the saved height
                // with empty overflow lists, so the first attempt's cut-off controls are not
                // carried forward.
                if (bAdded)
                {
                    m_nAvailHeight = nOldHeight;
                    aControls.Clear();
                    m_aPartialControls.Clear();

                    NewPage = newSection.Format(this, row, ref NewPage);
                }

                // The overflow from the last Format decides whether another page is needed. An
                // empty list ends the loop and the method returns the current page.
                aControls.Clear();

                for (int k = 0; k < m_aPartialControls.Count; k++)
                {
                    aControls.Add(m_aPartialControls[k]);
                }
                m_aPartialControls.Clear();
            }

            aControls.Clear();
            aControls = null;

            return NewPage;
        }
        #endregion
    }
}
