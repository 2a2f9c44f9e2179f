/*
 * Parses a report script into a checkbox control's settings, sets its checked state from a data
 * row, and draws it on screen or on a printer. SetInfoScript splits the script into key="value"
 * tokens, and ProcessKeyValueScript sends each value through the public properties, so their
 * clamping, unit conversion and font caching also apply to script input. SetData may change only
 * the checked state. Paint and Print then read the fields directly: they place the state bitmap,
 * draw the caption next to it, and draw an optional border. Both write the measured caption width
 * back into m_nTextWidth.
 */
using System;
using System.Text;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace RalvoBex.ReportMax
{
    public class ReportMaxCheckbox : ReportMaxControl
    {

        //checked value
        internal rmCheckboxState m_nChecked;

        //name
        internal string m_strName = "";

        //border color & style & width
        internal Color m_crBorderColor = Color.Black;
        /// <summary>
        /// The default None style makes Paint and Print draw the border with Pens.Transparent, so
        /// nothing shows.
        /// </summary>
        internal rmBorderStyle m_nBorderStyle = rmBorderStyle.rmBorderStyleNone;

        //datafield
        internal string m_strDataField = "";

        //caption
        internal string m_strCaption = "";
        internal Color m_crCaptionColor = Color.Black;
        internal bool m_bRightToLeft = false;
        /// <summary>
        /// Stays null until Font is set, either directly or by a "Font" script key. Paint and Print
        /// read m_font's members without a null check, so a font must be assigned before drawing.
        /// </summary>
        internal Font m_font = null;

        //behind control
        internal string m_strBuddy = "";

        /// <summary>
        /// Setting either Wrap or Multiline selects the wrapping draw path in Paint and Print. With
        /// both false, the caption is drawn as one NoWrap line.
        /// </summary>
        internal bool m_bWrap = false;    //auto wrap service
        internal bool m_bMultiline = false;
        /// <summary>
        /// Overwritten by every visible Paint or Print call with the caption width as measured in
        /// that call.
        /// </summary>
        internal int m_nTextWidth;

        

        #region COM property
        public override string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }

        public rmCheckboxState Checked
        {
            get
            {
                return m_nChecked;
            }
            set
            {
                m_nChecked = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return m_crBorderColor;
            }
            set
            {
                m_crBorderColor = value;
            }
        }

        public rmBorderStyle BorderStyle
        {
            get
            {
                return m_nBorderStyle;
            }
            set
            {
                m_nBorderStyle = value;
            }
        }

        /// <summary>
        /// Values above MAX_BORDER_WIDTH are stored as MAX_BORDER_WIDTH. Every other value,
        /// including zero and negatives, is stored as given.
        /// </summary>
        public short BorderWidth
        {
            get
            {
                return m_nBorderWidth;
            }
            set
            {
                if (value > MAX_BORDER_WIDTH)
                {
                    m_nBorderWidth = MAX_BORDER_WIDTH;
                    return;
                }
                m_nBorderWidth = value;
            }
        }

        public string DataField
        {
            get
            {
                return m_strDataField;
            }
            set
            {
                m_strDataField = value;
            }
        }

        public string Caption
        {
            get
            {
                return m_strCaption;
            }
            set
            {
                m_strCaption = value;
            }
        }

        public bool RightToLeft
        {
            get
            {
                return m_bRightToLeft;
            }
            set
            {
                m_bRightToLeft = value;
            }
        }

        public Color CaptionColor
        {

            get
            {
                return m_crCaptionColor;
            }
            set
            {
                this.m_crCaptionColor = value;
            }
        }

        /// <summary>
        /// The getter returns whatever instance the font cache held at set time, which need not be
        /// the object that was passed in. If the cache has no match, the font is added first and
        /// then looked up again.
        /// </summary>
        public Font Font
        {
            get { return this.m_font; }
            set
            {
                Font fRet = Common.ReportMaxGetFontResource(value);
                if (fRet != null)
                {
                    this.m_font = fRet;
                    return;
                }
                Common.ReportMaxAddFontResource(value);
                this.m_font = Common.ReportMaxGetFontResource(value);
            }
        }

        public bool Wrap
        {
            get
            {
                return this.m_bWrap;
            }
            set
            {
                m_bWrap = value;
            }
        }

        public bool Multiline
        {
            get { return this.m_bMultiline; }
            set { this.m_bMultiline = value; }
        }

        /// <summary>
        /// Callers work in logical units while the field holds physical units. Each access opens a
        /// desktop Graphics (window handle zero), converts through the base class, and disposes it.
        /// Top, Width and Height follow the same pattern.
        /// </summary>
        public double Left
        {
            get
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                double nRet = this.PhysicalToLogicalPoint(g, this.m_nLeft);
                g.Dispose();
                return nRet;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                this.m_nLeft = this.LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }

        public double Top
        {
            get
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                double nRet = this.PhysicalToLogicalPoint(g, this.m_nTop);
                g.Dispose();
                return nRet;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                this.m_nTop = this.LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }

        public double Width
        {
            get
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                double nRet = this.PhysicalToLogicalPoint(g, this.m_nWidth);
                g.Dispose();
                return nRet;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                this.m_nWidth = this.LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }

        public double Height
        {
            get
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                double nRet = this.PhysicalToLogicalPoint(g, this.m_nHeight);
                g.Dispose();
                return nRet;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                // Unlike Left, Top and Width, setting Height also resets m_nOriginalHeight to the
                // new physical height, shown just below.
                this.m_nHeight = this.LogicalToPhysicalPoint(g, value);
                // refresh the originalheight
                this.m_nOriginalHeight = this.m_nHeight;
                g.Dispose();
            }
        }

        public bool Visible
        {
            get
            {
                return this.m_bVisible;
            }
            set
            {
                this.m_bVisible = value;
            }
        }

        public override string Buddy
        {

            get
            {
                return this.m_strBuddy;
            }
            set
            {
                m_strBuddy = value;
            }
        }
        #endregion

        /// <summary>
        /// set checkbox information according to script
        /// </summary>
        public override void SetInfoScript(string strScript)
        {
            int nCount = 0;
            int i = 0;
            bool bBegin = true;
            int nNum = 0;
            StringBuilder _sb = new StringBuilder();
            nCount = strScript.Length;

            // The first ten characters of the script are never examined. Tokenizing starts at
            // index 10.
            for (i = 10; i < nCount; i++)
            {
                // we reach '"' and ended with '"'
                if (!bBegin && (strScript[i] == '\"'))
                {
                    // A second quote closes the token, for example Name="chk1". It is parsed at
                    // once, and the state is reset so that spaces before the next key are skipped
                    // again.
                    _sb.Append(strScript[i]);
                    this.ProcessKeyValueScript(_sb.ToString());
                    _sb = null;
                    _sb = new StringBuilder();
                    bBegin = true;
                    nNum = 0;
                    continue;
                }

                // we reach '"', we record 
                if (bBegin && (strScript[i] == '\"'))
                {
                    // The first quote switches to in-value mode. From here, spaces and '=' are
                    // kept until the closing quote.
                    _sb.Append(strScript[i]);
                    bBegin = false;
                    nNum++;
                    continue;
                }

                // Only spaces at the very start of a token are dropped, because nNum is zero
                // there. Once a key has begun, spaces stay in it. Text after the last closing
                // quote never reaches ProcessKeyValueScript.
                if ((nNum == 0) && (strScript[i] == ' '))
                {
                    continue;
                }

                _sb.Append(strScript[i]);
                nNum++;
            }
            _sb = null;
        }

        /// <summary>
        /// process key value script
        /// </summary>
        private void ProcessKeyValueScript(string strKeyValue)
        {
            int nCount = 0;
            int i = 0;
            StringBuilder _sb = new StringBuilder();
            int nNum = 0;
            bool bBegin = true;
            string strKey = "";

            nCount = strKeyValue.Length;
            for (i = 0; i < nCount; i++)
            {
                // Only the first '=' splits key from value. A later '=' falls through and becomes
                // part of the value.
                if (bBegin && (strKeyValue[i] == '='))
                {
                    strKey = _sb.ToString();
                    bBegin = false;
                    // Skips the opening quote so that it does not enter the value. For Key="" the
                    // next character is the closing quote, so the value is empty, and numeric keys
                    // then throw a FormatException from Convert.
                    if (strKeyValue[i + 1] == '\"')
                        i++;
                    nNum = 0;
                    _sb = null;
                    _sb = new StringBuilder();
                    continue;
                }

                // The closing quote triggers dispatch on the exact, case-sensitive key. Unknown
                // keys reach the final continue and are ignored. The quote itself is never
                // appended.
                if (!bBegin && (strKeyValue[i] == '\"'))
                {
                    // parse different key
                    if (strKey == "Section")
                    {
                        // Section values are read but discarded by this control.
                        continue;
                    }
                    if (strKey == "Name")
                    {
                        // Writes the field directly. The other keys go through their properties,
                        // so clamping, the enum casts and the font cache take effect.
                        this.m_strName = _sb.ToString();
                        continue;
                    }
                    if (strKey == "DataField")
                    {
                        this.DataField = _sb.ToString();
                        continue;
                    }
                    if (strKey == "Buddy")
                    {
                        this.Buddy = _sb.ToString();
                        continue;
                    }
                    if (strKey == "Caption")
                    {
                        this.Caption = _sb.ToString();
                        continue;
                    }
                    if (strKey == "BorderWidth")
                    {
                        // Goes through the setter, so a script value above MAX_BORDER_WIDTH is
                        // clamped. Text that Int16 cannot hold throws.
                        this.BorderWidth = Convert.ToInt16(_sb.ToString());
                        continue;
                    }
                    if (strKey == "BorderStyle")
                    {
                        // The integer is cast to the enum without a range check. Any number is
                        // accepted, including ones with no named member.
                        this.BorderStyle = (rmBorderStyle)Convert.ToInt32(_sb.ToString());
                        continue;
                    }
                    if (strKey == "Checked")
                    {
                        this.Checked = (rmCheckboxState)Convert.ToInt32(_sb.ToString());
                        continue;
                    }
                    if (strKey == "Multiline")
                    {
                        // Any nonzero number means true. "0" gives false, while "1" and "2" both
                        // give true.
                        this.Multiline = (Convert.ToInt16(_sb.ToString()) == 0 ? false : true);
                        continue;
                    }
                    if (strKey == "Visible")
                    {
                        this.Visible = (Convert.ToInt16(_sb.ToString()) == 0 ? false : true);
                        continue;
                    }
                    if (strKey == "RightToLeft")
                    {
                        this.RightToLeft = (Convert.ToInt16(_sb.ToString()) == 0 ? false : true);
                        continue;
                    }
                    if (strKey == "Wrap")
                    {
                        this.Wrap = (Convert.ToInt16(_sb.ToString()) == 0 ? false : true);
                        continue;
                    }
                    if (strKey == "CaptionColor")
                    {
                        // Expects exactly "r g b" separated by single spaces, for example "255 0
                        // 0" for red. A double space yields an empty element and a
                        // FormatException. Components outside 0 to 255 make Color.FromArgb throw.
                        char[] delimit = { ' ' };
                        string[] array = _sb.ToString().Split(delimit);
                        int r = 0;
                        int g = 0;
                        int b = 0;
                        r = Convert.ToInt32(array[0]);
                        g = Convert.ToInt32(array[1]);
                        b = Convert.ToInt32(array[2]);
                        this.CaptionColor = Color.FromArgb(r, g, b);
                        array = null;
                        continue;
                    }
                    if (strKey == "BorderColor")
                    {
                        char[] delimit = { ' ' };
                        string[] array = _sb.ToString().Split(delimit);
                        int r = 0;
                        int g = 0;
                        int b = 0;
                        r = Convert.ToInt32(array[0]);
                        g = Convert.ToInt32(array[1]);
                        b = Convert.ToInt32(array[2]);
                        this.BorderColor = Color.FromArgb(r, g, b);
                        array = null;
                        continue;
                    }

                    // Left Width & Height & Top
                    if (strKey == "Left")
                    {
                        // Parsed with the invariant culture, so the decimal separator is always '.'; the setter converts to physical units.
                        this.Left = Convert.ToDouble(_sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        continue;
                    }
                    if (strKey == "Top")
                    {
                        this.Top = Convert.ToDouble(_sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        continue;
                    }
                    if (strKey == "Width")
                    {
                        this.Width = Convert.ToDouble(_sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        continue;
                    }
                    if (strKey == "Height")
                    {
                        this.Height = Convert.ToDouble(_sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        continue;
                    }

                    // Font
                    if (strKey == "Font")
                    {
                        // Reads eight space-separated integers at indexes 0 to 7, followed by a
                        // name in parentheses. Only the style flags at indexes 1 to 4 and the size
                        // at index 7 affect the font built here.
                        char[] delimit = { ' ' };
                        string[] array = _sb.ToString().Split(delimit);
                        int nLength = 0;
                        int bBold = 0;
                        int bItalic = 0;
                        int bUnderline = 0;
                        int bStrikeout = 0;
                        int nCharSet = 0;
                        int nFixed = 0;
                        int nSize = 0;
                        string strName;
                        FontStyle fs;
                        Font ft;
                        nLength = Convert.ToInt32(array[0]);
                        bBold = Convert.ToInt32(array[1]);
                        bItalic = Convert.ToInt32(array[2]);
                        bUnderline = Convert.ToInt32(array[3]);
                        bStrikeout = Convert.ToInt32(array[4]);
                        nCharSet = Convert.ToInt32(array[5]);
                        nFixed = Convert.ToInt32(array[6]);
                        nSize = Convert.ToInt32(array[7]);
                        // The name is taken between the first '(' and the first ')', so spaces
                        // inside it survive. For "1 1 0 0 0 0 0 100000 (My Font)" the name is "My
                        // Font" and the style is Bold.
                        strName = _sb.ToString().Substring(_sb.ToString().IndexOf("(") + 1, _sb.ToString().IndexOf(")") - _sb.ToString().IndexOf("(") - 1);
                        array = null;
                        fs = FontStyle.Regular;
                        if (bBold != 0)
                        {
                            fs = FontStyle.Bold;
                        }
                        if (bItalic != 0)
                        {
                            fs |= FontStyle.Italic;
                        }
                        if (bUnderline != 0)
                        {
                            fs |= FontStyle.Underline;
                        }
                        if (bStrikeout != 0)
                        {
                            fs |= FontStyle.Strikeout;
                        }
                        // The size is stored as points times 10000. For example, 100000 becomes a
                        // 10-point font and 85000 becomes 8.5 points.
                        ft = new Font(strName, ((float)nSize) / 10000, fs, GraphicsUnit.Point);
                        // The setter keeps whatever the font cache returns for this font. The
                        // local instance is then disposed here.
                        this.Font = ft;
                        ft.Dispose();
                        ft = null;
                        continue;
                    }
                    continue;
                }

                _sb.Append(strKeyValue[i]);
                nNum++;
            }
            _sb = null;
        }

        /// <summary>
        /// clone the control
        /// </summary>
        public override void Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            base.Clone(ref copy, bCopyData);
            // The cast requires base.Clone to have left a ReportMaxCheckbox in copy. Any other
            // type throws InvalidCastException.
            ReportMaxCheckbox newCheckBox = (ReportMaxCheckbox)copy;

            newCheckBox.Caption = this.Caption;
            newCheckBox.Name = this.Name;
            newCheckBox.Buddy = this.Buddy;
            newCheckBox.BorderColor = this.BorderColor;
            newCheckBox.CaptionColor = this.CaptionColor;
            newCheckBox.BorderStyle = this.BorderStyle;
            newCheckBox.Wrap = this.Wrap;
            newCheckBox.Multiline = this.Multiline;
            newCheckBox.Visible = this.Visible;
            newCheckBox.DataField = this.DataField;
            newCheckBox.Checked = this.Checked;
            newCheckBox.RightToLeft = this.RightToLeft;
            // Copies the reference, so the clone and the original share one Font object. This
            // skips the setter's cache lookup.
            newCheckBox.m_font = this.m_font;
        }

        /// <summary>
        /// basic action methods
        /// </summary>
        public override void SetData(ReportMaxViewer viewer, DataRow row)
        {
            // A null row, or a blank or whitespace-only DataField, leaves the checked state
            // unchanged.
            if (row != null)
            {
                if (m_strDataField.Trim() == "")
                {
                    return;
                }
                object obj = null;
                try
                {
                    // A missing column leaves obj null. Any exception from the lookup is
                    // swallowed, with the same result.
                    if (row.Table.Columns.IndexOf(m_strDataField) > -1)
                    {
                        obj = row[m_strDataField];
                    }
                }
                catch
                {
                    obj = null;
                }

                if (obj != null)
                {
                    // Only these integral and Boolean types change the state. DBNull, strings,
                    // Int64, decimals and other types leave the previous state in place.
                    if (((obj.GetType() == typeof(Int16)) || (obj.GetType() == typeof(Int32)) || (obj.GetType() == typeof(UInt16)) || (obj.GetType() == typeof(UInt32)) || (obj.GetType() == typeof(Byte)) || (obj.GetType() == typeof(Boolean))))
                    {
                        // Zero or false gives Unchecked, and any other value gives Checked, for
                        // example 5 or true. A UInt32 above Int32.MaxValue makes Convert.ToInt32
                        // throw OverflowException, which is not caught here.
                        if (Convert.ToInt32(obj) == 0)
                        {
                            this.m_nChecked = rmCheckboxState.rmCheckboxStateUnchecked;
                        }
                        else
                        {
                            this.m_nChecked = rmCheckboxState.rmCheckboxStateChecked;
                        }
                    }
                }
            }
        }

        public override int FormatControl(ReportMaxViewer viewer,ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {
            // Adds nothing to the base layout, so page splitting and the partial fields come from
            // ReportMaxControl.
            return base.FormatControl(viewer, PageIn, ref PageOut);
        }

        public override void Paint(Graphics g, Rectangle rcBounds, float nPercentage, Region rgnSection)
        {
            //invisible
            if (!this.m_bVisible)
            {
                return;
            }
            // nPercentage is the zoom factor. It scales the partial offsets, the font size and the
            // border width.
            double nRate;
            Region rgnCheckbox;
            RectangleF rcf;
            //set percentage
            nRate = nPercentage;

            //partial or not
            if (this.m_bPartial)
            {
                //this is the end parital
                if (this.m_bPartialFinished)
                {
                    // The final piece of a control split across pages runs from the scaled split
                    // point to the bottom. For example, Top 100, Height 50, m_nPartialBegin 20 and
                    // 50 percent zoom give a clip from 110 with height 40.
                    rcf = new RectangleF(rcBounds.Left, rcBounds.Top + m_nPartialBegin * nPercentage, rcBounds.Width, (rcBounds.Height - m_nPartialBegin * nPercentage));
                }
                else
                {
                    // A middle piece covers only the span from m_nPartialBegin to m_nPartialEnd,
                    // scaled by the zoom.
                    rcf = new RectangleF(rcBounds.Left, rcBounds.Top + m_nPartialBegin * nPercentage, rcBounds.Width, (m_nPartialEnd - (float)m_nPartialBegin) * nPercentage);
                }
            }
            else
            {
                rcf = new RectangleF(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
            }
            // Grows the clip by one pixel on every side so that the border later drawn on
            // rcBounds, whose right and bottom lines fall on the outer edge, is not cut off.
            rcf.Inflate(1, 1);
            rgnCheckbox = new Region(rcf);

            // The clip is replaced by the section region and then narrowed to this control, so
            // nothing spills outside either.
            g.SetClip(rgnSection, System.Drawing.Drawing2D.CombineMode.Replace);
            g.SetClip(rgnCheckbox, System.Drawing.Drawing2D.CombineMode.Intersect);

            //checkbox
			Bitmap dibCheckbox = null;

            // Picks one of three bitmaps for the Checked, Unchecked and Undetermined states.
            switch (this.m_nChecked)
            {
				case rmCheckboxState.rmCheckboxStateChecked:
					dibCheckbox = Main.IDB_CHECK;
                    break;
				case rmCheckboxState.rmCheckboxStateUnchecked:
					dibCheckbox = Main.IDB_UNCHECK;
                    break;
				case rmCheckboxState.rmCheckboxStateUndetermined:
					dibCheckbox = Main.IDB_ICHECK;
                    break;
            }

			Rectangle rcText;
			Rectangle rcImage;
            if (this.m_bRightToLeft)
            {
				// Right-to-left puts the image against the right edge. In both modes it is
				// centered vertically with integer division: a height of 20 with a 13-pixel image
				// gives an offset of 3.
				rcImage = new Rectangle(rcBounds.Left + rcBounds.Width- dibCheckbox.Width, rcBounds.Top + (rcBounds.Height - dibCheckbox.Height) / 2, dibCheckbox.Width, dibCheckbox.Height);
			}
            else
            {
				rcImage = new Rectangle(rcBounds.Left, rcBounds.Top + (rcBounds.Height - dibCheckbox.Height) / 2, dibCheckbox.Width, dibCheckbox.Height);
            }
			Common.DrawImage(g, dibCheckbox, rcImage, Color.White);
            if (this.m_bRightToLeft)
            {
				// The caption gets the remaining width minus a 5-pixel gap. For right-to-left it
				// sits to the left of the image; otherwise it starts 5 pixels after the image.
				rcText = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width - dibCheckbox.Width - 5, rcBounds.Height);
			}
            else
            {
				rcText = new Rectangle(rcBounds.Left + dibCheckbox.Width + 5, rcBounds.Top, rcBounds.Width - dibCheckbox.Width - 5, rcBounds.Height);
            }

            dibCheckbox.Dispose();
            dibCheckbox = null;

            SolidBrush hb = new SolidBrush(this.m_crCaptionColor);
            // Builds a temporary font scaled by the zoom. A 10-point font at 0.5 draws at 5
            // points. It is disposed after the caption is drawn.
            Font pLogFontNew = new Font(this.m_font.FontFamily,((float)(this.m_font.Size * nRate)),this.m_font.Style);
			Rectangle rc = new Rectangle(rcText.Left,rcText.Top,rcText.Width,rcText.Height);
			SizeF szf = new SizeF(rc.Width, rc.Height);
            // Measuring inside the text box limits the result to that box, so nOriginHeight never
            // exceeds rcText.Height.
            SizeF szTxt = g.MeasureString(this.m_strCaption, pLogFontNew, szf);
            int nOriginHeight = (int)(szTxt.Height);
            this.m_nTextWidth = (int)(szTxt.Width);

            if (this.m_bWrap || this.m_bMultiline)
            {
				// Builds a box as tall as the measured text and centered in rcText. With rcText
				// height 40 and measured height 30, it starts 5 pixels lower.
				rc = new Rectangle(rcText.Left, rcText.Top + (rcText.Height - nOriginHeight) / 2, rcText.Width, nOriginHeight);
				// Clips further to the text area so that wrapped lines cannot draw over the
				// checkbox image.
				Region rgn = new Region(rcText);
                g.SetClip(rgn, System.Drawing.Drawing2D.CombineMode.Intersect);

                if (this.m_bRightToLeft)
                {
					if ((this.m_bWrap)||(this.m_bMultiline))
					{
						StringFormat drawFormat1 = new StringFormat(StringFormatFlags.DirectionRightToLeft);
						drawFormat1.LineAlignment = StringAlignment.Center;
						RectangleF rcf2 = new RectangleF(rc.Left, rc.Top, rc.Width, rc.Height);
						g.DrawString(this.m_strCaption,pLogFontNew,hb,rcf2,drawFormat1);
						drawFormat1.Dispose();
					}
				}
				else
				{
					if ((this.m_bWrap)||(this.m_bMultiline))
					{
						StringFormat drawFormat2 = new StringFormat();
						drawFormat2.LineAlignment = StringAlignment.Center;
						RectangleF rcf2 = new RectangleF(rc.Left, rc.Top, rc.Width, rc.Height);
						g.DrawString(this.m_strCaption,pLogFontNew,hb,rcf2,drawFormat2);
						drawFormat2.Dispose();
					}
				}
                // Restores the section-and-control clip that the extra text clip narrowed.
                g.SetClip(rgnSection, System.Drawing.Drawing2D.CombineMode.Replace);
                g.SetClip(rgnCheckbox, System.Drawing.Drawing2D.CombineMode.Intersect);
                rgn.Dispose();
                rgn = null;
            }
			else
			{
				if (this.m_bRightToLeft)
				{
					// Without Wrap or Multiline, the caption is drawn on one line, centered
					// vertically in the whole text box, and cut at its width.
					StringFormat drawFormat3 = new StringFormat(StringFormatFlags.DirectionRightToLeft | StringFormatFlags.NoWrap);
					drawFormat3.LineAlignment = StringAlignment.Center;
					RectangleF rcf3 = new RectangleF(rcText.Left, rcText.Top , rcText.Width, rcText.Height);
					g.DrawString(this.m_strCaption,pLogFontNew,hb,rcf3,drawFormat3);
					drawFormat3.Dispose();
				}
				else
				{
					StringFormat drawFormat4 = new StringFormat(StringFormatFlags.NoWrap);
					drawFormat4.LineAlignment = StringAlignment.Center;
					RectangleF rcf3 = new RectangleF(rcText.Left, rcText.Top , rcText.Width, rcText.Height);
					g.DrawString(this.m_strCaption,pLogFontNew,hb,rcf3,drawFormat4);
					drawFormat4.Dispose();
				}
			}

			
			pLogFontNew.Dispose();
			pLogFontNew = null;
			hb.Dispose();
			hb = null;

			// The shared Pens.Transparent is the default. It is used for None and for any style
			// outside the three handled here.
			Pen pen = Pens.Transparent;
			if (this.m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
			{
				switch (this.m_nBorderStyle)
				{
					case rmBorderStyle.rmBorderStyleSolid:
						// The border width scales with zoom. Width 2 at 1.5 zoom gives a 3-pixel
						// pen.
						pen = new Pen(this.m_crBorderColor, (float)(this.m_nBorderWidth*nRate));
						break;
					case rmBorderStyle.rmBorderStyleDot:
						pen = new Pen(this.m_crBorderColor, (float)(this.m_nBorderWidth*nRate));
						pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
						break;
					case rmBorderStyle.rmBorderStyleDash:
						pen = new Pen(this.m_crBorderColor, (float)(this.m_nBorderWidth*nRate));
						pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
						break;
				}
            }
            g.DrawRectangle(pen, rcBounds);
			// Only pens created above are disposed. The shared Pens.Transparent is never disposed
			// here.
			if (pen != Pens.Transparent)
			{
				pen.Dispose();
				pen = null;
			}			
			// Clears the clip completely, so the Graphics comes back with no clip rather than the
			// one it arrived with.
			g.ResetClip();
            rgnCheckbox.Dispose();
            rgnCheckbox = null;
        }

        public override void Print(UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, System.Drawing.Region rgnSection)
        {
            //invisible
            if (!this.m_bVisible)
            {
                return;
            }
			// Same layout as Paint, with two differences: no zoom and no one-pixel inflation of
			// the clip. Text is measured on a desktop Graphics instead of the printer Graphics g,
			// so m_nTextWidth and the centered wrap box use screen metrics.
			Graphics gScreen = Graphics.FromHwnd(IntPtr.Zero);		
            // A fixed rate of 1 leaves the partial offsets and the border width unscaled.
            float nRate = 1;
			double nWidthFactor = nRate;
            RectangleF rcf;
            Region rgnCheckbox;
            //partial or not
            if (this.m_bPartial)
            {
                //this is the end parital
                if (this.m_bPartialFinished)
                {
                    rcf = new RectangleF(rcBounds.Left, rcBounds.Top + m_nPartialBegin * nRate, rcBounds.Width, (rcBounds.Height - m_nPartialBegin * nRate));
                    rgnCheckbox = new Region(rcf);
                }
                else
                {
                    rcf = new RectangleF(rcBounds.Left, rcBounds.Top + m_nPartialBegin * nRate, rcBounds.Width, (m_nPartialEnd - (float)m_nPartialBegin) * nRate);
                    rgnCheckbox = new Region(rcf);
                }
            }
            else
            {
                rcf = new RectangleF(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
                rgnCheckbox = new Region(rcf);
            }
			g.SetClip(rgnSection,System.Drawing.Drawing2D.CombineMode.Replace);
            g.SetClip(rgnCheckbox, System.Drawing.Drawing2D.CombineMode.Intersect);
            //checkbox
			Bitmap dibCheckbox = null;
            
            switch (this.m_nChecked)
            {
				case rmCheckboxState.rmCheckboxStateChecked:
					dibCheckbox = Main.IDB_CHECK;
                    break;
				case rmCheckboxState.rmCheckboxStateUnchecked:
					dibCheckbox = Main.IDB_UNCHECK;
                    break;
				case rmCheckboxState.rmCheckboxStateUndetermined:
					dibCheckbox = Main.IDB_ICHECK;
                    break;
            }
			Rectangle rcText;
			Rectangle rcImage;
            if (this.m_bRightToLeft)
            {
				rcImage = new Rectangle(rcBounds.Left + rcBounds.Width - dibCheckbox.Width, rcBounds.Top + (rcBounds.Height - dibCheckbox.Height) / 2, dibCheckbox.Width, dibCheckbox.Height);
			}
            else
            {
				rcImage = new Rectangle(rcBounds.Left, rcBounds.Top + (rcBounds.Height - dibCheckbox.Height) / 2, dibCheckbox.Width, dibCheckbox.Height);
            }
			Common.DrawImage(g, dibCheckbox, rcImage, Color.White);
            if (this.m_bRightToLeft)
            {
				rcText = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width - dibCheckbox.Width - 5, rcBounds.Height);
			}
            else
            {
				rcText = new Rectangle(rcBounds.Left + dibCheckbox.Width + 5, rcBounds.Top, rcBounds.Width - dibCheckbox.Width - 5, rcBounds.Height);
            }

            dibCheckbox.Dispose();
            dibCheckbox = null;
			
            SolidBrush hb = new SolidBrush(this.m_crCaptionColor);
            // Uses an unscaled copy of the control font, which is disposed after drawing, so the
            // stored font is not disposed.
            Font pLogFontNew = (Font)this.m_font.Clone();
			Rectangle rc = new Rectangle(rcText.Left,rcText.Top,rcText.Width,rcText.Height);
			SizeF szf = new SizeF(rc.Width, rc.Height);
            // Measures against the screen rather than the printer. The box height computed from
            // this drives the vertical centering in the wrap path.
            SizeF szTxt = gScreen.MeasureString(this.m_strCaption, pLogFontNew, szf);
            int nOriginHeight = (int)(szTxt.Height);
            this.m_nTextWidth = (int)(szTxt.Width);
            if (this.m_bWrap || this.m_bMultiline)
            {
				rc = new Rectangle(rcText.Left, rcText.Top + (rcText.Height - nOriginHeight) / 2, rcText.Width, nOriginHeight);
				Region rgn = new Region(rcText);
                g.SetClip(rgn, System.Drawing.Drawing2D.CombineMode.Intersect);
                if (this.m_bRightToLeft)
                {
					if ((this.m_bWrap)||(this.m_bMultiline))
					{
						StringFormat drawFormat1 = new StringFormat(StringFormatFlags.DirectionRightToLeft);
						drawFormat1.LineAlignment = StringAlignment.Center;
						RectangleF rcf2 = new RectangleF(rc.Left, rc.Top, rc.Width, rc.Height);
						g.DrawString(this.m_strCaption,pLogFontNew,hb,rcf2,drawFormat1);
						drawFormat1.Dispose();
					}
				}
				else
				{
					if ((this.m_bWrap)||(this.m_bMultiline))
					{
						StringFormat drawFormat2 = new StringFormat();
						drawFormat2.LineAlignment = StringAlignment.Center;
						RectangleF rcf2 = new RectangleF(rc.Left, rc.Top, rc.Width, rc.Height);
						g.DrawString(this.m_strCaption,pLogFontNew,hb,rcf2,drawFormat2);
						drawFormat2.Dispose();
					}
				}
                g.SetClip(rgnSection, System.Drawing.Drawing2D.CombineMode.Replace);
                g.SetClip(rgnCheckbox, System.Drawing.Drawing2D.CombineMode.Intersect);
                rgn.Dispose();
                rgn = null;
            }
			else
			{
				if (this.m_bRightToLeft)
				{
					StringFormat drawFormat3 = new StringFormat(StringFormatFlags.DirectionRightToLeft | StringFormatFlags.NoWrap);
					drawFormat3.LineAlignment = StringAlignment.Center;
					RectangleF rcf3 = new RectangleF(rcText.Left, rcText.Top , rcText.Width, rcText.Height);
					g.DrawString(this.m_strCaption,pLogFontNew,hb,rcf3,drawFormat3);
					drawFormat3.Dispose();
				}
				else
				{
					StringFormat drawFormat4 = new StringFormat(StringFormatFlags.NoWrap);
					drawFormat4.LineAlignment = StringAlignment.Center;
					RectangleF rcf3 = new RectangleF(rcText.Left, rcText.Top , rcText.Width, rcText.Height);
					g.DrawString(this.m_strCaption,pLogFontNew,hb,rcf3,drawFormat4);
					drawFormat4.Dispose();
				}
			}
			
		
			pLogFontNew.Dispose();
			pLogFontNew = null;
			hb.Dispose();
			hb = null;

			Pen pen = Pens.Transparent;
			if (this.m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
			{
				switch (this.m_nBorderStyle)
				{
					case rmBorderStyle.rmBorderStyleSolid:
						pen = new Pen(this.m_crBorderColor, (float)(this.m_nBorderWidth*nWidthFactor));
						break;
					case rmBorderStyle.rmBorderStyleDot:
						pen = new Pen(this.m_crBorderColor, (float)(this.m_nBorderWidth*nWidthFactor));
						pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
						break;
					case rmBorderStyle.rmBorderStyleDash:
						pen = new Pen(this.m_crBorderColor, (float)(this.m_nBorderWidth*nWidthFactor));
						pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
						break;
				}
            }
            g.DrawRectangle(pen, rcBounds);
			if (pen != Pens.Transparent)
			{
				pen.Dispose();
				pen = null;
			}
			g.ResetClip();
            rgnCheckbox.Dispose();
            rgnCheckbox = null;

			// The desktop Graphics opened at the start is released only here, after all drawing.
			gScreen.Dispose();
			gScreen = null;
        }
    }
}
