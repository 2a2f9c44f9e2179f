/*
 * Base for report controls, holding each control's position, size and page-splitting state.
 * FormatControl lays a control onto the current page against the viewer's remaining height. When
 * the control does not fit, it records which slice is shown and queues the control in the viewer's
 * partial list. Clone copies layout and split state into an existing instance, and the point
 * conversions forward to the owning page, so m_Page must be set before they are used. The virtual
 * members with empty bodies do nothing at this level.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace RalvoBex.ReportMax
{
    public class       ReportMaxControl
    {
        protected const int         MAX_BORDER_WIDTH = 10;
        public ReportMaxPage        m_Page;
        public ReportMaxSection     m_Section;
        public rmReportFieldType    m_nType;
        public int                  m_nLeft;
        public int                  m_nTop;
        public int                  m_nWidth;
        public int                  m_nHeight;
        public int                  m_nOriginalHeight;
        public Int16                m_nBorderWidth;
        public int                  m_nDiffHeight;
        public bool                 m_bPartial;
        public int                  m_nPartialBegin;
        public int                  m_nPartialEnd;
        public bool                 m_bPartialFinished = true;
        public bool                 m_bPartialBegan;
        public int                  m_nBuddyDiffHeight;
        public bool                 m_bVisible = true;
        public bool                 m_bOriginal = true;

        public ReportMaxControl(){}

        public virtual string       Name
        {
            get { return ""; }
            set {}
        }
        public virtual string       Buddy
        {
            get{ return ""; }
            set {}
        }
        public virtual void         SetInfoScript(string strScript) {}
        /// <summary>
        /// copy must already be an instance, because its fields are written in place; m_Section,
        /// m_nDiffHeight, m_bPartialBegan and m_nBuddyDiffHeight are not copied, and the copy is
        /// always marked as not original.
        /// </summary>
        public       virtual void   Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            copy.m_Page = m_Page;
            copy.m_nType = m_nType;
            copy.m_nLeft = m_nLeft;
            copy.m_nTop = m_nTop;
            copy.m_nWidth = m_nWidth;
            copy.m_nHeight = m_nHeight;
            copy.m_nOriginalHeight = m_nOriginalHeight;
            copy.m_nBorderWidth = m_nBorderWidth;
            copy.m_bVisible = m_bVisible;
            copy.m_bOriginal = false;
            copy.m_bPartial = m_bPartial;
            copy.m_nPartialBegin = m_nPartialBegin;
            copy.m_nPartialEnd = m_nPartialEnd;
            copy.m_bPartialFinished = m_bPartialFinished;
        }
        public       virtual void   SetData(ReportMaxViewer viewer, DataRow row)
        {
        }
        /// <summary>
        /// Returns the bottom edge of the part placed on this page, or 0 for a hidden control, in
        /// which case PageOut keeps whatever the caller passed.
        /// </summary>
        public       virtual int    FormatControl(ReportMaxViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {
            if (!m_bVisible)
                return 0;

			PageOut       = PageIn;
			int nTop      = m_nTop;
			int nHeight   = m_nHeight;

            // A control that is already split resumes at m_nPartialBegin: with height 100 and
            // begin 40, the remaining 60 is placed if it fits below nTop; otherwise only the free
            // height is shown and the control is queued again.
            if ( m_bPartial )
            {
                m_bPartialBegan             = false;
			    int nNewHeight  = nHeight - m_nPartialBegin;
			    int nAvailHeight = viewer.m_nAvailHeight - nTop;
			    if(nAvailHeight >= nNewHeight)
			    {
				    nHeight				    = nNewHeight;
				    m_nPartialEnd		    = m_nPartialBegin + nNewHeight;
				    m_bPartialFinished	    = true;
				    // A finished slice stays flagged partial when its begin offset is above 0,
				    // while a control that started at 0 clears the flag.
				    m_bPartial			    = m_nPartialBegin > 0;
			    }
			    else
			    {
				    nHeight				    = nAvailHeight;
				    m_bPartial				= true;
				    m_nPartialEnd			= m_nPartialBegin + nHeight;
				    m_bPartialFinished	    = false;
				    viewer.m_aPartialControls.Add(this);
			    }
            }
            else
            {
                // A whole control that does not fit places nothing on this page: with top 50,
                // height 100 and m_nAvailHeight 120, only 70 is free, so it returns 50, sets the
                // end to -1 and joins the partial list.
                int nNewHeight              = nHeight;
                int nAvailHeight            = viewer.m_nAvailHeight - nTop;
                if (nAvailHeight >= nNewHeight)
                {
                    m_bPartial              = false;
                    m_nPartialBegin         = 0;
                    m_nPartialEnd           = 0;
                    m_bPartialFinished      = true;
                    m_bPartialBegan         = false;
                }
                else
                {
                    nHeight = 0;
                    m_bPartial = true;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = -1;
                    m_bPartialFinished = false;
                    m_bPartialBegan = true;
                    viewer.m_aPartialControls.Add(this);
                }
            }

            return (nTop + nHeight);
        }
        public virtual void         Paint(Graphics g, Rectangle rcBounds, float nPercentage, Region rgnSection)
        {
        }
        public virtual void         Print(UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
        {
        }
        /// <summary>
        /// All four converters delegate to m_Page, so a null m_Page throws NullReferenceException.
        /// </summary>
        public void         LogicalToPhysicalPoint(Graphics g, ref List<PointF> pts, int nPtCount)
        {
            m_Page.LogicalToPhysicalPoint(g, ref pts, nPtCount);
        }
        public void         PhysicalToLogicalPoint(Graphics g, ref List<PointF> pts, int nPtCount)
        {
            m_Page.PhysicalToLogicalPoint(g, ref pts, nPtCount);
        }
        public int          LogicalToPhysicalPoint(Graphics g, double nValue)
        {
            return m_Page.LogicalToPhysicalPoint(g, nValue);
        }
        public double       PhysicalToLogicalPoint(Graphics g, int nValue)
        {
            return m_Page.PhysicalToLogicalPoint(g, nValue);
        }
        public rmReportFieldType GetControlType()
        {
            return m_nType;
        }
    }
}
