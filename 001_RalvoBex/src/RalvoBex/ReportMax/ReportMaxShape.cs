/*
 * Draws a report shape (rectangle, rounded rectangle or circle) whose settings come from a text
 * script. SetInfoScript cuts the script into key="value" chunks, and ProcessKeyValueScript assigns
 * each chunk to a property; Left, Top, Width and Height are converted from logical units into
 * stored physical values. Paint and Print follow one sequence: return when hidden or when a
 * partial slice is empty, clip to the section intersected with the slice, build a border pen, fill
 * unless transparent, outline, then release the pen, clip and region. Clone copies the appearance
 * settings after the base copy has run.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RalvoBex.ReportMax
{
	public class ReportMaxShape : ReportMaxControl
	{
		/// <summary>
		/// Backing field for Name, which ProcessKeyValueScript writes directly for the Name key.
		/// </summary>
		internal String m_strName = "";
		public override String Name						{get{return m_strName;}set{m_strName=value;}}

		internal Color m_crBorderColor = Color.LightGray ;
		internal Color m_crBackColor = Color.White;
  
		internal rmBorderStyle m_nBorderStyle = rmBorderStyle.rmBorderStyleSolid;
		/// <summary>
		/// Only the upper bound is enforced: a value above MAX_BORDER_WIDTH stores
		/// MAX_BORDER_WIDTH, while any lower value, including zero or a negative one, is stored
		/// unchanged. Paint and Print multiply the stored width by the vertical scale to size the
		/// border pen.
		/// </summary>
		public short BorderWidth
		{
			get
			{return m_nBorderWidth;}
			set
			{
				if(value > MAX_BORDER_WIDTH)
					m_nBorderWidth = MAX_BORDER_WIDTH;
				else
					m_nBorderWidth = value ;
			}
		}
		/// <summary>
		/// Exposes the left edge in logical units while m_nLeft holds the physical value. Each get
		/// and set creates a Graphics for window handle zero (the screen) only to pass it to the
		/// conversion helper, then disposes it at once. Top, Width and Height work the same way.
		/// </summary>
		public double Left
		{
			get
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double dRet = this.PhysicalToLogicalPoint(g,m_nLeft) ;
				g.Dispose();
				return dRet;
			}
			set
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				m_nLeft = this.LogicalToPhysicalPoint(g,value) ;
				g.Dispose();
			}
		}
		public double Top
		{
			get
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double dRet = this.PhysicalToLogicalPoint(g,m_nTop) ;
				g.Dispose();
				return dRet;
			}
			set
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				m_nTop = this.LogicalToPhysicalPoint(g,value) ;
				g.Dispose();
			}
		}
		public double Width
		{
			get
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double dRet = this.PhysicalToLogicalPoint(g,m_nWidth) ;
				g.Dispose();
				return dRet;
			}
			set
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				m_nWidth = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
		}
		/// <summary>
		/// Unlike the other geometry setters, this one also stores the converted value in
		/// m_nOriginalHeight.
		/// </summary>
		public double Height
		{
			get
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double dRet = this.PhysicalToLogicalPoint(g,m_nHeight) ;
				g.Dispose();
				return dRet;
			}
			set
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				m_nHeight = LogicalToPhysicalPoint(g, value);
				m_nOriginalHeight = m_nHeight; // Use this height for restore purposes
				g.Dispose();
			}
		}
		internal rmShapeType m_nShapeType;
		public rmShapeType ShapeType
		{
			get{return m_nShapeType;}
			set{m_nShapeType = value;}
		}

		public Color BorderColor
		{
			get{return m_crBorderColor;}
			set{m_crBorderColor = value;}
		}
		public rmBorderStyle BorderStyle
		{
			get{return m_nBorderStyle;}
			set{m_nBorderStyle = value;}
		}
		public Color BackColor
		{
			get{return m_crBackColor;}
			set{m_crBackColor = value;}
		}
		internal bool m_bTransparent;
		public bool Transparent
		{
			get{return m_bTransparent;}
			set{m_bTransparent = value;}
		}
		/// <summary>
		/// These are curve settings for the rounded rectangle. Drawing passes only the larger of
		/// the two, so width 5 and height 8 give a curve of 8.
		/// </summary>
		internal short m_nRoundRectCurveWidth = 5;
		public short RoundRectCurveWidth				{get{return m_nRoundRectCurveWidth;}set{m_nRoundRectCurveWidth = value;}}
		internal short m_nRoundRectCurveHeight = 5;
		public short RoundRectCurveHeight				{get{return m_nRoundRectCurveHeight;}set{m_nRoundRectCurveHeight = value;}}
		public bool Visible
		{
			get{return m_bVisible;}
			set{m_bVisible = value;}
		}

		internal String m_strBuddy = "";
		public override String Buddy					{get{return m_strBuddy;}set{m_strBuddy = value;}}

		/// <summary>
		/// Scanning starts at index 7, so the first seven characters are never read. Outside a
		/// quoted value, spaces are dropped until a key character has been collected. The first
		/// quote switches to value mode, and the next quote closes the chunk and hands it on. For
		/// example, Name="Box" Top="1.5" yields the chunks Name="Box" and Top="1.5". Spaces inside
		/// a value are kept, and text after the last closing quote is never processed.
		/// </summary>
		public override void SetInfoScript(String strScript)
		{
			int nScriptLength = strScript.Length;

			// xxx:Width="40"
			System.Text.StringBuilder sb = new System.Text.StringBuilder() ;
			bool bFindKey = true;
			int nCount = 0 ;
			for(int i=7;i<nScriptLength; i++)
			{
				if(bFindKey==false && strScript[i] == '"')
				{
					// key =" value "
					sb.Append(strScript[i]);
					ProcessKeyValueScript(sb.ToString());
					sb = null ;
					// A fresh builder per chunk, together with the reset nCount, makes the space
					// before the next key count as leading, so it is skipped.
					sb = new System.Text.StringBuilder() ;
					bFindKey = true ;
					nCount = 0 ;
				}
				else if(bFindKey==true && strScript[i] == '"')
				{
					// key ="# value "
					sb.Append(strScript[i]);
					bFindKey = false ;
					nCount++ ;
				}
				else
				{
					if(nCount == 0 && strScript[i] == ' ')
						continue ;
					sb.Append(strScript[i]);
					nCount++ ;
				}
			}

			sb = null ;
		}
		/// <summary>
		/// The key is everything before the first '='. The opening quote after it is skipped, and
		/// the value is collected up to the closing quote, then the key is matched
		/// case-sensitively. Unknown keys and the Section key change nothing. Numeric values go
		/// through Convert, so a non-numeric value throws FormatException and no later pair of the
		/// script is applied.
		/// </summary>
		private void ProcessKeyValueScript(String strKeyValue)
		{
			// Key="Value"
			int nLength = strKeyValue.Length ;
			System.Text.StringBuilder sb = new System.Text.StringBuilder() ;
			int nCount = 0 ;
			bool bFindKey = true ;
			String strKey = "";
			for(int i=0;i<nLength;i++)
			{
				if(bFindKey==true && strKeyValue[i] == '=')
				{
					strKey = sb.ToString();
					bFindKey = false ;
					if(strKeyValue[i + 1] == '"')
						i++;
					nCount = 0 ;
					sb = null ;
					sb = new System.Text.StringBuilder() ;
				}
				else if(bFindKey==false && strKeyValue[i] == '"')
				{
					// Finish
					if(strKey == "Section")
					{
					}
					else if(strKey == "Name"){m_strName = sb.ToString();}
					else if(strKey == "Buddy"){Buddy = sb.ToString();}
					else if(strKey == "BorderWidth"){BorderWidth = Convert.ToInt16(sb.ToString());}
					else if(strKey == "RoundRectCurveWidth"){RoundRectCurveWidth = Convert.ToInt16(sb.ToString());}
					else if(strKey == "RoundRectCurveHeight"){RoundRectCurveHeight = Convert.ToInt16(sb.ToString());}
					else if(strKey == "BorderStyle"){BorderStyle = (rmBorderStyle)Convert.ToInt32(sb.ToString());}
					else if(strKey == "Type"){ShapeType = (rmShapeType)Convert.ToInt32(sb.ToString());}
					else if(strKey == "Visible"){Visible = (Convert.ToInt16(sb.ToString())==0?false:true);}
					else if(strKey == "Transparent"){Transparent = (Convert.ToInt16(sb.ToString())==0?false:true);}
					else if(strKey == "BackColor")
					{			
						// A color is three space-separated decimal components in red, green, blue
						// order, so "255 128 0" gives Color.FromArgb(255,128,0) with full alpha.
						// Color.FromArgb throws ArgumentException for a component outside 0 to
						// 255.
						char[] charArray = {' '};
						String[] astrVar = sb.ToString().Split(charArray);
						int nRedValue = 0 ;
						int nGreenValue = 0 ;
						int nBlueValue = 0 ;
						nRedValue = Convert.ToInt32(astrVar[0]);	// Red
						nGreenValue = Convert.ToInt32(astrVar[1]);	// Green
						nBlueValue = Convert.ToInt32(astrVar[2]);	// Blue
						BackColor = Color.FromArgb(nRedValue,nGreenValue,nBlueValue);
						astrVar = null ;
					}
					else if(strKey == "BorderColor")
					{			
						char[] charArray = {' '};
						String[] astrVar = sb.ToString().Split(charArray);
						int nRedValue = 0 ;
						int nGreenValue = 0 ;
						int nBlueValue = 0 ;
						nRedValue = Convert.ToInt32(astrVar[0]);	// Red
						nGreenValue = Convert.ToInt32(astrVar[1]);	// Green
						nBlueValue = Convert.ToInt32(astrVar[2]);	// Blue
						BorderColor = Color.FromArgb(nRedValue,nGreenValue,nBlueValue);
						astrVar = null ;
					}
					else if(strKey == "Left")
					{
						// The value is parsed with the invariant culture, so the decimal separator
						// is a period on every machine locale. The Left setter then converts the
						// logical value to physical units.
						Left = (double)Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Top")
					{
						Top = (double)Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Width")
					{
						Width = (double)Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Height")
					{
						Height = (double)Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				else
				{
					sb.Append(strKeyValue[i]);
					nCount++ ;
				}
			}
			
			sb = null ;
		}

		/// <summary>
		/// copy must already refer to a ReportMaxShape, otherwise the cast throws
		/// InvalidCastException. After the base copy, the name, buddy, colors, border style,
		/// visibility, transparency, curve sizes and type are set through their properties.
		/// </summary>
		public override void Clone(ref ReportMaxControl copy,bool bCopyData)
		{

			base.Clone(ref copy,bCopyData);
			ReportMaxShape rms2Copy = (ReportMaxShape)copy;

			rms2Copy.Name = Name ;
			rms2Copy.Buddy = Buddy ;
			rms2Copy.BackColor = BackColor ;
			rms2Copy.BorderColor = BorderColor ;
			rms2Copy.BorderStyle = BorderStyle ;
			rms2Copy.Visible = Visible ;
			rms2Copy.Transparent = Transparent ;
			rms2Copy.RoundRectCurveWidth = RoundRectCurveWidth ;
			rms2Copy.RoundRectCurveHeight = RoundRectCurveHeight ;

			rms2Copy.ShapeType = ShapeType ;
		}
		/// <summary>
		/// Row data has no effect on a shape, and this method changes nothing.
		/// </summary>
		public override void SetData(ReportMaxViewer viewer,DataRow row)
		{
		}
		// Formatting phase
		// 0 : no output
		// 1 : one is finished
		// 2 : partial output (progressbar state will be changed)
		public override int FormatControl(ReportMaxViewer viewer,ReportMaxPage PageIn,ref ReportMaxPage PageOut)
		{
			// The shape adds nothing of its own to formatting and returns the base result
			// unchanged.
			return base.FormatControl(viewer,PageIn,ref PageOut);

		}


		// Painting phase
		public override void Paint(Graphics g,Rectangle rcBounds,float nPercentage,Region rgnSection)
		{
			// nPercentage is the vertical scale that multiplies the border width and the partial
			// offsets.
			double scaleY = (double)nPercentage ;
			if(m_bVisible==false)
				return ;
			// A partial slice whose end is not past its beginning has nothing to show.
			if(m_bPartial==true && m_nPartialEnd <= m_nPartialBegin)
				return ;

			Region rgn ;
			// For a shape split across pages, the clip covers only its slice. Take top 100, height
			// 50, begin 20, end 40 and scale 0.5. An unfinished slice clips from 110 with height
			// 10, while a finished one clips from 110 to the bottom with height 40.
			if(m_bPartial==true)
			{
				if(m_bPartialFinished)
				{
					RectangleF rcf = new RectangleF(rcBounds.Left,(rcBounds.Top+m_nPartialBegin*nPercentage),rcBounds.Width,(rcBounds.Height-m_nPartialBegin*nPercentage));
					rgn = new Region(rcf);
				}
				else
				{
					RectangleF rcf = new RectangleF(rcBounds.Left,(rcBounds.Top+m_nPartialBegin*nPercentage),rcBounds.Width,((m_nPartialEnd - m_nPartialBegin) * nPercentage));
					rgn = new Region(rcf);
				}
			}
			else
			{
				Rectangle rc = new Rectangle(rcBounds.Left,rcBounds.Top,rcBounds.Width,rcBounds.Height);
				// Growing the clip by one pixel on each side keeps the outline from being cut,
				// because GDI+ draws it one pixel past the right and bottom of rcBounds.
				rc.Inflate(1,1);
				rgn = new Region(rc);
			}

			// The section region replaces any earlier clip and the slice is intersected with it,
			// so drawing stays inside both. ResetClip at the end clears the clip entirely; it does
			// not restore an earlier one.
			g.SetClip(rgnSection, CombineMode.Replace);
			g.SetClip(rgn, CombineMode.Intersect);

			// Pens.Transparent stands for no visible border and also serves as the marker checked
			// before disposal, so the shared library pen is not disposed here.
			Pen pen = Pens.Transparent;

			if(m_nBorderStyle!=rmBorderStyle.rmBorderStyleNone)
			{
				switch(m_nBorderStyle)
				{
					case rmBorderStyle.rmBorderStyleSolid:
						// Pen width follows the scale: a border width of 2 at scale 0.5 gives a
						// pen 1 unit wide.
						pen = new Pen(m_crBorderColor,(float)(m_nBorderWidth*scaleY));
						break;
					case rmBorderStyle.rmBorderStyleDot:
						pen = new Pen(m_crBorderColor,(float)(m_nBorderWidth*scaleY));
						pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot ;
						break;
					case rmBorderStyle.rmBorderStyleDash:
						pen = new Pen(m_crBorderColor,(float)(m_nBorderWidth*scaleY));
						pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash ;
						break;
					default:
						break;
				}
			}

			switch(m_nShapeType)
			{
				case rmShapeType.rmShapeTypeRectangle:
					if(m_bTransparent==false){
						SolidBrush sb = new SolidBrush(m_crBackColor);
						g.FillRectangle (sb, rcBounds);
						sb.Dispose();
						sb = null ;
					}
					g.DrawRectangle (pen, rcBounds);
					break;
				case rmShapeType.rmShapeTypeRoundRect:
					System.Drawing.Drawing2D.GraphicsPath gp = Common.CreateRoundRect(rcBounds, Math.Max(m_nRoundRectCurveHeight, m_nRoundRectCurveWidth));
					SolidBrush sb2 = null;
					if(m_bTransparent==false){
						sb2 = new SolidBrush(m_crBackColor);
						g.FillPath(sb2, gp);
						sb2.Dispose();
						sb2 = null ;
					}
					g.DrawPath(pen, gp);
					gp.Dispose();
					gp = null ;
					break;
				case rmShapeType.rmShapeTypeCircle:
					SolidBrush sb3 = null;
					if(m_bTransparent==false){
						sb3 = new SolidBrush(m_crBackColor);
						g.FillEllipse(sb3, rcBounds);
						sb3.Dispose();
						sb3 = null ;
					}
					g.DrawEllipse(pen, rcBounds);
					break;
				default:
					break;
			}
			
			// The comparison is by reference, so only the pens created above are disposed.
			if(pen != Pens.Transparent)
			{
				pen.Dispose();
				pen = null;
			}

			g.ResetClip();
			rgn.Dispose();
			rgn = null ;
		}
		// Painting phase
		public override void Print(UserControl uc,Graphics g,Rectangle rcBounds,double nScaleX,double nScaleY,Region rgnSection)
		{
			// Print follows the same sequence as Paint, but the scale arrives as a double. nScaleY
			// sizes the pen and the partial slice, with float casts for the GDI+ types.
			if(m_bVisible==false)
				return ;
			if(m_bPartial==true && m_nPartialEnd <= m_nPartialBegin)
				return ;

			Region rgn ;
			if(m_bPartial==true)
			{
				if(m_bPartialFinished)
				{
					RectangleF rcf = new RectangleF(rcBounds.Left,(float)(rcBounds.Top+m_nPartialBegin*nScaleY),rcBounds.Width,(float)(rcBounds.Height-m_nPartialBegin*nScaleY));
					rgn = new Region(rcf);
				}
				else
				{
					RectangleF rcf = new RectangleF(rcBounds.Left,(float)(rcBounds.Top+m_nPartialBegin*nScaleY),rcBounds.Width,(float)((m_nPartialEnd-m_nPartialBegin)*nScaleY));
					rgn = new Region(rcf);
				}
			}
			else
			{
				Rectangle rc = new Rectangle(rcBounds.Left,rcBounds.Top,rcBounds.Width,rcBounds.Height);
				rc.Inflate(1,1);
				rgn = new Region(rc);
			}

			g.SetClip(rgnSection, CombineMode.Replace);
			g.SetClip(rgn, CombineMode.Intersect);

			Pen pen = Pens.Transparent;

			if(m_nBorderStyle!=rmBorderStyle.rmBorderStyleNone)
			{
				switch(m_nBorderStyle)
				{
					case rmBorderStyle.rmBorderStyleSolid:
						pen = new Pen(m_crBorderColor,(float)(m_nBorderWidth*nScaleY));
						break;
					case rmBorderStyle.rmBorderStyleDot:
						pen = new Pen(m_crBorderColor,(float)(m_nBorderWidth*nScaleY));
						pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot ;
						break;
					case rmBorderStyle.rmBorderStyleDash:
						pen = new Pen(m_crBorderColor,(float)(m_nBorderWidth*nScaleY));
						pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash ;
						break;
					default:
						break;
				}
			}

			switch(m_nShapeType)
			{
				case rmShapeType.rmShapeTypeRectangle:
					if(m_bTransparent==false){
						SolidBrush sb = new SolidBrush(m_crBackColor);
						g.FillRectangle (sb, rcBounds);
						sb.Dispose();
						sb = null ;
					}
					g.DrawRectangle (pen, rcBounds);
					break;
				case rmShapeType.rmShapeTypeRoundRect:
					System.Drawing.Drawing2D.GraphicsPath gp = Common.CreateRoundRect(rcBounds, Math.Max(m_nRoundRectCurveHeight, m_nRoundRectCurveWidth));
					SolidBrush sb2 = null;
					if(m_bTransparent==false){
						sb2 = new SolidBrush(m_crBackColor);
						g.FillPath(sb2, gp);
						sb2.Dispose();
						sb2 = null ;
					}
					g.DrawPath(pen, gp);
					gp.Dispose();
					gp = null ;
					break;
				case rmShapeType.rmShapeTypeCircle:
					if(m_bTransparent==false){
						SolidBrush sb = new SolidBrush(m_crBackColor);
						g.FillEllipse(sb, rcBounds);
						sb.Dispose();
						sb = null ;
					}
					g.DrawEllipse(pen, rcBounds);
					break;
				default:
					break;
			}
			
			if(pen != Pens.Transparent)
			{
				pen.Dispose();
				pen = null;
			}
			g.ResetClip();
			rgn.Dispose();
			rgn = null ;

		}
	}
	
}
