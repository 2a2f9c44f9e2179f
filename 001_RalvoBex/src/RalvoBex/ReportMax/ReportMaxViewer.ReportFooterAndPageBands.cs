using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using WSrmGroups = System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.SortedDictionary<double, System.Data.DataRow[]>>;

namespace RalvoBex.ReportMax
{
    public partial class ReportMaxViewer : UserControl
    {
        private ReportMaxPage AddReportFooter(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight)
        {
            InitializeSortedControls(Section);
            ReportMaxControl c;
            List<ReportMaxControl> c_prev_partial = new List<ReportMaxControl>();
            ReportMaxSection ReportSection = new ReportMaxSection();
            Section.Clone(ReportSection, true, false);
            NewPage.m_aSections.Add(ReportSection);
            ReportSection.SetData(this, row);
            bool lCancel = false;
            if (ReportReportFooterFormat != null)
            {
                ReportReportFooterFormat(NewPage, ref lCancel);
            }
            if (lCancel)
            {
                throw new ReportMaxCancelException();
            }			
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
			ReportMaxControl c1;
			ReportMaxCheckbox c2;
			ReportMaxImage c3;
			ReportMaxChart c4;
			ReportMaxLine c5;
			ReportMaxLabel c6;
			ReportMaxSubReport c7;
			ReportMaxTextbox c8;
			ReportMaxShape c9;
			ReportMaxTable c10;
			ReportMaxPageBreak c11;
			ReportMaxBarcode c12;
            int nPageTopMargin = NewPage.m_nTopMargin;
    		// Insert any partial items on page
            for (int i = 0; i < m_aPartialControls.Count; i++)
            {
                c_prev_partial.Add(m_aPartialControls[i]);
            }
            m_aPartialControls.Clear();
            ReportMaxSection OldSection;
            while (c_prev_partial.Count > 0)
            {
                OldSection = ReportSection;
                ReportMaxSection PageFooter = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
                if (PageFooter != null)
                {
					PushSortedControls();
                    AddPageFooter(NewPage, PageFooter, row, nPageHeight);
					PopSortedControls();
				}
				NewPage = new ReportMaxPage();
				NewPage.m_Viewer = this;
                m_aPrintPages.Add(NewPage);
                if (ReportNewPageFormat != null)
                {
                    ReportNewPageFormat(m_FilePage, ref lCancel);
                }
                if (lCancel)
                {
                    throw new ReportMaxCancelException();
                }
                m_FilePage.Clone(NewPage, false);
                m_nAvailHeight = nPageHeight;
				PushSortedControls();
				ReportSection = Common.LocateSection(m_FilePage, rmSectionType.rmPageHeader);
				if(ReportSection != null)
				{
					NewPage = AddPageHeader(NewPage, ReportSection, row, nPageHeight);
				}
				PopSortedControls();

                ReportSection = new ReportMaxSection();
                Section.Clone(ReportSection, false, false);
				NewPage.m_aSections.Add(ReportSection);
                bool l_RemoveControl = false;
                for (int i = 0; i < c_prev_partial.Count; i++)
                {
                    c1 = c_prev_partial[i];
					l_RemoveControl = false;
                    if ((c1.m_nPartialBegin < 0) || (c1.m_nPartialEnd < 0))
                    {
                        for (int j = 0; j < OldSection.m_aFields.Count; j++)
                        {
                            if (OldSection.m_aFields[j] == c1)
                            {
                                OldSection.m_aFields.RemoveAt(j);
                                break;
                            }
                        }
                        l_RemoveControl = true;
                    }
                    switch (c1.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            c2 = new ReportMaxCheckbox();
							c = c2;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c2.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c2.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c2.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c2);
                            break;
                        case rmReportFieldType.rmFieldImage:
                            c3 = new ReportMaxImage();
							c = c3;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c3.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c3.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c3.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c3);
                            break;
                        case rmReportFieldType.rmFieldChart:
                            c4 = new ReportMaxChart();
							c = c4;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c4.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c4.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c4.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c4);
                            break;
                        case rmReportFieldType.rmFieldLabel:
                            c6 = new ReportMaxLabel();
							c = c6;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c6.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c6.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c6.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c6);
                            break;
                        case rmReportFieldType.rmFieldLine:
                            c5 = new ReportMaxLine();
							c = c5;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c5.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c5.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c5.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c5);
                            break;
                        case rmReportFieldType.rmFieldShape:
                            c9 = new ReportMaxShape();
							c = c9;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c9.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c9.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c9.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c9);
                            break;
                        case rmReportFieldType.rmFieldTable:
                            c10 = new ReportMaxTable();
							c = c10;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c10.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c10.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c10.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c10);
                            break;
                        case rmReportFieldType.rmFieldSubReport:
                            c7 = new ReportMaxSubReport();
							c = c7;
                            c1.Clone(ref c, false);
                            c7.m_nTop = nPageTopMargin - c1.m_nPartialEnd;
                            if (c1.m_nPartialEnd < 0)
                            {
                                c7.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c7.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c7.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c7);
							break;
                        case rmReportFieldType.rmFieldText:
                            c8 = new ReportMaxTextbox();
							c = c8;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c8.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c8.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c8.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c8);
                            break;
						case rmReportFieldType.rmFieldBarcode:
							c12 = new ReportMaxBarcode();
							c = c12;
							c1.Clone(ref c, false);
							if (c1.m_nPartialEnd < 0)
							{
								c12.m_nPartialBegin = 0;
							}
							else
							{
								c12.m_nPartialBegin = c1.m_nPartialEnd;
							}
							c12.m_nPartialEnd = -1;
							ReportSection.m_aFields.Add(c12);
							break;
                    }
                    if (l_RemoveControl)
                    {
                        c1 = null;
                    }
                }
                int l_nStartHeight = m_nAvailHeight;
                c_prev_partial.Clear();
                m_aPartialControls.Clear();
                NewPage = ReportSection.Format(this, row, ref NewPage);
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
				ReportMaxSection ReportFooter = Common.LocateSection(m_FilePage, rmSectionType.rmReportFooter);
				bool lHeaderAdded = false;
				int nFieldCount = ReportSection.m_aFields.Count;
				for(int i = 0; i < nFieldCount; i++)
				{
					c1 = ReportSection.m_aFields[i];
					if(c1.m_bPartialFinished)
					{
						string s = c1.Name;
						for(int j = 0; j < ReportFooter.m_aFields.Count; j++)
						{
							ReportMaxControl FooterControl = ReportFooter.m_aFields[j];
							string s2 = FooterControl.Buddy;
							if(s2 == s)
							{
								switch(FooterControl.m_nType)
								{
									case rmReportFieldType.rmFieldCheckbox:
									  c2 = new ReportMaxCheckbox();
									  c = c2; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c2);
									  break;
									case rmReportFieldType.rmFieldImage:
									  c3 = new ReportMaxImage();
									  c = c3; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c3);
									  break;
									case rmReportFieldType.rmFieldChart:
									  c4 = new ReportMaxChart();
									  c = c4; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c4);
									  break;
									case rmReportFieldType.rmFieldLabel:
									  c6 = new ReportMaxLabel();
									  c = c6; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c6);
									  break;
									case rmReportFieldType.rmFieldPageBreak:
									  c11 = new ReportMaxPageBreak();
									  c = c11; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c11);
									  break;
									case rmReportFieldType.rmFieldSubReport:
									  c7 = new ReportMaxSubReport();
									  c = c7; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c7);
									  break;
									case rmReportFieldType.rmFieldText:
									  c8 = new ReportMaxTextbox();
									  c = c8; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c8);
									  break;
									case rmReportFieldType.rmFieldBarcode:
									  c12 = new ReportMaxBarcode();
									  c = c12; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c12);
									  break;
									case rmReportFieldType.rmFieldShape:
									  c9 = new ReportMaxShape();
									  c = c9; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c9);
									  break;
									case rmReportFieldType.rmFieldTable:
									  c10 = new ReportMaxTable();
									  c = c10; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c10);
									  break;
									case rmReportFieldType.rmFieldLine:
									  c5 = new ReportMaxLine();
									  c = c5; 
									  FooterControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c5);
									  break;
								}
								lHeaderAdded = true;
							}
						}
					}
				}
				if(lHeaderAdded)
				{
					m_nAvailHeight = l_nStartHeight;
	                c_prev_partial.Clear();
		            m_aPartialControls.Clear();
			        NewPage = ReportSection.Format(this, row, ref NewPage);
				}
				// Transfer controls that are still partial again...
				c_prev_partial.Clear();
				for (int i = 0; i < m_aPartialControls.Count; i++)
				{
					c_prev_partial.Add(m_aPartialControls[i]);
				}
				m_aPartialControls.Clear();
            }
            return NewPage;
        }

        private int AddPageFooter(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight)
        {
            ReportMaxSection PageFooter = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
            int nHeight = 0;
            if (PageFooter != null)
            {
                nHeight = MeasurePageFooter(m_FilePage, PageFooter, row, nPageHeight);
            }
            nPageHeight = nPageHeight + nHeight;
            m_nAvailHeight = m_nAvailHeight + nHeight;

            ReportMaxSection ReportSection = new ReportMaxSection();
            Section.Clone(ReportSection, true, false);
            NewPage.m_aSections.Add(ReportSection);
            ReportSection.SetData(this, row);
            bool lCancel = false;
            if (ReportPageFooterFormat != null)
            {
                ReportPageFooterFormat(NewPage, ref lCancel);
            }
            if (lCancel)
            {
                throw new ReportMaxCancelException();
            }
			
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
            m_aPartialControls.Clear();

            nPageHeight -= nHeight;
            m_nAvailHeight -= nHeight;
            return 0;
        }

        private ReportMaxPage AddPageHeader(ReportMaxPage NewPage, ReportMaxSection Section, DataRow row, int nPageHeight)
        {
			InitializeSortedControls(Section);
			ReportMaxControl c;
            List<ReportMaxControl> c_prev_partial = new List<ReportMaxControl>();
            ReportMaxSection ReportSection = new ReportMaxSection();
            Section.Clone(ReportSection, true, false);
            NewPage.m_aSections.Add(ReportSection);
            ReportSection.SetData(this, row);
            bool lCancel = false;
            if (ReportPageHeaderFormat != null)
            {
                ReportPageHeaderFormat(NewPage, ref lCancel);
            }
            if (lCancel)
            {
                throw new ReportMaxCancelException();
            }
            NewPage = ReportSection.Format(this, row, ref NewPage);
    		ReportMaxControl c1;
			ReportMaxCheckbox c2;
			ReportMaxImage c3;
			ReportMaxChart c4;
			ReportMaxLine c5;
			ReportMaxLabel c6;
			ReportMaxSubReport c7;
			ReportMaxTextbox c8;
			ReportMaxShape c9;
			ReportMaxTable c10;
			ReportMaxPageBreak c11;
			ReportMaxBarcode c12;
            ReportMaxSection OldSection;
            int nPageTopMargin = NewPage.m_nTopMargin;

    		// Insert any partial items on page
            for (int i = 0; i < m_aPartialControls.Count; i++)
            {
                c_prev_partial.Add(m_aPartialControls[i]);
            }
            m_aPartialControls.Clear();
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
                    ReportSection = new ReportMaxSection();
                    PageFooter.Clone(ReportSection, true, false);
                    NewPage.m_aSections.Add(ReportSection);
                    NewPage = ReportSection.Format(this, row, ref NewPage);
					PopSortedControls();
				}
				NewPage = new ReportMaxPage();
				NewPage.m_Viewer = this;
                m_aPrintPages.Add(NewPage);
                if (ReportNewPageFormat != null)
                {
                    ReportNewPageFormat(m_FilePage, ref lCancel);
                }
                if (lCancel)
                {
                    throw new ReportMaxCancelException();
                }
                m_FilePage.Clone(NewPage, false);
                m_nAvailHeight = nPageHeight;
                ReportSection = new ReportMaxSection();
                Section.Clone(ReportSection, false, false);
				NewPage.m_aSections.Add(ReportSection);
                bool l_RemoveControl = false;
                for (int i = 0; i < c_prev_partial.Count; i++)
                {
                    c1 = c_prev_partial[i];
					l_RemoveControl = false;
                    if ((c1.m_nPartialBegin < 0) || (c1.m_nPartialEnd < 0))
                    {
                        for (int j = 0; j < OldSection.m_aFields.Count; j++)
                        {
                            if (OldSection.m_aFields[j] == c1)
                            {
                                OldSection.m_aFields.RemoveAt(j);
                                break;
                            }
                        }
                        l_RemoveControl = true;
                    }
                    switch (c1.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            c2 = new ReportMaxCheckbox();
							c = c2;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c2.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c2.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c2.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c2);
                            break;
                        case rmReportFieldType.rmFieldImage:
                            c3 = new ReportMaxImage();
							c = c3;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c3.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c3.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c3.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c3);
                            break;
                        case rmReportFieldType.rmFieldChart:
                            c4 = new ReportMaxChart();
							c = c4;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c4.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c4.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c4.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c4);
                            break;
                        case rmReportFieldType.rmFieldLabel:
                            c6 = new ReportMaxLabel();
							c = c6;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c6.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c6.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c6.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c6);
                            break;
                        case rmReportFieldType.rmFieldLine:
                            c5 = new ReportMaxLine();
							c = c5;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c5.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c5.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c5.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c5);
                            break;
                        case rmReportFieldType.rmFieldShape:
                            c9 = new ReportMaxShape();
							c = c9;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c9.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c9.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c9.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c9);
                            break;
                        case rmReportFieldType.rmFieldTable:
                            c10 = new ReportMaxTable();
							c = c10;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c10.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c10.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c10.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c10);
                            break;
                        case rmReportFieldType.rmFieldSubReport:
                            c7 = new ReportMaxSubReport();
							c = c7;
                            c1.Clone(ref c, false);
                            c7.m_nTop = nPageTopMargin - c1.m_nPartialEnd;
                            if (c1.m_nPartialEnd < 0)
                            {
                                c7.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c7.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c7.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c7);
	                      break;
                        case rmReportFieldType.rmFieldText:
                            c8 = new ReportMaxTextbox();
							c = c8;
                            c1.Clone(ref c, false);
                            if (c1.m_nPartialEnd < 0)
                            {
                                c8.m_nPartialBegin = 0;
                            }
                            else
                            {
                                c8.m_nPartialBegin = c1.m_nPartialEnd;
                            }
                            c8.m_nPartialEnd = -1;
                            ReportSection.m_aFields.Add(c8);
                            break;
						case rmReportFieldType.rmFieldBarcode:
							c12 = new ReportMaxBarcode();
							c = c12;
							c1.Clone(ref c, false);
							if (c1.m_nPartialEnd < 0)
							{
								c12.m_nPartialBegin = 0;
							}
							else
							{
								c12.m_nPartialBegin = c1.m_nPartialEnd;
							}
							c12.m_nPartialEnd = -1;
							ReportSection.m_aFields.Add(c12);
							break;
                    }
                    if (l_RemoveControl)
                    {
                        c1 = null;
                    }
                }
                int l_nStartHeight = m_nAvailHeight;
                c_prev_partial.Clear();
                m_aPartialControls.Clear();
                NewPage = ReportSection.Format(this, row, ref NewPage);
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
				ReportMaxSection PageHeader = Common.LocateSection(m_FilePage, rmSectionType.rmPageHeader);
				bool lHeaderAdded = false;
				int nFieldCount = ReportSection.m_aFields.Count;
				for(int i = 0; i < nFieldCount; i++)
				{
					c1 = ReportSection.m_aFields[i];
					if(c1.m_bPartialFinished)
					{
						string s = c1.Name;
						for(int j = 0; j < PageHeader.m_aFields.Count; j++)
						{
							ReportMaxControl HeaderControl = PageHeader.m_aFields[j];
							string s2 = HeaderControl.Buddy;
							if(s2 == s)
							{
								switch(HeaderControl.m_nType)
								{
									case rmReportFieldType.rmFieldCheckbox:
									  c2 = new ReportMaxCheckbox();
									  c = c2; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c2);
									  break;
									case rmReportFieldType.rmFieldImage:
									  c3 = new ReportMaxImage();
									  c = c3; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c3);
									  break;
									case rmReportFieldType.rmFieldChart:
									  c4 = new ReportMaxChart();
									  c = c4; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c4);
									  break;
									case rmReportFieldType.rmFieldLabel:
									  c6 = new ReportMaxLabel();
									  c = c6; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c6);
									  break;
									case rmReportFieldType.rmFieldPageBreak:
									  c11 = new ReportMaxPageBreak();
									  c = c11; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c11);
									  break;
									case rmReportFieldType.rmFieldSubReport:
									  c7 = new ReportMaxSubReport();
									  c = c7; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c7);
									  break;
									case rmReportFieldType.rmFieldText:
									  c8 = new ReportMaxTextbox();
									  c = c8; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c8);
									  break;
									case rmReportFieldType.rmFieldBarcode:
									  c12 = new ReportMaxBarcode();
									  c = c12; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c12);
									  break;
									case rmReportFieldType.rmFieldShape:
									  c9 = new ReportMaxShape();
									  c = c9; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c9);
									  break;
									case rmReportFieldType.rmFieldTable:
									  c10 = new ReportMaxTable();
									  c = c10; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c10);
									  break;
									case rmReportFieldType.rmFieldLine:
									  c5 = new ReportMaxLine();
									  c = c5; 
									  HeaderControl.Clone(ref c, true);
									  ReportSection.m_aFields.Add(c5);
									  break;
								}
								lHeaderAdded = true;
							}
						}
					}
				}
				if(lHeaderAdded)
				{
					m_nAvailHeight = l_nStartHeight;
	                c_prev_partial.Clear();
		            m_aPartialControls.Clear();
			        NewPage = ReportSection.Format(this, row, ref NewPage);
				}
				// Transfer controls that are still partial again...
				c_prev_partial.Clear();
				for (int i = 0; i < m_aPartialControls.Count; i++)
				{
					c_prev_partial.Add(m_aPartialControls[i]);
				}
				m_aPartialControls.Clear();
            }
			c_prev_partial.Clear();
            c_prev_partial = null;
            return NewPage;
        }
    }
}
