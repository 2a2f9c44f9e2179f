/*
 * A report control that draws a barcode: it keeps layout, colour, font and barcode settings, and
 * SetInfoScript fills them from a script of Key="Value" pairs. SetData may then replace the
 * encoded text with a value from a data row. FormatControl decides how much of the control's
 * height fits on the current page. It records that slice in the partial fields m_bPartial,
 * m_nPartialBegin, m_nPartialEnd and m_bPartialFinished. Print reads those fields to clip drawing
 * to the slice, paints background and border, and hands the text to BarcodeGenerator. Print
 * therefore relies on FormatControl having set the partial fields for the same page first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.Web.UI;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Positions and sizes live in base-class physical units (m_nLeft, m_nTop, m_nWidth,
    /// m_nHeight), while the public double properties expose them in logical units.
    /// </summary>
    public class ReportMaxBarcode : ReportMaxControl
	{
		internal string m_strText = "";
		internal string m_strName = "";
		/// <summary>
		/// The numeric value is cast directly to BarcodeGenerator.barAlignment in Print, so both
		/// enums must keep matching values.
		/// </summary>
		internal rmCaptionHorizontalAlignment m_nAlignment = rmCaptionHorizontalAlignment.rmHAlignCenter;
		internal System.Drawing.Color m_crBackColor = System.Drawing.Color.White;
        internal System.Drawing.Color m_crBorderColor = System.Drawing.Color.LightGray;
        internal System.Drawing.Color m_crForeColor = System.Drawing.Color.Black;
		/// <summary>
		/// The Font setter replaces this with the object returned by Common's font resource lookup,
		/// so the field holds that shared resource.
		/// </summary>
		internal System.Drawing.Font m_font = SystemFonts.DefaultFont;
        internal rmBorderStyle m_nBorderStyle;
		/// <summary>
		/// Margins are in physical units and are scaled by nScaleX or nScaleY in Print. Their
		/// setters reject a value whose sum with the opposite margin exceeds the width or height.
		/// </summary>
		internal Int16 m_nLeftMargin = 3;
		internal Int16 m_nTopMargin = 3;
		internal Int16 m_nRightMargin = 3;
		internal Int16 m_nBottomMargin = 3;
		internal bool m_bTransparent = false;
		internal string m_strDataField = "";
		internal int m_nTextWidth = 0;
		internal int m_nTextHeight = 0;
		internal string m_strBuddy = "";

        internal bool m_bShowText = true;

        internal rmBarcodeType m_nBarcodeType = rmBarcodeType.rmBarcodeTypeCode128;
        /// <summary>
        /// The PDF417 settings are passed to the generator unchanged, while the bar width is
        /// multiplied by the horizontal print scale first.
        /// </summary>
        internal Int16 m_nPDF417ColCount = 5;
        internal Int16 m_nPDF417RowCount = 4;
        internal Int16 m_nPDF417ErrorLevel = 2;
        internal Int16 m_nBarWidth = 2;

        public ReportMaxBarcode()
		{
		}

		public	override string Name 
		{
			get 
			{
				return (m_strName);
			}
			set
			{
				m_strName = value;
			}
		}

		public	rmCaptionHorizontalAlignment Alignment 
		{
			get 
			{
				return (m_nAlignment);
			}
			set
			{
				m_nAlignment = value;
			}
		}

		public	Color BackColor 
		{
			get 
			{
				return (m_crBackColor);
			}
			set
			{
				m_crBackColor = value;
			}
		}

        public string DataField
        {
            get
            {
                return (m_strDataField);
            }
            set
            {
                m_strDataField = value;
            }
        }

		public Font Font
		{
			get 
			{
				return (m_font);
			}
			set
			{
				// A null font is stored directly, bypassing the resource lookup.
				if (value == null)
				{
					m_font = null;
					return;
				}
                // The lookup runs first, and only when it finds nothing is the font registered and
                // looked up again, so the same font is not registered twice.
                if ((m_font = Common.ReportMaxGetFontResource(value)) == null)
				{
                    Common.ReportMaxAddFontResource(value);
                    m_font = Common.ReportMaxGetFontResource(value);
				}
			}
		}

		public Color ForeColor 
		{
			get 
			{
				return (m_crForeColor);
			}
			set
			{
				m_crForeColor = value;
			}
		}

		public double Left
		{
			get 
			{			
				// Graphics for window handle zero supply the device context used by the base-class
				// unit conversion. A context is created and disposed on every get and set.
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double nLeft = PhysicalToLogicalPoint(g, this.m_nLeft);
				g.Dispose();
				return (nLeft);
			}
			set 
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				this.m_nLeft = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
		}

		public double Top
		{
			get 
			{			
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double nTop = PhysicalToLogicalPoint(g, this.m_nTop);
				g.Dispose();
				return (nTop);
			}
			set 
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				this.m_nTop = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
		}

		public double Width
		{
			get 
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double nWidth = PhysicalToLogicalPoint(g, this.m_nWidth);
				g.Dispose();
				return (nWidth);
			}
			set 
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				this.m_nWidth = LogicalToPhysicalPoint(g, value);
				g.Dispose();
			}
		}

		public double Height
		{
			get 
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				double nHeight = PhysicalToLogicalPoint(g, this.m_nHeight);
				g.Dispose();
				return (nHeight);
			}
			set 
			{
				Graphics g = Graphics.FromHwnd(new IntPtr(0));
				this.m_nHeight = LogicalToPhysicalPoint(g, value);
				// Setting Height also records the same physical value in m_nOriginalHeight.
				this.m_nOriginalHeight = this.m_nHeight;
				g.Dispose();
			}
		}

		/// <summary>
		/// SetData overwrites this with the row value, and Print passes it to the generator as the
		/// content to encode.
		/// </summary>
		public string Text
		{
			get 
			{
				return (m_strText);
			}
			set 
			{
				m_strText = value;
			}
		}

		public bool Visible
		{
			get 
			{
				return (m_bVisible);
			}
			set 
			{
				m_bVisible = value;
			}
		}

        public Color BorderColor
        {
            get
            {
                return (m_crBorderColor);
            }
            set
            {
                m_crBorderColor = value;
            }
        }

        public Int16 BorderWidth
        {
            get
            {
                return (m_nBorderWidth);
            }
            set
            {
				// Values above MAX_BORDER_WIDTH are clamped rather than rejected, so a script
				// asking for more gets the maximum.
				if (value > MAX_BORDER_WIDTH)
					m_nBorderWidth = MAX_BORDER_WIDTH;
				else
					m_nBorderWidth = value;
            }
        }

        public rmBorderStyle BorderStyle
        {
            get
            {
                return (m_nBorderStyle);
            }
            set
            {
                m_nBorderStyle = value;               
            }
        }

        public Int16 LeftMargin
        {
            get
            {
                return (m_nLeftMargin);
            }
            set
            {
                // The check uses the current m_nWidth. If the script lists margins before Width,
                // they are tested against the earlier width and may be silently dropped.
                if (value + m_nRightMargin <= this.m_nWidth)
                {
                    m_nLeftMargin = value;
                }
                // else ignore                    
            }
        }

        public Int16 TopMargin
        {
            get
            {
                return (m_nTopMargin);
            }
            set
            {
                // Same rule vertically: top plus bottom margin may not exceed m_nHeight, and a
                // rejected value leaves the old margin in place.
                if (value + m_nBottomMargin <= this.m_nHeight)
                {
                    m_nTopMargin = value;
                }
                // else ignore
            }
        }

        public Int16 RightMargin
        {
            get
            {
                return (m_nRightMargin);
            }
            set
            {
                if (value + m_nLeftMargin <= this.m_nWidth)
                {
                    m_nRightMargin = value;
                }
                // else ignore                    
            }
        }

        public Int16 BottomMargin
        {
            get
            {
                return (m_nBottomMargin);
            }
            set
            {
                if (value + m_nTopMargin <= this.m_nHeight)
                {
                    m_nBottomMargin = value;
                }
                // else ignore
            }
        }

		public	override string Buddy 
		{
			get 
			{
				return (this.m_strBuddy);
			}
			set
			{
				m_strBuddy = value;
			}
		}

		public	bool Transparent 
		{
			get 
			{
				return (m_bTransparent);
			}
			set
			{
				m_bTransparent = value;
			}
		}

        public rmBarcodeType BarcodeType
        {
            get
            {
                return (m_nBarcodeType);
            }
            set
            {
                m_nBarcodeType = value;
            }
        }

        public Int16 PDF417ColCount
        {
            get
            {
                return (m_nPDF417ColCount);
            }
            set
            {
                m_nPDF417ColCount = value;
            }
        }

        public Int16 PDF417RowCount
        {
            get
            {
                return (m_nPDF417RowCount);
            }
            set
            {
                m_nPDF417RowCount = value;
            }
        }

        public Int16 PDF417ErrorLevel
        {
            get
            {
                return (m_nPDF417ErrorLevel);
            }
            set
            {
                m_nPDF417ErrorLevel = value;
            }
        }

        public Int16 BarWidth
        {
            get
            {
                return (m_nBarWidth);
            }
            set
            {
                m_nBarWidth = value;
            }
        }

        public bool ShowText 
		{
			get 
			{
				return (m_bShowText);
			}
			set
			{
				m_bShowText = value;
			}
		}

		/// <summary>
		/// Splits a control script into Key="Value" tokens and hands each one to
		/// ProcessKeyValueScript. A token closes only at the quote that ends its value. Spaces are
		/// skipped only before a token starts, because nCount is zero only then. So in ` Name="B1"
		/// Text="12 34"` the two tokens are `Name="B1"` and `Text="12 34"`, with the inner space
		/// kept. An unquoted value such as Left=1 is carried into the same token as the pairs after
		/// it.
		/// </summary>
		public override void SetInfoScript(string strScript)
		{
            // Control: Label1 "Section=12 Name="Label1" LeftMargin=1 TopMargin=1 RightMargin=1 BottomMargin=1 Left=1 Top=1 Width=20 Height=5 BackColor="white" ForeColor="Black" BorderStyle="0" BorderWidth="1" BorderColor="Black" Alignment="0" Font="0 Arial 0 0 0 120 0 54(,)" TextType="0" Text="" Visible=1"
			int nLen = strScript.Length;
			System.Text.StringBuilder sbBuffer = new System.Text.StringBuilder();
			bool bIsKeyPart = true;
			int nCount = 0;
			// Text after the last closing quote, such as a trailing '>', never reaches a closing
			// quote and is discarded when the loop ends.
			for (int i = 9; i < nLen; i++)	// 9 : getting rid of "<BARCODE "
			{
				if (!bIsKeyPart && strScript[i] == '"')
				{
					sbBuffer.Append(strScript[i]);
					ProcessKeyValueScript(sbBuffer.ToString());
					sbBuffer = null;
					sbBuffer = new System.Text.StringBuilder();
					bIsKeyPart = true;
					nCount = 0;
				}
				else if ((bIsKeyPart) && (strScript[i] == '"'))
				{
					sbBuffer.Append(strScript[i]);
					bIsKeyPart = false;
					++nCount;
				}
                else if ((nCount == 0) && (strScript[i] == ' '))
                    continue;
				else
				{
					sbBuffer.Append(strScript[i]);
					++nCount;
				}
			}
			sbBuffer = null;
		}

		/// <summary>
		/// The first '=' ends the key, and one opening quote after it is skipped. Later characters,
		/// including further '=' signs, go into the value until the next quote. The value is then
		/// applied by key. Keys that are not listed, and Section, are ignored.
		/// </summary>
		private void ProcessKeyValueScript(string strKeyValue)
		{					
			int nTokenLen = strKeyValue.Length;
			System.Text.StringBuilder sbBuffer = new System.Text.StringBuilder();
			int nCount = 0;
			bool bKey = true;
			string strKey = "";
			for (int j = 0; j < nTokenLen; j++)
			{
				if ((bKey) && (strKeyValue[j] == '='))
				{
					strKey = sbBuffer.ToString();
					bKey = false;
					// now jump the existing " char
					if (strKeyValue[j + 1] == '"')
		            {
			            // Skipping the quote here keeps it from being taken as the value's closing
			            // quote.
			            ++j;
		            }
					nCount = 0;
					sbBuffer = null;
					sbBuffer = new System.Text.StringBuilder();
				}
				else if ((!bKey) && (strKeyValue[j] == '"'))
				{
                    if (strKey == "Section")
                    {
                    }
					else if (strKey == "Name")
					{
						m_strName = sbBuffer.ToString();
					}
                    else if (strKey == "DataField")
                    {
                        this.DataField = sbBuffer.ToString();
                    }
					else if (strKey == "Buddy")
					{
						this.Buddy = sbBuffer.ToString();
					}
					else if (strKey == "Text")
					{
						this.Text = sbBuffer.ToString();
					}
					else if (strKey == "Alignment")
					{
						// The integer is cast to the enum without a range check. Convert.ToInt32
						// throws FormatException on a non-numeric value, which ends the whole
						// SetInfoScript call.
						this.Alignment = (rmCaptionHorizontalAlignment)Convert.ToInt32(sbBuffer.ToString());
					}
                    else if (strKey == "BorderWidth")
                    {
                        this.BorderWidth = Convert.ToInt16(sbBuffer.ToString());
                    }
                    else if (strKey == "BorderStyle")
                    {
                        this.BorderStyle = (rmBorderStyle)Convert.ToInt32(sbBuffer.ToString());
                    }
					else if (strKey == "LeftMargin")
					{
						// Margins go through their property setters, so the width and height
						// limits apply during loading too.
						this.LeftMargin = Convert.ToInt16(sbBuffer.ToString());
					}
					else if (strKey == "TopMargin")
					{
						this.TopMargin = Convert.ToInt16(sbBuffer.ToString());
					}
					else if (strKey == "RightMargin")
					{
						this.RightMargin = Convert.ToInt16(sbBuffer.ToString());
					}
					else if (strKey == "BottomMargin")
					{
						this.BottomMargin = Convert.ToInt16(sbBuffer.ToString());
					}
					else if (strKey == "Visible")
					{
						// Any nonzero number means visible; only "0" hides the control.
						this.Visible = Convert.ToInt16(sbBuffer.ToString()) == 0 ? false : true;
					}
					else if (strKey == "BackColor")
					{
						// A colour value is three space-separated decimal integers, red, green and
						// blue. For example, "255 255 255" gives white. Fewer than three tokens
						// throws IndexOutOfRangeException, and a component outside 0 to 255 makes
						// Color.FromArgb throw.
						char[] separators = {' '};
						string[] tokensForColor = sbBuffer.ToString().Split(separators);
						int nBackColorR = 0;
						int nBackColorG = 0;
						int nBackColorB = 0;
						nBackColorR = Convert.ToInt32(tokensForColor[0]);
						nBackColorG = Convert.ToInt32(tokensForColor[1]);
						nBackColorB = Convert.ToInt32(tokensForColor[2]);
						this.BackColor = Color.FromArgb(nBackColorR, nBackColorG, nBackColorB);
						tokensForColor = null;
					}
					else if (strKey == "ForeColor")
					{
						char[] separators = {' '};
						string[] tokensForColor = sbBuffer.ToString().Split(separators);
						int nForeColorR = 0;
						int nForeColorG = 0;
						int nForeColorB = 0;
						nForeColorR = Convert.ToInt32(tokensForColor[0]);
						nForeColorG = Convert.ToInt32(tokensForColor[1]);
						nForeColorB = Convert.ToInt32(tokensForColor[2]);
						this.ForeColor = Color.FromArgb(nForeColorR, nForeColorG, nForeColorB);
						tokensForColor = null;
					}
					else if (strKey == "BorderColor")
					{
						char[] separators = {' '};
						string[] tokensForColor = sbBuffer.ToString().Split(separators);
						int nBorderColorR = 0;
						int nBorderColorG = 0;
						int nBorderColorB = 0;
						nBorderColorR = Convert.ToInt32(tokensForColor[0]);
						nBorderColorG = Convert.ToInt32(tokensForColor[1]);
						nBorderColorB = Convert.ToInt32(tokensForColor[2]);
						this.BorderColor = Color.FromArgb(nBorderColorR, nBorderColorG, nBorderColorB);
						tokensForColor = null;
					}
					else if (strKey == "Left")
					{
						// Invariant culture makes '.' the decimal separator whatever the machine
						// locale is. The setter converts the logical value to physical units.
						this.Left = Convert.ToDouble(sbBuffer.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (strKey == "Top")
					{
						this.Top = Convert.ToDouble(sbBuffer.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (strKey == "Width")
					{
						this.Width = Convert.ToDouble(sbBuffer.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (strKey == "Height")
					{
						this.Height = Convert.ToDouble(sbBuffer.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (strKey == "Font")
					{
						// Tokens 0, 5 and 6 are parsed only so that a non-integer there still
						// throws; their values are discarded.
						char[] separators = {' '};
						string[] tokens = sbBuffer.ToString().Split(separators);
						// 0 : 문자 cell 옆방향의 pitch, 1 : Bold, 2 : Italc, 3 : Underline, 4 : StrikeOut, 5 : 문자 cell 세로방향의 pitch, 6 : 문자 코드셋, 7 : 폰트의 크기(*10000), 문자열 : 폰트 이름, 문자열 : 문자셋
                        Convert.ToInt32(tokens[0]);
                        int nBold = Convert.ToInt32(tokens[1]);
						int nItalic = Convert.ToInt32(tokens[2]);
						int nUnderline = Convert.ToInt32(tokens[3]);
						int nStrikeOut = Convert.ToInt32(tokens[4]);
                        Convert.ToInt32(tokens[5]);
                        Convert.ToInt32(tokens[6]);
						// The size is stored in ten-thousandths of a point, so 100000 becomes 10
						// pt at the division below.
						int nFontSize = Convert.ToInt32(tokens[7]);
						// The font name is the text between the first '(' and the first ')' in the
						// whole value.
						string strFontName = sbBuffer.ToString().Substring(sbBuffer.ToString().IndexOf("(") + 1, sbBuffer.ToString().IndexOf(")") - sbBuffer.ToString().IndexOf("(") - 1);
						tokens = null;
						FontStyle fs = FontStyle.Regular;
						// Bold starts the flag set and the other styles are OR-ed on. For example,
						// bold 1, italic 1 and underline 0 give Bold | Italic.
						if (nBold != 0)
						{
							fs = FontStyle.Bold;
						}
						if (nItalic != 0)
						{
							fs = fs | FontStyle.Italic;
						}
						if (nUnderline != 0)
						{
							fs = fs | FontStyle.Underline;
						}
						if (nStrikeOut != 0)
						{
							fs = fs | FontStyle.Strikeout;
						}
						Font fontInfo = new Font(strFontName, nFontSize / (float)10000, fs, System.Drawing.GraphicsUnit.Point);
						this.Font = fontInfo;
						// The setter keeps the object from the font resource lookup, and this
						// temporary font is disposed right after it has been handed over.
						fontInfo.Dispose();
						fontInfo = null;
					}
                    else if (strKey == "Type")
                    {
                        this.BarcodeType = (rmBarcodeType)(Convert.ToInt32(sbBuffer.ToString()));
                    }
                    else if (strKey == "PDF417ColCount")
                    {
                        this.PDF417ColCount = Convert.ToInt16(sbBuffer.ToString());
                    }
                    else if (strKey == "PDF417RowCount")
                    {
                        this.PDF417RowCount = Convert.ToInt16(sbBuffer.ToString());
                    }
                    else if (strKey == "PDF417ErrorLevel")
                    {
                        this.PDF417ErrorLevel = Convert.ToInt16(sbBuffer.ToString());
                    }
                    else if (strKey == "BarWidth")
                    {
                        this.BarWidth = Convert.ToInt16(sbBuffer.ToString());
                    }
                    else if (strKey == "ShowText")
                    {
                        this.ShowText = Convert.ToInt16(sbBuffer.ToString()) == 0 ? false : true;
                    }
				}
				else
				{
					sbBuffer.Append(strKeyValue[j]);
					++nCount;
				}
			}
			sbBuffer = null;
		}

		/// <summary>
		/// The base class copies its shared fields first. The cast then requires copy to already be
		/// a ReportMaxBarcode.
		/// </summary>
		public override void Clone(ref ReportMaxControl copy, bool bCopyData)
		{
			base.Clone(ref copy, bCopyData);
			ReportMaxBarcode obj = (ReportMaxBarcode)copy;
			obj.m_strText = this.m_strText;
			obj.m_strName = this.m_strName;
			obj.m_strBuddy = this.m_strBuddy;
			obj.m_nAlignment = this.m_nAlignment;
			obj.m_crBackColor = this.m_crBackColor;
			obj.m_crBorderColor = this.m_crBorderColor;
			obj.m_crForeColor = this.m_crForeColor;
            obj.m_nBorderStyle = this.m_nBorderStyle;
			obj.m_nLeftMargin = this.m_nLeftMargin;
			obj.m_nTopMargin = this.m_nTopMargin;
			obj.m_nRightMargin = this.m_nRightMargin;
			obj.m_nBottomMargin = this.m_nBottomMargin;
			obj.m_bVisible = this.m_bVisible;
			obj.m_bTransparent = this.m_bTransparent;
            obj.m_strDataField = this.m_strDataField;
            obj.m_bShowText = this.m_bShowText;
            obj.m_nBarcodeType = this.m_nBarcodeType;
            obj.m_nPDF417ColCount = m_nPDF417ColCount;
            obj.m_nPDF417RowCount = m_nPDF417RowCount;
            obj.m_nPDF417ErrorLevel = this.m_nPDF417ErrorLevel;
            obj.m_nBarWidth = m_nBarWidth;
            // The font is shared by reference, so the original and the copy point at the same font
            // resource.
            obj.m_font = this.m_font;
		}
        
        /// <summary>
        /// Replaces Text with the row's value in the DataField column. A null row, a missing column
        /// or a lookup exception leaves Text as it was. A database null arrives as DBNull.Value,
        /// whose ToString is empty, so Text becomes "".
        /// </summary>
        public override void SetData(ReportMaxWebViewer viewer, DataRow row)
        {
            if (row == null)
                return;

            string strDataField = this.DataField;
            string strData = null;
            object objData = null;
            try
            {
                if (row.Table.Columns.IndexOf(strDataField) > -1)
                    objData = row[strDataField];
            }
            catch
            {
                objData = null;
            }
            if (objData != null)
            {
                if (objData.GetType() == typeof(String))
                    strData = (String)objData;
                else
                    strData = objData.ToString();

                if (strData != null)
                {
                    this.Text = strData;
                    strData = null;
                }
            }
        }

		/// <summary>
		/// Lays the control out on the current page and returns the bottom position it uses, m_nTop
		/// plus the laid-out height plus m_nPartialBegin. Controls that do not fit are added to
		/// viewer.m_aPartialControls for continuation.
		/// </summary>
		public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
		{
			PageOut = PageIn;
			if (!m_bVisible)
			{
				return 0;
			}

			Int32 nBarcodeHeight = m_nHeight;
			if (m_bPartial)
            {
				m_bPartialBegan = false; 
				// Example: height 100, begin 40, top 10 and m_nAvailHeight 40 give 60 remaining
				// but only 30 available. So 30 units are laid out, m_nPartialEnd becomes 70, and
				// the return is 10 + 30 + 40 = 80.
				Int32 nRemainHeight = nBarcodeHeight - m_nPartialBegin;
				Int32 nAvailableHeight = viewer.m_nAvailHeight - m_nTop;
                if (nAvailableHeight >= nRemainHeight)
                {
                    nBarcodeHeight = nRemainHeight;
					m_nPartialEnd = m_nPartialBegin + nRemainHeight;
					m_bPartialFinished = true;
					// When the rest fits and the slice began at zero, the whole control fitted, so
					// it is no longer treated as partial.
					m_bPartial = m_nPartialBegin > 0;
                }
                else
                {
					nBarcodeHeight = nAvailableHeight;
					m_bPartial = true;
					m_nPartialEnd = m_nPartialBegin + nBarcodeHeight;
					m_bPartialFinished = false;
					viewer.m_aPartialControls.Add(this);
                }
            }
			else
			{
				// For example, with top 10, height 50 and m_nAvailHeight 100, the 90 units
				// available are enough and the result is 60. With m_nAvailHeight 40 only 30 are
				// available, so nothing is laid out here and the result is 10.
				Int32 nObjectHeight = nBarcodeHeight;
				Int32 nAvailableHeight = viewer.m_nAvailHeight - m_nTop;
                if (nAvailableHeight >= nObjectHeight)
                {
                    nBarcodeHeight = nObjectHeight;
					m_bPartial = false;
					m_nPartialBegin = 0;
					m_nPartialEnd = 0;
					m_bPartialFinished = true;
					m_bPartialBegan = false;
                }
                else
                {
					nBarcodeHeight = 0;
					m_bPartial = true;
					m_nPartialBegin = 0;
					// An end of -1 below a begin of 0 makes Print skip the control on this page.
					m_nPartialEnd = -1;
					m_bPartialFinished = false;
					m_bPartialBegan = true;
					viewer.m_aPartialControls.Add(this);
                }
			}
			return (m_nTop + nBarcodeHeight + m_nPartialBegin);
		}

		public override void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
		{
			base.Paint(viewer, writer, rcBounds);
		}

        public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
		{
			if (!m_bVisible)
			{
				return;
			}
			// A slice whose end is not above its begin has no height to draw, as with the -1 end
			// set when nothing fitted.
			if (m_bPartial)
			{
				if (m_nPartialEnd <= m_nPartialBegin)
				{
					return;
				}
			}

			Region rgnRect = null;
			// The clip keeps only the slice laid out on this page. For example, with bounds top
			// 100, scale 2, begin 40 and end 70, an unfinished slice clips from 180 with height
			// 60. A finished slice clips from begin down to the bottom of the bounds.
			if (m_bPartial)
			{
				if (m_bPartialFinished)
				{
					RectangleF rcfRect = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, (float)(rcBounds.Height - (m_nPartialBegin * nScaleY)));
					rgnRect = new Region(rcfRect);
				}
				else
				{
					RectangleF rcfRect = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
					rgnRect = new Region(rcfRect);
				}
			}
			else
			{
				RectangleF rcfRect = new RectangleF(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
				rgnRect = new Region(rcfRect);
			}
			// The section region replaces any earlier clip, and the slice rectangle is then
			// intersected with it, so drawing stays inside both.
			g.SetClip(rgnSection, System.Drawing.Drawing2D.CombineMode.Replace);
			g.SetClip(rgnRect, System.Drawing.Drawing2D.CombineMode.Intersect);

			// Margins are scaled to device units. With all margins 3 and scale 2, the text area is
			// inset 6 on each side and is 12 narrower and 12 shorter than the bounds.
			Rectangle rcText = new Rectangle(rcBounds.Left + (int)(m_nLeftMargin * nScaleX), rcBounds.Top + (int)(m_nTopMargin * nScaleY), rcBounds.Width - (int)((m_nRightMargin + m_nLeftMargin) * nScaleX), rcBounds.Height - (int)((m_nBottomMargin + m_nTopMargin) * nScaleY));

			// The background covers the whole bounds, margins included, not just the barcode area.
			if (!m_bTransparent)
			{
				Brush brush = new SolidBrush(m_crBackColor);
				g.FillRectangle(brush, rcBounds);
				brush.Dispose();
				brush = null;
			}

			// Pens.Transparent is a shared stock pen, so only the pens created in the switch are
			// disposed. The rectangle is always drawn, and an invisible pen is used for no style
			// or an unknown style.
			Pen pen = Pens.Transparent;
			switch (m_nBorderStyle)
            {
                case rmBorderStyle.rmBorderStyleNone:
                    break;
                case rmBorderStyle.rmBorderStyleSolid:
					pen = new Pen(m_crBorderColor, m_nBorderWidth * (float)nScaleY);
                    break;
                case rmBorderStyle.rmBorderStyleDot:
					pen = new Pen(m_crBorderColor, m_nBorderWidth * (float)nScaleY);
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    break;
                case rmBorderStyle.rmBorderStyleDash:
					pen = new Pen(m_crBorderColor, m_nBorderWidth * (float)nScaleY);
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    break;
				default:
					break;
			}
			g.DrawRectangle(pen, rcBounds);
			if (pen != Pens.Transparent)
			{
				pen.Dispose();
				pen = null;
			}

			// The font size is scaled by nScaleY only.
			Font printfont = new Font(m_font.FontFamily, m_font.Size * (float)nScaleY, m_font.Style);
			Rectangle rcdrawrect = new Rectangle(rcText.Left, rcText.Top, rcText.Width, rcText.Height);

			try
			{
                // The generator is given the inset area's size. The bar width is scaled
                // horizontally and truncated, so a width of 2 at scale 1.5 becomes 3.
                BarcodeGenerator generator = new BarcodeGenerator();
                generator.m_font = printfont;
                generator.m_bHumanReadable = m_bShowText;
                generator.m_nAlignment = (BarcodeGenerator.barAlignment)m_nAlignment;
                generator.m_nHeight = rcdrawrect.Height;
                generator.m_nWidth = rcdrawrect.Width;
                generator.m_bTransparent = m_bTransparent;
                generator.m_crBackColor = m_crBackColor;
                generator.m_crForeColor = m_crForeColor;
                generator.m_nPDF417ColCount = m_nPDF417ColCount;
                generator.m_nPDF417RowCount = m_nPDF417RowCount;
                generator.m_nPDF417ErrorLevel = m_nPDF417ErrorLevel;
                generator.m_nBarWidth = (Int16)(m_nBarWidth * nScaleX);
                // A barcode type not listed in the switch draws nothing beyond background and
                // border.
                switch (m_nBarcodeType)
                {
                    case rmBarcodeType.rmBarcodeTypeUPCA:
                        generator.PrintUPCA(g, m_strText, rcdrawrect.Left, rcdrawrect.Top, nScaleX, nScaleY);
                        break;
                    case rmBarcodeType.rmBarcodeTypeUPCE:
                        generator.PrintUPCE(g, m_strText, rcdrawrect.Left, rcdrawrect.Top, nScaleX, nScaleY);
                        break;
                    case rmBarcodeType.rmBarcodeTypeCode39:
                        generator.PrintCode39(g, m_strText, rcdrawrect.Left, rcdrawrect.Top, nScaleX, nScaleY);
                        break;
                    case rmBarcodeType.rmBarcodeTypeCode93:
                        generator.PrintCode93(g, m_strText, rcdrawrect.Left, rcdrawrect.Top, nScaleX, nScaleY);
                        break;
                    case rmBarcodeType.rmBarcodeTypeCode128:
                        generator.PrintCode128(g, m_strText, rcdrawrect.Left, rcdrawrect.Top, nScaleX, nScaleY);
                        break;
                    case rmBarcodeType.rmBarcodeTypeInterleaved2of5:
                        generator.PrintInterleaved2of5(g, m_strText, rcdrawrect.Left, rcdrawrect.Top, nScaleX, nScaleY);
                        break;
                    case rmBarcodeType.rmBarcodeTypePDF417:
                        generator.PrintPDF417(g, m_strText, rcdrawrect.Left, rcdrawrect.Top, nScaleX, nScaleY);
                        break;
                    case rmBarcodeType.rmBarcodeTypeEAN13:
                        generator.PrintEAN13(g, m_strText, rcdrawrect.Left, rcdrawrect.Top, nScaleX, nScaleY);
                        break;
                    case rmBarcodeType.rmBarcodeTypeCodabar:
                        generator.PrintCodabar(g, m_strText, rcdrawrect.Left, rcdrawrect.Top, nScaleX, nScaleY);
                        break;
                }
			}
			catch
			{
			}

			printfont.Dispose();
			printfont = null;
			// Resetting the clip keeps this control's section and slice limits from applying to
			// whatever is drawn next on the same Graphics.
			g.ResetClip();
			rgnRect.Dispose();
			rgnRect = null;  
		}
	}
}
