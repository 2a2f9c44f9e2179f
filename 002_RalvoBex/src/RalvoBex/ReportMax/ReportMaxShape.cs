/*
 * Holds a shape's geometry and styling, fills them from a script string, and renders the shape
 * either as an absolutely positioned HTML div or by drawing onto a Graphics. SetInfoScript cuts
 * the script into key="value" pairs and passes each to ProcessKeyValueScript, which routes most
 * values through the public setters so that clamping and unit conversion apply. Position and size
 * live in physical units in inherited fields and are converted back to logical units on read.
 * Paint and Print both skip invisible shapes and honour the inherited partial fields, limiting
 * output to the slice between m_nPartialBegin and m_nPartialEnd.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Web.UI;
using System.Windows.Forms;

namespace RalvoBex.ReportMax
{
	// ReportMaxShape is a class that provides shape display functions for
	// ReportMaxWebViewer. It supports three types of shapes, which are rectangle,
	// rectangle with round corner, and circle. Furthermore, it allows user to
	// define the background color, border color, and border style.
	public class ReportMaxShape : ReportMaxControl
	{
		internal rmShapeType m_nShapeType;
		internal bool m_bTransparent;
		internal String m_strName = "";
		internal System.Drawing.Color m_crBorderColor = System.Drawing.Color.LightGray;
		internal System.Drawing.Color m_crBackColor = System.Drawing.Color.White;
		internal rmBorderStyle m_nBorderStyle = rmBorderStyle.rmBorderStyleSolid;
		/// <summary>
		/// Paint and Print use only the larger of the two curve values as a single radius.
		/// </summary>
		internal System.Int16 m_nRoundRectCurveWidth = 5;
		internal System.Int16 m_nRoundRectCurveHeight = 5;
		internal String m_strBuddy = "";

		public ReportMaxShape()
		{
		}

		public override String Name
		{
			set{ m_strName = value;}
			get{ return m_strName;}
		}
		public System.Int16 BorderWidth
		{
			set
			{
				// Values above MAX_BORDER_WIDTH are clamped to it; other values are stored as
				// given.
				if( value > MAX_BORDER_WIDTH)
					m_nBorderWidth = MAX_BORDER_WIDTH;
				else
					m_nBorderWidth = value;
			}
			get {return m_nBorderWidth;}
		}
		public double Left
		{
			set
			{
				// A Graphics for the screen (window handle zero) supplies the conversion between
				// logical and physical units and is disposed straight away; the getter applies the
				// inverse conversion.
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				m_nLeft = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
			get
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double val = PhysicalToLogicalPoint(g, m_nLeft);
				g.Dispose();
				return val;
			}
		}
		public double Top
		{
			set
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				m_nTop = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
			get 
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double val = PhysicalToLogicalPoint(g, m_nTop);
				g.Dispose();
				return val;
			}
		}
		public double Width
		{
			set
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				m_nWidth = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
			get
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double val = PhysicalToLogicalPoint(g, m_nWidth);
				g.Dispose();
				return val;
			}
		}
		public double Height
		{
			set
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				m_nHeight = LogicalToPhysicalPoint(g, value);
				// Unlike the other dimensions, Height also records the converted value in
				// m_nOriginalHeight.
				m_nOriginalHeight = m_nHeight;
				g.Dispose();
			}
			get
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double val = PhysicalToLogicalPoint(g, m_nHeight);
				g.Dispose();
				return val;
			}
		}
		public rmShapeType ShapeType
		{
			set{ m_nShapeType = value;}
			get{ return m_nShapeType;}
		}
		public System.Drawing.Color BorderColor
		{
			set{ m_crBorderColor = value;}
			get{ return m_crBorderColor;}
		}
		public rmBorderStyle BorderStyle
		{
			set{ m_nBorderStyle = value;}
			get{ return m_nBorderStyle;}
		}
		public System.Drawing.Color BackColor
		{
			set{ m_crBackColor = value;}
			get{ return m_crBackColor;}
		}
		public bool Transparent
		{
			set{ m_bTransparent = value;}
			get{ return m_bTransparent;}
		}
		public System.Int16 RoundRectCurveWidth
		{
			set{ m_nRoundRectCurveWidth = value;}
			get{ return m_nRoundRectCurveWidth;}
		}
		public System.Int16 RoundRectCurveHeight
		{
			set{ m_nRoundRectCurveHeight = value;}
			get{ return m_nRoundRectCurveHeight;}
		}
		/// <summary>
		/// Backed by the inherited m_bVisible field rather than a field declared in this class.
		/// </summary>
		public bool Visible
		{
			set{ m_bVisible = value;}
			get{ return m_bVisible;}
		}
		public override String Buddy
		{
			set{ m_strBuddy = value;}
			get{ return m_strBuddy;}
		}

		public override void SetInfoScript(String strScript)
		{
			int nLength = strScript.Length;
			StringBuilder sb = new StringBuilder();
			bool bOutsideQuote = true;
			int nCount = 0;
			// The first seven characters are skipped unread, so a script of seven characters or
			// fewer yields no pairs. Outside quotes, spaces before a token are dropped (nCount is
			// 0), while spaces inside quotes are kept. For example, a prefix followed by `
			// Name="Box 1" Left="1.5"` yields `Name="Box 1"` and `Left="1.5"`. Text after the last
			// closing quote is never passed on.
			for (int i = 7; i < nLength; i++)
			{
				char ch = strScript[i];
				if (!bOutsideQuote && ch == '"')
				{
					sb.Append(ch);
					ProcessKeyValueScript(sb.ToString());
					sb = new StringBuilder();
					bOutsideQuote = true;
					// Resetting nCount makes the spaces between pairs count as leading spaces, so
					// they are skipped.
					nCount = 0;
				}
				else if (bOutsideQuote && ch == '"')
				{
					sb.Append(ch);
					bOutsideQuote = false;
					nCount++;
				}
				else if (nCount != 0 || ch != ' ')
				{
					sb.Append(ch);
					nCount++;
				}
			}
		}

		/// <summary>
		/// Takes one `Key="value"` token. The key is everything before the first '='. The opening
		/// quote after it is stepped over, and the value is handed to the switch when the closing
		/// quote is reached. Keys not listed are ignored, as is "Section".
		/// </summary>
		private void ProcessKeyValueScript(String strKeyValue)
		{
			int nLength = strKeyValue.Length;
			StringBuilder sb = new StringBuilder();
			bool bReadingKey = true;
			String strKey = "";
			for (int i = 0; i < nLength; i++)
			{
				if (bReadingKey && strKeyValue[i] == '=')
				{
					strKey = sb.ToString();
					bReadingKey = false;
					if (strKeyValue[i + 1] == '"')
						i++;
					sb = new StringBuilder();
				}
				else if (!bReadingKey && strKeyValue[i] == '"')
				{
					String strValue = sb.ToString();
					switch (strKey)
					{
						case "Section":
							break;
						case "Name":
							// Name is written to the field directly; the other keys go through the
							// property setters.
							m_strName = strValue;
							break;
						case "Buddy":
							Buddy = strValue;
							break;
						case "BorderWidth":
							// Passing through the setter means a scripted border width is clamped
							// to MAX_BORDER_WIDTH. Non-numeric text makes Convert throw
							// FormatException.
							BorderWidth = Convert.ToInt16(strValue);
							break;
						case "RoundRectCurveWidth":
							RoundRectCurveWidth = Convert.ToInt16(strValue);
							break;
						case "RoundRectCurveHeight":
							RoundRectCurveHeight = Convert.ToInt16(strValue);
							break;
						case "BorderStyle":
							BorderStyle = (rmBorderStyle)Convert.ToInt32(strValue);
							break;
						case "Type":
							ShapeType = (rmShapeType)Convert.ToInt32(strValue);
							break;
						case "Visible":
							// Any nonzero integer counts as true, and "0" counts as false.
							Visible = Convert.ToInt16(strValue) != 0;
							break;
						case "Transparent":
							Transparent = Convert.ToInt16(strValue) != 0;
							break;
						case "BackColor":
						{
							// Colours are three space-separated decimal components in red, green,
							// blue order, e.g. "255 128 0".
							String[] rgb = strValue.Split(' ');
							int r = Convert.ToInt32(rgb[0]);
							int gr = Convert.ToInt32(rgb[1]);
							int b = Convert.ToInt32(rgb[2]);
							BackColor = System.Drawing.Color.FromArgb(r, gr, b);
							break;
						}
						case "BorderColor":
						{
							String[] rgb = strValue.Split(' ');
							int r = Convert.ToInt32(rgb[0]);
							int gr = Convert.ToInt32(rgb[1]);
							int b = Convert.ToInt32(rgb[2]);
							BorderColor = System.Drawing.Color.FromArgb(r, gr, b);
							break;
						}
						case "Left":
							// Parsed with the invariant culture, so "1.5" reads the same under any
							// locale; the setter then converts the logical value to physical
							// units.
							Left = Convert.ToDouble(strValue, System.Globalization.CultureInfo.InvariantCulture);
							break;
						case "Top":
							Top = Convert.ToDouble(strValue, System.Globalization.CultureInfo.InvariantCulture);
							break;
						case "Width":
							Width = Convert.ToDouble(strValue, System.Globalization.CultureInfo.InvariantCulture);
							break;
						case "Height":
							Height = Convert.ToDouble(strValue, System.Globalization.CultureInfo.InvariantCulture);
							break;
					}
				}
				else
				{
					sb.Append(strKeyValue[i]);
				}
			}
		}

		public override void Clone(ref ReportMaxControl copy, bool bCopyData)
		{
			base.Clone(ref copy, bCopyData);
			// The copy must already be a ReportMaxShape, otherwise this cast throws
			// InvalidCastException.
			ReportMaxShape shape = (ReportMaxShape)copy;
			shape.Name = Name;
			shape.Buddy = Buddy;
			shape.BackColor = BackColor;
			shape.BorderColor = BorderColor;
			shape.BorderStyle = BorderStyle;
			shape.Visible = Visible;
			shape.Transparent = Transparent;
			shape.RoundRectCurveWidth = RoundRectCurveWidth;
			shape.RoundRectCurveHeight = RoundRectCurveHeight;
			shape.ShapeType = ShapeType;
		}

		/// <summary>
		/// Ignores the row; a shape takes no values from data.
		/// </summary>
		public override void SetData(ReportMaxWebViewer viewer, DataRow row)
		{
		}

		public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
		{
			return base.FormatControl(viewer, PageIn, ref PageOut);
		}

		public override void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
		{
			if (!m_bVisible)
				return;
			// An empty or inverted slice draws nothing.
			if (m_bPartial && m_nPartialEnd <= m_nPartialBegin)
				return;

			Rectangle rc;
			if (m_bPartial)
			{
				// The slice starts m_nPartialBegin below rcBounds.Top. When finished, it runs to
				// the bottom of rcBounds; otherwise it is m_nPartialEnd - m_nPartialBegin tall.
				// With top 100, height 80, begin 30 and end 50, this gives top 130 and height 20,
				// or top 130 and height 50 when finished. Unlike Print, these offsets are not
				// scaled.
				if (m_bPartialFinished)
					rc = new Rectangle(rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, rcBounds.Height - m_nPartialBegin);
				else
					rc = new Rectangle(rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, m_nPartialEnd - m_nPartialBegin);
			}
			else
			{
				rc = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
			}

			String strColor;
			// Style attributes queued on the writer before RenderBeginTag apply to the div
			// rendered below. A transparent shape gets no background, and a shape with no border
			// style gets no border attributes.
			if (!m_bTransparent)
			{
				strColor = Common.ColorToJavascript(m_crBackColor);
				writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, strColor);
			}
			if (m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
			{
				strColor = Common.ColorToJavascript(m_crBorderColor);
				writer.AddStyleAttribute(HtmlTextWriterStyle.BorderColor, strColor);
				writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, m_nBorderWidth.ToString() + "px");
				switch (m_nBorderStyle)
				{
					case rmBorderStyle.rmBorderStyleSolid:
						writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "solid");
						break;
					case rmBorderStyle.rmBorderStyleDot:
						writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "dotted");
						break;
					case rmBorderStyle.rmBorderStyleDash:
						writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "dashed");
						break;
				}
			}
			if (m_nShapeType == rmShapeType.rmShapeTypeRoundRect)
				writer.AddStyleAttribute("border-radius", Math.Max(m_nRoundRectCurveHeight, m_nRoundRectCurveWidth).ToString() + "px");
			else if (m_nShapeType == rmShapeType.rmShapeTypeCircle)
				writer.AddStyleAttribute("border-radius", "50%");
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmwvcss1");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Left, rc.Left.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Top, rc.Top.ToString() + "px");
			// Width and height are written both as HTML attributes and as CSS style properties.
			writer.AddAttribute(HtmlTextWriterAttribute.Width, rc.Width.ToString() + "px");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, rc.Height.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, rc.Width.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, rc.Height.ToString() + "px");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			// The div carries a non-breaking space as its only content.
			writer.Write("&nbsp;");
			writer.RenderEndTag();
		}

		public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
		{
			if (!m_bVisible)
				return;
			if (m_bPartial && m_nPartialEnd <= m_nPartialBegin)
				return;

			Region rgnClip;
			if (m_bPartial)
			{
				RectangleF rcPart;
				// Partial offsets are in unscaled units and are multiplied by nScaleY. For
				// example, begin 10 and end 25 at scale 2 give a clip band starting 20 below the
				// top and 30 tall.
				if (m_bPartialFinished)
					rcPart = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, rcBounds.Height - (float)(m_nPartialBegin * nScaleY));
				else
					rcPart = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
				rgnClip = new Region(rcPart);
			}
			else
			{
				Rectangle rc = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
				// Growing the clip by one pixel on each side keeps the outline drawn on the edges
				// of rcBounds inside the clip.
				rc.Inflate(1, 1);
				rgnClip = new Region(rc);
			}
			// The clip is the section region narrowed to this shape's own area.
			g.SetClip(rgnSection, CombineMode.Replace);
			g.SetClip(rgnClip, CombineMode.Intersect);

			// With no border style, the shared Pens.Transparent draws an invisible outline. Pen
			// width scales by nScaleY only.
			Pen pen = Pens.Transparent;
			if (m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
			{
				switch (m_nBorderStyle)
				{
					case rmBorderStyle.rmBorderStyleSolid:
						pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
						break;
					case rmBorderStyle.rmBorderStyleDot:
						pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
						pen.DashStyle = DashStyle.Dot;
						break;
					case rmBorderStyle.rmBorderStyleDash:
						pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
						pen.DashStyle = DashStyle.Dash;
						break;
				}
			}

			// The full shape is drawn on rcBounds, and the clip trims it to the partial slice. A
			// shape type not listed here draws nothing.
			switch (m_nShapeType)
			{
				case rmShapeType.rmShapeTypeRectangle:
					if (!m_bTransparent)
					{
						SolidBrush brush = new SolidBrush(m_crBackColor);
						g.FillRectangle(brush, rcBounds);
						brush.Dispose();
					}
					g.DrawRectangle(pen, rcBounds);
					break;
				case rmShapeType.rmShapeTypeRoundRect:
				{
					// The rounded path uses the larger curve value and is disposed after filling
					// and outlining.
					GraphicsPath path = Common.CreateRoundRect(rcBounds, Math.Max(m_nRoundRectCurveHeight, m_nRoundRectCurveWidth));
					if (!m_bTransparent)
					{
						SolidBrush brush = new SolidBrush(m_crBackColor);
						g.FillPath(brush, path);
						brush.Dispose();
					}
					g.DrawPath(pen, path);
					path.Dispose();
					break;
				}
				case rmShapeType.rmShapeTypeCircle:
					if (!m_bTransparent)
					{
						SolidBrush brush = new SolidBrush(m_crBackColor);
						g.FillEllipse(brush, rcBounds);
						brush.Dispose();
					}
					g.DrawEllipse(pen, rcBounds);
					break;
			}

			// Pens.Transparent is a shared system pen, so only pens created above are disposed.
			if (!object.ReferenceEquals(pen, Pens.Transparent))
				pen.Dispose();
			// The clip is cleared rather than restored to any clip set before this call.
			g.ResetClip();
			rgnClip.Dispose();
		}
	}
}
