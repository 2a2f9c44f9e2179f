/*
 * Represents a bitmap placed on a report, loaded either from a layout script or from a byte-array
 * column of a data row, and rendered two ways. SetInfoScript reads the quoted key="value"
 * attributes of an IMAGE tag and hands each pair to ProcessKeyValueScript. It then decodes the
 * base64 text between the IMG tags into the bitmap, and SetData can later replace that bitmap from
 * the row's DataField column. Paint writes an HTML div holding a PNG data-URI img, while Print
 * draws the image, background and border through GDI+ under a clip region. Both keep to the band
 * set by m_bPartial, m_nPartialBegin and m_nPartialEnd.
 */
using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Web.UI;
using System.Drawing.Drawing2D;

namespace RalvoBex.ReportMax
{
	public class ReportMaxImage:ReportMaxControl
	{
		/// <summary>
		/// Bitmap owned by this control: the Image setter disposes the previous one, SetInfoScript
		/// and SetData store private copies, and Paint and Print only read it.
		/// </summary>
		internal Bitmap				m_image = null;
		/// <summary>
		/// When true, Paint writes a CSS opacity and Print uses the translucent draw calls with
		/// m_nTranslucencyLevel. When false, m_crTransparentColor is keyed out of the image
		/// instead.
		/// </summary>
		internal bool				m_bTranslucent = false;
		internal rmImageSizeMode	m_nSizeMode;

		internal string				m_strName = "";
		internal string				m_strDataField = "";
		internal Color				m_crBackColor = Color.White;
		internal Color				m_crBorderColor = Color.Black;
		internal rmBorderStyle		m_nBorderStyle = rmBorderStyle.rmBorderStyleSolid;
		/// <summary>
		/// Opacity on a 0 to 255 scale; Paint divides by 255.0, so the default 128 gives about
		/// 0.502.
		/// </summary>
		internal short				m_nTranslucencyLevel = 128;
		internal Color				m_crTransparentColor = Color.White;	
		internal string				m_strBuddy = "";
		/// <summary>
		/// When true (the default) no background colour is written by Paint or filled by Print.
		/// </summary>
		internal bool				m_bTransparent = true;
        /// <summary>
        /// Multiplier for the image's pixel size when it is not stretched, used by Paint only;
        /// Print scales by its own nScaleX and nScaleY instead.
        /// </summary>
        internal double             m_dScale = 1;
	
		#region Props
		public override string Name
		{
			get{ return m_strName;}
			set{ m_strName = value;}
		}

		public Color BackColor
		{
			get{ return m_crBackColor;}
			set{ m_crBackColor = value;}
		}

		public string DataField
		{
			get{ return m_strDataField;}
			set{ m_strDataField = value;}
		}

		/// <summary>
		/// Assigning a bitmap disposes the one held before, so a bitmap handed in belongs to this
		/// control afterwards, and assigning null releases the current image.
		/// </summary>
		public Bitmap Image
		{
			get{ return m_image;}
			set{ if(m_image != null) {m_image.Dispose();}
				 m_image = value;
			     }
		}

		public rmImageSizeMode SizeMode
		{
			get{ return m_nSizeMode;}
			set{ m_nSizeMode = value;}
		}

		public bool Visible
		{
			get{ return m_bVisible;}
			set{ m_bVisible = value;}
		}

		/// <summary>
		/// The position and size properties take and return logical units. Each access creates a
		/// screen Graphics from the null window handle, converts to or from the stored physical
		/// value with the base-class helpers, and disposes it.
		/// </summary>
		public double Left
		{
			get{ 
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				double nLeft = PhysicalToLogicalPoint(g, m_nLeft);
				g.Dispose();
				return nLeft;
			}
			set{  	
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				m_nLeft = LogicalToPhysicalPoint(g, value);
				g.Dispose();}
		}

		public double Top
		{
			get{ 
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				double nTop = PhysicalToLogicalPoint(g, m_nTop);
				g.Dispose();
				return nTop;
			}
			set{  
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				m_nTop = LogicalToPhysicalPoint(g, value);
				g.Dispose();}
		}

		public double Width
		{
			get{ 
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				double nWidth = PhysicalToLogicalPoint(g, m_nWidth);
				g.Dispose();
				return nWidth;
			}
			set{  
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				m_nWidth = LogicalToPhysicalPoint(g, value);
				g.Dispose();}
		}

		public double Height
		{
			get{ 
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				double nHeight = PhysicalToLogicalPoint(g, m_nHeight);
				g.Dispose();
				return nHeight;
			}
			// Setting Height also resets m_nOriginalHeight to the new physical height, which the
			// other dimension setters do not do.
			set{  
				Graphics g = Graphics.FromHwnd(IntPtr.Zero);
				m_nHeight = LogicalToPhysicalPoint(g, value);
				m_nOriginalHeight = m_nHeight;
				g.Dispose();}		
		}

		public Color BorderColor
		{
			get{ return m_crBorderColor;}
			set{ m_crBorderColor = value;}
		}

		public short BorderWidth
		{
			get{ return m_nBorderWidth;}
			// Values above MAX_BORDER_WIDTH are capped to it; any other value, including zero or a
			// negative one, is stored as given.
			set{ if(value > MAX_BORDER_WIDTH)
				 {	m_nBorderWidth = MAX_BORDER_WIDTH;
					return;
				 }
				 m_nBorderWidth = value;
			     }
		}

		public rmBorderStyle BorderStyle
		{
			get{ return m_nBorderStyle;}
			set{ m_nBorderStyle = value;}
		}

		public short TranslucencyLevel
		{
			get{ return m_nTranslucencyLevel;}
			set{ m_nTranslucencyLevel = value;}
		}
	
		public bool Translucent
		{
			get{ return m_bTranslucent;}
			set{ m_bTranslucent = value;}
		}
	
		public Color TransparentColor
		{
			get{ return m_crTransparentColor;}
			set{ m_crTransparentColor = value;}
		}

		public override string Buddy
		{
			get { return m_strBuddy;}
			set{ m_strBuddy = value;}
		}

		public bool Transparent
		{
			get { return m_bTransparent;}
			set{ m_bTransparent = value;}
		}

		public double Scale
		{
			get { return m_dScale;}
			set{ m_dScale = value;}
		}
         #endregion
		/// <summary>
		/// Expects '&lt;IMAGE ' followed by attributes and then an '&lt;IMG&gt;...&lt;/IMG&gt;'
		/// block; if either opening tag is absent, nothing changes and the previous image and
		/// settings stay.
		/// </summary>
		public override void SetInfoScript(string strScript)
		{
			string  strInfo = "";
			string  strData = "";

			int		nTagLineBegin = strScript.IndexOf("<IMAGE ");
			int		nTagInfoBegin = strScript.IndexOf("<IMG>");
			int		nTagInfoEnd = 0;

			if(nTagLineBegin == -1 || nTagInfoBegin == -1)
				return;

			// getting dimension string
			string  strInfoData = strScript.Substring(nTagInfoBegin);
			// strInfo runs from '<IMAGE ' through the '<' of '<IMG>', so the scan below ends on a
			// character that is not a quote.
			strInfo = strScript.Substring(nTagLineBegin, nTagInfoBegin - nTagLineBegin+1) ;

			// get the information
			int		nStart = 7;
			int	    nCount = 0;
			// bSpaceVaild is true outside a quoted value: spaces and tabs there are dropped and
			// other characters build the key. The first quote switches to inside, where every
			// character is kept.
			bool	bSpaceVaild = true;
			int		nStrInfoLen = strInfo.Length;

			for(int i = nStart; i < nStrInfoLen; i ++)
			{
			    // A quote ends the value only when the next character is not also a quote, so a
			    // doubled quote stays in strData. The completed key="value" text is parsed and the
			    // buffer is reset for the next pair.
			    if(!bSpaceVaild && strInfo[i] == '"' && strInfo[i+1] != '"')
				{
					strData += strInfo[i] ;
				    ProcessKeyValueScript(strData);
	
					nCount = 0;
					strData = "";
					bSpaceVaild = true;
				}
				else if(bSpaceVaild && strInfo[i] == '"')
				{
					strData += strInfo[i] ;

					nCount ++;
					bSpaceVaild = false;
				}
				else if(bSpaceVaild)
				{
					if(strInfo[i] != ' ' && strInfo[i] != '\t')
					{
						strData += strInfo[i] ;
						nCount ++;
					}
				    else
					{
						continue;
					}
				}
				else
				{
					strData += strInfo[i] ;
					nCount ++;
				}
			}

			// image data
			nTagInfoBegin = strInfoData.IndexOf("<IMG>");
			nTagInfoEnd = strInfoData.IndexOf("</IMG>");
			string  strImgData = strInfoData.Substring(nTagInfoBegin);
			strInfo = "" ;
			if(nTagInfoBegin > -1 && nTagInfoEnd > -1)
				strInfo = strImgData.Substring(5, nTagInfoEnd-nTagInfoBegin-5);
			// Clearing first disposes the old bitmap, so a script with an empty IMG body or no
			// closing tag leaves the control with no image.
			Image = null;

			if(strInfo != "")
			{  
				int		   nLength = strInfo.Length;
				char[]	   chars = strInfo.ToCharArray();

				// Text that is not valid base64, or bytes GDI+ cannot read as an image, throw out
				// of this method after the old image has already been released.
				byte[]	   bytes = System.Convert.FromBase64CharArray(chars, 0, nLength);
				System.IO.MemoryStream mstream = new System.IO.MemoryStream(bytes);

				Bitmap img1 = (Bitmap)System.Drawing.Image.FromStream(mstream);
				// The decoded bitmap is copied into a new Bitmap, so the kept image no longer
				// depends on the memory stream; the original is disposed below.
				Bitmap img = new Bitmap(img1);
		
			
				if(img1 != null)
				    Image = img;

				img1.Dispose();
				img1 = null;

				img = null;
				bytes = null;
				chars = null;
				mstream = null;

				
			}
	
		}

		/// <summary>
		/// Parses one key="value" pair: characters before '=' form the key, the quote after '=' is
		/// skipped, and the next quote ends the value and triggers the assignment. Keys are matched
		/// case-sensitively and unknown keys are ignored.
		/// </summary>
		void ProcessKeyValueScript(string strKeyValue)
		{
		
            int     nKeyLen = strKeyValue.Length;
			StringBuilder sb = new StringBuilder() ;

			int     nCount = 0;
			bool    bKey = true;
			string  strKey = "";

			for(int i = 0; i < nKeyLen; i ++)
			{
				if(bKey && strKeyValue[i] == '=')
				{
					strKey = sb.ToString() ;
					sb = null;
					sb = new StringBuilder() ;

					bKey = false;
					if(strKeyValue[i+1] == '"')
						i ++;

					nCount = 0;
				}
				else if(!bKey && strKeyValue[i] == '"')
				{
					if(strKey == "Section")
					{
						sb.ToString() ;
					}
					else if(strKey == "Name")
					{
						m_strName = sb.ToString() ;
					}
					else if(strKey == "DataField")
					{
						DataField = sb.ToString() ;
					}
					else if(strKey == "BackColor")
					{
						// Colours are three space-separated decimal components in red, green, blue
						// order, so "255 0 0" gives red. Fewer than three parts, or a doubled
						// space between them, makes the conversion throw.
						char[] chSpace = {' '};
						string[] bits = sb.ToString().Split(chSpace);
						int r = 0, g = 0, b = 0;
						r = System.Convert.ToInt32(bits[0]);
						g = System.Convert.ToInt32(bits[1]);
						b = System.Convert.ToInt32(bits[2]);
						BackColor = Color.FromArgb(r, g, b);
						bits = null;
					}
					else if(strKey == "BorderColor")
					{
						char[] chSpace = {' '};
						string[] bits = sb.ToString().Split(chSpace);
						int r = 0, g = 0, b = 0;
						r = System.Convert.ToInt32(bits[0]);
						g = System.Convert.ToInt32(bits[1]);
						b = System.Convert.ToInt32(bits[2]);
						BorderColor = Color.FromArgb(r, g, b);
						bits = null;
					}
					else if(strKey == "Left")
					{
						// Dimensions are parsed with the invariant culture, so '.' is the decimal
						// separator whatever the server locale, and they pass through the
						// logical-to-physical setters above.
						Left = System.Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Top")
					{
						Top = System.Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Width")
					{
						Width = System.Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Height")
					{
						Height = System.Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if(strKey == "Buddy")
					{
						Buddy = sb.ToString() ;
					}
					else if(strKey == "SizeMode")
					{
						// Enumerations are stored as their integer values and cast without a range
						// check.
						SizeMode = (rmImageSizeMode)System.Convert.ToInt32(sb.ToString());					
					}
					else if(strKey == "BorderWidth")
					{
						BorderWidth = System.Convert.ToInt16(sb.ToString());		
					}
					else if(strKey == "BorderStyle")
					{
						BorderStyle = (rmBorderStyle)System.Convert.ToInt32(sb.ToString());		
					}
					else if(strKey == "TranslucencyLevel")
					{
						TranslucencyLevel = System.Convert.ToInt16(sb.ToString());		
					}
					else if(strKey == "Visible")
					{
						// Flags are integers: 0 gives false and any other number gives true.
						Visible = (System.Convert.ToInt16(sb.ToString()) == 0 ? false : true);		
					}
					else if(strKey == "Transparent")
					{
						Transparent= (System.Convert.ToInt16(sb.ToString()) == 0 ? false : true);		
					}
					else if(strKey == "Translucent")
					{
						Translucent = (System.Convert.ToInt16(sb.ToString()) == 0 ? false : true);		
					}
					else if(strKey == "Scale")
					{
						Scale = System.Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);			
					}
					else if(strKey == "TransparentColor")
					{
						char[] chSpace = {' '};
						string[] bits = sb.ToString().Split(chSpace);
						int r = 0, g = 0, b = 0;
						r = System.Convert.ToInt32(bits[0]);
						g = System.Convert.ToInt32(bits[1]);
						b = System.Convert.ToInt32(bits[2]);
						TransparentColor = Color.FromArgb(r, g, b);
						bits = null;
					}
				
				
					// The buffer is emptied once a value has been applied, but bKey stays false;
					// SetInfoScript passes one pair per call.
					nCount = 0;
					sb = null;
					sb = new StringBuilder() ;
				}
				else
				{
					sb.Append(strKeyValue[i]);
					nCount ++;
				}
			}
			sb = null;
		}				

		/// <summary>
		/// copy must already be a ReportMaxImage, because the cast below throws otherwise.
		/// base.Clone runs before the image-specific settings are copied.
		/// </summary>
		public override void Clone(ref ReportMaxControl copy, bool bCopyData)
		{
			base.Clone(ref copy, bCopyData);

			ReportMaxImage imgNew = (ReportMaxImage)copy;

			imgNew.Name = Name;
			imgNew.Buddy = Buddy;
			imgNew.BackColor = BackColor ;
			imgNew.BorderColor = BorderColor;
			imgNew.BorderStyle = BorderStyle;
			imgNew.Visible = Visible;

			imgNew.Transparent = Transparent;
			imgNew.DataField = DataField;
			imgNew.TransparentColor = TransparentColor;
			imgNew.Scale = Scale;
			// The bitmap is cloned so the two controls never share one object. It is written to
			// the field directly, so the setter's disposal of a bitmap the copy held before does
			// not run.
			imgNew.m_image = (Image == null) ? null : (Bitmap)Image.Clone();
		

			imgNew.TranslucencyLevel = TranslucencyLevel;
			imgNew.Translucent = Translucent;
			imgNew.SizeMode = SizeMode;
			imgNew.m_bOriginal = false; // not original

		}
		
		/// <summary>
		/// Replaces the image only when the row has a column named by DataField holding a byte
		/// array. A missing column, an exception during lookup, DBNull or any other value type
		/// leave the current image as it was.
		/// </summary>
		public override void SetData(ReportMaxWebViewer viewer, DataRow row)
		{
			if(row == null)
				return;

			object value = null ;
			try
			{
				if(row.Table.Columns.IndexOf(m_strDataField) > -1)
				    value = row[m_strDataField];
			}
			catch
			{
				value = null;
			}
			
			if(value != null)
			{
				if(value.GetType() == typeof(Byte[]))
				{
				
					Byte[] b = (Byte[])value;
					
					System.IO.MemoryStream mstream = new System.IO.MemoryStream(b);
					// As in SetInfoScript, the decoded bitmap is copied and only the copy is kept;
					// bytes that are not a readable image throw out of this method.
					Bitmap img1 = (Bitmap)System.Drawing.Image.FromStream(mstream);
					Bitmap img = new Bitmap(img1);
			
					if(img1 != null)
					    Image = img;

					img1.Dispose();
					img1 = null;

					img = null;
					mstream = null;

				}
			}
		}
		
		public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
		{
			return  base.FormatControl(viewer, PageIn, ref PageOut);
		}
		
		/// <summary>
		/// Writes one div for the control's bounds and, when there is a bitmap, an img inside it.
		/// Each AddAttribute and AddStyleAttribute call is queued on the writer and lands on the
		/// next RenderBeginTag, so every attribute must be added before the tag it belongs to.
		/// </summary>
		public override void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
		{
			if(m_bVisible == false)
				return;
			// A partial slice with no height has nothing to show, so no markup is written at all.
			if(m_bPartial && m_nPartialEnd <= m_nPartialBegin)
				return;

			// partial slice of the bounds
			Rectangle rc;
			// rc is the visible band. With bounds at top 100 and height 300, begin 120 and end 200
			// give top 220 and height 80. Once the slice is finished, the band runs from top 220
			// to the bottom, so its height is 180.
			if(m_bPartial)
			{
				if(m_bPartialFinished)
					rc = new Rectangle(rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, rcBounds.Height - m_nPartialBegin);
				else
					rc = new Rectangle(rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, m_nPartialEnd - m_nPartialBegin);
			}
			else
			{
				rc = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
			}

			// fill background
			if(m_bTransparent == false)
			{
				writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, Common.ColorToJavascript(m_crBackColor));
			}

			// draw Border
			if(m_nBorderStyle != rmBorderStyle.rmBorderStyleTransparent)
			{
				writer.AddStyleAttribute(HtmlTextWriterStyle.BorderColor, Common.ColorToJavascript(m_crBorderColor));
				writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, m_nBorderWidth.ToString() + "px");
				if(m_nBorderStyle == rmBorderStyle.rmBorderStyleSolid)
					writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "solid");
				else if(m_nBorderStyle == rmBorderStyle.rmBorderStyleDot)
					writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "dotted");
				else if(m_nBorderStyle == rmBorderStyle.rmBorderStyleDash)
					writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "dashed");
			}

			writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmwvcss1");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Left, rc.Left.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Top, rc.Top.ToString() + "px");
			writer.AddAttribute(HtmlTextWriterAttribute.Width, rc.Width.ToString() + "px");
			writer.AddAttribute(HtmlTextWriterAttribute.Height, rc.Height.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, rc.Width.ToString() + "px");
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, rc.Height.ToString() + "px");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			// draw image: the bitmap goes into the page as a PNG data URI, stretched over the
			// bounds or centred at its size times Scale, as Paint draws it in ReportMaxViewer
			if(m_image != null)
			{
				// A copy is drawn so that MakeTransparent does not alter the stored bitmap.
				Bitmap im = new Bitmap(m_image);
				if(!m_bTranslucent)
					im.MakeTransparent(m_crTransparentColor);

				int nWidth = rcBounds.Width, nHeight = rcBounds.Height;
				// Non-stretched images are centred in the full bounds, not the band, and then
				// shifted up by the band's offset. Bounds of 300 by 200, a 100 by 50 image and
				// Scale 2 give a 200 by 100 img with margins of 50 left and 50 top. A band
				// starting 120 below the bounds top makes the top margin -70.
				if(m_nSizeMode != rmImageSizeMode.rmImageSizeModeStretched)
				{
					nWidth = (int)(im.Width * m_dScale);
					nHeight = (int)(im.Height * m_dScale);
					writer.AddStyleAttribute("margin-left", ((rcBounds.Width - nWidth) / 2).ToString() + "px");
					writer.AddStyleAttribute("margin-top", ((rcBounds.Height - nHeight) / 2 - (rc.Top - rcBounds.Top)).ToString() + "px");
				}
				else
				{
					// A stretched image fills the whole bounds, and the margin rcBounds.Top -
					// rc.Top moves it up so the band shows the matching part, for example -120 for
					// a band starting 120 lower.
					writer.AddStyleAttribute("margin-top", (rcBounds.Top - rc.Top).ToString() + "px");
				}
				writer.AddStyleAttribute("display", "block");
				if(m_bTranslucent)
					writer.AddStyleAttribute("opacity", (m_nTranslucencyLevel / 255.0).ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.AddAttribute(HtmlTextWriterAttribute.Width, nWidth.ToString());
				writer.AddAttribute(HtmlTextWriterAttribute.Height, nHeight.ToString());
				writer.AddAttribute(HtmlTextWriterAttribute.Src, "data:image/png;base64," + Convert.ToBase64String(Common.PngBytes(im)));
				writer.AddAttribute(HtmlTextWriterAttribute.Alt, m_strName);
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();

				im.Dispose();
				im = null;
			}

			writer.RenderEndTag();
		}
		
		/// <summary>
		/// Draws onto g, clipped to the section region intersected with the partial band. The band
		/// offsets are unscaled and are multiplied by nScaleY, so begin 20 at nScaleY 1.5 starts
		/// the band 30 below rcBounds.Top.
		/// </summary>
		public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, 
									double nScaleX, double nScaleY, Region rgnSection)
		{
		
			if(m_bVisible == false)
				return;

			// partial clip region
			Region  rgnClip;
 
			if(m_bPartial)
			{
				if(m_bPartialFinished)
				{
					RectangleF rc =	new RectangleF(rcBounds.Left, 
						rcBounds.Top+(float)(m_nPartialBegin * nScaleY), rcBounds.Width,
						rcBounds.Height - (float)(m_nPartialBegin * nScaleY)) ;
								
					// Each clip rectangle is grown by 1 on every side, so a band 50 high clips an
					// area 52 high starting 1 above it.
					rc.Inflate(1, 1);
					rgnClip = new Region(rc);
				}
				else
				{
					RectangleF rc =	new RectangleF(rcBounds.Left, 
						rcBounds.Top+(float)(m_nPartialBegin * nScaleY), 
						rcBounds.Width, 
						(float)((m_nPartialEnd - m_nPartialBegin) * nScaleY)) ;
								
					rc.Inflate(1, 1);
					rgnClip = new Region(rc);
			
				}
			}
			else
			{
				RectangleF rc =	new RectangleF(rcBounds.Left, 
					rcBounds.Top, 
					rcBounds.Width, 
					rcBounds.Height) ;
				rc.Inflate(1, 1);
				rgnClip = new Region(rc);
			}
			
			// The section region replaces any earlier clip and the band is intersected with it, so
			// nothing is drawn outside both. The clip is reset at the end, while rgnSection stays
			// with the caller.
			g.SetClip(rgnSection, CombineMode.Replace);
			g.SetClip(rgnClip, CombineMode.Intersect);
			
			// get bounds size
			int  nWidth = rcBounds.Width;
			int  nHeight = rcBounds.Height;
			
			// fill background
			if(m_bTransparent == false)
			{
				// The fill covers the whole bounds, and the clip limits it to the band.
				SolidBrush		brush = new SolidBrush(m_crBackColor);
				g.FillRectangle(brush, rcBounds);
				brush.Dispose();
				brush = null;
			}

			// draw image
			Rectangle rcImage;
 			Bitmap im = m_image;
			
			// When output is scaled and the image is not stretched, it is first resampled into a
			// temporary bitmap of the scaled size. That bitmap is disposed after drawing under the
			// same condition, and m_image itself is not replaced.
			if(im != null && (nScaleX != 1 || nScaleY != 1) && m_nSizeMode != rmImageSizeMode.rmImageSizeModeStretched)
			{
				Bitmap	imgScale = new Bitmap((int)(im.Width * nScaleX), (int)(im.Height * nScaleY));
				Graphics gScale= Graphics.FromImage(imgScale);

				Rectangle rcScale = new Rectangle(0, 0, (int)(im.Width * nScaleX), 
                                                 (int)(im.Height * nScaleY));
				Common.StretchImage(gScale, im, rcScale, Color.FromArgb(0, 1, 2));
		  
				gScale.Dispose();

				im = imgScale ;
			}
			
			int nLeft = 0, nTop = 0, nRight = 0, nBottom = 0;

			// The image is centred in the bounds: bounds 200 wide and an image 120 wide give nLeft
			// 40 and nRight 160. With no image, both edges meet in the middle, giving an empty
			// rectangle.
			nLeft = (nWidth-(im==null? 0:im.Width))/2;
			nRight = nLeft + (im==null? 0:im.Width);

			nTop = (nHeight -(im==null? 0:im.Height))/2;
			nBottom = nTop + (im==null? 0:im.Height);

			rcImage = new Rectangle(rcBounds.Left + nLeft, rcBounds.Top + nTop, 
				nRight - nLeft, nBottom - nTop);

			if(im != null)
			{
				// Stretched images are drawn into rcBounds; the others go into the centred rcImage
				// at their pixel size, pre-scaled when needed.
				if(m_nSizeMode == rmImageSizeMode.rmImageSizeModeStretched)
				{
					rcImage = new Rectangle(0, 0, nWidth, nHeight);
			
					if(m_bTranslucent)
						Common.StretchTranslucentImage(g, im, rcBounds, m_nTranslucencyLevel);
					else
						Common.StretchImage(g, im, rcBounds, m_crTransparentColor);
				}
				else
				{
					if(m_bTranslucent)
						Common.DrawTranslucentImage(g, im, rcImage, m_nTranslucencyLevel);        
					else
						Common.DrawImage(g, im, rcImage, m_crTransparentColor);        
				}

				if((nScaleX != 1 || nScaleY != 1) && m_nSizeMode != rmImageSizeMode.rmImageSizeModeStretched)
				{
					im.Dispose();
					im = null;
				}
			}


			// draw Border
			Pen pen = System.Drawing.Pens.Transparent;
			// The pen width is scaled by nScaleY only. A transparent style, or any style other
			// than solid, dot and dash, keeps the shared Pens.Transparent, which is drawn but not
			// disposed; only pens created here are disposed.
			if(m_nBorderStyle != rmBorderStyle.rmBorderStyleTransparent) 
			{	
				if(m_nBorderStyle == rmBorderStyle.rmBorderStyleSolid)
				{
					pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
				}
				else if(m_nBorderStyle == rmBorderStyle.rmBorderStyleDot)
				{
					pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
					pen.DashStyle = DashStyle.Dot ;
				}
				else if(m_nBorderStyle == rmBorderStyle.rmBorderStyleDash)
				{
					pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
					pen.DashStyle = DashStyle.Dash ;
				}
			}
			g.DrawRectangle(pen, rcBounds);

			if(pen != System.Drawing.Pens.Transparent)
			{
				pen.Dispose(); pen = null;
			}
		
			g.ResetClip();
			rgnClip.Dispose();
			rgnClip = null;
		}
	}
}
