/*
 * Represents a report table drawn as a frame of border lines with column and row separators,
 * optionally over a filled background. SetInfoScript splits a script into key="value" pairs and
 * hands each one to ProcessKeyValueScript; geometry goes through logical/physical conversion using
 * a desktop Graphics. Paint (scaled by nPercentage) and Print (scaled by nScaleY) follow the same
 * steps. Each first clips to the section region intersected with the control's visible slice,
 * which is a vertical band when m_bPartial is set. It then draws the background and outer lines,
 * and places separators from the ColWidth and RowWidth strings. Formatting is left to the base
 * class.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Printing;

namespace RalvoBex.ReportMax
{
	// ReportMaxTable
	public class ReportMaxTable:ReportMaxControl
	{
		// Design-time data
		internal string m_strName = "";
		/// <summary>
		/// Paint draws ColCount - 1 column separators and RowCount - 1 row separators, so a count
		/// of 0 or 1 draws none.
		/// </summary>
		internal short m_sColCount = 2;
		internal short m_sRowCount = 2;
		internal Color m_crBorderColor = Color.LightGray;
		/// <summary>
		/// When true, Paint and Print skip the background fill and draw only lines.
		/// </summary>
		internal bool m_bTransparent = true;
		/// <summary>
		/// A ';' or ',' delimited list of column widths. A 0 or empty entry becomes 100 when drawn,
		/// so with ColCount 2 this default puts the separator 100 pixels from the left edge rather
		/// than at the middle.
		/// </summary>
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

		// Control properties
		public short BorderWidth { get { return m_nBorderWidth; } set { if(value > MAX_BORDER_WIDTH) m_nBorderWidth = MAX_BORDER_WIDTH; else m_nBorderWidth = value; } }
		public short ColCount { get { return m_sColCount; } set { m_sColCount = value; } }
		public short RowCount { get { return m_sRowCount; } set { m_sRowCount = value; } }
		public Color BorderColor { get { return m_crBorderColor; } set { m_crBorderColor = value; } }
		public bool Transparent { get { return m_bTransparent; } set { m_bTransparent = value; } }
		public string ColWidth { get { return m_strColWidth; } set { m_strColWidth = value; } }
		public string RowWidth { get { return m_strRowWidth; } set { m_strRowWidth = value; } }
		public bool ShowColSeparator { get { return m_bShowColSeparator; } set { m_bShowColSeparator = value; } }
		public bool ShowRowSeparator { get { return m_bShowRowSeparator; } set { m_bShowRowSeparator = value; } }
		public bool ShowLeftLine { get { return m_bShowLeftLine; } set { m_bShowLeftLine = value; } }
		public bool ShowTopLine { get { return m_bShowTopLine; } set { m_bShowTopLine = value; } }
		public bool ShowRightLine { get { return m_bShowRightLine; } set { m_bShowRightLine = value; } }
		public bool ShowBottomLine { get { return m_bShowBottomLine; } set { m_bShowBottomLine = value; } }
		public Color BackColor{ get { return m_crBackColor; } set { m_crBackColor= value; } }
		
		public override string Buddy{ get { return m_strBuddy; } set { m_strBuddy= value; } }
		public override string Name{ get { return m_strName; } set { m_strName= value; } }

		// Control location and size
		public double Left { get { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);double nValue = PhysicalToLogicalPoint(graphics, m_nLeft);graphics.Dispose();return nValue; } set { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);m_nLeft = LogicalToPhysicalPoint(graphics, value);graphics.Dispose(); } }
		public double Top { get { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);double nValue = PhysicalToLogicalPoint(graphics, m_nTop);graphics.Dispose();return nValue; } set { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);m_nTop = LogicalToPhysicalPoint(graphics, value);graphics.Dispose(); } }
		public double Width { get { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);double nValue = PhysicalToLogicalPoint(graphics, m_nWidth);graphics.Dispose();return nValue; } set { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);m_nWidth = LogicalToPhysicalPoint(graphics, value);graphics.Dispose(); } }
		/// <summary>
		/// Setting Height also overwrites m_nOriginalHeight with the new physical height.
		/// </summary>
		public double Height { get { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);double nValue = PhysicalToLogicalPoint(graphics, m_nHeight);graphics.Dispose();return nValue; } set { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);m_nHeight = LogicalToPhysicalPoint(graphics, value);m_nOriginalHeight = m_nHeight;graphics.Dispose(); } }

		// Control visibility
		public bool Visible { get { return m_bVisible; } set { m_bVisible= value; } }

		// SetInfoScript
		public override void SetInfoScript(string strScript)
		{
			// Split script into key/value pairs
			int nLength = strScript.Length;
			StringBuilder stb = new StringBuilder();
			bool bProcess = true;
			int nKeyLen = 0;

			// Skips the first 7 characters, then collects each key="value" pair up to its closing
			// quote. Spaces are dropped only before a key starts, and text after the last closing
			// quote is discarded.
			for(int i=7; i < nLength; i++)
			{
				if(!bProcess && strScript[ i ] == '"')
				{
					stb.Append(strScript[ i ]);
					
					ProcessKeyValueScript(stb.ToString());
					
					stb = null;
					stb = new StringBuilder();
					bProcess = true;
					nKeyLen = 0;
				}
				else if(bProcess && strScript[ i ] == '"')
				{
					stb.Append(strScript[ i ]);
					bProcess = false;
					++nKeyLen;
				}
				else if(nKeyLen != 0 || strScript[ i ] != ' ')
				{
					stb.Append(strScript[ i ]);
					++nKeyLen;
				}
			}
			stb = null;
		}

		/// <summary>
		/// Receives one pair such as Width="2.5". Characters up to '=' form the key, the opening
		/// quote is skipped, characters up to the next quote form the value, and that quote
		/// triggers the assignment. Unlisted keys are ignored.
		/// </summary>
		void ProcessKeyValueScript(string strKeyValue)
		{
			// Parse key and value
			int nLength = strKeyValue.Length;
			StringBuilder stb = new StringBuilder();
			int nKeyLen = 0;
			bool bParseKey = true;
			string strKey = "";

			for(int i=0; i < nLength; i++)
			{
				if(bParseKey && strKeyValue[ i ] == '=')
				{
					strKey = stb.ToString();
					bParseKey = false;
					if(strKeyValue[ i + 1 ] == '"')
						++i;
					nKeyLen = 0;
					
					stb = null;
					stb = new StringBuilder();
				}
				else if(!bParseKey && strKeyValue[ i ] == '"')
				{
					// Flag keys accept any integer, with nonzero meaning true; non-numeric text
					// throws FormatException from Convert.ToInt16.
					if(strKey == "Section")			// Skip Section
						stb.ToString();	
					else if(strKey == "Name")
						m_strName = stb.ToString();	
					else if(strKey == "Buddy")
						Buddy = stb.ToString();	
					else if(strKey == "ColWidth")
						ColWidth = stb.ToString();	
					else if(strKey == "RowWidth")
						RowWidth = stb.ToString();	
					else if(strKey == "BorderWidth")
						BorderWidth = Convert.ToInt16(stb.ToString());	
					else if(strKey == "Visible")
						Visible = (Convert.ToInt16(stb.ToString()) == 0)? false:true;	
					else if(strKey == "ShowColSeparator")	
						ShowColSeparator = (Convert.ToInt16(stb.ToString()) == 0)? false:true;	
					else if(strKey == "ShowRowSeparator")
						ShowRowSeparator = (Convert.ToInt16(stb.ToString()) == 0)? false:true;	
					else if(strKey == "ShowLeftLine")
						ShowLeftLine = (Convert.ToInt16(stb.ToString()) == 0)? false:true;	
					else if(strKey == "ShowTopLine")
						ShowTopLine = (Convert.ToInt16(stb.ToString()) == 0)? false:true;	
					else if(strKey == "ShowRightLine")
						ShowRightLine = (Convert.ToInt16(stb.ToString()) == 0)? false:true;	
					else if(strKey == "ShowBottomLine")
						ShowBottomLine = (Convert.ToInt16(stb.ToString()) == 0)? false:true;	
					else if(strKey == "Transparent")
						Transparent = (Convert.ToInt16(stb.ToString()) == 0)? false:true;	
					else if(strKey == "BackColor")
					{
						// Colors are three space-separated decimals. For example, "255 128 0"
						// gives an opaque orange through Color.FromArgb. Fewer than three parts
						// throws IndexOutOfRangeException, and components outside 0-255 throw
						// ArgumentException.
						char [] delimiter = { ' ' };
						string [] strRGB = stb.ToString().Split(delimiter);
						int nRed=0, nGreen=0, nBlue=0;
						
						nRed = Convert.ToInt32(strRGB[0]);
						nGreen = Convert.ToInt32(strRGB[1]);
						nBlue = Convert.ToInt32(strRGB[2]);

						BackColor = Color.FromArgb(nRed, nGreen, nBlue);
						strRGB = null;
					}
					else if(strKey == "BorderColor")
					{
						char [] delimiter = { ' ' };
						string [] strRGB = stb.ToString().Split(delimiter);
						int nRed=0, nGreen=0, nBlue=0;
						
						nRed = Convert.ToInt32(strRGB[0]);
						nGreen = Convert.ToInt32(strRGB[1]);
						nBlue = Convert.ToInt32(strRGB[2]);

						BorderColor = Color.FromArgb(nRed, nGreen, nBlue);
						strRGB = null;
					}
					else if(strKey == "Left")
						Left = Convert.ToDouble(stb.ToString(), System.Globalization.CultureInfo.InvariantCulture);	
					else if(strKey == "Top")
						Top = Convert.ToDouble(stb.ToString(), System.Globalization.CultureInfo.InvariantCulture);	
					else if(strKey == "Width")
						Width = Convert.ToDouble(stb.ToString(), System.Globalization.CultureInfo.InvariantCulture);	
					else if(strKey == "Height")
						Height = Convert.ToDouble(stb.ToString(), System.Globalization.CultureInfo.InvariantCulture);	
					else if(strKey == "ColCount")
						ColCount = Convert.ToInt16(stb.ToString());	
					else if(strKey == "RowCount")
						RowCount = Convert.ToInt16(stb.ToString());	
				}
				else
				{
					stb.Append(strKeyValue[ i ]);
					++nKeyLen;
				}
			}
			
			stb = null;
		}

		// Clone method
		public override void Clone(ref ReportMaxControl copy, bool bCopyData)
		{
		// base.Clone runs first. copy must then be a ReportMaxTable, or the cast throws
		// InvalidCastException.
		base.Clone(ref copy, bCopyData);

		ReportMaxTable newReportMaxControl = (ReportMaxTable)copy;

		// Copy control specific data
		newReportMaxControl.Name = Name;
		newReportMaxControl.Buddy = Buddy;
		newReportMaxControl.BackColor = BackColor;
		newReportMaxControl.BorderColor = BorderColor;
		newReportMaxControl.Visible = Visible;
		newReportMaxControl.Transparent = Transparent;
		newReportMaxControl.ColCount = ColCount;
		newReportMaxControl.RowCount = RowCount;
		newReportMaxControl.ShowColSeparator = ShowColSeparator;
		newReportMaxControl.ShowRowSeparator = ShowRowSeparator;
		newReportMaxControl.RowWidth = RowWidth;
		newReportMaxControl.ColWidth = ColWidth;
		newReportMaxControl.ShowLeftLine = ShowLeftLine;
		newReportMaxControl.ShowTopLine = ShowTopLine;
		newReportMaxControl.ShowRightLine = ShowRightLine;
		newReportMaxControl.ShowBottomLine = ShowBottomLine;
		
		}

		// SetData
		public override void SetData(ReportMaxViewer viewer, DataRow row)
		{
		}

		// FormatControl method
		public override int FormatControl(ReportMaxViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
		{
			// Formatting is delegated unchanged to ReportMaxControl.FormatControl.
			return base.FormatControl(viewer, PageIn, ref PageOut);
		}

		// Paint method
		public override void Paint(Graphics g, System.Drawing.Rectangle rcBounds, float nPercentage, Region rgnSection)
		{
		double dblPercent = (double)nPercentage;
		
			// A partial control whose end is not past its begin has no visible slice on this page,
			// so nothing is drawn.
			if(m_bPartial && m_nPartialEnd <= m_nPartialBegin)
				return;

			// Clip to control's bounding rectangle
			Region rgnPartialShow;
			// For a split control, the clip is a horizontal band starting at rcBounds.Top plus
			// m_nPartialBegin times nPercentage. Once m_bPartialFinished is set, the band runs to
			// the bottom of rcBounds; otherwise it is (end - begin) * nPercentage tall. Example:
			// Top 100, begin 200, end 500 and nPercentage 0.5 give a band from y 200 that is 150
			// high.
			if(m_bPartial)
			{
				if(m_bPartialFinished)
				{
					RectangleF rcPartial = new RectangleF(rcBounds.Left, rcBounds.Top + (m_nPartialBegin * nPercentage), rcBounds.Width, rcBounds.Height - (m_nPartialBegin * nPercentage));
					rgnPartialShow = new Region(rcPartial);
				}
				else
				{
					RectangleF rcPartial = new RectangleF(rcBounds.Left, rcBounds.Top + (m_nPartialBegin * nPercentage), rcBounds.Width, (m_nPartialEnd - m_nPartialBegin) * nPercentage);
					rgnPartialShow = new Region(rcPartial);
				}
			}
			else
			{
			Rectangle rcTemp = new Rectangle(rcBounds.Left, rcBounds.Top ,rcBounds.Width, rcBounds.Height);

				// Bug in MONO 1.0.5, if rectangle side is 0 an exception may be thrown
				rcTemp.Inflate(1, 1);
				// Inflating also keeps the right and bottom lines, which are drawn exactly at
				// Right and Bottom, inside the clip.
				rgnPartialShow = new Region(rcTemp);
			}

			// Clip to section bounding rectangle, and control bounding rectangle
			g.SetClip(rgnSection, CombineMode.Replace);
			// Replace discards any clip already on g, then Intersect narrows it to the control.
			// Drawing is therefore limited to where the section and the visible slice overlap.
			g.SetClip(rgnPartialShow, CombineMode.Intersect);
				
			// Draws border
			Pen pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * dblPercent));
			// The pen width is m_nBorderWidth times the zoom, so 2 at 1.5 gives 3. The finally
			// block disposes the pen and region and resets the clip even if a width entry fails to
			// parse partway through drawing.
			try
			{

			// Transparent

			if(!m_bTransparent)
			{
			// Draw background
			SolidBrush brDraw = new SolidBrush(m_crBackColor);
			// The background is filled before any line is drawn, so the border and separators
			// appear on top of it.
			g.FillRectangle(brDraw, rcBounds);
			brDraw.Dispose();
			brDraw = null;
			}

			// Left Line

			if(m_bShowLeftLine)
				g.DrawLine(pen, rcBounds.Left, rcBounds.Top, rcBounds.Left, rcBounds.Bottom);
	
			// Top Line

			if(m_bShowTopLine)
				g.DrawLine(pen, rcBounds.Left, rcBounds.Top, rcBounds.Right, rcBounds.Top);
	
			// Right Line

			if(m_bShowRightLine)
				g.DrawLine(pen, rcBounds.Right, rcBounds.Top, rcBounds.Right, rcBounds.Bottom);

			// Bottom Line

			if(m_bShowBottomLine)
				g.DrawLine(pen, rcBounds.Left, rcBounds.Bottom, rcBounds.Right, rcBounds.Bottom);
	
			// Column Separator

			if(m_sColCount > 1 && m_bShowColSeparator)
				{
				string strWidth = "";
				int nIndex = 0, nPos = 0;
				int width=0;

				// Each pass places one separator at the running offset nPos from the left edge.
				// While ColWidth has entries, each entry is a column width added to nPos; once
				// they run out, the remaining width is split evenly over the remaining columns.
				// Example: Width 600, ColCount 3 and ColWidth "150" give a first line at 150, then
				// (600 - 150) / 2 = 225 puts the second at 375.
				for(short i = 0; i < m_sColCount - 1; i++)
					{
					if(nIndex >= (short)m_strColWidth.Length)
						{
						// Integer division drops remainders, so the last column absorbs them; 601
						// across 3 columns gives 200, 200 and 201.
						width = (rcBounds.Width - nPos) / (m_sColCount - i);
						nPos += width;
						}
					else
						{
						// Locate postion of delimiter. Possible delimiters are ";", or ","
						int nLength = 0;
						strWidth = "";
						// Reads up to the next ';' or ',' and steps past it, so nIndex ends at the
						// start of the next entry.
						while(nIndex < m_strColWidth.Length)
							{
							if(m_strColWidth[nIndex] == ';' || m_strColWidth[nIndex] == ',')
								{
								nIndex++;
								break;
								}
							else
								strWidth += m_strColWidth[nIndex];

							++nIndex;
							++nLength;
							}

						// Entries are added to rcBounds coordinates without scaling by
						// nPercentage. An empty or 0 entry becomes 100, and text that is not a
						// short integer throws from Convert.ToInt16.
						width = (strWidth.Length == 0) ? 0 : Convert.ToInt16(strWidth);
						if(width == 0)
							width = 100;

						nPos += width;
						}

					// Stops at the first separator that would fall right of the table, so no later
					// separator is drawn either.
					if(rcBounds.Left + nPos > rcBounds.Right)
						break;

					g.DrawLine(pen, rcBounds.Left + nPos, rcBounds.Top, rcBounds.Left + nPos, rcBounds.Bottom);
					}
				}
	
			// Row Separator

			if(m_sRowCount > 1 && m_bShowRowSeparator)
				{
				string strWidth = "";
				int nIndex = 0, nPos = 0;
				int width=0;

				for(short i = 0; i < m_sRowCount - 1; i++)
					{
					if(nIndex >= (short)m_strRowWidth.Length)
						{
						width = (rcBounds.Height - nPos) / (m_sRowCount - i);
						nPos += width;
						}
					else
						{
						// Locate postion of delimiter. Possible delimiters are ";", or ","
						int nLength = 0;
						strWidth = "";
						while(nIndex < m_strRowWidth.Length)
							{
							if(m_strRowWidth[nIndex] == ';' || m_strRowWidth[nIndex] == ',')
								{
								nIndex++;
								break;
								}
							else
								strWidth += m_strRowWidth[nIndex];

							++nIndex;
							++nLength;
							}

						width = (strWidth.Length == 0) ? 0 : Convert.ToInt16(strWidth);
						if(width == 0)
							width = 100;

						nPos += width;
						}

					// Same cut-off as for columns, checked against the bottom edge.
					if(rcBounds.Top  + nPos > rcBounds.Bottom )
						break;

					g.DrawLine(pen, rcBounds.Left, rcBounds.Top + nPos, rcBounds.Right, rcBounds.Top + nPos);
					}
				}
	
			}
			finally
			{
			pen.Dispose();
			pen = null;

			// Reset clip regions
			g.ResetClip();

			// rgnPartialShow is created in this method and disposed here; rgnSection is the
			// caller's and is not disposed.
			rgnPartialShow.Dispose();
			rgnPartialShow = null;
			}
		}

		// Print method
		public override void Print(UserControl uc, Graphics g, System.Drawing.Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
		{
			// Repeats Paint's steps on the printer Graphics, with nScaleY in place of nPercentage
			// for the partial band offsets and the pen width. Separator entries and the even split
			// are taken from rcBounds without further scaling.
			if(m_bPartial && m_nPartialEnd <= m_nPartialBegin)
				return;

			// Clip to control's bounding rectangle
			Region rgnPartialShow;
			if(m_bPartial)
			{
				if(m_bPartialFinished)
				{
					// Example: rcBounds.Top 50, begin 120 and nScaleY 2 with the control finished
					// give a band starting at 290 and covering the rest of rcBounds.
					RectangleF rcPartial = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, rcBounds.Height - (float)(m_nPartialBegin * nScaleY));
					rgnPartialShow = new Region(rcPartial);
				}
				else
				{
					RectangleF rcPartial = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
					rgnPartialShow = new Region(rcPartial);
				}
			}
			else
			{
			Rectangle rcTemp = new Rectangle(rcBounds.Left, rcBounds.Top ,rcBounds.Width, rcBounds.Height);

				// Bug in MONO 1.0.5, if rectangle side is 0 an exception may be thrown
				rcTemp.Inflate(1, 1);
				rgnPartialShow = new Region(rcTemp);
			}

			// Clip to section bounding rectangle, and control bounding rectangle
			g.SetClip(rgnSection, CombineMode.Replace);
			g.SetClip(rgnPartialShow, CombineMode.Intersect);
			
			// Draws border
			Pen pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
			try
			{

			// Transparent

			if(!m_bTransparent)
			{
			// Draw background
			SolidBrush brDraw = new SolidBrush(m_crBackColor);
			g.FillRectangle(brDraw, rcBounds);
			brDraw.Dispose();
			brDraw = null;
			}

			// Left Line

			if(m_bShowLeftLine)
				g.DrawLine(pen, rcBounds.Left, rcBounds.Top,rcBounds.Left, rcBounds.Bottom);
	
			// Top Line

			if(m_bShowTopLine)
				g.DrawLine(pen, rcBounds.Left, rcBounds.Top, rcBounds.Right, rcBounds.Top);
	
			// Right Line

			if(m_bShowRightLine)
				g.DrawLine(pen, rcBounds.Right, rcBounds.Top, rcBounds.Right, rcBounds.Bottom);

			// Bottom Line

			if(m_bShowBottomLine)
				g.DrawLine(pen, rcBounds.Left, rcBounds.Bottom, rcBounds.Right, rcBounds.Bottom);
	
			// Column Separator

			if(m_sColCount > 1 && m_bShowColSeparator)
				{
				string strWidth = "";
				int nIndex = 0, nPos = 0;
				int width=0;

				// Same column placement as in Paint, including the 100 fallback for 0 or empty
				// entries and the even split once entries run out.
				for(short i = 0; i < m_sColCount - 1; i++)
					{
					if(nIndex >= (short)m_strColWidth.Length)
						{
						width = (rcBounds.Width - nPos) / (m_sColCount - i);
						nPos += width;
						}
					else
						{
						// Locate postion of delimiter. Possible delimiters are ";", or ","
						int nLength = 0;
						strWidth = "";
						while(nIndex < m_strColWidth.Length)
							{
							if(m_strColWidth[nIndex] == ';' || m_strColWidth[nIndex] == ',')
								{
								nIndex++;
								break;
								}
							else
								strWidth += m_strColWidth[nIndex];

							++nIndex;
							++nLength;
							}

						width = (strWidth.Length == 0) ? 0 : Convert.ToInt16(strWidth);
						if(width == 0)
							width = 100;

						nPos += width;
						}

					if(rcBounds.Left + nPos > rcBounds.Right)
						break;

					g.DrawLine(pen, rcBounds.Left + nPos, rcBounds.Top, rcBounds.Left + nPos, rcBounds.Bottom);
					}
				}
	
			// Row Separator

			if(m_sRowCount > 1 && m_bShowRowSeparator)
				{
				string strWidth = "";
				int nIndex = 0, nPos = 0;
				int width=0;

				// Same row placement as in Paint, measured from rcBounds.Top.
				for(short i = 0; i < m_sRowCount - 1; i++)
					{
					if(nIndex >= (short)m_strRowWidth.Length)
						{
						width = (rcBounds.Height - nPos) / (m_sRowCount - i);
						nPos += width;
						}
					else
						{
						// Locate postion of delimiter. Possible delimiters are ";", or ","
						int nLength = 0;
						strWidth = "";
						while(nIndex < m_strRowWidth.Length)
							{
							if(m_strRowWidth[nIndex] == ';' || m_strRowWidth[nIndex] == ',')
								{
								nIndex++;
								break;
								}
							else
								strWidth += m_strRowWidth[nIndex];

							++nIndex;
							++nLength;
							}

						width = (strWidth.Length == 0) ? 0 : Convert.ToInt16(strWidth);
						if(width == 0)
							width = 100;

						nPos += width;
						}

					if(rcBounds.Top  + nPos > rcBounds.Bottom )
						break;

					g.DrawLine(pen, rcBounds.Left, rcBounds.Top + nPos, rcBounds.Right, rcBounds.Top + nPos);
					}
				}
	
			}
			finally
			{
			pen.Dispose();
			pen = null;

			// Reset clip regions
			g.ResetClip();

			rgnPartialShow.Dispose();
			rgnPartialShow = null;
			}
		}
	}
}
