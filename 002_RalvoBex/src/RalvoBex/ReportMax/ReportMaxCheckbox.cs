/*
 * Holds the settings of a report checkbox, fills them from a script string, sets the checked state
 * from a data row and draws the box, caption and border with GDI+. SetInfoScript breaks the script
 * into key="value" pieces, and ProcessKeyValueScript routes each one through the public
 * properties, so their limits and font lookup apply to loaded values too. SetData sets m_nChecked
 * from a numeric or boolean column. Print reads the same fields to pick a bitmap, place the
 * caption beside it and draw the border. Position and size are kept in base fields and read or
 * written in converted units through a screen Graphics.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Text;
using System.Web.UI;
using System.Windows.Forms;

namespace RalvoBex.ReportMax
{
    //	/Edit Checkbox/

    public class ReportMaxCheckbox : ReportMaxControl
    {
        // General
        internal String m_strName = "";
        
        /// <summary>
        /// Print handles three states, each with its own bitmap; SetData only ever sets Checked or
        /// Unchecked from data.
        /// </summary>
        internal rmCheckboxState 
            m_nChecked;
        
        internal Color m_crBorderColor 
            = System.Drawing.Color.Black;
        internal rmBorderStyle
            m_nBorderStyle;
        internal bool                    
            m_bRightToLeft;
        /// <summary>
        /// When this is empty or whitespace, SetData returns without changing the checked state.
        /// </summary>
        internal String 
            m_strDataField = "";

        internal String m_strCaption = "";
        internal Color m_crCaptionColor
            = System.Drawing.Color.Black;
        /// <summary>
        /// Starts null, and Print reads its family, size and style, so a font must be set through
        /// the Font property or a Font script key before printing.
        /// </summary>
        internal System.Drawing.Font
            m_font;

        /// <summary>
        /// Print takes the same drawing branch when either flag is set.
        /// </summary>
        internal bool
            m_bWrap,
            m_bMultiline;

        internal String
            m_strBuddy = "";

        /// <summary>
        /// Set by each Print call to the measured width of the caption at the current scale.
        /// </summary>
        internal int
            m_nTextWidth;

        public override String Name
        {
             get { return m_strName;   }
            set { m_strName = value;   }
        }

        public rmCheckboxState Checked
        {
            get { return m_nChecked; }
            set { m_nChecked = value; }
        }

        public Color BorderColor
        {
            get { return m_crBorderColor;       }
            set { m_crBorderColor = value;      }
        }

        public rmBorderStyle BorderStyle
        {
            get { return m_nBorderStyle;         }
            set { m_nBorderStyle = value;        }
        }

        public Int16 BorderWidth
        {
            get
            {
                return m_nBorderWidth;
            }
            // Only the upper end is limited: a value above MAX_BORDER_WIDTH is stored as
            // MAX_BORDER_WIDTH, and smaller values, negatives included, are stored unchanged.
            set
            {
                // Maximum width = 10
                if (value > MAX_BORDER_WIDTH)
                {
                    m_nBorderWidth = MAX_BORDER_WIDTH;
                    return;
                }
                m_nBorderWidth = value;
            }
        }

        public String DataField
        {
            get { return m_strDataField;  }
            set { m_strDataField = value;  }
        }

        public String Caption
        {
            get { return m_strCaption;  }
            set { m_strCaption = value; }
        }

        public bool RightToLeft
        {
            get { return m_bRightToLeft; }
            set { m_bRightToLeft = value; }
        }

        public Color CaptionColor
        {
            get { return m_crCaptionColor; }
            set { m_crCaptionColor = value; }
        }

        public Font Font
        {
            get { return m_font;	}
            set 
			{ 
				// The field always takes the font returned by the Common font store, never the
				// argument itself; a font not yet stored is added first and then looked up again.
				if (Common.ReportMaxGetFontResource(value) != null)
				{
					m_font = Common.ReportMaxGetFontResource(value);
					return;
				}
				else
				{
					Common.ReportMaxAddFontResource(value);
					m_font = Common.ReportMaxGetFontResource(value);
				}
			}
        }

        public bool Wrap
        {
            get { return m_bWrap; }
            set { m_bWrap = value; }
        }
        
        public bool Multiline
        {
            get { return m_bMultiline; }
            set { m_bMultiline = value; }
        }

        /// <summary>
        /// Each of the four position and size properties makes a Graphics from window handle zero
        /// and disposes it after one conversion between the stored base field and the double value
        /// shown here.
        /// </summary>
        public double Left
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                double tmp = PhysicalToLogicalPoint(g, this.m_nLeft);
                g.Dispose();
                return tmp;
            }
            set
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                this.m_nLeft = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }

        public double Top
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                double tmp = PhysicalToLogicalPoint(g, this.m_nTop);
                g.Dispose();
                return tmp;
            }
            set
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                this.m_nTop = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }

        public double Width
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                double tmp = PhysicalToLogicalPoint(g, this.m_nWidth);
                g.Dispose();
                return tmp;
            }
            set
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                this.m_nWidth = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }            
        }

        public double Height
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                double tmp = PhysicalToLogicalPoint(g, this.m_nHeight);
                g.Dispose();
                return tmp;
            }
            set
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                this.m_nHeight = LogicalToPhysicalPoint(g, value);
                // Of the four position and size setters, only this one also sets
                // m_nOriginalHeight, to the newly converted height.
                m_nOriginalHeight = m_nHeight;
                g.Dispose();
            }
        }

        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }

        public override String Buddy
        {
            get { return m_strBuddy;    }
            set { m_strBuddy = value; }
        }
       
        /// <summary>
        /// Skips the first ten characters, then gathers text up to each second double quote and
        /// hands that piece to ProcessKeyValueScript. For example, the tail ` Name="Chk1"
        /// Checked="1"` gives two calls, with `Name="Chk1"` and `Checked="1"`.
        /// </summary>
        public override void SetInfoScript(String strScript)
        {
            int iLength = strScript.Length;
            StringBuilder sb = new StringBuilder();
            // Properties
            bool    bProperties = true;
            int     iValueCount = 0;          
            // bProperties is true outside a quoted value and false inside one; iValueCount counts
            // the characters gathered for the current piece.
            for (int i = 10; i < iLength; i++)
            {
                // A closing quote completes a piece: it is passed on and the buffer and counters
                // are reset for the next key.
                if ((bProperties == false) && (strScript[i] == '"'))
                {
                    sb.Append(strScript[i]);
                    ProcessKeyValueScript(sb.ToString());
                    sb = null;
                    sb = new StringBuilder();
                    bProperties = true;
                    iValueCount = 0;
                    continue;
                }
                // An opening quote switches to value mode, so spaces inside the value are kept.
                if ((bProperties == true) && (strScript[i] == '"'))
                {
                    sb.Append(strScript[i]);
                    bProperties = false;
                    iValueCount++;
                    continue;
                }
                // Spaces are dropped only before a piece's first character, which removes the
                // separators between pieces but keeps spaces inside keys and values.
                if ((iValueCount == 0) && (strScript[i] == ' '))
                {
                    continue;
                }
                sb.Append(strScript[i]);
                iValueCount++;
            }
            sb = null;
        }

        /// <summary>
        /// Reads a single key="value" piece: characters up to '=' form the key, and the text up to
        /// the closing quote is the value, which is then applied according to the key. Keys are
        /// matched exactly and are case-sensitive; an unknown key and "Section" are read but change
        /// nothing.
        /// </summary>
        private void ProcessKeyValueScript(String strKeyValue)
        {            
            int     iLength = strKeyValue.Length;
            StringBuilder sb = new StringBuilder();
            int     iValueCount = 0;
            bool    bKey = true;
            String  strKey = "";
            for (int i = 0; i < iLength; i++)
            {
                if ((bKey == true) && (strKeyValue[i] == '='))
                {
                    strKey = sb.ToString();
                    bKey = false;
                    // Steps past the opening quote so it does not become part of the value.
                    if (strKeyValue[i+1] == '"')
                    {
                        i++;
                    }
                    iValueCount = 0;
                    sb = null;
                    sb = new StringBuilder();
                    continue;
                }
                // Reaching the closing quote means the whole value is in sb, so the key decides
                // which property gets it.
                if ((bKey == false) && (strKeyValue[i] == '"'))
                {
                    if (strKey == "Section")
                    {                       
                        continue;
                    }
                    if (strKey == "Name")
                    {
                        
                            m_strName = sb.ToString();
                        continue;
                    }
                    if (strKey ==  "DataField")
                    {                       
                          DataField = sb.ToString();
                        continue;
                    }
                    if (strKey ==  "Buddy")
                    {                        
                            Buddy = sb.ToString();
                        continue;
                    }
                    if (strKey == "Caption")
                    {
                        Caption = sb.ToString();                     
                        continue;
                    }
                    if (strKey == "CaptionColor")
                    {
                        // A color value is three space-separated integers for red, green and blue;
                        // "255 0 0" gives Color.FromArgb(255, 0, 0).
                        char[] chSpace = { ' ' };
                        String[] strColor = sb.ToString().Split(chSpace);
                        int r = 0, g = 0, b = 0;
                        r = System.Convert.ToInt32(strColor[0]);
                        g = System.Convert.ToInt32(strColor[1]);
                        b = System.Convert.ToInt32(strColor[2]);
                        CaptionColor = Color.FromArgb(r, g, b);
                        strColor = null;
                        continue;
                    }
                    if (strKey == "BorderColor")
                    {
                        char[] chSpace = { ' ' };
                        String[] strColor = sb.ToString().Split(chSpace);
                        int r = 0, g = 0, b = 0;
                        r = System.Convert.ToInt32(strColor[0]);
                        g = System.Convert.ToInt32(strColor[1]);
                        b = System.Convert.ToInt32(strColor[2]);
                        BorderColor = Color.FromArgb(r, g, b);
                        strColor = null;
                        continue;
                    }
                    if (strKey == "BorderWidth")
                    {                   
                            // Assigned through BorderWidth, so a value above MAX_BORDER_WIDTH is
                            // lowered to that maximum.
                            BorderWidth = System.Convert.ToInt16(sb.ToString());
                        continue;
                    }
                    if (strKey == "BorderStyle")
                    {                     
                            // The integer is cast straight to the enum; Print draws a border only
                            // for the Solid, Dot and Dash values.
                            BorderStyle = (rmBorderStyle)System.Convert.ToInt32(sb.ToString());
                        continue;
                    }
                    if (strKey == "Left")
                    {                      
                            // Parsed with the invariant culture, so "12.5" reads the same whatever
                            // the machine's locale; the Left setter then converts it to the stored
                            // base field.
                            Left = System.Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        continue;
                    }
                    if (strKey == "Top")
                    {                      
                            Top = System.Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        continue;
                    }
                    if (strKey == "Width")
                    {                       
                            Width = System.Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        continue;
                    }
                    if (strKey == "Height")
                    {                      
                            Height = System.Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        continue;
                    }
                    if (strKey == "Checked")
                    {                     
                            Checked = (rmCheckboxState)System.Convert.ToInt32(sb.ToString());
                        continue;
                    }
                    if (strKey == "Multiline")
                    {                      
                            // Flags are integers: 0 gives false and any other value gives true, so
                            // "2" also turns Multiline on.
                            Multiline = ((System.Convert.ToInt16(sb.ToString()) == 0) ? false : true);
                        continue;
                    }
                    if (strKey == "Visible")
                    {                     
                            Visible = ((System.Convert.ToInt16(sb.ToString()) == 0) ? false : true);
                        continue;
                    }
                    if (strKey == "RightToLeft")
                    {                      
                            RightToLeft = ((System.Convert.ToInt16(sb.ToString()) == 0) ? false : true);
                        continue;
                    }
                    if (strKey == "Wrap")
                    {                      
                            Wrap = ((System.Convert.ToInt16(sb.ToString()) == 0) ? false : true);
                        continue;
                    }
                    if (strKey == "Font")
                    {
                        // The value starts with eight space-separated integers, which are charset,
                        // bold, italic, underline, strikeout, color, background color and size,
                        // followed by the face name in parentheses.
                        char[] chSpace = { ' ' };
                        String[] strFont = sb.ToString().Split(chSpace);
                        int iCharSet = 0;
                        int iBold = 0;
                        int iItalic = 0;
                        int iUnderline = 0;
                        int iStrikeThrough = 0;
                        int iColor = 0;
                        int iBkColor = 0;
                        int iSize = 0;
                        // Only the first eight parts are parsed by position, so a face name with
                        // spaces, which adds more split parts, does not shift them.
                        iCharSet = System.Convert.ToInt32(strFont[0]);
                        iBold = System.Convert.ToInt32(strFont[1]);
                        iItalic = System.Convert.ToInt32(strFont[2]);
                        iUnderline = System.Convert.ToInt32(strFont[3]);
                        iStrikeThrough = System.Convert.ToInt32(strFont[4]);
                        iColor = System.Convert.ToInt32(strFont[5]);
                        iBkColor = System.Convert.ToInt32(strFont[6]);
                        iSize = System.Convert.ToInt32(strFont[7]);
                        // The face name is the text between the first '(' and the first ')';
                        // "(Arial)" gives Arial.
                        String strName = sb.ToString().Substring(sb.ToString().IndexOf("(") + 1, sb.ToString().IndexOf(")") - sb.ToString().IndexOf("(") - 1);
                        strFont = null;

                        // Each non-zero flag adds its style, so "0 1 1 0 0 ..." gives Bold |
                        // Italic.
                        FontStyle fs = FontStyle.Regular;
                        if (iBold != 0)
                        {
                            fs = FontStyle.Bold;
                        }
                        if (iItalic != 0)
                        {
                            fs = fs | FontStyle.Italic;
                        }
                        if (iUnderline != 0)
                        {
                            fs = fs | FontStyle.Underline;
                        }
                        if (iStrikeThrough != 0)
                        {
                            fs = fs | FontStyle.Strikeout;
                        }
                        // The field is set through the Font
                        // property, which stores what Common.ReportMaxGetFontResource returns
                        // rather than this argument, and the local is disposed right after.
                        Font font = new Font(strName, (float)iSize / 10000, fs, GraphicsUnit.Point);
                        // The size field is divided by 10000 and used as points: a field of 120000
                        // gives a 12-point font.
                        Font = font;
                        font.Dispose();
                        font = null;
                    }
                    continue;
                }
                sb.Append(strKeyValue[i]);
                iValueCount++;
            }
            sb = null;
        }

        /// <summary>
        /// base.Clone must leave copy holding a ReportMaxCheckbox, otherwise the cast below throws
        /// InvalidCastException.
        /// </summary>
        public override void Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            base.Clone(ref copy, bCopyData);
            ReportMaxCheckbox rm = (ReportMaxCheckbox)copy;
            rm.Caption = this.Caption;
            rm.Name = this.Name;
            rm.Buddy = this.Buddy;
            rm.BorderColor = this.BorderColor;
            rm.CaptionColor = this.CaptionColor;
            rm.BorderStyle = this.BorderStyle;
            rm.Wrap = this.Wrap;
            rm.Multiline = this.Multiline;
            rm.Visible = this.Visible;
            rm.DataField = this.DataField;
            rm.Checked = this.Checked;
            rm.RightToLeft = this.RightToLeft;
            
            // The font is assigned to the field directly, not through the Font property, so no
            // font store lookup runs and both controls refer to the same Font object.
            rm.m_font = this.m_font;
        }
		
		/// <summary>
		/// Sets the checked state from the bound column of the row. A null row, an empty DataField,
		/// a missing column, an exception while reading, or a value of another type leaves the
		/// state as it was.
		/// </summary>
		public override void SetData(ReportMaxWebViewer viewer, DataRow row)
		{
			if (row != null)
			{
				if (m_strDataField.Trim() == "")
				{
					return;
				}
				object obj = null;
				try
				{
					// Checking IndexOf first means a DataField that names no column gives a null
					// value instead of an exception.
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
					// The type must match exactly: Int64, decimal, string and DBNull values are
					// all passed over, so a NULL in the column keeps the current state.
					if (obj.GetType() == typeof(Int16)
						|| obj.GetType() == typeof(Int32)
						|| obj.GetType() == typeof(UInt16)
						|| obj.GetType() == typeof(UInt32)
						|| obj.GetType() == typeof(byte)
						|| obj.GetType() == typeof(bool))
					{
						// Zero gives Unchecked and any other value gives Checked; a bool true
						// converts to 1, so it gives Checked.
						if (System.Convert.ToInt32(obj) == 0)
						{
							m_nChecked = rmCheckboxState.rmCheckboxStateUnchecked;
						}
						else
						{
							m_nChecked = rmCheckboxState.rmCheckboxStateChecked;
						}
					}
				}
			}
		}

        /// <summary>
        /// Formatting and layout are left entirely to the base control.
        /// </summary>
        public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {
            return base.FormatControl(viewer, PageIn, ref PageOut);
        }
        
        /// <summary>
        /// Web output is left to the base control as well; the checkbox drawing below applies only
        /// to Print.
        /// </summary>
        public override void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
        {
            base.Paint(viewer, writer, rcBounds);
        }
        
        /// <summary>
        /// Draws the control into rcBounds on g, scaled by nScaleX and nScaleY, clipped to
        /// rgnSection and, when the control is split over pages, to the part of it that belongs on
        /// this one. Clipping is reset at the end.
        /// </summary>
        public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
        {
            // A hidden control draws nothing, including its border.
            if (!m_bVisible)
            {
                return;
            }
            Region r;

            // For a split control, the drawn slice starts m_nPartialBegin scaled units below the
            // top. With Top 100, Height 60, a begin of 20 and scale 1.5, the slice starts at 130;
            // when finished it runs to the bottom, giving height 30.
            if (m_bPartial)
            {
                if (m_bPartialFinished)
                {
                    RectangleF rc = new RectangleF(rcBounds.Left,
                        rcBounds.Top + (float)(m_nPartialBegin * nScaleY),
                        rcBounds.Width,
                        rcBounds.Height - (float)(m_nPartialBegin * nScaleY));
                    r = new Region(rc);
                }
                else
                {
                    // While more of the control remains for later pages, the slice ends at
                    // m_nPartialEnd. With a begin of 20, an end of 30 and scale 1.5, the height is
                    // 15.
                    RectangleF rc = new RectangleF(rcBounds.Left,
                        rcBounds.Top + (float)(m_nPartialBegin * nScaleY),
                        rcBounds.Width,
                        (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
                    r = new Region(rc);
                }
            }
            else
            {
                RectangleF rc = new RectangleF(rcBounds.Left,
                    rcBounds.Top,
                    rcBounds.Width,
                    rcBounds.Height);
                r = new Region(rc);
            }
            // The section region replaces any earlier clip and is then intersected with the slice,
            // so drawing stays inside both.
            g.SetClip(rgnSection, CombineMode.Replace);
            g.SetClip(r, CombineMode.Intersect);

            // Draw the checkmark/cross image out
            // ----------------------------------
            Bitmap bmp = null;
            // The state chooses one of three bitmaps from Main.
            switch (this.m_nChecked)
            {
                case rmCheckboxState.rmCheckboxStateChecked:
                    bmp = Main.IDB_CHECK;
                    break;
                case rmCheckboxState.rmCheckboxStateUnchecked:
                    bmp = Main.IDB_UNCHECK;
                    break;
                case rmCheckboxState.rmCheckboxStateUndetermined:
                    bmp = Main.IDB_ICHECK;
                    break;
            }
            
            // Eliminate the white area             
            Rectangle rcCheck;
            if (m_bRightToLeft)
            {
                // The bitmap is centred vertically using integer division: with a bounds height of
                // 40 and a bitmap 13 high, it sits 13 pixels below the top. Right-to-left places
                // it against the right edge.
                rcCheck = new Rectangle(rcBounds.Left + rcBounds.Width - bmp.Width,
                    rcBounds.Top + (rcBounds.Height - bmp.Height) / 2,
                    bmp.Width,
                    bmp.Height);
            }
            else
            {
                rcCheck = new Rectangle(rcBounds.Left,
                    rcBounds.Top + (rcBounds.Height - bmp.Height) / 2,
                    bmp.Width,
                    bmp.Height);
            }
            Common.DrawImage(g, bmp, rcCheck, Color.White);

            // Determine the thinner rectangle bounds for drawing the
            // caption text
            Rectangle rcLabel;	
            if (m_bRightToLeft)
            {
                // The caption area is the bounds less the bitmap width and a 5-pixel gap. With a
                // width of 200 and a bitmap 13 wide, it is 182 wide; in right-to-left it stays at
                // the left edge.
                rcLabel = new Rectangle(rcBounds.Left,
                    rcBounds.Top,
                    rcBounds.Width - bmp.Width - 5,
                    rcBounds.Height);
            }
            else
            {
                // Left-to-right starts the caption 5 pixels past the right edge of the bitmap.
                rcLabel = new Rectangle(rcBounds.Left + bmp.Width + 5,
                    rcBounds.Top,
                    rcBounds.Width - bmp.Width - 5,
                    rcBounds.Height);
            }
            bmp = null;

            // Draw the caption
            // ----------------
            System.Drawing.SolidBrush brCaption = new System.Drawing.SolidBrush(m_crCaptionColor);
            // The caption font is scaled by nScaleY and made anew on each call, which is why it is
            // disposed below.
            System.Drawing.Font font = new Font(this.m_font.FontFamily, (float)(this.m_font.Size * nScaleY), this.m_font.Style);

            SizeF szCalc = new SizeF(rcLabel.Width, rcLabel.Height);
            // Measured within the label size, so for a long caption the height includes the
            // wrapped lines.
            SizeF szActual = g.MeasureString(m_strCaption, font, szCalc);
            int nTextHeight = (int)(szActual.Height);
            this.m_nTextWidth = (int)(szActual.Width);

            // With Wrap or Multiline, the text is drawn in a rectangle exactly as tall as the
            // measured text and centred in the label. The clip is also narrowed to the label and
            // restored to the section and slice afterwards.
            if (m_bWrap || m_bMultiline)
            {
                Rectangle rcText = new Rectangle(rcLabel.Left, rcLabel.Top, rcLabel.Width, rcLabel.Height);
                // With a label 40 high and measured text 28 high, the text rectangle starts 6
                // pixels below the label top.
                rcText.Y = rcLabel.Top + (rcText.Height - nTextHeight) / 2;
                rcText.Height = nTextHeight;
                Region rText = new Region(rcLabel);
                // The clip narrows the section and slice clip set above to the label rectangle.
                g.SetClip(rText, CombineMode.Intersect);
                if (m_bRightToLeft)
                {
                    if ((m_bWrap) || (m_bMultiline))
                    {
                        StringFormat strFormat = new StringFormat(StringFormatFlags.DirectionRightToLeft);
                        strFormat.LineAlignment = StringAlignment.Center;
                        RectangleF rcl = new RectangleF(rcText.Left, rcText.Top, rcText.Width, rcText.Height);
                        g.DrawString(m_strCaption, font, brCaption, rcl, strFormat);
                        strFormat.Dispose();
                    };
                }
                else
                {
                    if ((m_bWrap) || (m_bMultiline))
                    {
                        StringFormat strFormat = new StringFormat();
                        strFormat.LineAlignment = StringAlignment.Center;
                        RectangleF rcl = new RectangleF(rcText.Left, rcText.Top, rcText.Width, rcText.Height);
                        g.DrawString(m_strCaption, font, brCaption, rcl, strFormat);
                        strFormat.Dispose();
                    };
                }
                // Restores the clip that the border drawing below expects: the section intersected
                // with the slice.
                g.SetClip(rgnSection, CombineMode.Replace);
                g.SetClip(r, CombineMode.Intersect);
                rText.Dispose();
                rText = null;
            }
            else if (m_bRightToLeft)
            {
                // Without Wrap or Multiline, the caption uses the full label rectangle and only
                // the section and slice clip; in right-to-left it is drawn with the RightToLeft
                // direction flag.
                StringFormat strFormat = new StringFormat(StringFormatFlags.DirectionRightToLeft);
                strFormat.LineAlignment = StringAlignment.Center;
                RectangleF rcl = new RectangleF(rcLabel.Left, rcLabel.Top, rcLabel.Width, rcLabel.Height);
                g.DrawString(m_strCaption, font, brCaption, rcl, strFormat);
                strFormat.Dispose();
            }
            else
            { 
                // Left-to-right single-line case: same full label rectangle, centred vertically.
                StringFormat strFormat = new StringFormat();
                strFormat.LineAlignment = StringAlignment.Center;
                RectangleF rcl = new RectangleF(rcLabel.Left, rcLabel.Top, rcLabel.Width, rcLabel.Height);
                g.DrawString(m_strCaption, font, brCaption, rcl, strFormat);
                strFormat.Dispose();
            }                
            font.Dispose();
            font = null;
            brCaption.Dispose();
            brCaption = null;

            // Draw the border
            // ---------------
            Pen pBorder = Pens.Transparent;
            // With style None, or a style not listed below, the shared transparent pen is kept and
            // the rectangle is drawn invisibly.
            if (this.m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
            {
                switch (this.m_nBorderStyle)
                {
                    case rmBorderStyle.rmBorderStyleSolid:
                        // The border width is scaled by nScaleY: width 2 at scale 1.5 gives a
                        // 3-unit pen.
                        pBorder = new Pen(this.m_crBorderColor, (float)(this.m_nBorderWidth * nScaleY));
                        break;
                    case rmBorderStyle.rmBorderStyleDot:
                        pBorder = new Pen(this.m_crBorderColor, (float)(this.m_nBorderWidth * nScaleY));
                        pBorder.DashStyle = DashStyle.Dot;
                        break;
                    case rmBorderStyle.rmBorderStyleDash:
                        pBorder = new Pen(this.m_crBorderColor, (float)(this.m_nBorderWidth * nScaleY));
                        pBorder.DashStyle = DashStyle.Dash;
                        break;
                }
            }
            // The border uses the full rcBounds, not the slice, but it is still clipped to the
            // section and slice.
            g.DrawRectangle(pBorder, rcBounds);
            // Pens.Transparent is a shared system pen, so only a pen made here is disposed.
            if (pBorder != Pens.Transparent)
            {
                pBorder.Dispose();
                pBorder = null;
            }
            // Removes all clipping from g so that later drawing on the same Graphics is not
            // limited to this control.
            g.ResetClip();
            r.Dispose();
            r = null;
        }
    }
}
