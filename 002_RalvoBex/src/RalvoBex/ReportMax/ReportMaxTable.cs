/*
 * Grid-drawing report control: a box with optional outer lines and row and column separators, and
 * no cell content. Its settings arrive as a script string that SetInfoScript splits into
 * key="value" tokens, and ProcessKeyValueScript applies each token through the properties,
 * converting positions from logical units to pixels through the page. Layout uses the base
 * FormatControl unchanged. Paint emits an HTML div wrapping a table whose row heights and column
 * widths come from the RowWidth and ColWidth lists. Print draws the same lines with GDI+, clipped
 * to the section and to the part of the table placed on the current page.
 */
using System;
using System.Web;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Web.UI;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace RalvoBex.ReportMax
{
	public class ReportMaxTable : ReportMaxControl
	{
		public ReportMaxTable()
		{

		}

		#region Property

		/// <summary>
		/// Values above MAX_BORDER_WIDTH are stored as 10; smaller values, including zero and
		/// negatives, are kept as given.
		/// </summary>
		public short BorderWidth
		{
			get { return m_nBorderWidth; }
			set 
			{ 
				if(value > MAX_BORDER_WIDTH) 
					m_nBorderWidth = MAX_BORDER_WIDTH; 
				else
					m_nBorderWidth = value;
			}
		}

		public short ColCount
		{
			get { return m_sColCount; } 
			set { m_sColCount = value; }
		}

		public short RowCount
		{ 
			get { return m_sRowCount; } 
			set { m_sRowCount = value; }
		}


		public Color BorderColor
		{
			get { return m_crBorderColor; }
			set { m_crBorderColor = value; }
		}


		public bool Transparent
		{
			get { return m_bTransparent; } 
			set { m_bTransparent = value; }
		}
		/// <summary>
		/// List of column widths in pixels separated by ';' or ','; an entry of 0 means 100, and
		/// columns past the end of the list share the remaining width.
		/// </summary>
		public string ColWidth
		{
			get { return m_strColWidth; }
			set { m_strColWidth = value; }
		}

		/// <summary>
		/// Same format as ColWidth, but holding row heights.
		/// </summary>
		public string RowWidth
		{
			get { return m_strRowWidth; }
			set { m_strRowWidth = value; }
		}

		public bool ShowColSeparator
		{
			get { return m_bShowColSeparator; }
			set { m_bShowColSeparator = value; }
		}

		public bool ShowRowSeparator
		{
			get { return m_bShowRowSeparator; }
			set { m_bShowRowSeparator = value; }
		}

		public bool ShowLeftLine
		{
			get { return m_bShowLeftLine; }
			set { m_bShowLeftLine = value; }
		}

		public bool ShowTopLine
		{
			get { return m_bShowTopLine; }
			set { m_bShowTopLine = value; }
		}

		public bool ShowRightLine
		{
			get { return m_bShowRightLine; }
			set { m_bShowRightLine = value; }
		}

		public bool ShowBottomLine
		{
			get { return m_bShowBottomLine; }
			set { m_bShowBottomLine = value; }
		}

		public Color BackColor
		{
			get { return m_crBackColor; } 
			set { m_crBackColor = value; }
		}

		public override string Buddy
		{
			get { return m_strBuddy; }
			set { m_strBuddy = value; }
		}

		public override string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		/// <summary>
		/// Left, Top, Width and Height convert between logical units and stored pixels using a
		/// screen Graphics from Graphics.FromHwnd(IntPtr.Zero), disposed after each access. Every
		/// access needs m_Page set, because the conversion runs through the page.
		/// </summary>
		public double Left
		{
			get 
			{ 
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				double dLeft = PhysicalToLogicalPoint(g, m_nLeft);
				g.Dispose();
				return dLeft;
			}
			set 
			{ 
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				m_nLeft = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
		}

		public double Top
		{
			get 
			{
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				double tp = PhysicalToLogicalPoint(g, m_nTop);
				g.Dispose();
				return tp;
			}
			set 
			{
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				m_nTop = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
		}

		public double Width
		{
			get 
			{
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				double wd = PhysicalToLogicalPoint(g, m_nWidth);
				g.Dispose();
				return wd;
			}
			set 
			{ 
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				
				m_nWidth = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
		}

		public double Height
		{
			get
			{
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				double ht = PhysicalToLogicalPoint(g, m_nHeight);
				g.Dispose();
				return ht;
			}
			set 
			{
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				m_nHeight = LogicalToPhysicalPoint(g, value);
				// Assigning Height also resets the original height, so the new value becomes both
				// the current and the original height.
				m_nOriginalHeight = m_nHeight;
				g.Dispose();
			}
		}

		public bool Visible
		{
			get { return m_bVisible; }
			set { m_bVisible = value; }
		}
		#endregion

		#region DrafRMD 처리 루틴

		public override void SetInfoScript(string strScript)
		{
			// Reading starts at index 7, so the first seven characters are never parsed and a
			// script of seven characters or fewer applies nothing.
			int nLen = strScript.Length;
			StringBuilder strBuf = new StringBuilder();

			bool bStart = true;
			int nCount = 0;
			for (int i = 7; i < nLen; ++i)
			{
				// A closing quote ends a token; the token goes to ProcessKeyValueScript and the
				// buffer is reset. Example: if the text after the first seven characters is
				// Name="T1" ColCount="3", the calls receive Name="T1" and then ColCount="3".
				if(bStart == false && strScript[i] == '\"') // 시작이 false이면서 큰따옴푯 등장
				{
					strBuf.Append(strScript[i]);
					ProcessKeyValueScript(strBuf.ToString());

					strBuf = null;
					strBuf = new StringBuilder();

					bStart = true;
					nCount = 0;
				}
				else if(bStart == true && strScript[i] == '\"')
				{
					strBuf.Append(strScript[i]);
					bStart = false;
					nCount++;
				}
				else if(nCount != 0 || (nCount == 0 && strScript[i] != ' '))
				{
					// Spaces are dropped only before a token starts; once a character is taken,
					// spaces in the key or value are kept. Trailing text with no closing quote is
					// never applied.
					strBuf.Append(strScript[i]);
					nCount++;
				}
			}

			strBuf = null;
		}

		private void ProcessKeyValueScript(string strKeyValue)
		{
			int nLen = strKeyValue.Length;
			StringBuilder strBuf = new StringBuilder();
			int nCount = 0;
			bool bKey = true;
			string strKey = "";

			for (int i = 0; i < nLen; ++i)
			{
				if(bKey == true && strKeyValue[i] == '=' )
				{
					// The key is everything before the first '='; a quote right after it is
					// skipped so that the value starts with its first character.
					strKey = strBuf.ToString();
					bKey = false;
					if(strKeyValue[i+1] == '\"')
						i++;
					nCount = 0;
					strBuf = null;
					strBuf = new StringBuilder();
				}
				else if(bKey == false && strKeyValue[i] == '\"')
				{
					// The value ends at the next quote and is dispatched on the key. "Section" and
					// unknown keys are ignored, and a numeric value that fails to convert throws
					// FormatException out of SetInfoScript.
					if(strKey == "Section")
					{
					}
					else if(strKey == "Name")
					{
						// Name goes straight to the field, while the other keys go through their
						// setters, so BorderWidth clamping and the unit conversion of Left, Top,
						// Width and Height apply.
						m_strName = strBuf.ToString();
					}
					else if(strKey == "Buddy")
					{
						Buddy = strBuf.ToString();
					}
					else if(strKey == "ColWidth")
					{
						ColWidth = strBuf.ToString();
					}
					else if(strKey == "RowWidth")
					{
						RowWidth = strBuf.ToString();
					}
					else if(strKey == "BorderWidth")
					{
						BorderWidth = System.Convert.ToInt16(strBuf.ToString());
					}
					else if(strKey == "Visible")
					{
						// Flags are integers: 0 gives false and any other number gives true.
						Visible = System.Convert.ToInt16(strBuf.ToString()) == 0 ? false:true;
					}
					else if(strKey == "ShowColSeparator")
					{
						ShowColSeparator		= System.Convert.ToInt16(strBuf.ToString()) == 0 ? false:true;
					}
					else if(strKey == "ShowRowSeparator")
					{
						ShowRowSeparator		= System.Convert.ToInt16(strBuf.ToString()) == 0 ? false:true;
					}
					else if(strKey == "ShowLeftLine")
					{
						ShowLeftLine			= System.Convert.ToInt16(strBuf.ToString()) == 0 ? false:true;
					}
					else if(strKey == "ShowTopLine")
					{
						ShowTopLine				= System.Convert.ToInt16(strBuf.ToString()) == 0 ? false:true;
					}
					else if(strKey == "ShowRightLine")
					{
						ShowRightLine		= System.Convert.ToInt16(strBuf.ToString()) == 0 ? false:true;
					}
					else if(strKey == "ShowBottomLine")
					{
						ShowBottomLine		= System.Convert.ToInt16(strBuf.ToString()) == 0 ? false:true;
					}
					else if(strKey == "Transparent")
					{
						Transparent				= System.Convert.ToInt16(strBuf.ToString()) == 0 ? false:true;
					}
					else if(strKey == "BackColor")
					{
						// Colors are three decimal components, red, green and blue, separated by
						// single spaces; "255 0 0" gives red. Fewer than three parts throw
						// IndexOutOfRangeException, and components outside 0–255 make
						// Color.FromArgb throw ArgumentException.
						string[] strRGB = strBuf.ToString().Split(' ');
						int nR = 0, nG = 0, nB = 0;
						nR = System.Convert.ToInt32(strRGB[0]);
						nG = System.Convert.ToInt32(strRGB[1]);
						nB = System.Convert.ToInt32(strRGB[2]);
						BackColor				= Color.FromArgb(nR, nG, nB);
						strRGB					= null;
					}
					else if(strKey == "BorderColor")
					{
						string[] strRGB = strBuf.ToString().Split(' ');
						int nR = 0, nG = 0, nB = 0;
						nR = System.Convert.ToInt32(strRGB[0]);
						nG = System.Convert.ToInt32(strRGB[1]);
						nB = System.Convert.ToInt32(strRGB[2]);
						BorderColor			= Color.FromArgb(nR, nG, nB);
						strRGB					= null;
					}
					else if(strKey == "Left")
					{
						// Positions are parsed with the invariant culture, so "12.5" reads the
						// same on any locale, and the setter then turns the value into pixels.
						Left					= System.Convert.ToDouble(strBuf.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Top")
					{
						Top						= System.Convert.ToDouble(strBuf.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Width")
					{
						Width					= System.Convert.ToDouble(strBuf.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Height")
					{
						Height					= System.Convert.ToDouble(strBuf.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "ColCount")
					{
						ColCount				= System.Convert.ToInt16(strBuf.ToString());
					}
					else if(strKey == "RowCount")
					{
						RowCount				= System.Convert.ToInt16(strBuf.ToString());
					}
				}
				else
				{
					strBuf.Append(strKeyValue[i]);
					nCount++;
				}
			}

			strBuf = null;

		}

		public override void Clone(ref ReportMaxControl copy, bool bCopyData)
		{
			// Copy Basic Information;
			base.Clone(ref copy, bCopyData);

			// The cast throws InvalidCastException unless copy is a ReportMaxTable. BorderWidth is
			// not repeated here because the base call already copied m_nBorderWidth.
			ReportMaxTable table = (ReportMaxTable)copy;

			table.Name				= this.Name;
			table.Buddy				= this.Buddy;
			table.BackColor			= this.BackColor;
			table.BorderColor		= this.BorderColor;
			table.Visible			= this.Visible;
			table.Transparent		= this.Transparent;
			table.ColCount			= this.ColCount;
			table.RowCount			= this.RowCount;
			table.ShowColSeparator  = this.ShowColSeparator;
			table.ShowRowSeparator  = this.ShowRowSeparator;
			table.RowWidth          = this.RowWidth;
			table.ColWidth          = this.ColWidth;
			table.ShowLeftLine      = this.ShowLeftLine;
			table.ShowTopLine       = this.ShowTopLine;
			table.ShowRightLine     = this.ShowRightLine;
			table.ShowBottomLine    = this.ShowBottomLine;
		}


		public override void SetData(ReportMaxWebViewer viewer, DataRow row)
		{
		}

		#endregion
		#region 프린팅과 관련된 처리 코드 

		public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
		{
			// Pagination is the base logic; the table adds nothing to it.
			return base.FormatControl(viewer, PageIn, ref PageOut);
		}

		// 개별 컨트롤과 관련한 Paint 처리 루틴
		public override void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
		{
			if(m_bVisible == false)
				return;

			// An empty slice, such as the end of -1 set when nothing fit, draws nothing.
			if(m_bPartial == true && m_nPartialEnd <= m_nPartialBegin)
				return;

			Rectangle rcBorder;

			// Calculate Proper Width And Height...
			string strColor = Common.ColorToJavascript(m_crBorderColor);
			// Every visible line and separator shares this one CSS border value built from width
			// and color.
			string strBorder = "solid " + m_nBorderWidth.ToString() + "px " + strColor;

			if(m_bPartial) // This is Partialed Field
			{
				// A finished slice runs from m_nPartialBegin to the bottom of rcBounds; an
				// unfinished slice is m_nPartialEnd - m_nPartialBegin tall. Example: bounds with
				// top 0 and height 300 and a finished slice beginning at 150 give top 150 and
				// height 150.
				if(m_bPartialFinished)
					rcBorder = new Rectangle(rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, rcBounds.Height - m_nPartialBegin);
				else // ! m_bPartialFinished...
					rcBorder = new Rectangle(rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, m_nPartialEnd - m_nPartialBegin);
			}
			else
			{
				rcBorder = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
			}

			// Grows the box by one pixel above and one below, so the div is two pixels taller than
			// the slice.
			rcBorder.Inflate(0, 1); // Added for Up & Down margin

			// The background color is only written when the table is not transparent, and tables
			// are transparent by default.
			if(m_bTransparent == false)
			{
				// Render Background;
				string strBrushColor = Common.ColorToJavascript(m_crBackColor);
				writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, strBrushColor);
			}

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmwvcss1");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Left, rcBorder.Left.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Top, rcBorder.Top.ToString() + "px");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, rcBorder.Width.ToString() + "px");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, rcBorder.Height.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, rcBorder.Width.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, rcBorder.Height.ToString() + "px");

			// Render Borders...
			if(m_bShowLeftLine)
				writer.AddStyleAttribute("border-left", strBorder);
			if(m_bShowTopLine)
				writer.AddStyleAttribute("border-top", strBorder);
			if(m_bShowRightLine)
				writer.AddStyleAttribute("border-right", strBorder);
			if(m_bShowBottomLine)
				writer.AddStyleAttribute("border-bottom", strBorder);

			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			// The inner table has no padding, spacing or HTML border, is sized to the border div,
			// and collapsed borders let neighbouring cells share separator lines.
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");

			writer.AddAttribute(HtmlTextWriterAttribute.Width, rcBorder.Width.ToString() + "px");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, rcBorder.Height.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, rcBorder.Width.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, rcBorder.Height.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");

			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			string strWidth = "";
			int cw = 0;
			string strHeight = "";
			int nWidth = 0;
			int nHeight = 0;

			// row 및 col 의 width와 height 계산...
			short r1, c1, idx, cIdx;
			idx = 0; 
			cIdx = 0;

			int rc;			

			// Each row height is an integer entry of RowWidth ending at ';' or ','. 0 means 100,
			// and once the list runs out, the rest of rcBounds.Height is split evenly over the
			// remaining rows using integer division. Example: RowWidth "40", height 200 and three
			// rows give 40, 80, 80. Sizes use the full rcBounds, not the slice, and an empty entry
			// such as in "40;;" makes Convert.ToInt16 throw FormatException.
			for(r1 = 0; r1 < m_sRowCount; r1++)
			{
				// Prepare for parsing
				if(idx >= m_strRowWidth.Length) // 더이상 파라미터가 없음
				{
					// Distribute unhandled widths by column to column
					rc = (rcBounds.Height - nHeight) / (m_sRowCount - r1);
					nHeight += rc;
				}
				else
				{
					int string_len = 0;
					strHeight = "";
					while(idx < m_strRowWidth.Length)
					{
						if(m_strRowWidth[idx] == ';' || m_strRowWidth[idx] == ',')
						{
							idx++;
							break;
						}
						strHeight = strHeight + m_strRowWidth[idx];
						idx++;
						string_len++;
					}
					rc = Convert.ToInt16(strHeight);
					if(rc == 0)
						rc = 100;
					nHeight += rc;
				}

				// The last row gets no height attribute, so its height is left to the table's own
				// size.
				if(r1 < m_sRowCount - 1)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Height, rc.ToString() + "px");
				}

				writer.RenderBeginTag(HtmlTextWriterTag.Tr);

				// Each row's cells take the column widths from the first.
				cIdx = 0;
				nWidth = 0;
				for(c1 = 0; c1 < m_sColCount; c1 ++)
				{
					// Prepare for parsing
					if(cIdx >= m_strColWidth.Length) // 더이상 파라미터가 없음
					{
						// Distribute unhandled widths by column to column
						cw = (rcBounds.Width - nWidth) / (m_sColCount - c1);
						nWidth += cw;
					}
					else
					{
						int string_len = 0;
						strWidth = "";
						while(cIdx < m_strColWidth.Length)
						{
							if(m_strColWidth[cIdx] == ';' || m_strColWidth[cIdx] == ',')
							{
								cIdx++;
								break;
							}
							strWidth = strWidth + m_strColWidth[cIdx];
							cIdx++;
							string_len++;
						}
						cw = Convert.ToInt16(strWidth);
						if(cw == 0)
							cw = 100;
						nWidth += cw;
					}

					// Likewise, the last column gets no width attribute.
					if(c1 < m_sColCount - 1)
					{
						writer.AddAttribute(HtmlTextWriterAttribute.Width, cw.ToString() + "px");
					}

					// Separators are drawn as the right border of each cell except in the last
					// column, and the bottom border of each cell except in the last row.
					if(m_bShowColSeparator && c1 < m_sColCount - 1)
						writer.AddStyleAttribute("border-right", strBorder);
					if(m_bShowRowSeparator && r1 < m_sRowCount - 1)
						writer.AddStyleAttribute("border-bottom", strBorder);

					// Render Inner Cells...
					writer.RenderBeginTag(HtmlTextWriterTag.Td);
					// Cells hold nothing but a non-breaking space.
					writer.Write("&nbsp;");
					writer.RenderEndTag(); // Cell
				}
				
				writer.RenderEndTag(); // Row
			}

			writer.RenderEndTag(); // Table
			writer.RenderEndTag(); // Border Div
		}

		// 원본해상도에 의한 실제 프린팅시에 컨트롤의 출력 처리...
		public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
		{
			// An empty slice draws nothing, as in Paint.
			if(m_bPartial == true && m_nPartialEnd <= m_nPartialBegin)
				return;

			Region rgnBorder;

			// border를 포함하지 않음.
			if(m_bPartial) // This is Partialed Field
			{
				if(m_bPartialFinished)
				{
					// Slice offsets are stored in layout pixels and scaled by nScaleY to print
					// resolution. Example: a begin of 150 at scale 2 moves the clip top down by
					// 300.
					RectangleF rcf = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY),
						rcBounds.Width, rcBounds.Height - (float)(m_nPartialBegin * nScaleY));
					rgnBorder = new Region(rcf);
				}
				else // ! m_bPartialFinished...
				{
					RectangleF rcf = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), 
						rcBounds.Width, (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
					rgnBorder = new Region(rcf);
				}
			}
			else
			{
			  Rectangle rcBorder = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
				// A whole control is clipped one pixel larger on every side, so lines along its
				// edges are not cut off.
				rcBorder.Inflate(1, 1); // 보더로 인하여 근접 필드 및 섹션과의 Overlapped 되지 않도록...
				rgnBorder = new Region(rcBorder);
			}

			// The clip becomes the intersection of the section and control regions, so drawing
			// stays inside both. ResetClip in finally removes the clip rather than restoring an
			// earlier one.
			g.SetClip(rgnSection, CombineMode.Replace); // 먼저 해당 섹션의 Clip에 리플레이스한 후...

			g.SetClip(rgnBorder, CombineMode.Intersect); // 해당 컨트롤's 보더로 진입...
			// The pen width scales the pixel border width by the vertical scale only.
			Pen pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
			try
			{

			// Render Background;
			if(m_bTransparent == false)
			{
				SolidBrush brush = new SolidBrush(m_crBackColor);
				// The fill covers all of rcBounds, and the clip limits it to the current slice.
				g.FillRectangle(brush, rcBounds);
				brush.Dispose();
				brush = null;
			}

			// Render Borders...
			if(m_bShowLeftLine)
				g.DrawLine(pen, rcBounds.Left, rcBounds.Top, rcBounds.Left, rcBounds.Bottom);

			if(m_bShowTopLine)
				g.DrawLine(pen, rcBounds.Left, rcBounds.Top, rcBounds.Right, rcBounds.Top);

			if(m_bShowRightLine)
				g.DrawLine(pen, rcBounds.Right, rcBounds.Top, rcBounds.Right, rcBounds.Bottom);

			if(m_bShowBottomLine)
				g.DrawLine(pen, rcBounds.Left, rcBounds.Bottom, rcBounds.Right, rcBounds.Bottom);

			// row 및 col 의 width와 height 계산...
			if(m_sColCount > 1 && m_bShowColSeparator)
			{
				string strWidth = "";

				int nTotalWidth = 0;
		
				int nColWidthPos;
				short c1;

				int cw;

				nColWidthPos = 0;
				nTotalWidth = 0;
				// Only the ColCount - 1 inner separators are drawn, each at a running total of
				// column widths parsed as in Paint and added to rcBounds.Left without scaling. The
				// loop stops once a total passes the right edge.
				for(c1 = 0; c1 < m_sColCount - 1; c1 ++)
				{
					// Prepare for parsing
					if(nColWidthPos >= m_strColWidth.Length) // 더이상 파라미터가 없음
					{
						// Distribute unhandled widths by column to column
						cw = (rcBounds.Width - nTotalWidth) / (m_sColCount - c1);
						nTotalWidth += cw;
					}
					else
					{
						int string_len = 0;
						strWidth = "";
						while(nColWidthPos < m_strColWidth.Length)
						{
							if(m_strColWidth[nColWidthPos] == ';' || m_strColWidth[nColWidthPos] == ',')
							{
								nColWidthPos++;
								break;
							}
							strWidth = strWidth + m_strColWidth[nColWidthPos];
							nColWidthPos++;
							string_len++;
						}
						cw = Convert.ToInt16(strWidth);
						if(cw == 0)
							cw = 100;
						nTotalWidth += cw;
					}

					// if table is bigger than section, then stop
					if(rcBounds.Left + nTotalWidth > rcBounds.Right)
						break;

					g.DrawLine(pen, rcBounds.Left + nTotalWidth, rcBounds.Top, rcBounds.Left + nTotalWidth, rcBounds.Bottom);
				}
			}


			// row 및 col 의 width와 height 계산...
			if(m_sRowCount > 1 && m_bShowRowSeparator)
			{
				string strHeight = "";

				int nTotalHeight = 0;
				
				int rc;
				short r1;

				int nRowWidthPos = 0;
				nTotalHeight = 0;

				// Row separators follow the same rule downward from rcBounds.Top, stopping once
				// the running height passes the bottom.
				for(r1 = 0; r1 < m_sRowCount - 1; r1++)
				{
					// Prepare for parsing
					if(nRowWidthPos >= m_strRowWidth.Length) // 더이상 파라미터가 없음
					{
						// Distribute unhandled widths by column to column
						rc = (rcBounds.Height - nTotalHeight) / (m_sRowCount - r1);
						nTotalHeight += rc;
					}
					else
					{
						int string_len = 0;
						strHeight = "";
						while(nRowWidthPos < m_strRowWidth.Length)
						{
							if(m_strRowWidth[nRowWidthPos] == ';' || m_strRowWidth[nRowWidthPos] == ',')
							{
								nRowWidthPos++;
								break;
							}
							strHeight = strHeight + m_strRowWidth[nRowWidthPos];
							nRowWidthPos++;
							string_len++;
						}
						rc = Convert.ToInt16(strHeight);
						if(rc == 0)
							rc = 100;
						nTotalHeight += rc;
					}

					// if table is bigger than section, then stop
					if(rcBounds.Top + nTotalHeight > rcBounds.Bottom)
						break;

					g.DrawLine(pen, rcBounds.Left, rcBounds.Top + nTotalHeight, rcBounds.Right, rcBounds.Top + nTotalHeight);
				}
			}

			}
			finally
			{
			// Runs even if drawing throws, so the pen and region are always released and the clip
			// is cleared.
			pen.Dispose();
			pen = null;

			g.ResetClip();
			rgnBorder.Dispose();
			rgnBorder = null;
			}
		}

		#endregion

		#region member variables

		internal string m_strName = "";
		/// <summary>
		/// The defaults describe a transparent 2x2 grid with all lines shown; the default width
		/// lists hold zeros, which parse as 100-pixel columns and rows.
		/// </summary>
		internal short m_sColCount = 2;
		internal short m_sRowCount = 2;
		internal Color m_crBorderColor = Color.LightGray;
		internal bool m_bTransparent = true;
		internal string m_strColWidth = "0;0;0";
		internal string m_strRowWidth = "0;0;0;";
		internal bool m_bShowColSeparator = true;
		internal bool m_bShowRowSeparator = true;
		internal bool m_bShowLeftLine = true;
		internal bool m_bShowTopLine = true;
		internal bool m_bShowRightLine = true;
		internal bool m_bShowBottomLine = true;
		internal Color m_crBackColor = Color.White;
		internal string m_strBuddy = "";

		#endregion
	}
}
