/*
 * Lays out a report header or a group footer section and splits it across printed pages when its
 * controls overflow. Each method formats a clone of the section on the current page. Controls that
 * the formatter leaves in the viewer's shared m_aPartialControls list are copied out, and that
 * list is emptied. A loop then closes the page with the page footer and opens a new page from
 * m_FilePage. On the new page it places clones that resume each unfinished control, adds the
 * template controls whose Buddy names a finished control, and formats again until no partials are
 * left. m_nAvailHeight and the sorted-control stack are shared with the formatter, so their saves
 * and restores must stay in order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace RalvoBex.ReportMax
{
    public partial class ReportMaxWebViewer
    {
        /// <summary>
        /// Returns the last page the header reached. That is the page passed in when everything
        /// fits, or the newest page appended to m_aPrintPages when the header spills over.
        /// </summary>
        private ReportMaxPage AddReportHeader(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight)
        {
            // Sets up the sorted-control state for this section before any formatting. The
            // Push/Pop pairs below save and restore this state around other sections.
            this.InitializeSortedControls(Section);

            ReportMaxControl cField;
            // Local work list for unfinished controls. m_aPartialControls is refilled by every
            // Format call, so each batch is copied here before the next Format runs.
            List<ReportMaxControl> aPartials = new List<ReportMaxControl>();

            ReportMaxSection Clone = new ReportMaxSection();
            // The first clone takes the section with its arguments set to (true, false). The
            // continuation clones below use (false, false), so the two kinds of clone differ.
            Section.Clone(Clone, true, false);
            NewPage.m_aSections.Add(Clone);

            Clone.SetData(this, row);

            bool Cancel = false;
            // The handler receives the current page and can set Cancel. A cancel aborts the whole
            // layout with ReportMaxCancelException instead of skipping this section.
            if (this.Report_ReportHeader_Format != null) this.Report_ReportHeader_Format(NewPage, ref Cancel);
            if (Cancel == true) throw new ReportMaxCancelException();

            // Format can return a different page object and fills m_aPartialControls with the
            // controls that did not fit in the remaining height.
            NewPage = Clone.Format(this, row, ref NewPage);

            // Clone all fields
            ReportMaxControl NewField = null;
            ReportMaxCheckbox NewCheckbox = null;
            ReportMaxImage NewImage = null;
            ReportMaxChart NewChart = null;
            ReportMaxLine NewLine = null;
            ReportMaxLabel NewLabel = null;
            ReportMaxSubReport NewSubReport = null;
            ReportMaxTextbox NewTextbox = null;
            ReportMaxShape NewShape = null;
            ReportMaxTable NewTable = null;
            ReportMaxPageBreak NewPageBreak = null;
            ReportMaxBarcode NewBarcode = null;
            // The top margin is read once, from the page Format returned. Every subreport
            // continuation below is positioned against this value, not against the margin of the
            // new page.
            int nTopMargin = NewPage.m_nTopMargin;
            ReportMaxSection Parent;

            // Moves the partials into the local list and empties the shared one, so the next
            // Format starts from an empty list.
            for (int i = 0; i < this.m_aPartialControls.Count; i++) aPartials.Add(this.m_aPartialControls[i]);
            this.m_aPartialControls.Clear();

            // Each pass adds one new page. The loop ends only when a Format call leaves no
            // unfinished controls.
            while (aPartials.Count > 0)
            {
                // Keeps the section that produced these partials, so controls marked as not
                // started can be removed from it below.
                Parent = Clone;

                // The page footer is looked up in the file page template on every pass. With no
                // footer defined, the old page is closed without one.
                ReportMaxSection footer = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
                if (footer != null)
                {
                    // Saves the header's sorted-control state while the footer is formatted, and
                    // restores it after.
                    this.PushSortedControls();
                    Clone = new ReportMaxSection();
                    // This reuses the same Cancel flag. A flag is only ever set to true just
                    // before an exception, so it is still false at this point.
                    if (this.Report_PageFooter_Format != null) this.Report_PageFooter_Format(this.m_FilePage, ref Cancel);
                    if (Cancel == true) throw new ReportMaxCancelException();
                    // Adds the footer height to the available height before the footer is
                    // formatted. This lets the footer use the space kept for it on the old page.
                    // For example, with a remaining height of 0 and a footer height of 40, the
                    // footer formats into 40.
                    m_nAvailHeight += MeasurePageFooter(m_FilePage, footer, row, nPageHeight);
                    footer.Clone(Clone, true, false);
                    NewPage.m_aSections.Add(Clone);
                    Clone.SetData(this, row);
                    NewPage = Clone.Format(this, row, ref NewPage);
                    this.PopSortedControls();
                }

                // Starts a new page, links it to this viewer and appends it to the print list.
                // NewPage now refers to this page, not the one the footer went on.
                NewPage = new ReportMaxPage();
                NewPage.m_Viewer = this;
                this.m_aPrintPages.Add(NewPage);
                if (this.Report_NewPage_Format != null) this.Report_NewPage_Format(this.m_FilePage, ref Cancel);
                if (Cancel == true) throw new ReportMaxCancelException();
                // Copies page-level settings from the template, then resets the available height
                // to the full page height passed in.
                m_FilePage.Clone(NewPage, false);
                m_nAvailHeight = nPageHeight;

                Clone = new ReportMaxSection();
                // The handler gets m_FilePage here, unlike the first call, which got the page
                // being built. Only the first header clone was given SetData.
                if (this.Report_ReportHeader_Format != null) this.Report_ReportHeader_Format(this.m_FilePage, ref Cancel);
                if (Cancel == true) throw new ReportMaxCancelException();
                Section.Clone(Clone, false, false);
                NewPage.m_aSections.Add(Clone);

                bool bDeleted = false;
                // Builds the continuation for each unfinished control, in the order the formatter
                // reported them.
                for (int i = 0; i < aPartials.Count; i++)
                {
                    NewField = aPartials[i];
                    bDeleted = false;
                    // A negative begin or end marks a control that was not placed on the old page.
                    // It is removed from the old section, but a continuation copy is still added
                    // below.
                    if (NewField.m_nPartialBegin < 0 || NewField.m_nPartialEnd < 0)
                    {
                        for (int k = 0; k < Parent.m_aFields.Count; k++)
                        {
                            if (Parent.m_aFields[k] == NewField)
                            {
                                Parent.m_aFields.RemoveAt(k);
                                break;
                            }
                        }

                        bDeleted = true;
                    }

                    // Only the types listed get a continuation. A partial of any other type, such
                    // as a page break or a list, is dropped from the new page.
                    switch (NewField.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            NewCheckbox = new ReportMaxCheckbox();
                            cField = NewCheckbox;
                            NewField.Clone(ref cField, false);
                            // The copy resumes at the offset where the original stopped, or at 0
                            // if it had no end. For example, a text box cut at offset 120 restarts
                            // at 120 with its end reset to -1, which means open.
                            if (NewField.m_nPartialEnd < 0) NewCheckbox.m_nPartialBegin = 0; else NewCheckbox.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewCheckbox.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewCheckbox);

                            break;

                        case rmReportFieldType.rmFieldImage:
                            NewImage = new ReportMaxImage();
                            cField = NewImage;
                            NewField.Clone(ref cField, false);
                            if (NewField.m_nPartialEnd < 0) NewImage.m_nPartialBegin = 0; else NewImage.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewImage.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewImage);

                            break;

                        case rmReportFieldType.rmFieldChart:
                            NewChart = new ReportMaxChart();
                            cField = NewChart;
                            NewField.Clone(ref cField, false);
                            if (NewField.m_nPartialEnd < 0) NewChart.m_nPartialBegin = 0; else NewChart.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewChart.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewChart);

                            break;

                        case rmReportFieldType.rmFieldLabel:

                            NewLabel = new ReportMaxLabel();
                            cField = NewLabel;
                            NewField.Clone(ref cField, false);
                            if (NewField.m_nPartialEnd < 0) NewLabel.m_nPartialBegin = 0; else NewLabel.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewLabel.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewLabel);

                            break;

                        case rmReportFieldType.rmFieldLine:

                            NewLine = new ReportMaxLine();
                            cField = NewLine;
                            NewField.Clone(ref cField, false);
                            if (NewField.m_nPartialEnd < 0) NewLine.m_nPartialBegin = 0; else NewLine.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewLine.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewLine);

                            break;

                        case rmReportFieldType.rmFieldShape:

                            NewShape = new ReportMaxShape();
                            cField = NewShape;
                            NewField.Clone(ref cField, false);
                            if (NewField.m_nPartialEnd < 0) NewShape.m_nPartialBegin = 0; else NewShape.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewShape.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewShape);

                            break;

                        case rmReportFieldType.rmFieldTable:

                            NewTable = new ReportMaxTable();
                            cField = NewTable;
                            NewField.Clone(ref cField, false);
                            if (NewField.m_nPartialEnd < 0) NewTable.m_nPartialBegin = 0; else NewTable.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewTable.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewTable);

                            break;

                        case rmReportFieldType.rmFieldSubReport:

                            NewSubReport = new ReportMaxSubReport();
                            cField = NewSubReport;
                            NewField.Clone(ref cField, false);
                            // Subreports are placed by shifting up by the amount already printed.
                            // For example, a top margin of 50 and a partial end of 120 give a top
                            // of -70.
                            NewSubReport.m_nTop = nTopMargin - NewField.m_nPartialEnd;
                            if (NewField.m_nPartialEnd < 0) NewSubReport.m_nPartialBegin = 0; else NewSubReport.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewSubReport.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewSubReport);

                            break;

                        case rmReportFieldType.rmFieldText:

                            NewTextbox = new ReportMaxTextbox();
                            cField = NewTextbox;
                            NewField.Clone(ref cField, false);
                            if (NewField.m_nPartialEnd < 0) NewTextbox.m_nPartialBegin = 0; else NewTextbox.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewTextbox.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewTextbox);

                            break;
                        case rmReportFieldType.rmFieldBarcode:
                            NewBarcode = new ReportMaxBarcode();
                            cField = NewBarcode;
                            NewField.Clone(ref cField, false);
                            if (NewField.m_nPartialEnd < 0) NewBarcode.m_nPartialBegin = 0; else NewBarcode.m_nPartialBegin = NewField.m_nPartialEnd;
                            NewBarcode.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewBarcode);

                            break;

                    } // end switch

                    
                    if (bDeleted == true)
                    {
                        NewField = null;
                        continue;
                    }

                } //for

                // Saves the available height before formatting. If buddies are appended below, the
                // section is formatted a second time from this same height.
                int nAvailHeight = this.m_nAvailHeight;

                // Clears both lists before Format, so only the partials from this pass are
                // gathered afterwards.
                aPartials.Clear();
                this.m_aPartialControls.Clear();
                NewPage = Clone.Format(this, row, ref NewPage);

                // Correct the section height...
                int nTopMost = Int32.MaxValue;
                // Finds the highest control, not counting subreports and lists, and flags every
                // control that restarts at offset 0 as begun.
                for (int i = 0; i < Clone.m_aFields.Count; i++)
                {
                    if (Clone.m_aFields[i].m_nPartialBegin == 0) Clone.m_aFields[i].m_bPartialBegan = true;
                    if (Clone.m_aFields[i].m_nType != rmReportFieldType.rmFieldSubReport && Clone.m_aFields[i].m_nType != rmReportFieldType.rmFieldList && Clone.m_aFields[i].m_nTop < nTopMost) nTopMost = Clone.m_aFields[i].m_nTop;
                } // for

                // Correct the fields

                for (int i = 0; i < Clone.m_aFields.Count; i++)
                {
                    // Moves the continuation up so its highest control sits at the section top.
                    // For example, tops of 30 and 80 in a section of height 200 become 0 and 50,
                    // and the height becomes 170.
                    if (Clone.m_aFields[i].m_nType != rmReportFieldType.rmFieldSubReport && Clone.m_aFields[i].m_nType != rmReportFieldType.rmFieldList) Clone.m_aFields[i].m_nTop -= nTopMost;
                } // for

                // When no control qualified, nTopMost stays at Int32.MaxValue. The height is then
                // left alone rather than shrunk by that value.
                if (nTopMost != Int32.MaxValue) Clone.m_nHeight -= nTopMost;

                // Buddies come from the report header in the file page template, not from the
                // Section argument.
                ReportMaxSection FileSection = Common.LocateSection(m_FilePage, rmSectionType.rmReportHeader);

                bool bRepeated = false;
                ReportMaxControl OldField;
                // The count l is fixed before the loop, so buddy controls added during the loop
                // are not checked again for buddies.
                for (int i = 0, l = Clone.m_aFields.Count; i < l; i++)
                {
                    NewField = Clone.m_aFields[i];
                    // For each control that finished on this page, every template control whose
                    // Buddy equals its Name is copied in with a full clone (true). This covers
                    // page breaks too, which are never continued as partials.
                    if (NewField.m_bPartialFinished)
                    {
                        string strBuddy = NewField.Name;
                        for (int j = 0; j < FileSection.m_aFields.Count; j++)
                        {
                            OldField = FileSection.m_aFields[j];
                            string strParentName = OldField.Buddy;

                            if (strParentName == strBuddy)
                            {
                                switch (OldField.m_nType)
                                {
                                    case rmReportFieldType.rmFieldCheckbox:
                                        NewCheckbox = new ReportMaxCheckbox();
                                        cField = NewCheckbox;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewCheckbox);

                                        break;

                                    case rmReportFieldType.rmFieldImage:
                                        NewImage = new ReportMaxImage();
                                        cField = NewImage;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewImage);

                                        break;

                                    case rmReportFieldType.rmFieldChart:
                                        NewChart = new ReportMaxChart();
                                        cField = NewChart;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewChart);

                                        break;

                                    case rmReportFieldType.rmFieldLabel:

                                        NewLabel = new ReportMaxLabel();
                                        cField = NewLabel;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewLabel);

                                        break;

                                    case rmReportFieldType.rmFieldPageBreak:
                                        NewPageBreak = new ReportMaxPageBreak();
                                        cField = NewPageBreak;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewPageBreak);

                                        break;

                                    case rmReportFieldType.rmFieldSubReport:

                                        NewSubReport = new ReportMaxSubReport();
                                        cField = NewSubReport;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewSubReport);

                                        break;

                                    case rmReportFieldType.rmFieldText:

                                        NewTextbox = new ReportMaxTextbox();
                                        cField = NewTextbox;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewTextbox);

                                        break;

                                    case rmReportFieldType.rmFieldBarcode:
                                        NewBarcode = new ReportMaxBarcode();
                                        cField = NewBarcode;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewBarcode);

                                        break;

                                    case rmReportFieldType.rmFieldShape:
                                        NewShape = new ReportMaxShape();
                                        cField = NewShape;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewShape);

                                        break;

                                    case rmReportFieldType.rmFieldTable:
                                        NewTable = new ReportMaxTable();
                                        cField = NewTable;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewTable);

                                        break;

                                    case rmReportFieldType.rmFieldLine:

                                        NewLine = new ReportMaxLine();
                                        cField = NewLine;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewLine);

                                        break;

                                } // end switch

                                bRepeated = true;

                            } // if

                        } // for

                    } // if

                } // for

                // Any added buddy requires a new layout. The available height is restored and the
                // partials are cleared, so the second Format replaces the results of the first.
                if (bRepeated == true)
                {
                    this.m_nAvailHeight = nAvailHeight;
                    aPartials.Clear();
                    this.m_aPartialControls.Clear();
                    NewPage = Clone.Format(this, row, ref NewPage);
                }

                aPartials.Clear();

                // Partials left by the last Format feed the next pass. An empty list ends the
                // loop.
                for (int i = 0; i < this.m_aPartialControls.Count; i++) aPartials.Add(this.m_aPartialControls[i]);
                this.m_aPartialControls.Clear();

            } //while

            aPartials.Clear();
            aPartials = null;

            // Returns the page that received the last header continuation. Callers go on laying
            // out from there.
            return NewPage;
        }
      
        /// <summary>
        /// Returns the section's stored m_nHeight without formatting anything, so the footer's
        /// content has no effect on the result.
        /// </summary>
        private int MeasurePageFooter(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight)
        {
            int nHeight = Section.m_nHeight;

            return nHeight;
        }

        /// <summary>
        /// Returns the last page the footer reached. It follows the same split-and-continue steps
        /// as AddReportHeader, but closes and opens pages through AddPageFooter and AddPageHeader.
        /// </summary>
        private ReportMaxPage AddGroupFooter(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight, string strGroupName)
        {
            // Sets up the sorted-control state for this footer. It is saved around the page footer
            // and the page header in the loop below.
            this.InitializeSortedControls(Section);

            ReportMaxControl cField;

            List<ReportMaxControl> aPartials = new List<ReportMaxControl>();

            ReportMaxSection Clone = new ReportMaxSection();
            Section.Clone(Clone, true, false);
            NewPage.m_aSections.Add(Clone);
            
            Clone.SetData( this, row );
            
            bool Cancel = false;
            // The handler raised here is Report_GroupHeader_Format. It receives the clone and the
            // group name, and a cancel aborts the whole layout.
            if (this.Report_GroupHeader_Format != null) this.Report_GroupHeader_Format(Clone, strGroupName, ref Cancel);
            if (Cancel == true) throw new ReportMaxCancelException();

            ReportMaxTextbox NewField;
            // Resets the running count and sum on the template section's text boxes, after the
            // clone was taken and before it is formatted.
            for (int i = 0; i < Section.m_aFields.Count; i ++)
            {
                cField = Section.m_aFields[i];
                if (cField.m_nType == rmReportFieldType.rmFieldText)
                {
                    NewField = (ReportMaxTextbox)cField;
                    NewField.m_nTotalCount = 0;
                    NewField.m_nTotalSum = 0.0;
                } // if
            } //for

            // Format may return another page and fills m_aPartialControls with controls that did
            // not fit.
            NewPage = Clone.Format(this, row, ref NewPage);

            // Clone all fields
            ReportMaxControl NewField2 = null;
            ReportMaxCheckbox NewCheckbox = null;
            ReportMaxImage NewImage = null;
            ReportMaxChart NewChart = null;
            ReportMaxLine NewLine = null;
            ReportMaxLabel NewLabel = null;
            ReportMaxSubReport NewSubReport = null;
            ReportMaxTextbox NewTextbox = null;
            ReportMaxShape NewShape = null;
            ReportMaxTable NewTable = null;
            ReportMaxPageBreak NewPageBreak = null;
            ReportMaxBarcode NewBarcode = null;
            // Captured once from the current page, and used as the base for every subreport
            // continuation.
            int nTopMargin = NewPage.m_nTopMargin;
            ReportMaxSection Parent;

            for (int i = 0; i < this.m_aPartialControls.Count; i++) aPartials.Add(this.m_aPartialControls[i]);
            this.m_aPartialControls.Clear();

            while (aPartials.Count > 0)
            {
                Parent = Clone;

                // When the template has a page footer, AddPageFooter closes the current page. The
                // footer's sorted-control work is bracketed by Push and Pop.
                ReportMaxSection footer = Common.LocateSection(this.m_FilePage, rmSectionType.rmPageFooter);
                if (footer != null)
                {
                    this.PushSortedControls();
                    this.AddPageFooter(NewPage, footer, row, nPageHeight);
                    this.PopSortedControls();
                }

                // Opens a new page from the template and gives it the full page height before
                // anything is placed on it.
                NewPage = new ReportMaxPage();
                NewPage.m_Viewer = this;
                this.m_aPrintPages.Add(NewPage);
                if (this.Report_NewPage_Format != null) this.Report_NewPage_Format(this.m_FilePage, ref Cancel);
                if (Cancel == true) throw new ReportMaxCancelException();
                m_FilePage.Clone(NewPage, false);
                this.m_nAvailHeight = nPageHeight;

                // The page header goes at the top of the new page before the footer continuation.
                // Clone briefly holds the header section here and is replaced on the next line.
                this.PushSortedControls();
                Clone = Common.LocateSection(this.m_FilePage, rmSectionType.rmPageHeader);
                if (Clone != null) NewPage = this.AddPageHeader(NewPage, Clone, row, nPageHeight);
                this.PopSortedControls();


                // The continuation section is cloned from the Section argument and no event is
                // raised for it.
                Clone = new ReportMaxSection();
                Section.Clone(Clone, false, false);

                NewPage.m_aSections.Add(Clone);

                bool bDeleted = false;
                for (int i = 0; i < aPartials.Count; i++)
                {
                    NewField2 = aPartials[i];
                    bDeleted = false;
                    // A control with a negative begin or end was not placed. It is removed from
                    // the previous section, and a copy still follows.
                    if (NewField2.m_nPartialBegin < 0 || NewField2.m_nPartialEnd < 0)
                    {
                        for (int k = 0; k < Parent.m_aFields.Count; k++)
                        {
                            if (Parent.m_aFields[k] == NewField2)
                            {
                                Parent.m_aFields.RemoveAt(k);
                                break;
                            }
                        }

                        bDeleted = true;
                    }

                    switch (NewField2.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            NewCheckbox = new ReportMaxCheckbox();
                            cField = NewCheckbox;
                            NewField2.Clone(ref cField, false);
                            // The copy resumes at the original's end offset, or at 0 if it had
                            // none, and is left open with an end of -1.
                            if (NewField2.m_nPartialEnd < 0) NewCheckbox.m_nPartialBegin = 0; else NewCheckbox.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewCheckbox.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewCheckbox);

                            break;

                        case rmReportFieldType.rmFieldImage:

                            NewImage = new ReportMaxImage();
                            cField = NewImage;
                            NewField2.Clone(ref cField, false);
                            if (NewField2.m_nPartialEnd < 0) NewImage.m_nPartialBegin = 0; else NewImage.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewImage.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewImage);

                            break;

                        case rmReportFieldType.rmFieldChart:
                            NewChart = new ReportMaxChart();
                            cField = NewChart;
                            NewField2.Clone(ref cField, false);
                            if (NewField2.m_nPartialEnd < 0) NewChart.m_nPartialBegin = 0; else NewChart.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewChart.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewChart);

                            break;

                        case rmReportFieldType.rmFieldLabel:

                            NewLabel = new ReportMaxLabel();
                            cField = NewLabel;
                            NewField2.Clone(ref cField, false);
                            if (NewField2.m_nPartialEnd < 0) NewLabel.m_nPartialBegin = 0; else NewLabel.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewLabel.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewLabel);

                            break;

                        case rmReportFieldType.rmFieldLine:

                            NewLine = new ReportMaxLine();
                            cField = NewLine;
                            NewField2.Clone(ref cField, false);
                            if (NewField2.m_nPartialEnd < 0) NewLine.m_nPartialBegin = 0; else NewLine.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewLine.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewLine);

                            break;

                        case rmReportFieldType.rmFieldShape:

                            NewShape = new ReportMaxShape();
                            cField = NewShape;
                            NewField2.Clone(ref cField, false);
                            if (NewField2.m_nPartialEnd < 0) NewShape.m_nPartialBegin = 0; else NewShape.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewShape.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewShape);

                            break;

                        case rmReportFieldType.rmFieldTable:

                            NewTable = new ReportMaxTable();
                            cField = NewTable;
                            NewField2.Clone(ref cField, false);
                            if (NewField2.m_nPartialEnd < 0) NewTable.m_nPartialBegin = 0; else NewTable.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewTable.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewTable);

                            break;

                        case rmReportFieldType.rmFieldSubReport:

                            NewSubReport = new ReportMaxSubReport();
                            cField = NewSubReport;
                            NewField2.Clone(ref cField, false);
                            // For example, a top margin of 40 and a partial end of 100 place the
                            // subreport at -60.
                            NewSubReport.m_nTop = nTopMargin - NewField2.m_nPartialEnd;
                            if (NewField2.m_nPartialEnd < 0) NewSubReport.m_nPartialBegin = 0; else NewSubReport.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewSubReport.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewSubReport);

                            break;

                        case rmReportFieldType.rmFieldText:

                            NewTextbox = new ReportMaxTextbox();
                            cField = NewTextbox;
                            NewField2.Clone(ref cField, false);
                            if (NewField2.m_nPartialEnd < 0) NewTextbox.m_nPartialBegin = 0; else NewTextbox.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewTextbox.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewTextbox);

                            break;
                        case rmReportFieldType.rmFieldBarcode:
                            NewBarcode = new ReportMaxBarcode();
                            cField = NewBarcode;
                            NewField2.Clone(ref cField, false);
                            if (NewField2.m_nPartialEnd < 0) NewBarcode.m_nPartialBegin = 0; else NewBarcode.m_nPartialBegin = NewField2.m_nPartialEnd;
                            NewBarcode.m_nPartialEnd = -1;
                            Clone.m_aFields.Add(NewBarcode);

                            break;

                    } // end switch


                    if (bDeleted == true)
                    {
                        NewField2 = null;
                        continue;
                    }

                } //for

                // Saved so that a second Format, after buddies are added, starts from the same
                // available height.
                int nAvailHeight = this.m_nAvailHeight;

                aPartials.Clear();
                this.m_aPartialControls.Clear();
                // Formats the continuation on the new page and collects its new partials in
                // m_aPartialControls.
                NewPage = Clone.Format(this, row, ref NewPage);

                // Correct the section height...
                int nTopMost = Int32.MaxValue;
                // Finds the highest control that is not a subreport or list, and marks the
                // controls that restart at 0 as begun.
                for (int i = 0; i < Clone.m_aFields.Count; i++)
                {
                    if (Clone.m_aFields[i].m_nPartialBegin == 0) Clone.m_aFields[i].m_bPartialBegan = true;
                    if (Clone.m_aFields[i].m_nType != rmReportFieldType.rmFieldSubReport && Clone.m_aFields[i].m_nType != rmReportFieldType.rmFieldList && Clone.m_aFields[i].m_nTop < nTopMost) nTopMost = Clone.m_aFields[i].m_nTop;
                } // for

                // Correct the fields

                for (int i = 0; i < Clone.m_aFields.Count; i++)
                {
                    if (Clone.m_aFields[i].m_nType != rmReportFieldType.rmFieldSubReport && Clone.m_aFields[i].m_nType != rmReportFieldType.rmFieldList) Clone.m_aFields[i].m_nTop -= nTopMost;
                } // for

                // With no qualifying control, the height is left as is.
                if (nTopMost != Int32.MaxValue) Clone.m_nHeight -= nTopMost;

                // Unlike the report header, buddies come from the Section argument itself.
                ReportMaxSection FileSection = Section;

                bool bRepeated = false;
                ReportMaxControl OldField;
                // Checks only the controls present before buddies are appended, because l is fixed
                // when the loop starts.
                for (int i = 0, l = Clone.m_aFields.Count; i < l; i++)
                {
                    NewField2 = Clone.m_aFields[i];
                    if (NewField2.m_bPartialFinished)
                    {
                        string strBuddy = NewField2.Name;
                        for (int j = 0; j < FileSection.m_aFields.Count; j++)
                        {
                            OldField = FileSection.m_aFields[j];
                            string strParentName = OldField.Buddy;

                            if (strParentName == strBuddy)
                            {
                                switch (OldField.m_nType)
                                {
                                    case rmReportFieldType.rmFieldCheckbox:
                                        NewCheckbox = new ReportMaxCheckbox();
                                        cField = NewCheckbox;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewCheckbox);

                                        break;

                                    case rmReportFieldType.rmFieldImage:

                                        NewImage = new ReportMaxImage();
                                        cField = NewImage;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewImage);

                                        break;

                                    case rmReportFieldType.rmFieldChart:
                                        NewChart = new ReportMaxChart();
                                        cField = NewChart;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewChart);

                                        break;

                                    case rmReportFieldType.rmFieldLabel:

                                        NewLabel = new ReportMaxLabel();
                                        cField = NewLabel;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewLabel);

                                        break;

                                    case rmReportFieldType.rmFieldPageBreak:
                                        NewPageBreak = new ReportMaxPageBreak();
                                        cField = NewPageBreak;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewPageBreak);

                                        break;

                                    case rmReportFieldType.rmFieldSubReport:

                                        NewSubReport = new ReportMaxSubReport();
                                        cField = NewSubReport;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewSubReport);

                                        break;

                                    case rmReportFieldType.rmFieldText:

                                        NewTextbox = new ReportMaxTextbox();
                                        cField = NewTextbox;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewTextbox);
 
                                        break;

                                    case rmReportFieldType.rmFieldBarcode:
                                        NewBarcode = new ReportMaxBarcode();
                                        cField = NewBarcode;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewBarcode);

                                        break;

                                    case rmReportFieldType.rmFieldShape:
                                        NewShape = new ReportMaxShape();
                                        cField = NewShape;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewShape);

                                        break;

                                    case rmReportFieldType.rmFieldTable:
                                        NewTable = new ReportMaxTable();
                                        cField = NewTable;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewTable);

                                        break;

                                    case rmReportFieldType.rmFieldLine:

                                        NewLine = new ReportMaxLine();
                                        cField = NewLine;
                                        OldField.Clone(ref cField, true);
                                        Clone.m_aFields.Add(NewLine);

                                        break;

                                } // end switch

                                bRepeated = true;

                            } // if

                        } // for

                    } // if

                } // for

                // If a buddy was added, the partials are discarded and the section is formatted
                // again from the saved height.
                if (bRepeated == true)
                {
                    this.m_nAvailHeight = nAvailHeight;
                    aPartials.Clear();
                    this.m_aPartialControls.Clear();
                    NewPage = Clone.Format(this, row, ref NewPage);
                }

                aPartials.Clear();

                // Carries this pass's unfinished controls into the next pass. An empty list ends
                // the loop.
                for (int i = 0; i < this.m_aPartialControls.Count; i++) aPartials.Add(this.m_aPartialControls[i]);
                this.m_aPartialControls.Clear();

            } //while

            aPartials.Clear();
            aPartials = null;

            // Returns the page that holds the last part of the group footer.
            return NewPage;
        }

    } // class
     
} // namespace
