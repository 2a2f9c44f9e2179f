/*
 * Lays out the report-footer, page-footer and page-header bands of a report onto output pages, and
 * carries controls that did not fit onto further pages. AddReportFooter and AddPageHeader each
 * clone their template section onto the current page, raise a cancellable format event and format
 * the copy. Then, while the shared m_aPartialControls list holds overflow, they close the page
 * with a page footer, start a new page in m_aPrintPages from the m_FilePage template, and lay out
 * the leftover controls there. AddPageFooter formats one footer while its measured height is
 * temporarily given back to m_nAvailHeight. The methods share m_nAvailHeight, m_aPartialControls
 * and the sorted-control stack, so nested band layout is wrapped in PushSortedControls and
 * PopSortedControls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;


namespace RalvoBex.ReportMax
{
    public partial class ReportMaxWebViewer
    {
        /// <summary>
        /// Formats the report footer for row on NewPage and returns the page the layout ended on,
        /// which differs from the argument when the footer spills onto new pages. nPageHeight is
        /// the value m_nAvailHeight is reset to on each new page. Throws ReportMaxCancelException
        /// when the format or new-page event handler sets its cancel flag.
        /// </summary>
        private ReportMaxPage AddReportFooter(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight)
        {
            // Prepares the sorted-control state for this section before it is formatted; the
            // nested header and footer layout below saves and restores that state around its own
            // calls.
            InitializeSortedControls(Section);
            ReportMaxControl c;
            // Holds the controls still to be placed on the next page. m_aPartialControls is moved
            // into it so that nested band layout, which clears the shared list, cannot drop them.
            List<ReportMaxControl> c_prev_partial = new List<ReportMaxControl>();
            ReportMaxSection ReportSection = new ReportMaxSection();
            // Layout works on a copy, and the copy is what the page keeps in m_aSections, so the
            // template section is not the object being formatted.
            Section.Clone(ReportSection, true, false);
            NewPage.m_aSections.Add(ReportSection);
            ReportSection.SetData(this, row);
            // The handler receives the page and can set lCancel; cancelling aborts the whole
            // layout with an exception instead of skipping only this band.
            bool lCancel = false;
            if (Report_ReportFooter_Format != null)
            {
                Report_ReportFooter_Format(NewPage, ref lCancel);
            }
            if (lCancel)
            {
                throw new ReportMaxCancelException();
            }			
			// The reset targets the template Section, not the cloned ReportSection, and runs after
			// the clone, so the running count and sum of each template textbox start again from
			// zero.
			for(int i = 0; i < Section.m_aFields.Count; ++i)
			{
				c = Section.m_aFields[i];
				if(c.m_nType == rmReportFieldType.rmFieldText)
				{
					ReportMaxTextbox txt = (ReportMaxTextbox) c;
					txt.m_nTotalCount = 0;
					txt.m_nTotalSum = 0;
				}
			}
            // Format may itself open further pages, so NewPage is replaced by the page it returns.
            // Controls it could not finish are expected in m_aPartialControls, which the loop
            // below drains.
            NewPage = ReportSection.Format(this, row, ref NewPage);
			ReportMaxControl NewField;
			ReportMaxCheckbox NewCheckbox;
			ReportMaxImage NewImage;
			ReportMaxChart NewChart;
			ReportMaxLine NewLine;
			ReportMaxLabel NewLabel;
			ReportMaxSubReport NewSubReport;
			ReportMaxTextbox NewTextbox;
			ReportMaxShape NewShape;
			ReportMaxTable NewTable;
			ReportMaxPageBreak NewPageBreak;
			ReportMaxBarcode NewBarcode;
            // Captured once, from the page reached after the first Format. Carried subreports on
            // every later page are positioned from this value, not from each new page's own
            // margin.
            int nPageTopMargin = NewPage.m_nTopMargin;
    		// Insert any partial items on page
            for (int i = 0; i < m_aPartialControls.Count; i++)
            {
                c_prev_partial.Add(m_aPartialControls[i]);
            }
            m_aPartialControls.Clear();
            // OldSection is the section on the page being closed, so carried controls with a
            // negative begin or end offset can be taken out of it.
            ReportMaxSection OldSection;
            // Each pass closes the current page, opens one new page, places the carried controls
            // on it and collects whatever still overflows. The loop ends when a pass leaves
            // nothing in m_aPartialControls.
            while (c_prev_partial.Count > 0)
            {
                OldSection = ReportSection;
                // The page footer is looked up in the m_FilePage template on every pass; without
                // one, the page is closed with no footer.
                ReportMaxSection PageFooter = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
                if (PageFooter != null)
                {
					// The push and pop bracket the nested footer layout so that this section's
					// sorted-control state is the same after it as before.
					PushSortedControls();
                    // The footer is drawn on the page being closed; its int result is always 0 and
                    // is ignored here.
                    AddPageFooter(NewPage, PageFooter, row, nPageHeight);
					PopSortedControls();
				}
				// Starts the overflow page; m_Viewer is set before anything is cloned or formatted
				// onto it.
				NewPage = new ReportMaxPage();
				NewPage.m_Viewer = this;
                m_aPrintPages.Add(NewPage);
                // The event receives the m_FilePage template rather than the new page. The
                // template is cloned into the page only afterwards, so changes a handler makes to
                // the template appear on this page.
                if (Report_NewPage_Format != null)
                {
                    Report_NewPage_Format(m_FilePage, ref lCancel);
                }
                if (lCancel)
                {
                    throw new ReportMaxCancelException();
                }
                m_FilePage.Clone(NewPage, false);
                // Each new page starts with the full nPageHeight, whatever height was left on the
                // closed page.
                m_nAvailHeight = nPageHeight;
				PushSortedControls();
				// On this path each overflow page of the report footer gets a page header before
				// the carried controls, unlike AddPageHeader's own overflow pages.
				ReportSection = Common.LocateSection(m_FilePage, rmSectionType.rmPageHeader);
				if(ReportSection != null)
				{
					NewPage = AddPageHeader(NewPage, ReportSection, row, nPageHeight);
				}
				PopSortedControls();

                // The carried controls are added to this fresh copy of the template, which becomes
                // the footer section of the new page.
                ReportSection = new ReportMaxSection();
                Section.Clone(ReportSection, false, false);
				NewPage.m_aSections.Add(ReportSection);
                bool l_RemoveControl = false;
                for (int i = 0; i < c_prev_partial.Count; i++)
                {
                    NewField = c_prev_partial[i];
					l_RemoveControl = false;
                    // A negative begin or end offset takes the previous piece out of OldSection by
                    // reference, removing the first match only. The control is still continued on
                    // the new page by the switch below.
                    if ((NewField.m_nPartialBegin < 0) || (NewField.m_nPartialEnd < 0))
                    {
                        for (int j = 0; j < OldSection.m_aFields.Count; j++)
                        {
                            if (OldSection.m_aFields[j] == NewField)
                            {
                                OldSection.m_aFields.RemoveAt(j);
                                break;
                            }
                        }
                        l_RemoveControl = true;
                    }
                    // Each handled type gets a fresh instance of the same type cloned from the
                    // carried control. The new piece begins where the old one ended, or at 0 when
                    // the old end is negative, and its end is set to -1; for an old end of 240 the
                    // new begin is 240. Types without a case here, such as page breaks and lists,
                    // are not carried onto the new page.
                    switch (NewField.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            NewCheckbox = new ReportMaxCheckbox();
							c = NewCheckbox;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewCheckbox.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewCheckbox.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewCheckbox.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewCheckbox);
                            break;
                        case rmReportFieldType.rmFieldImage:
                            NewImage = new ReportMaxImage();
							c = NewImage;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewImage.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewImage.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewImage.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewImage);
                            break;
                        case rmReportFieldType.rmFieldChart:
                            NewChart = new ReportMaxChart();
							c = NewChart;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewChart.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewChart.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewChart.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewChart);
                            break;
                        case rmReportFieldType.rmFieldLabel:
                            NewLabel = new ReportMaxLabel();
							c = NewLabel;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewLabel.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewLabel.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewLabel.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewLabel);
                            break;
                        case rmReportFieldType.rmFieldLine:
                            NewLine = new ReportMaxLine();
							c = NewLine;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewLine.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewLine.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewLine.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewLine);
                            break;
                        case rmReportFieldType.rmFieldShape:
                            NewShape = new ReportMaxShape();
							c = NewShape;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewShape.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewShape.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewShape.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewShape);
                            break;
                        case rmReportFieldType.rmFieldTable:
                            NewTable = new ReportMaxTable();
							c = NewTable;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewTable.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewTable.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewTable.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewTable);
                            break;
                        case rmReportFieldType.rmFieldSubReport:
                            NewSubReport = new ReportMaxSubReport();
							c = NewSubReport;
                            NewField.Clone(ref c, false);
                            // Subreports are also moved vertically. With a top margin of 50 and an
                            // end offset of 300 the new top is -250, and with an end of -1 it is
                            // 51. This top is later left out of the nMinTop shift.
                            NewSubReport.m_nTop = nPageTopMargin - NewField.m_nPartialEnd;
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewSubReport.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewSubReport.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewSubReport.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewSubReport);
							break;
                        case rmReportFieldType.rmFieldText:
                            NewTextbox = new ReportMaxTextbox();
							c = NewTextbox;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewTextbox.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewTextbox.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewTextbox.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewTextbox);
                            break;
						case rmReportFieldType.rmFieldBarcode:
							NewBarcode = new ReportMaxBarcode();
							c = NewBarcode;
							NewField.Clone(ref c, false);
							if (NewField.m_nPartialEnd < 0)
							{
								NewBarcode.m_nPartialBegin = 0;
							}
							else
							{
								NewBarcode.m_nPartialBegin = NewField.m_nPartialEnd;
							}
							NewBarcode.m_nPartialEnd = -1;
							ReportSection.m_aFields.Add(NewBarcode);
							break;
                    }
                    if (l_RemoveControl)
                    {
                        NewField = null;
                    }
                }
                // Remembered so that, if buddy controls are added below, the section can be
                // formatted again from the same available height rather than from what the first
                // attempt left.
                int l_nStartHeight = m_nAvailHeight;
                c_prev_partial.Clear();
                // Ensures the shared list holds only the overflow of the Format call just below,
                // not anything left by the nested footer or header layout.
                m_aPartialControls.Clear();
                // Lays out the carried continuations on the new page. Controls that still do not
                // fit are collected in m_aPartialControls for the next pass.
                NewPage = ReportSection.Format(this, row, ref NewPage);
                // Finds the smallest top among fields other than subreports and lists, then moves
                // those fields up by it and shrinks the section height by the same amount. For
                // tops of 120 and 150 and a height of 200, the tops become 0 and 30 and the height
                // becomes 80.
                int nMinTop = Int32.MaxValue;
                for (int i = 0; i < ReportSection.m_aFields.Count; ++i)
                {
                    // A piece that starts at offset 0 is flagged as begun; this covers every
                    // continuation whose old end offset was negative.
                    if (ReportSection.m_aFields[i].m_nPartialBegin == 0)
                    {
                        ReportSection.m_aFields[i].m_bPartialBegan = true;
                    }
					if ((ReportSection.m_aFields[i].m_nType != rmReportFieldType.rmFieldSubReport) && (ReportSection.m_aFields[i].m_nType != rmReportFieldType.rmFieldList) &&(ReportSection.m_aFields[i].m_nTop < nMinTop))
                    {
                        nMinTop = ReportSection.m_aFields[i].m_nTop;
                    }
                }
                for (int i = 0; i < ReportSection.m_aFields.Count; ++i)
				{
					if ((ReportSection.m_aFields[i].m_nType != rmReportFieldType.rmFieldSubReport) && (ReportSection.m_aFields[i].m_nType != rmReportFieldType.rmFieldList))
					{
						ReportSection.m_aFields[i].m_nTop = ReportSection.m_aFields[i].m_nTop -	nMinTop;
	                }
                }
                // When no field qualifies, nMinTop stays Int32.MaxValue. In that case the loop
                // above moved nothing, and the height is left alone instead of having MaxValue
                // subtracted.
                if (nMinTop != Int32.MaxValue)
                {
                    ReportSection.m_nHeight -= nMinTop;
                }
				// A report-footer template control whose Buddy equals the Name of a field that
				// finished on this page is cloned into the section as well.
				ReportMaxSection ReportFooter = Common.LocateSection(m_FilePage, rmSectionType.rmReportFooter);
				bool lFooterAdded = false;
				// The count is fixed before the loop because buddy clones are appended to the same
				// list, so the added buddies are not themselves scanned.
				int nFieldCount = ReportSection.m_aFields.Count;
				for(int i = 0; i < nFieldCount; i++)
				{
					NewField = ReportSection.m_aFields[i];
					// Names are compared with ordinal string equality. A finished field that
					// matches several footer controls gets a clone of each one.
					if(NewField.m_bPartialFinished)
					{
						string s = NewField.Name;
						for(int j = 0; j < ReportFooter.m_aFields.Count; j++)
						{
							ReportMaxControl FooterControl = ReportFooter.m_aFields[j];
							string s2 = FooterControl.Buddy;
							if(s2 == s)
							{
								// Unlike the carry-over switch, this switch also handles page
								// breaks, and its clones pass true as the second argument.
								switch(FooterControl.m_nType)
								{
									case rmReportFieldType.rmFieldCheckbox:
									  NewCheckbox = new ReportMaxCheckbox();
									  c = NewCheckbox; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewCheckbox);
									  break;
									case rmReportFieldType.rmFieldImage:
									  NewImage = new ReportMaxImage();
									  c = NewImage; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewImage);
									  break;
									case rmReportFieldType.rmFieldChart:
									  NewChart = new ReportMaxChart();
									  c = NewChart; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewChart);
									  break;
									case rmReportFieldType.rmFieldLabel:
									  NewLabel = new ReportMaxLabel();
									  c = NewLabel; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewLabel);
									  break;
									case rmReportFieldType.rmFieldPageBreak:
									  NewPageBreak = new ReportMaxPageBreak();
									  c = NewPageBreak; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewPageBreak);
									  break;
									case rmReportFieldType.rmFieldSubReport:
									  NewSubReport = new ReportMaxSubReport();
									  c = NewSubReport; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewSubReport);
									  break;
									case rmReportFieldType.rmFieldText:
									  NewTextbox = new ReportMaxTextbox();
									  c = NewTextbox; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewTextbox);
									  break;
									case rmReportFieldType.rmFieldBarcode:
									  NewBarcode = new ReportMaxBarcode();
									  c = NewBarcode; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewBarcode);
									  break;
									case rmReportFieldType.rmFieldShape:
									  NewShape = new ReportMaxShape();
									  c = NewShape; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewShape);
									  break;
									case rmReportFieldType.rmFieldTable:
									  NewTable = new ReportMaxTable();
									  c = NewTable; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewTable);
									  break;
									case rmReportFieldType.rmFieldLine:
									  NewLine = new ReportMaxLine();
									  c = NewLine; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewLine);
									  break;
								}
								lFooterAdded = true;
							}
						}
					}
				}
				// Buddies change the section's content, so it is formatted again from the height
				// recorded before the first attempt. Both partial lists are emptied first, so the
				// earlier attempt's overflow is discarded.
				if(lFooterAdded)
				{
					m_nAvailHeight = l_nStartHeight;
	                c_prev_partial.Clear();
		            m_aPartialControls.Clear();
			        NewPage = ReportSection.Format(this, row, ref NewPage);
				}
				// Transfer controls that are still partial again...
				c_prev_partial.Clear();
				// The overflow of the last Format becomes the carry list for the next pass; an
				// empty list ends the while loop.
				for (int i = 0; i < m_aPartialControls.Count; i++)
				{
					c_prev_partial.Add(m_aPartialControls[i]);
				}
				m_aPartialControls.Clear();
            }
            // Returns the page the layout ended on: the last overflow page, or the page from the
            // first Format when nothing overflowed.
            return NewPage;
        }

        /// <summary>
        /// Formats the page-footer band Section onto NewPage. The height of the m_FilePage page
        /// footer is added to m_nAvailHeight before formatting and taken back afterwards, so the
        /// footer is formatted with that extra height available. It always returns 0, and the page
        /// that Format returns is not passed back to the caller.
        /// </summary>
        private int AddPageFooter(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight)
        {
            // The height measured is always that of the page footer in m_FilePage, whichever
            // section is passed; in this file's calls the two are the same section.
            ReportMaxSection PageFooter = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
            int nHeight = 0;
            if (PageFooter != null)
            {
                nHeight = MeasurePageFooter(m_FilePage, PageFooter, row, nPageHeight);
            }
            // nPageHeight is a value parameter, so changes to it stay inside this method; only the
            // m_nAvailHeight change is seen elsewhere. For example, 40 available plus a footer 60
            // high gives 100 during formatting.
            nPageHeight = nPageHeight + nHeight;
            m_nAvailHeight = m_nAvailHeight + nHeight;

            ReportMaxSection ReportSection = new ReportMaxSection();
            Section.Clone(ReportSection, true, false);
            NewPage.m_aSections.Add(ReportSection);
            ReportSection.SetData(this, row);
            bool lCancel = false;
            if (Report_PageFooter_Format != null)
            {
                Report_PageFooter_Format(NewPage, ref lCancel);
            }
            if (lCancel)
            {
                throw new ReportMaxCancelException();
            }
			
			// As in AddReportFooter, the running totals of the template textboxes are zeroed after
			// the copy is made.
			ReportMaxControl c;
			for(int i = 0; i < Section.m_aFields.Count; ++i)
			{
				c = Section.m_aFields[i];
				if(c.m_nType == rmReportFieldType.rmFieldText)
				{
					ReportMaxTextbox txt = (ReportMaxTextbox) c;
					txt.m_nTotalCount = 0;
					txt.m_nTotalSum = 0;
				}
			}

            NewPage = ReportSection.Format(this, row, ref NewPage);
            // Any overflow of the footer is dropped instead of being carried to another page. This
            // does not lose the callers' carried controls, because they have already been moved
            // into local lists.
            m_aPartialControls.Clear();

            // Takes back the height added before formatting, so only the change made by Format
            // itself remains in m_nAvailHeight.
            nPageHeight -= nHeight;
            m_nAvailHeight -= nHeight;
            return 0;
        }

        /// <summary>
        /// Formats the page-header band for row onto NewPage and returns the page the layout ended
        /// on. Overflow handling mirrors AddReportFooter, with these differences: the page footer
        /// is formatted inline rather than through AddPageFooter, overflow pages get no page
        /// header, running totals are not reset, and buddy controls come from the page header.
        /// </summary>
        private ReportMaxPage AddPageHeader(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight)
        {
			// Resets the sorted-control state for the header section; both callers in this file
			// bracket this method with PushSortedControls and PopSortedControls to keep their own
			// state.
			InitializeSortedControls(Section);
			ReportMaxControl c;
            List<ReportMaxControl> c_prev_partial = new List<ReportMaxControl>();
            ReportMaxSection ReportSection = new ReportMaxSection();
            Section.Clone(ReportSection, true, false);
            NewPage.m_aSections.Add(ReportSection);
            ReportSection.SetData(this, row);
            bool lCancel = false;
            // The page-header event receives NewPage and can abort the whole layout by setting
            // lCancel.
            if (Report_PageHeader_Format != null)
            {
                Report_PageHeader_Format(NewPage, ref lCancel);
            }
            if (lCancel)
            {
                throw new ReportMaxCancelException();
            }
            NewPage = ReportSection.Format(this, row, ref NewPage);
    		ReportMaxControl NewField;
			ReportMaxCheckbox NewCheckbox;
			ReportMaxImage NewImage;
			ReportMaxChart NewChart;
			ReportMaxLine NewLine;
			ReportMaxLabel NewLabel;
			ReportMaxSubReport NewSubReport;
			ReportMaxTextbox NewTextbox;
			ReportMaxShape NewShape;
			ReportMaxTable NewTable;
			ReportMaxPageBreak NewPageBreak;
			ReportMaxBarcode NewBarcode;
            ReportMaxSection OldSection;
            // Captured after the header's first Format, as in AddReportFooter, and used to
            // position carried subreports on every overflow page.
            int nPageTopMargin = NewPage.m_nTopMargin;

    		// Insert any partial items on page
            for (int i = 0; i < m_aPartialControls.Count; i++)
            {
                c_prev_partial.Add(m_aPartialControls[i]);
            }
            m_aPartialControls.Clear();
            // Each pass closes the current page with the page footer, opens a new page and places
            // the carried header controls at its top.
            while (c_prev_partial.Count > 0)
            {
                OldSection = ReportSection;
                ReportMaxSection PageFooter = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
                if (PageFooter != null)
    			{
					PushSortedControls();
    				// Skip a page header. We don't want it on the overflow page.
                    // The footer's reserved height is given back before it is laid out, as AddPageFooter does.
                    m_nAvailHeight += MeasurePageFooter(m_FilePage, PageFooter, row, nPageHeight);
                    // The footer copy is formatted directly, without the page-footer event, the
                    // textbox total reset or the clearing of m_aPartialControls. Its overflow is
                    // discarded when that list is cleared before the carried controls are
                    // formatted. The added footer height is never subtracted, because
                    // m_nAvailHeight is reset for the new page just below.
                    ReportSection = new ReportMaxSection();
                    PageFooter.Clone(ReportSection, true, false);
                    NewPage.m_aSections.Add(ReportSection);
                    NewPage = ReportSection.Format(this, row, ref NewPage);
					PopSortedControls();
				}
				// The new page follows the same sequence as in AddReportFooter: it is appended to
				// m_aPrintPages, the new-page event is raised on the template, and then the
				// template is cloned into the page.
				NewPage = new ReportMaxPage();
				NewPage.m_Viewer = this;
                m_aPrintPages.Add(NewPage);
                if (Report_NewPage_Format != null)
                {
                    Report_NewPage_Format(m_FilePage, ref lCancel);
                }
                if (lCancel)
                {
                    throw new ReportMaxCancelException();
                }
                m_FilePage.Clone(NewPage, false);
                // The available height starts at the full nPageHeight, and the carried controls go
                // straight onto the page.
                m_nAvailHeight = nPageHeight;
                ReportSection = new ReportMaxSection();
                Section.Clone(ReportSection, false, false);
				NewPage.m_aSections.Add(ReportSection);
                bool l_RemoveControl = false;
                for (int i = 0; i < c_prev_partial.Count; i++)
                {
                    NewField = c_prev_partial[i];
					l_RemoveControl = false;
                    // Uses the same carry rule as AddReportFooter. Negative offsets take the
                    // previous piece out of OldSection by reference, and each handled type
                    // continues from the old end offset, or from 0 when that is negative, with its
                    // end reset to -1.
                    if ((NewField.m_nPartialBegin < 0) || (NewField.m_nPartialEnd < 0))
                    {
                        for (int j = 0; j < OldSection.m_aFields.Count; j++)
                        {
                            if (OldSection.m_aFields[j] == NewField)
                            {
                                OldSection.m_aFields.RemoveAt(j);
                                break;
                            }
                        }
                        l_RemoveControl = true;
                    }
                    switch (NewField.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            NewCheckbox = new ReportMaxCheckbox();
							c = NewCheckbox;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewCheckbox.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewCheckbox.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewCheckbox.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewCheckbox);
                            break;
                        case rmReportFieldType.rmFieldImage:
                            NewImage = new ReportMaxImage();
							c = NewImage;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewImage.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewImage.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewImage.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewImage);
                            break;
                        case rmReportFieldType.rmFieldChart:
                            NewChart = new ReportMaxChart();
							c = NewChart;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewChart.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewChart.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewChart.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewChart);
                            break;
                        case rmReportFieldType.rmFieldLabel:
                            NewLabel = new ReportMaxLabel();
							c = NewLabel;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewLabel.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewLabel.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewLabel.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewLabel);
                            break;
                        case rmReportFieldType.rmFieldLine:
                            NewLine = new ReportMaxLine();
							c = NewLine;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewLine.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewLine.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewLine.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewLine);
                            break;
                        case rmReportFieldType.rmFieldShape:
                            NewShape = new ReportMaxShape();
							c = NewShape;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewShape.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewShape.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewShape.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewShape);
                            break;
                        case rmReportFieldType.rmFieldTable:
                            NewTable = new ReportMaxTable();
							c = NewTable;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewTable.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewTable.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewTable.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewTable);
                            break;
                        case rmReportFieldType.rmFieldSubReport:
                            NewSubReport = new ReportMaxSubReport();
							c = NewSubReport;
                            NewField.Clone(ref c, false);
                            // A carried subreport is positioned at nPageTopMargin minus its end
                            // offset and is then left out of the nMinTop shift.
                            NewSubReport.m_nTop = nPageTopMargin - NewField.m_nPartialEnd;
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewSubReport.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewSubReport.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewSubReport.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewSubReport);
	                      break;
                        case rmReportFieldType.rmFieldText:
                            NewTextbox = new ReportMaxTextbox();
							c = NewTextbox;
                            NewField.Clone(ref c, false);
                            if (NewField.m_nPartialEnd < 0)
                            {
                                NewTextbox.m_nPartialBegin = 0;
                            }
                            else
                            {
                                NewTextbox.m_nPartialBegin = NewField.m_nPartialEnd;
                            }
                            NewTextbox.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(NewTextbox);
                            break;
						case rmReportFieldType.rmFieldBarcode:
							NewBarcode = new ReportMaxBarcode();
							c = NewBarcode;
							NewField.Clone(ref c, false);
							if (NewField.m_nPartialEnd < 0)
							{
								NewBarcode.m_nPartialBegin = 0;
							}
							else
							{
								NewBarcode.m_nPartialBegin = NewField.m_nPartialEnd;
							}
							NewBarcode.m_nPartialEnd = -1;
							ReportSection.m_aFields.Add(NewBarcode);
							break;
                    }
                    if (l_RemoveControl)
                    {
                        NewField = null;
                    }
                }
                // Kept so that a re-format after adding buddy controls restarts from the same
                // available height.
                int l_nStartHeight = m_nAvailHeight;
                c_prev_partial.Clear();
                m_aPartialControls.Clear();
                NewPage = ReportSection.Format(this, row, ref NewPage);
                // Non-subreport, non-list fields are moved up so the topmost one starts at 0, and
                // the section height shrinks by the same amount. Without such fields nMinTop stays
                // Int32.MaxValue and nothing moves.
                int nMinTop = Int32.MaxValue;
                for (int i = 0; i < ReportSection.m_aFields.Count; ++i)
                {
                    if (ReportSection.m_aFields[i].m_nPartialBegin == 0)
                    {
                        ReportSection.m_aFields[i].m_bPartialBegan = true;
                    }
					if ((ReportSection.m_aFields[i].m_nType != rmReportFieldType.rmFieldSubReport) && (ReportSection.m_aFields[i].m_nType != rmReportFieldType.rmFieldList) &&(ReportSection.m_aFields[i].m_nTop < nMinTop))
                    {
                        nMinTop = ReportSection.m_aFields[i].m_nTop;
                    }
                }
                for (int i = 0; i < ReportSection.m_aFields.Count; ++i)
				{
					if ((ReportSection.m_aFields[i].m_nType != rmReportFieldType.rmFieldSubReport) && (ReportSection.m_aFields[i].m_nType != rmReportFieldType.rmFieldList))
					{
						ReportSection.m_aFields[i].m_nTop = ReportSection.m_aFields[i].m_nTop -	nMinTop;
	                }
                }
                if (nMinTop != Int32.MaxValue)
                {
                    ReportSection.m_nHeight -= nMinTop;
                }
				// Buddy controls come from the page-header template. PageHeader is read only for
				// fields that finished on this page, and a field whose Name matches no Buddy adds
				// nothing.
				ReportMaxSection PageHeader = Common.LocateSection(m_FilePage, rmSectionType.rmPageHeader);
				bool lHeaderAdded = false;
				int nFieldCount = ReportSection.m_aFields.Count;
				for(int i = 0; i < nFieldCount; i++)
				{
					NewField = ReportSection.m_aFields[i];
					if(NewField.m_bPartialFinished)
					{
						string s = NewField.Name;
						for(int j = 0; j < PageHeader.m_aFields.Count; j++)
						{
							ReportMaxControl HeaderControl = PageHeader.m_aFields[j];
							string s2 = HeaderControl.Buddy;
							if(s2 == s)
							{
								switch(HeaderControl.m_nType)
								{
									case rmReportFieldType.rmFieldCheckbox:
									  NewCheckbox = new ReportMaxCheckbox();
									  c = NewCheckbox; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewCheckbox);
									  break;
									case rmReportFieldType.rmFieldImage:
									  NewImage = new ReportMaxImage();
									  c = NewImage; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewImage);
									  break;
									case rmReportFieldType.rmFieldChart:
									  NewChart = new ReportMaxChart();
									  c = NewChart; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewChart);
									  break;
									case rmReportFieldType.rmFieldLabel:
									  NewLabel = new ReportMaxLabel();
									  c = NewLabel; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewLabel);
									  break;
									case rmReportFieldType.rmFieldPageBreak:
									  NewPageBreak = new ReportMaxPageBreak();
									  c = NewPageBreak; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewPageBreak);
									  break;
									case rmReportFieldType.rmFieldSubReport:
									  NewSubReport = new ReportMaxSubReport();
									  c = NewSubReport; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewSubReport);
									  break;
									case rmReportFieldType.rmFieldText:
									  NewTextbox = new ReportMaxTextbox();
									  c = NewTextbox; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewTextbox);
									  break;
									case rmReportFieldType.rmFieldBarcode:
									  NewBarcode = new ReportMaxBarcode();
									  c = NewBarcode; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewBarcode);
									  break;
									case rmReportFieldType.rmFieldShape:
									  NewShape = new ReportMaxShape();
									  c = NewShape; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewShape);
									  break;
									case rmReportFieldType.rmFieldTable:
									  NewTable = new ReportMaxTable();
									  c = NewTable; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewTable);
									  break;
									case rmReportFieldType.rmFieldLine:
									  NewLine = new ReportMaxLine();
									  c = NewLine; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(NewLine);
									  break;
								}
								lHeaderAdded = true;
							}
						}
					}
				}
				// Formats again with the added buddy controls, starting from the height saved
				// before the first attempt and with the earlier overflow cleared.
				if(lHeaderAdded)
				{
					m_nAvailHeight = l_nStartHeight;
	                c_prev_partial.Clear();
		            m_aPartialControls.Clear();
			        NewPage = ReportSection.Format(this, row, ref NewPage);
				}
				// Transfer controls that are still partial again...
				c_prev_partial.Clear();
				// Overflow from the last Format is carried to the next pass; the loop stops once a
				// pass leaves none.
				for (int i = 0; i < m_aPartialControls.Count; i++)
				{
					c_prev_partial.Add(m_aPartialControls[i]);
				}
				m_aPartialControls.Clear();
            }
			c_prev_partial.Clear();
            c_prev_partial = null;
            // Returns the last overflow page created, or the page from the first Format when
            // nothing overflowed.
            return NewPage;
        }
    }
}
