/*
 * Base class for report controls: it holds a field's position, size, border and visibility in
 * pixels, and splits a field that is too tall for the page into vertical slices. During layout
 * FormatControl compares the field's height with the space left on the page. It records the slice
 * placed there in the partial fields and adds unfinished controls to the viewer's partial list.
 * Paint then writes an HTML div, Print is left to subclasses, and the coordinate conversions go
 * through the owning page.
 */
using System.Web;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Web.UI;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace RalvoBex.ReportMax
{
	// ReportMax Control Main Class
	public class ReportMaxControl
	{
		public ReportMaxControl()
		{
		}

		#region DraftRMD 처리 루틴

		/// <summary>
		/// The base getter always returns an empty string and the setter discards the value, so the
		/// base Paint writes no text unless a subclass overrides Name.
		/// </summary>
		public virtual string Name
		{
			get { return ""; }
			set {  }
		}

		public virtual string Buddy
		{
			get { return ""; }
			set {  }
		}

		public virtual void SetInfoScript(string strScript)
		{

		}

		/// <summary>
		/// Copies geometry, border, visibility and slice state into a copy the caller has already
		/// created; bCopyData is not read here. Subclasses call this first and then copy their own
		/// settings.
		/// </summary>
		public virtual void Clone(ref ReportMaxControl copy, bool bCopyData)
		{
			// Copy Basic Information;
			copy.m_Page             = this.m_Page;
			copy.m_nType            = this.m_nType;     
			copy.m_nLeft            = this.m_nLeft;     
			copy.m_nTop             = this.m_nTop;
			copy.m_nWidth           = this.m_nWidth;    
			copy.m_nHeight          = this.m_nHeight;   
			copy.m_nOriginalHeight  = this.m_nOriginalHeight;  
			copy.m_nBorderWidth     = this.m_nBorderWidth;
			copy.m_bVisible         = this.m_bVisible;
			// The copy is always flagged as not original, whatever this control's own flag is.
			copy.m_bOriginal		= false;

			copy.m_bPartial         = this.m_bPartial;
			copy.m_nPartialBegin    = this.m_nPartialBegin;
			copy.m_nPartialEnd		= this.m_nPartialEnd;
			copy.m_bPartialFinished = this.m_bPartialFinished;
		}

		public virtual void SetData(ReportMaxWebViewer viewer, DataRow row)
		{
		}


		#endregion
		#region 프린팅과 관련된 코드 처리

		public virtual int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
		{
			// 잘리는 원칙에 의한 SectionHeight 및 SectionFooter 처리...
			// PageOut 에 다음 페이지에 처리될 Page를 리턴한다.

			if(m_bVisible == false)
				return 0;

			// 일반적인 프린팅 페이지 처리
			PageOut = PageIn;

			// Works on a local height, so m_nHeight is never changed; only the partial fields and
			// the returned bottom edge record the result.
			int nHeight = m_nHeight;

			if(m_bPartial == true) // This is Partialed Field
			{
				m_bPartialBegan = false;
				int nRemainHeight = nHeight - m_nPartialBegin;
				// Space left below this control's top. Example: a 300-high control whose slice
				// begins at 150 has 150 left to place; with available height 400 and top 100 there
				// are 300, so it ends on this page at 300.
				int nLeftPageHeight = viewer.m_nAvailHeight - m_nTop;
				if(nLeftPageHeight >= nRemainHeight)
				{
					// Okay this partial control ended within this page...
					nHeight = nRemainHeight;
					m_nPartialEnd = m_nPartialBegin + nRemainHeight;
					m_bPartialFinished = true;
					// A last slice that begins past zero stays partial, so painting offsets it by
					// m_nPartialBegin; one that began at 0 is treated as whole.
					m_bPartial = m_nPartialBegin > 0;
				}
				else
				{
					nHeight = nLeftPageHeight;
					this.m_bPartial = true;
					m_nPartialEnd = m_nPartialBegin + nHeight;
					m_bPartialFinished = false;
					viewer.m_aPartialControls.Add(this);
				}
			}
			else
			{
				int nRemainHeight = nHeight;
				int nLeftPageHeight = viewer.m_nAvailHeight - m_nTop;

				if(nLeftPageHeight >= nRemainHeight)
				{
					nHeight = nRemainHeight;
					this.m_bPartial = false;
					m_nPartialBegin = 0;
					m_nPartialEnd = 0;
					m_bPartialFinished = true;
					m_bPartialBegan = false;
				}
				else
				{
					// Nothing fits: zero height is placed, and an end of -1 below a begin of 0
					// makes the table's Paint and Print skip it. Example: top 100, height 300 and
					// available 250 leave 150, so the call returns 100 and queues the control.
					nHeight = 0;
					this.m_bPartial = true;
					m_nPartialBegin = 0;
					m_nPartialEnd = -1;
					m_bPartialFinished = false;
					m_bPartialBegan = true;
					viewer.m_aPartialControls.Add(this);
				}
			}
			// Bottom edge used on this page, the top plus the height placed here; an invisible
			// control returns 0 instead.
			return m_nTop + nHeight;
		}

		// 개별 컨트롤과 관련한 Paint 처리 루틴
		public virtual void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
		{
			// Placeholder drawing: a gray 1px bordered div at rcBounds with the Name text inside.
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmwvcss1");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Left, rcBounds.Left.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Top, rcBounds.Top.ToString() + "px");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, rcBounds.Width.ToString() + "px");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, rcBounds.Height.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, rcBounds.Width.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, rcBounds.Height.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderColor, "#999999");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "solid");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, "1px");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.Write(Name);
			writer.RenderEndTag();
		}

		// 원본해상도에 의한 실제 프린팅시에 컨트롤의 출력 처리...
		public virtual void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
		{
		}


		#endregion

		#region 좌표계 변환 논리/물리

		/// <summary>
		/// Upper limit applied by the table's BorderWidth setter.
		/// </summary>
		protected const int MAX_BORDER_WIDTH = 10;

		/// <summary>
		/// All four conversions forward to the owning page, so m_Page must be assigned before any
		/// of them is called, or a NullReferenceException results.
		/// </summary>
		public void LogicalToPhysicalPoint(Graphics g, ref List<PointF> pts, int nPtCount)
		{
			m_Page.LogicalToPhysicalPoint(g, ref pts, nPtCount);
		}

		public void PhysicalToLogicalPoint(Graphics g, ref List<PointF> pts, int nPtCount)
		{
			m_Page.PhysicalToLogicalPoint(g, ref pts, nPtCount);
		}

		public int LogicalToPhysicalPoint(Graphics g, double nValue)
		{
			return m_Page.LogicalToPhysicalPoint(g, nValue);
		}

		public double PhysicalToLogicalPoint(Graphics g, int nValue)
		{
			return m_Page.PhysicalToLogicalPoint(g, nValue);
		}

		public rmReportFieldType GetControlType()
		{
			return m_nType;
		}

		#endregion

		#region public member variables
		public ReportMaxPage m_Page; 

		public ReportMaxSection m_Section;

		public rmReportFieldType m_nType;

		public int   m_nLeft;
		public int   m_nTop;
		public int   m_nWidth;
		public int	 m_nHeight;  // Cloned Height
		public int   m_nOriginalHeight;  // Original Height

		public short m_nBorderWidth;

		public bool m_bVisible = true;
		public int			m_nDiffHeight = 0;
		public bool			m_bOriginal = true;
		public bool			m_bPartial = false; // This control is partialed... true when This control id eigher m_bPartialBegan == true or m_bPartialFinished == false, or it is the last slice of a control begun on an earlier page
		public int			m_nPartialBegin = 0;
		/// <summary>
		/// Set to -1 when no part of the control fit on the page where it starts.
		/// </summary>
		public int			m_nPartialEnd = 0;
		public bool			m_bPartialBegan = false;
		public bool			m_bPartialFinished = true;

		public int			m_nBuddyDiffHeight = 0; // Used when this controls Buddy is Different height

		#endregion
	}
}
