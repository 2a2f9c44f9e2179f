/*
 * Defines a report label that holds text, font, colours, alignment, margins and border settings,
 * and lays out and draws that label page by page. SetInfoScript splits a script string into
 * key="value" pieces, and ProcessKeyValueScript applies each piece through the property setters in
 * the order it appears. FormatControl measures the text and decides how much of the label's
 * original height fits below m_nTop on the current page; when it does not all fit, it records the
 * slice in m_nPartialBegin, m_nPartialEnd, m_bPartial and m_bPartialFinished and adds the label to
 * viewer.m_aPartialControls. Paint (screen, one zoom factor) and Print (separate X and Y factors)
 * read that slice state to clip their drawing, so FormatControl must run before drawing for each
 * page. A font has to be assigned before formatting or drawing, because m_font starts null and
 * both paths use it.
 */
using System;
using System.Text;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Report label whose public properties mostly wrap internal m_ fields, which other classes in
    /// the assembly can also read and write directly.
    /// </summary>
    public class ReportMaxLabel : ReportMaxControl
    {
        internal string m_strText = "";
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
        internal string m_strDataField = "";
        internal string m_strName = "";
        internal rmCaptionHorizontalAlignment m_nAlignment;
        /// <summary>
        /// m_nAlignment has no initializer, so it starts at the enum's zero value, while vertical
        /// alignment starts centred.
        /// </summary>
        internal rmCaptionVerticalAlignment m_nVerticalAlignment = rmCaptionVerticalAlignment.rmVAlignCenter;
        internal Color m_crBackColor = Color.White;
        internal Color m_crBorderColor = Color.LightGray;
        internal Color m_crForeColor = Color.Black;
        /// <summary>
        /// Margins share units with m_nWidth and m_nHeight: the margin setters compare against
        /// those fields, and Paint and Print multiply them by the same scale as the bounds.
        /// </summary>
        internal short m_nLeftMargin = 3;
        internal short m_nTopMargin = 3;
        internal short m_nRightMargin = 3;
        internal short m_nBottomMargin = 3;
        /// <summary>
        /// Labels start exportable; only a script entry or the setter turns this off.
        /// </summary>
        internal bool m_bAllowExport = true;
        internal string m_strBuddy = "";

        public rmCaptionHorizontalAlignment Alignment
        {
            get
            {
                return m_nAlignment;
            }
            set
            {
                m_nAlignment = value;
            }
        }
        public System.Drawing.Color BackColor
        {
            get
            {
                return m_crBackColor;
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
                return m_strDataField;
            }
            set
            {
                m_strDataField = value;
            }
        }
        /// <summary>
        /// Stays null until Font is set. FormatControl passes it to MeasureString, and Paint and
        /// Print read m_font.FontFamily, so one of these must not run before a font is assigned.
        /// </summary>
        internal Font m_font=null;
        public Font Font
        {
            get
            {
                return m_font;
            }
            // m_font ends up holding whatever Common.ReportMaxGetFontResource returns, not value
            // itself. When the first lookup returns null, value is added to that store and looked
            // up again.
            set
            {
                Font font = Common.ReportMaxGetFontResource(value);
                if (font != null)
                {
                    m_font = font;
                }
                else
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
                return m_crForeColor;
            }
            set
            {
                m_crForeColor = value;
            }
        }
        /// <summary>
        /// Geometry is kept as integers in m_nLeft, m_nTop, m_nWidth and m_nHeight. The double
        /// properties convert through PhysicalToLogicalPoint and LogicalToPhysicalPoint using a
        /// Graphics for the desktop (handle IntPtr.Zero). Each get or set creates that Graphics and
        /// disposes it right after the conversion. Top, Width and Height follow the same pattern.
        /// </summary>
        public double Left
        {
            get
            {
                System.Drawing.Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                double n = PhysicalToLogicalPoint(gr, m_nLeft);
                gr.Dispose();
                return n;
            }
            set
            {
                Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                m_nLeft = LogicalToPhysicalPoint(gr, value);
                gr.Dispose();
            }
        }
        public double Top
        {
            get
            {
                System.Drawing.Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                double n = PhysicalToLogicalPoint(gr, m_nTop);
                gr.Dispose();
                return n;
            }
            set
            {
                Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                m_nTop = LogicalToPhysicalPoint(gr, value);
                gr.Dispose();
            }
        }
        public double Width
        {
            get
            {
                System.Drawing.Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                double n = PhysicalToLogicalPoint(gr, m_nWidth);
                gr.Dispose();
                return n;
            }
            set
            {
                Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                m_nWidth = LogicalToPhysicalPoint(gr, value);
                gr.Dispose();
            }
        }
        public double Height
        {
            get
            {
                System.Drawing.Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                double n = PhysicalToLogicalPoint(gr, m_nHeight);
                gr.Dispose();
                return n;
            }
            set
            {
                Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                // FormatControl resets m_nHeight from m_nOriginalHeight on every pass. Setting the
                // height through this property keeps both fields in step; assigning m_nHeight
                // alone would be overwritten at the next format.
                m_nHeight = LogicalToPhysicalPoint(gr, value);
                m_nOriginalHeight = m_nHeight;
                gr.Dispose();
            }
        }
        public bool Wrap
        {
            get
            {
                return m_bWrap;
            }
            set
            {
                m_bWrap = value;
            }
        }
        public string Text
        {
            get
            {
                return m_strText;
            }
            set
            {
                m_strText = value;
            }
        }
        public rmCaptionVerticalAlignment VerticalAlignment
        {
            get
            {
                return m_nVerticalAlignment;
            }
            set
            {
                m_nVerticalAlignment = value;
            }
        }
        public Boolean Visible
        {
            get
            {
                return m_bVisible;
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
                return m_crBorderColor;
            }
            set
            {
                m_crBorderColor = value;
            }
        }
        public short BorderWidth
        {
            get
            {
                return m_nBorderWidth;
            }
            set
            {
                // Only the upper bound is enforced: widths above MAX_BORDER_WIDTH are clamped to
                // it, and smaller or negative values are stored as given.
                if (value > MAX_BORDER_WIDTH)
                {
                    m_nBorderWidth = MAX_BORDER_WIDTH;
                }
                else
                {
                    m_nBorderWidth = value;
                }
            }
        }
        internal rmBorderStyle m_nBorderStyle;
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
        public short LeftMargin
        {
            get
            {
                return m_nLeftMargin;
            }
            // A value is dropped without notice when it plus the right margin would exceed
            // m_nWidth as it is at that moment. Example: width 20 and right margin 3 accept a left
            // margin of 17 (20 ≤ 20) but reject 18, which leaves the old value in place. Margins
            // applied before Width are therefore checked against the earlier width.
            set
            {
                if ((value + m_nRightMargin) <= m_nWidth)
                {
                    m_nLeftMargin = value;
                }
            }
        }
        public short TopMargin
        {
            get
            {
                return m_nTopMargin;
            }
            // Checked against m_nHeight, not m_nOriginalHeight, using the current bottom margin; a
            // rejected value leaves TopMargin unchanged.
            set
            {
                if ((value + m_nBottomMargin) <= m_nHeight)
                {
                    m_nTopMargin = value;
                }
            }
        }
        public short RightMargin
        {
            get
            {
                return m_nRightMargin;
            }
            // Mirror of LeftMargin: rejected if it plus the current left margin exceeds m_nWidth.
            set
            {
                if ((value + m_nLeftMargin) <= m_nWidth)
                {
                    m_nRightMargin = value;
                }
            }
        }
        public short BottomMargin
        {
            get
            {
                return m_nBottomMargin;
            }
            // Mirror of TopMargin: rejected if it plus the current top margin exceeds m_nHeight.
            set
            {
                if ((value + m_nTopMargin) <= m_nHeight)
                {
                    m_nBottomMargin = value;
                }
            }
        }
        internal bool m_bWrap;
        /// <summary>
        /// When true, Paint and Print skip the background fill, but still draw the border and text.
        /// </summary>
        internal bool m_bTransparent;
        public bool Transparent
        {
            get
            {
                return m_bTransparent;
            }
            set
            {
                m_bTransparent = value;
            }
        }
        public bool AllowExport
        {
            get
            {
                return m_bAllowExport;
            }
            set
            {
                m_bAllowExport = value;
            }
        }
        public override string Buddy
        {
            get
            {
                return m_strBuddy;
            }
            set
            {
                m_strBuddy = value;
            }
        }
        internal rmVerticalCaption m_nVerticalCaption;
        public rmVerticalCaption VerticalCaption
        {
            get
            {
                return m_nVerticalCaption;
            }
            set
            {
                m_nVerticalCaption = value;
            }
        }
        /// <summary>
        /// The scan starts at index 7, so the first seven characters are never examined, and a
        /// script of eight characters or fewer yields nothing. Outside a value (bCheck true),
        /// spaces are skipped until a piece starts. The first quote switches into value mode, and
        /// the next quote closes the piece, which is passed with both quotes to
        /// ProcessKeyValueScript. Example: after the prefix, ` Text="Hi there" Wrap="1"` yields
        /// `Text="Hi there"` and then `Wrap="1"`. Text after the last closing quote is discarded,
        /// and a value cannot contain a double quote.
        /// </summary>
        public override void SetInfoScript(string strScript)
        {
            int count = strScript.Length;
            StringBuilder sb = new StringBuilder();
            bool bCheck = true;
            int nValueCount = 0;
            for (int i = 7; i < count; i++)
            {
                // Closing quote: it completes the piece, which is applied at once, and the state
                // resets so that leading spaces before the next key are skipped again.
                if (!bCheck && strScript[i] == '"')
                {
                    sb.Append(strScript[i]);
                    ProcessKeyValueScript(sb.ToString());
                    sb = null;
                    sb = new StringBuilder();

                    bCheck = true;
                    nValueCount = 0;
                    continue;
                }
                else if (bCheck && strScript[i] == '"')
                {
                    sb.Append(strScript[i]);
                    bCheck = false;
                    nValueCount++;
                    continue;
                }
                // Spaces are dropped only before a piece's first character. Once nValueCount is
                // non-zero, spaces in keys and inside values are kept.
                if (nValueCount == 0 && strScript[i] == ' ')
                {
                    continue;
                }
                else
                {
                    sb.Append(strScript[i]);
                    nValueCount++;
                }
            }
            sb = null;
        }
        /// <summary>
        /// Takes one `key="value"` piece. Characters before the first '=' form the key, and the '='
        /// and the opening quote after it are skipped. Value characters then accumulate until the
        /// closing quote, where the key is dispatched. Only the first '=' splits, so a later '='
        /// stays in the value. Keys match case-sensitively, and "Section" and unknown keys are
        /// ignored. The numeric Convert calls throw FormatException on non-numeric text, and
        /// nothing here catches it.
        /// </summary>
        private void ProcessKeyValueScript(string strKeyValue)
        {
            int count = strKeyValue.Length;
            StringBuilder sb = new StringBuilder();
            int cnt = 0;
            bool bKey = true;
            string strKey = "";
            for (int i = 0; i < count; i++)
            {
                if (bKey && strKeyValue[i] == '=')
                {
                    strKey = sb.ToString();
                    bKey = false;
                    if (strKeyValue[i + 1] == '"')
                    {
                        i++;
                    }
                    cnt = 0;
                    sb = null;
                    sb = new StringBuilder();
                    continue;
                }
                if (!bKey && strKeyValue[i] == '"')
                {
                    if (strKey == "Section")
                    {
                    }
                    else if (strKey == "Name")
                    {
                        // Writes the field directly; the Name setter does nothing more than this.
                        m_strName = sb.ToString();
                    }
                    else if (strKey == "DataField")
                    {
                        DataField = sb.ToString();
                    }
                    else if (strKey == "Buddy")
                    {
                        Buddy = sb.ToString();
                    }
                    else if (strKey == "Text")
                    {
                        Text = sb.ToString();
                    }
                    else if (strKey == "Alignment")
                    {
                        // Enum entries are stored as integers and cast without a range check. An
                        // undefined number is kept and falls to the default cases in Paint and
                        // Print: Near horizontally, Center vertically, and no border for an
                        // unknown style.
                        Alignment = (rmCaptionHorizontalAlignment)Convert.ToInt32(sb.ToString());
                    }
                    else if (strKey == "VerticalAlignment")
                    {
                        VerticalAlignment = (rmCaptionVerticalAlignment)Convert.ToInt32(sb.ToString());
                    }
                    else if (strKey == "VerticalCaption")
                    {
                        VerticalCaption = (rmVerticalCaption)Convert.ToInt32(sb.ToString());
                    }
                    else if (strKey == "BorderWidth")
                    {
                        // Goes through the setter, so a value above MAX_BORDER_WIDTH is clamped.
                        BorderWidth = Convert.ToInt16(sb.ToString());
                    }
                    else if (strKey == "BorderStyle")
                    {
                        BorderStyle = (rmBorderStyle)Convert.ToInt32(sb.ToString());
                    }
                    else if (strKey == "LeftMargin")
                    {
                        // Margins go through the checking setters, so their effect depends on
                        // whether Width and Height entries came earlier in the script.
                        LeftMargin = Convert.ToInt16(sb.ToString());
                    }
                    else if (strKey == "TopMargin")
                    {
                        TopMargin = Convert.ToInt16(sb.ToString());
                    }
                    else if (strKey == "RightMargin")
                    {
                        RightMargin = Convert.ToInt16(sb.ToString());
                    }
                    else if (strKey == "BottomMargin")
                    {
                        BottomMargin = Convert.ToInt16(sb.ToString());
                    }
                    else if (strKey == "Visible")
                    {
                        // Flags are parsed as integers, and any non-zero number counts as true:
                        // "1" or "-1" gives true, "0" gives false.
                        Visible = Convert.ToInt16(sb.ToString()) != 0 ? true : false;
                    }
                    else if (strKey == "Wrap")
                    {
                        Wrap = Convert.ToInt16(sb.ToString()) != 0 ? true : false;
                    }
                    else if (strKey == "Transparent")
                    {
                        Transparent = Convert.ToInt16(sb.ToString()) != 0 ? true : false;
                    }
                    else if (strKey == "AllowExport")
                    {
                        AllowExport = Convert.ToInt16(sb.ToString()) != 0 ? true : false;
                    }
                    else if (strKey == "BackColor")
                    {
                        // The value is space-separated "r g b". Only the first three parts are
                        // read, and extra parts are ignored. Color.FromArgb(r, g, b) sets alpha to
                        // 255 and throws ArgumentException for a component outside 0–255. Example:
                        // "255 128 0" gives R=255, G=128, B=0. Fewer than three parts throws
                        // IndexOutOfRangeException.
                        char[] delimiter = { ' ' };
                        string[] strARGB = sb.ToString().Split(delimiter);
                        int r = 0, g = 0, b = 0;
                        r = Convert.ToInt32(strARGB[0]);
                        g = Convert.ToInt32(strARGB[1]);
                        b = Convert.ToInt32(strARGB[2]);

                        BackColor = Color.FromArgb(r, g, b);

                        strARGB = null;
                    }
                    else if (strKey == "ForeColor")
                    {
                        // Same "r g b" format and rules as BackColor.
                        char[] delimiter = { ' ' };
                        string[] strARGB = sb.ToString().Split(delimiter);
                        int r = 0, g = 0, b = 0;
                        r = Convert.ToInt32(strARGB[0]);
                        g = Convert.ToInt32(strARGB[1]);
                        b = Convert.ToInt32(strARGB[2]);

                        ForeColor = Color.FromArgb(r, g, b);

                        strARGB = null;
                    }
                    else if (strKey == "BorderColor")
                    {
                        // Same "r g b" format and rules as BackColor.
                        char[] delimiter = { ' ' };
                        string[] strARGB = sb.ToString().Split(delimiter);
                        int r = 0, g = 0, b = 0;
                        r = Convert.ToInt32(strARGB[0]);
                        g = Convert.ToInt32(strARGB[1]);
                        b = Convert.ToInt32(strARGB[2]);

                        BorderColor = Color.FromArgb(r, g, b);

                        strARGB = null;
                    }
                    else if (strKey == "Left")
                    {
                        // Invariant culture makes '.' the decimal separator whatever the system
                        // locale. "1.5" becomes 1.5 and is then converted by the Left setter into
                        // the stored integer.
                        Left = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKey == "Top")
                    {
                        Top = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKey == "Width")
                    {
                        Width = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKey == "Height")
                    {
                        // The Height setter also resets m_nOriginalHeight, which is the height
                        // FormatControl paginates with.
                        Height = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKey == "Font")
                    {
                        // The first eight space-separated tokens must be integers. Tokens 1–4 are
                        // the bold, italic, underline and strikeout flags, and token 7 is the size
                        // in ten-thousandths of a point. The font name is the text between the
                        // first '(' and the first ')', so it may contain spaces. Example: `0 1 1 0
                        // 0 0 0 95000 (Times New Roman)` gives Times New Roman, 9.5 pt, bold and
                        // italic.
                        char[] delimiter = { ' ' };
                        string[] strFont = sb.ToString().Split(delimiter);
                        int pos = 0, bold = 0, italic = 0, underline = 0, strikthru = 0, d1 = 0, d2 = 0, size = 0;
                        pos = Convert.ToInt32(strFont[0]);
                        bold = Convert.ToInt32(strFont[1]);
                        italic = Convert.ToInt32(strFont[2]);
                        underline = Convert.ToInt32(strFont[3]);
                        strikthru = Convert.ToInt32(strFont[4]);
                        d1 = Convert.ToInt32(strFont[5]);
                        d2 = Convert.ToInt32(strFont[6]);
                        size = Convert.ToInt32(strFont[7]);

                        string strFontName = sb.ToString().Substring(sb.ToString().IndexOf("(") + 1, sb.ToString().IndexOf(")") - sb.ToString().IndexOf("(") - 1);

                        strFont = null;

                        FontStyle fs = FontStyle.Regular;
                        // Assigning Bold replaces Regular, which is zero. The other flags are
                        // OR-ed in, so every combination of styles is possible.
                        if (bold != 0)
                            fs = FontStyle.Bold;
                        if (italic != 0)
                            fs |= FontStyle.Italic;
                        if (underline != 0)
                            fs |= FontStyle.Underline;
                        if (strikthru != 0)
                            fs |= FontStyle.Strikeout;

                        // The float division keeps fractions: 95000 / 10000 gives 9.5 pt rather
                        // than 9.
                        Font font = new Font(strFontName, (float)(size / 10000.0f), fs, GraphicsUnit.Point);
                        Font = font;
                        font.Dispose();
                        font = null;
                    }
                    // Skips appending the closing quote; the piece has been fully handled.
                    continue;
                }
                sb.Append(strKeyValue[i]);
                cnt++;
            }
            sb = null;
        }
        /// <summary>
        /// base.Clone runs first with the same arguments, and copy must already be a ReportMaxLabel
        /// or the cast throws InvalidCastException. Most values go through the setters, so the
        /// margins are checked against the copy's m_nWidth and m_nHeight as base.Clone left them.
        /// m_font is assigned directly, so both labels refer to the same Font object without a new
        /// Common lookup.
        /// </summary>
        public override void Clone(ref ReportMaxControl copy, Boolean bCopyData)
        {
            base.Clone(ref copy, bCopyData);

            ReportMaxLabel rl = (ReportMaxLabel)copy;
            rl.Text = Text;
            rl.Name = Name;
            rl.Buddy = Buddy;
            rl.Alignment = Alignment;
            rl.VerticalAlignment = VerticalAlignment;
            rl.BackColor = BackColor;
            rl.BorderColor = BorderColor;
            rl.ForeColor = ForeColor;
            rl.BorderStyle = BorderStyle;
            rl.LeftMargin = LeftMargin;
            rl.TopMargin = TopMargin;
            rl.RightMargin = RightMargin;
            rl.BottomMargin = BottomMargin;
            rl.Wrap = Wrap;
            rl.Visible = Visible;
            rl.Transparent = Transparent;
            rl.AllowExport = AllowExport;
            rl.DataField = DataField;
            rl.m_font = m_font;
            rl.VerticalCaption = VerticalCaption;
        }
        /// <summary>
        /// Does nothing for a data row, so the drawn text stays whatever Text holds.
        /// </summary>
        public override void SetData(ReportMaxViewer viewer, DataRow row)
        {

        }

        /// <summary>
        /// Last measured text size, in the units of the Graphics that measured it. FormatControl
        /// and every Paint or Print call overwrite these, so they reflect whichever call ran last,
        /// and the drawing paths measure with the scaled font.
        /// </summary>
        internal int m_nTextHeight;
        internal int m_nTextWidth;
        /// <summary>
        /// Returns the y coordinate that the label reaches on the page, or 0 when it is hidden, and
        /// always hands PageIn back as PageOut. The text measurement fills m_nTextWidth and
        /// m_nTextHeight but does not change the layout height, which always comes from
        /// m_nOriginalHeight.
        /// </summary>
        public override Int32 FormatControl(ReportMaxViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {

            PageOut = PageIn;
            if (!m_bVisible)
                return 0;

            // Inner area after the margins. Its size limits the wrapped measurement, so wrapping
            // follows the usable width.
            Rectangle rcBounds = new Rectangle(m_nLeft + m_nLeftMargin, m_nTop + m_nTopMargin, m_nWidth - m_nRightMargin - m_nLeftMargin, m_nOriginalHeight - m_nBottomMargin - m_nTopMargin);
            Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            SizeF size = gr.MeasureString("A", m_font);
            int oneFontHeight = (int)size.Height;
            if (m_bWrap)
            {
                SizeF sF = new SizeF(rcBounds.Width, rcBounds.Height);
                SizeF msf = gr.MeasureString(m_strText, m_font, sF);
                m_nTextHeight = (int)msf.Height;
                m_nTextWidth = (int)msf.Width;
            }
            else
            {
                SizeF msf = gr.MeasureString(m_strText, m_font);
                m_nTextWidth = (int)msf.Width;
                m_nTextHeight = (int)msf.Height;
            }

            gr.Dispose();
            gr = null;

            // Restores the full height each pass so a slice height from an earlier page does not
            // carry over.
            int myHeight = m_nOriginalHeight;
            this.m_nHeight = myHeight;

            // Continuing a label split by an earlier page break. The slice runs from
            // m_nPartialBegin. If the rest fits below m_nTop, it finishes here. Otherwise only the
            // part that fits is taken, and the label is queued again. Example: top 100, height
            // 300, begin 150, avail 400 gives page room 400-100 = 300 ≥ 150 left, so end = 300
            // and it returns 100+150+150 = 400.
            if (m_bPartial)
            {
                // A continuation pass is no longer the first page of the split, so this flag is
                // cleared.
                m_bPartialBegan = false;

                int ControlRemainingHeight = myHeight - m_nPartialBegin;
                int PageRemainingHeight = viewer.m_nAvailHeight - m_nTop;

                if (PageRemainingHeight >= ControlRemainingHeight)
                {

                    myHeight = ControlRemainingHeight;


                    m_nPartialEnd = m_nPartialBegin + ControlRemainingHeight;


                    m_bPartialFinished = true;
                    // Finishing a slice that began partway down (begin > 0) keeps m_bPartial true,
                    // so Paint and Print clip to the final part. m_bPartialFinished tells them to
                    // draw from begin to the bottom. This method never advances m_nPartialBegin
                    // itself.
                    m_bPartial = m_nPartialBegin > 0;

                }
                else
                {

                    // Takes whatever room the page has left. Example: top 100, height 300, begin
                    // 50, avail 300 gives room 200 < 250 remaining, so the slice height is 200,
                    // end = 250, and the method returns 100 + 200 + 50 = 350.
                    myHeight = PageRemainingHeight;

                    m_bPartial = true;

                    m_nPartialEnd = m_nPartialBegin + myHeight;

                    m_bPartialFinished = false;

                    // The label is added again on every page it overflows, and nothing here
                    // removes it from the list.
                    viewer.m_aPartialControls.Add(this);
                }

            }
            else
            {
                // First pass for this label: the whole original height must fit below m_nTop for
                // it to be laid out in one piece.
                int ControlRemainingHeight = myHeight;
                int PageRemainingHeight = viewer.m_nAvailHeight - m_nTop;

                // When it fits, all split state is reset, so a label reused from an earlier split
                // starts clean.
                if (PageRemainingHeight >= ControlRemainingHeight)
                {

                    myHeight = ControlRemainingHeight;

                    m_bPartial = false;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = 0;
                    m_bPartialFinished = true;
                    m_bPartialBegan = false;

                }
                else
                {

                    // The label is not split on its first overflow; nothing of it is placed on
                    // this page. Example: top 500, height 200, avail 600 gives room 100 < 200, so
                    // the method returns 500 + 0 + 0 = 500 and the label is queued.
                    myHeight = 0;

                    m_bPartial = true;

                    m_nPartialBegin = 0;
                    // An end of -1 against a begin of 0 makes the end ≤ begin test in Paint and
                    // Print return before drawing anything for this page.
                    m_nPartialEnd = -1;

                    m_bPartialFinished = false;

                    m_bPartialBegan = true;

                    viewer.m_aPartialControls.Add(this);
                }
            }


            // The result includes m_nPartialBegin, so a continuation reports its bottom as m_nTop
            // + begin + slice height.
            return m_nTop + myHeight + m_nPartialBegin;
        }

        /// <summary>
        /// rcBounds is the label's full rectangle already placed on screen. nPercentage multiplies
        /// margins, border width, font size and slice offsets; for example, 2 doubles them.
        /// </summary>
        public override void Paint(Graphics g, Rectangle rcBounds, float nPercentage, Region rgnSection)
        {
            if (!m_bVisible)
                return;

            // Covers the empty slice from a first-pass overflow (end -1) and any slice with no
            // height.
            if ((m_bPartial) && (m_nPartialEnd <= m_nPartialBegin))
                return;



            short nSavedBottomMargin = m_nBottomMargin;
            short nSavedTopMargin = m_nTopMargin;

            Region rgnView;

            if (m_bPartial)
            {
                if (m_bPartialFinished)
                {
                    // Finished slice: clipped from the scaled begin offset down to the bottom of
                    // rcBounds. Example: Top 10, Height 600, begin 50, scale 2 gives a clip from y
                    // = 110 that is 500 high.
                    RectangleF rcf = new System.Drawing.RectangleF(rcBounds.Left, (rcBounds.Top + (m_nPartialBegin * nPercentage)), rcBounds.Width, (rcBounds.Height - (m_nPartialBegin * nPercentage)));

                    rgnView = new Region(rcf);
                }
                else
                {
                    // Unfinished slice: clipped to the scaled band from begin to end. Example: Top
                    // 10, begin 50, end 250, scale 2 gives y = 110 and a height of 400.
                    RectangleF rcf = new System.Drawing.RectangleF(rcBounds.Left, (rcBounds.Top + (m_nPartialBegin * nPercentage)), rcBounds.Width, ((m_nPartialEnd - m_nPartialBegin) * nPercentage));


                    rgnView = new Region(rcf);
                }

            }
            else
            {
                Rectangle rc;
                rc = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
                // Widens the clip by one pixel on every side, so a border drawn on rcBounds' own
                // edges is not cut off.
                rc.Inflate(1, 1);
                rgnView = new Region(rc);
            }

            // Replace and then Intersect limit drawing to the area inside both the section region
            // and the label's slice.
            g.SetClip(rgnSection, CombineMode.Replace);
            g.SetClip(rgnView, CombineMode.Intersect);


            float scale = nPercentage;

            StringFormat stringFormat = new StringFormat();
            // Any value outside the three known alignments draws as Near, matching the Left case.
            switch (m_nAlignment)
            {
                case rmCaptionHorizontalAlignment.rmHAlignLeft:
                    stringFormat.Alignment = System.Drawing.StringAlignment.Near;
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignRight:
                    stringFormat.Alignment = System.Drawing.StringAlignment.Far;
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignCenter:
                    stringFormat.Alignment = System.Drawing.StringAlignment.Center;
                    break;
                default:
                    stringFormat.Alignment = System.Drawing.StringAlignment.Near;
                    break;
            }

            switch (m_nVerticalAlignment)
            {
                case rmCaptionVerticalAlignment.rmVAlignTop:
                    stringFormat.LineAlignment = System.Drawing.StringAlignment.Near;
                    break;
                case rmCaptionVerticalAlignment.rmVAlignBottom:
                    stringFormat.LineAlignment = System.Drawing.StringAlignment.Far;
                    break;
                case rmCaptionVerticalAlignment.rmVAlignCenter:
                    stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
                    break;
                default:
                    stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
                    break;
            }

            // Text area inset by the scaled margins. Example: rcBounds (0, 0, 200, 100), all
            // margins 3, scale 2 gives (6, 6, 188, 88).
            Rectangle rcDraw = new Rectangle(rcBounds.Left + (int)(m_nLeftMargin * scale), rcBounds.Top + (int)(m_nTopMargin * scale), rcBounds.Width - (int)((m_nRightMargin + m_nLeftMargin) * scale), rcBounds.Height - (int)((m_nBottomMargin + m_nTopMargin) * scale));

            Brush pMyBackBrush;
            // The fill covers the whole rcBounds, so the margin area also takes the back colour.
            if (!m_bTransparent)
            {
                pMyBackBrush = new SolidBrush(m_crBackColor);
                g.FillRectangle(pMyBackBrush, rcBounds);
                pMyBackBrush.Dispose();
                pMyBackBrush = null;
            }
            // None or an unknown style keeps the shared Pens.Transparent, and only pens created
            // here are disposed afterwards.
            Pen pMyPen = Pens.Transparent;
            switch (m_nBorderStyle)
            {
                case rmBorderStyle.rmBorderStyleNone:
                    break;
                case rmBorderStyle.rmBorderStyleSolid:
                    // Border width follows the zoom: width 2 at scale 1.5 draws a 3-unit pen.
                    pMyPen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * scale));
                    break;
                case rmBorderStyle.rmBorderStyleDot:
                    pMyPen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * scale));
                    pMyPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    break;
                case rmBorderStyle.rmBorderStyleDash:
                    pMyPen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * scale));
                    pMyPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    break;
                default:
                    break;
            }

            g.DrawRectangle(pMyPen, rcBounds);
            if (pMyPen != System.Drawing.Pens.Transparent)
            {
                pMyPen.Dispose();
                pMyPen = null;
            }

            Brush pMyForeBrush = new SolidBrush(m_crForeColor);
            // The scaled copy keeps the family and style of m_font and is disposed after drawing;
            // m_font itself is untouched.
            Font font = new Font(m_font.FontFamily, (m_font.Size) * scale, m_font.Style);
            RectangleF rectf = new RectangleF(rcDraw.Left, rcDraw.Top, rcDraw.Width, rcDraw.Height);

            // Wrapped text is additionally clipped to rcDraw, so lines that run past the margins
            // are cut off. The ResetClip that follows clears every clip on g, including the
            // section and view clip set above.
            if (m_bWrap)
            {
                SizeF sF = new SizeF(rcDraw.Width, rcDraw.Height);
                SizeF msf = g.MeasureString(m_strText, font, sF);
                m_nTextWidth = (int)msf.Width;
                m_nTextHeight = (int)msf.Height;
                Region rgnClip = new Region(rcDraw);
                g.SetClip(rgnClip, CombineMode.Intersect);
                g.DrawString(m_strText, font, pMyForeBrush, rectf, stringFormat);
                g.ResetClip();
                rgnClip.Dispose();
                rgnClip = null;
            }
            else
            {
                // Measured with the same size limit as the wrapped case, but drawn with NoWrap, so
                // long text stays on one line inside rectf.
                SizeF sF = new SizeF(rcDraw.Width, rcDraw.Height);
                SizeF msf = g.MeasureString(m_strText, font, sF);
                m_nTextWidth = (int)msf.Width;
                m_nTextHeight = (int)msf.Height;

                stringFormat.FormatFlags = StringFormatFlags.NoWrap;
                g.DrawString(m_strText, font, pMyForeBrush, rectf, stringFormat);
            }

            font.Dispose();
            font = null;
            pMyForeBrush.Dispose();

            // Clears clipping so later drawing on g is not limited by this label's regions.
            g.ResetClip();

            rgnView.Dispose();
            rgnView = null;

            stringFormat.Dispose();
            stringFormat = null;

            m_nBottomMargin = nSavedBottomMargin;
            m_nTopMargin = nSavedTopMargin;
        }

        /// <summary>
        /// Same steps as Paint, but with separate factors. Horizontal margins scale by nScaleX,
        /// while vertical margins, slice offsets, border width and font size all scale by nScaleY.
        /// </summary>
        public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
        {
            if (!m_bVisible)
                return;

            if ((m_bPartial) && (m_nPartialEnd <= m_nPartialBegin))
                return;



            short nSavedBottomMargin = m_nBottomMargin;
            short nSavedTopMargin = m_nTopMargin;

            Region rgnView;

            if (m_bPartial)
            {
                if (m_bPartialFinished)
                {
                    // Finished slice clipped from the begin offset scaled by nScaleY. Example: Top
                    // 100, Height 300, begin 40, nScaleY 1.5 gives a clip from y = 160 that is 240
                    // high.
                    RectangleF rcf = new System.Drawing.RectangleF(rcBounds.Left, (float)(rcBounds.Top + (m_nPartialBegin * nScaleY)), rcBounds.Width, (float)(rcBounds.Height - (m_nPartialBegin * nScaleY)));

                    rgnView = new Region(rcf);
                }
                else
                {
                    // Unfinished slice: the band from begin to end, scaled by nScaleY.
                    RectangleF rcf = new System.Drawing.RectangleF(rcBounds.Left, (float)(rcBounds.Top + (m_nPartialBegin * nScaleY)), rcBounds.Width, (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));


                    rgnView = new Region(rcf);
                }

            }
            else
            {
                Rectangle rc;
                rc = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
                rc.Inflate(1, 1);
                rgnView = new Region(rc);
            }

            g.SetClip(rgnSection, CombineMode.Replace);
            g.SetClip(rgnView, CombineMode.Intersect);

            StringFormat stringFormat = new StringFormat();
            switch (m_nAlignment)
            {
                case rmCaptionHorizontalAlignment.rmHAlignLeft:
                    stringFormat.Alignment = System.Drawing.StringAlignment.Near;
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignRight:
                    stringFormat.Alignment = System.Drawing.StringAlignment.Far;
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignCenter:
                    stringFormat.Alignment = System.Drawing.StringAlignment.Center;
                    break;
                default:
                    stringFormat.Alignment = System.Drawing.StringAlignment.Near;
                    break;
            }

            switch (m_nVerticalAlignment)
            {
                case rmCaptionVerticalAlignment.rmVAlignTop:
                    stringFormat.LineAlignment = System.Drawing.StringAlignment.Near;
                    break;
                case rmCaptionVerticalAlignment.rmVAlignBottom:
                    stringFormat.LineAlignment = System.Drawing.StringAlignment.Far;
                    break;
                case rmCaptionVerticalAlignment.rmVAlignCenter:
                    stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
                    break;
                default:
                    stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
                    break;
            }

            // The left and right insets use nScaleX, and the top and bottom insets use nScaleY.
            // Example: margins 3, nScaleX 2, nScaleY 4 inset the text by 6 horizontally and 12
            // vertically on each side.
            Rectangle rcDraw = new Rectangle(rcBounds.Left + (int)(m_nLeftMargin * nScaleX), rcBounds.Top + (int)(m_nTopMargin * nScaleY), rcBounds.Width - (int)((m_nRightMargin + m_nLeftMargin) * nScaleX), rcBounds.Height - (int)((m_nBottomMargin + m_nTopMargin) * nScaleY));

            Brush pMyBackBrush;
            if (!m_bTransparent)
            {
                pMyBackBrush = new SolidBrush(m_crBackColor);
                g.FillRectangle(pMyBackBrush, rcBounds);
                pMyBackBrush.Dispose();
                pMyBackBrush = null;
            }
            Pen pMyPen = Pens.Transparent;
            switch (m_nBorderStyle)
            {
                case rmBorderStyle.rmBorderStyleNone:
                    break;
                case rmBorderStyle.rmBorderStyleSolid:
                    // The pen width uses nScaleY for every side, including the vertical edges.
                    pMyPen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
                    break;
                case rmBorderStyle.rmBorderStyleDot:
                    pMyPen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
                    pMyPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    break;
                case rmBorderStyle.rmBorderStyleDash:
                    pMyPen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
                    pMyPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    break;
                default:
                    break;
            }

            g.DrawRectangle(pMyPen, rcBounds);
            if (pMyPen != System.Drawing.Pens.Transparent)
            {
                pMyPen.Dispose();
                pMyPen = null;
            }

            Brush pMyForeBrush = new SolidBrush(m_crForeColor);

            // Font size follows nScaleY alone, so a different nScaleX changes the horizontal
            // margins but not the glyph size.
            Font font = new Font(m_font.FontFamily, (float)(m_font.Size * nScaleY), m_font.Style);
            RectangleF rectf = new RectangleF(rcDraw.Left, rcDraw.Top, rcDraw.Width, rcDraw.Height);

            if (m_bWrap)
            {
                SizeF sF = new SizeF(rcDraw.Width, rcDraw.Height);
                SizeF msf = g.MeasureString(m_strText, font, sF);
                m_nTextWidth = (int)msf.Width;
                m_nTextHeight = (int)msf.Height;

                Region rgnClip = new Region(rcDraw);
                g.SetClip(rgnClip, CombineMode.Intersect);

                g.DrawString(m_strText, font, pMyForeBrush, rectf, stringFormat);
                g.ResetClip();
                rgnClip.Dispose();
                rgnClip = null;
            }
            else
            {
                SizeF sF = new SizeF(rcDraw.Width, rcDraw.Height);
                SizeF msf = g.MeasureString(m_strText, font, sF);
                m_nTextWidth = (int)msf.Width;
                m_nTextHeight = (int)msf.Height;

                // No extra clip in this case; the text is limited only by the section and view
                // clip.
                stringFormat.FormatFlags = StringFormatFlags.NoWrap;
                g.DrawString(m_strText, font, pMyForeBrush, rectf, stringFormat);
            }

            font.Dispose();
            font = null;
            pMyForeBrush.Dispose();

            g.ResetClip();

            rgnView.Dispose();
            rgnView = null;

            stringFormat.Dispose();
            stringFormat = null;

            m_nBottomMargin = nSavedBottomMargin;
            m_nTopMargin = nSavedTopMargin;
        }

    }
}
