/*
 * Implements a report text box. Its settings come from properties or from a script of key="value"
 * pairs, which SetInfoScript splits and ProcessKeyValueScript applies one by one. SetData then
 * fills Text from a DataRow and the running totals by expanding [%...%] tokens. FormatControl
 * measures that text, settles the height and splits the box across pages through inherited
 * partial-page fields, which Paint (screen) and Print (printer) read to clip what they draw. A
 * Font must be set before formatting or drawing, because both use m_Font.
 */
using System;
using System.Text;
using System.Drawing;
using System.Data;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Several fields come from ReportMaxControl: position and size (m_nLeft, m_nTop, m_nWidth,
    /// m_nHeight, m_nOriginalHeight), visibility, border width and the partial-page fields. The
    /// properties below convert or guard them, and FormatControl, Paint and Print read them
    /// directly.
    /// </summary>
    public class ReportMaxTextbox : ReportMaxControl
    {
        /// <summary>
        /// Holds literal text or a template with [%...%] tokens. SetData overwrites it with the
        /// expanded result, so after one call the tokens are no longer present on this instance.
        /// </summary>
        private string m_strText = "";
        private string m_strName = "";
        /// <summary>
        /// Not initialised, so it starts at the enum's zero value. Paint and Print draw any value
        /// other than left, right or center as left-aligned (StringAlignment.Near).
        /// </summary>
        private rmCaptionHorizontalAlignment m_nAlignment;
        /// <summary>
        /// Center is also what Paint and Print use for any unrecognised vertical value.
        /// </summary>
        private rmCaptionVerticalAlignment m_nVerticalAlignment = rmCaptionVerticalAlignment.rmVAlignCenter;
        /// <summary>
        /// The default colours are a white background, a light grey border and black text. The
        /// script keys BackColor, BorderColor and ForeColor replace them with three space-separated
        /// RGB numbers.
        /// </summary>
        private Color m_crBackColor = Color.FromArgb(255, 255, 255);
        private Color m_crBorderColor = Color.FromArgb(192, 192, 192);
        private Color m_crForeColor = Color.FromArgb(0, 0, 0);
        /// <summary>
        /// Null until the Font setter or a Font script key runs. FormatControl, Paint and Print all
        /// measure or scale m_Font, so it has to be set before any of them is called.
        /// </summary>
        private Font m_Font;
        /// <summary>
        /// Starts at the enum's zero value. Any style other than solid, dot or dash draws the
        /// border with Pens.Transparent.
        /// </summary>
        private rmBorderStyle m_nBorderStyle;
        /// <summary>
        /// Wrap and Multiline are always tested together. If either is true, the text is drawn
        /// clipped to the inner rectangle; otherwise it is drawn with NoWrap.
        /// </summary>
        private bool m_bWrap = false;
        private bool m_bMultiline = false;

        /// <summary>
        /// Margins are in the same physical units as m_nWidth and m_nHeight and default to 3 on
        /// every side. The setters reject a value that would make the inner width or height
        /// negative.
        /// </summary>
        private short m_nLeftMargin = 3;
        private short m_nTopMargin = 3;
        private short m_nRightMargin = 3;
        private short m_nBottomMargin = 3;

        /// <summary>
        /// When true, Paint and Print skip the background fill but still draw the border and the
        /// text.
        /// </summary>
        private bool m_bTransparent = false;
        private bool m_bAllowExport = true;

        /// <summary>
        /// FormatControl compares the measured height with m_nOriginalHeight. AutoExpand lets the
        /// box grow to fit its text and AutoShrink lets it become smaller; with both false the
        /// designed height is kept.
        /// </summary>
        private bool m_bAutoExpand = false;
        private bool m_bAutoShrink = false;

        /// <summary>
        /// Column name that SetData looks up in the DataRow. A name that is not a column of the
        /// row's table leaves no column value.
        /// </summary>
        private string m_strDataField = "";

        /// <summary>
        /// A zero format code means SetData does no number or currency formatting. A non-zero code
        /// is interpreted together with m_strCustomFormat by the Common parse and output helpers,
        /// which are chosen by m_nFormatType.
        /// </summary>
        private short m_nFormat;
        private string m_strCustomFormat = "";
        private rmFormatType m_nFormatType;

        private string m_strBuddy = "";

        public int m_nTextBegin = 0;
        public int m_nTextEnd = 0;

        /// <summary>
        /// Last measured text size. FormatControl stores it in layout units, and each Paint or
        /// Print call replaces it with the measurement made in the scaled drawing font.
        /// </summary>
        public int m_nTextWidth = 0;
        public int m_nTextHeight = 0;

        /// <summary>
        /// Public aggregates that feed the [%COUNT%], [%SUM%] and [%AVERAGE%] tokens. This class
        /// only reads them in SetData and copies them in Clone, so they must be filled before
        /// SetData runs.
        /// </summary>
        public int m_nTotalCount = 0;
        public double m_nTotalSum = 0;

        public override string Name
        {
            get { return m_strName; }
            set
            {
                m_strName = value; 
            }
        }
        public rmCaptionHorizontalAlignment Alignment
        {
            get { return m_nAlignment; }
            set
            {
                m_nAlignment = value; 
            }
        }
        public Color BackColor
        {
            get { return m_crBackColor; }
            set
            {
                m_crBackColor = value; 
            }
        }
        public bool AutoExpand
        {
            get { return m_bAutoExpand; }
            set
            {
                m_bAutoExpand = value; 
            }
        }
        public bool AutoShrink
        {
            get { return m_bAutoShrink; }
            set
            {
                m_bAutoShrink = value; 
            }
        }
        public string DataField
        {
            get { return m_strDataField; }
            set
            {
                m_strDataField = value; 
            }
        }
        public Font Font
        {
            get { return m_Font; }
            set
            {
                // Fonts are shared through the resource store in Common. An existing matching
                // resource is reused; otherwise the value is added and then looked up again.
                // Either way, m_Font ends up holding what ReportMaxGetFontResource returns.
                Font f = Common.ReportMaxGetFontResource(value);
                if (f != null)
                {
                    m_Font = f;
                    return;
                }

                Common.ReportMaxAddFontResource(value);
                m_Font = Common.ReportMaxGetFontResource(value);
            }
        }
        public Color ForeColor
        {
            get { return m_crForeColor; }
            set
            {
                m_crForeColor = value; 
            }
        }
        public double Left
        {
            get
            {
                // Each access builds a screen Graphics from the zero window handle, so
                // PhysicalToLogicalPoint has a device context to convert with, and then disposes
                // it at once. Top, Width and Height work the same way.
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                double d = PhysicalToLogicalPoint(g, m_nLeft);
                g.Dispose();
                return d;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                // The logical double is converted into the integral physical field, so a logical
                // value that does not map to a whole physical unit is not kept exactly.
                m_nLeft = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }
        public double Top
        {
            get
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                double d = PhysicalToLogicalPoint(g, m_nTop);
                g.Dispose();
                return d;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                m_nTop = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }
        public double Width
        {
            get
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                double d = PhysicalToLogicalPoint(g, m_nWidth);
                g.Dispose();
                return d;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                m_nWidth = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }
        public double Height
        {
            get
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                double d = PhysicalToLogicalPoint(g, m_nHeight);
                g.Dispose();
                return d;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                m_nHeight = LogicalToPhysicalPoint(g, value);
                // Setting Height also records it as m_nOriginalHeight, the designed height that
                // FormatControl measures expansion and shrinking against. m_nHeight itself is
                // overwritten on every FormatControl call.
                m_nOriginalHeight = m_nHeight;
                g.Dispose();
            }
        }
        public bool Multiline
        {
            get { return m_bMultiline; }
            set
            {
                m_bMultiline = value; 
            }
        }
        public short Format
        {
            get { return m_nFormat; }
            set
            {
                m_nFormat = value; 
            }
        }
        public string Text
        {
            get { return m_strText; }
            set
            {
                m_strText = value; 
            }
        }
        public rmCaptionVerticalAlignment VerticalAlignment
        {
            get { return m_nVerticalAlignment; }
            set
            {
                m_nVerticalAlignment = value; 
            }
        }
        /// <summary>
        /// Stored in the inherited m_bVisible. When it is false, FormatControl returns 0 and Paint
        /// and Print draw nothing.
        /// </summary>
        public bool Visible
        {
            get { return m_bVisible; }
            set
            {
                m_bVisible = value; 
            }
        }
        public bool Wrap
        {
            get { return m_bWrap; }
            set
            {
                m_bWrap = value; 
            }
        }
        public Color BorderColor
        {
            get { return m_crBorderColor; }
            set
            {
                m_crBorderColor = value; 
            }
        }
        public short BorderWidth
        {
            get { return m_nBorderWidth; }
            set
            {
                // Values above MAX_BORDER_WIDTH are stored as MAX_BORDER_WIDTH, and all others are
                // stored unchanged. The width is later multiplied by the drawing scale to size the
                // pen.
                if (value > MAX_BORDER_WIDTH)
                {
                    m_nBorderWidth = MAX_BORDER_WIDTH;
                    return;
                }
                m_nBorderWidth = value; 
            }
        }
        public rmBorderStyle BorderStyle
        {
            get { return m_nBorderStyle; }
            set
            {
                m_nBorderStyle = value; 
            }
        }
        public short LeftMargin
        {
            get { return m_nLeftMargin; }
            set
            {
                // A new left margin is kept only if it plus the right margin fits in m_nWidth;
                // otherwise it is silently ignored. Example: with width 100 and right margin 3, a
                // left margin of 97 is stored, while 98 leaves the old value in place.
                if (value + m_nRightMargin <= m_nWidth)
                {
                    m_nLeftMargin = value;
                }
            }
        }
        public short TopMargin
        {
            get { return m_nTopMargin; }
            set
            {
                // Checked against m_nHeight, the current formatted height, not against
                // m_nOriginalHeight. The bottom margin setter applies the same test the other way
                // round.
                if (value + m_nBottomMargin <= m_nHeight)
                {
                    m_nTopMargin = value;
                }
            }
        }
        public short RightMargin
        {
            get { return m_nRightMargin; }
            set
            {
                if (value + m_nLeftMargin <= m_nWidth)
                {
                    m_nRightMargin = value;
                }
            }
        }
        public short BottomMargin
        {
            get { return m_nBottomMargin; }
            set
            {
                if (value + m_nTopMargin <= m_nHeight)
                {
                    m_nBottomMargin = value;
                }
            }
        }
        public bool Transparent
        {
            get { return m_bTransparent; }
            set
            {
                m_bTransparent = value; 
            }
        }
        public bool AllowExport
        {
            get { return m_bAllowExport; }
            set
            {
                m_bAllowExport = value; 
            }
        }
        public rmFunctionType FunctionType
        {
            get
            {
                // Derived from Text rather than stored. Only a Text exactly equal to one of the
                // three tokens reports a function; text that merely contains a token, or any other
                // text, reports None.
                rmFunctionType t = rmFunctionType.rmFunctionTypeNone;
                if (m_strText == "[%PAGE_NUMBER%]")
                {
                    t = rmFunctionType.rmFunctionTypePageNumber;
                }
                else if (m_strText == "[%PAGE_TOTAL%]")
                {
                    t = rmFunctionType.rmFunctionTypePageTotal;
                }
                else if (m_strText == "[%NOW%]")
                {
                    t = rmFunctionType.rmFunctionTypeNow;
                }
                return t;
            }
            set
            {
                // Writes the matching token into Text for the three function values. None or any
                // other value leaves Text as it is, so this setter cannot clear an existing token.
                rmFunctionType t = value;
                switch (t)
                {
                    case rmFunctionType.rmFunctionTypePageNumber:
                        m_strText = "[%PAGE_NUMBER%]";
                        break;
                    case rmFunctionType.rmFunctionTypePageTotal:
                        m_strText = "[%PAGE_TOTAL%]";
                        break;
                    case rmFunctionType.rmFunctionTypeNow:
                        m_strText = "[%NOW%]";
                        break;
                    default:
                        break;
                }
            }
        }
        public rmFormatType FormatType
        {
            get
            {
                return m_nFormatType;
            }
            set
            {
                m_nFormatType = value;
            }
        }
        public override string Buddy
        {
            get { return m_strBuddy; }
            set
            {
                m_strBuddy = value; 
            }
        }
        public string CustomFormat
        {
            get { return m_strCustomFormat; }
            set
            {
                m_strCustomFormat = value; 
            }
        }
        internal double NumericValue
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// Splits a script line into key="value" pieces and hands each finished piece to
        /// ProcessKeyValueScript. A piece ends at its second double quote, so a value cannot
        /// contain a double quote. Example: the text Name="T1" Left="0.5" yields the pieces
        /// Name="T1" and Left="0.5".
        /// </summary>
        public override void SetInfoScript(string strScript)
        {
            int ncLine = strScript.Length;

            StringBuilder strKeyValue = new StringBuilder();
            bool bBase = true;
            int ncStart = 0;
            // Scanning starts at index 9, so the first nine characters of the script are never
            // examined.
            for (int i = 9; i < ncLine; i++)
            {
                // Inside a quoted value, every character, spaces included, is kept until the
                // closing quote. That quote completes the piece and returns the scan to the
                // outside state.
                if (bBase == false)
                {
                    if ((strScript[i] == '\"'))
                    {
                        strKeyValue.Append(strScript[i]);
                        // Each piece is applied as soon as it is complete, so keys take effect in
                        // script order. Later keys can therefore depend on earlier ones, for
                        // example margins that are checked against a size set before them.
                        ProcessKeyValueScript(strKeyValue.ToString());
                        strKeyValue = null;
                        strKeyValue = new StringBuilder();

                        bBase = true;
                        ncStart = 0;
                    }
                    else
                    {
                        strKeyValue.Append(strScript[i]);
                    }
                }
                else if (bBase == true)
                {
                    if (strScript[i] == '\"')
                    {
                        strKeyValue.Append(strScript[i]);
                        bBase = false;
                        ncStart++;
                    }
                    else
                    {
                        // Outside quotes, spaces are dropped only before a piece's first
                        // character. Once something has been collected, spaces are kept, so Name
                        // ="x" yields the key "Name " with a trailing space, which matches no
                        // known key.
                        if ((ncStart > 0) || (strScript[i] != ' '))
                        {
                            strKeyValue.Append(strScript[i]);
                            ncStart++;
                        }
                    }
                }
            }
            // Characters after the last closing quote never form a complete piece and are
            // discarded here.
            strKeyValue = null;
        }

        /// <summary>
        /// Reads the key up to the first '=', skips a double quote directly after it, then collects
        /// the value until the next double quote and assigns it through the matching property.
        /// Unknown keys are ignored. Bad numeric text makes Convert throw FormatException or
        /// OverflowException, and list-valued keys with too few space-separated parts throw
        /// IndexOutOfRangeException. None of these are caught here.
        /// </summary>
        private void ProcessKeyValueScript(string strKeyValue)
        {
            int ncLine = strKeyValue.Length;

            StringBuilder strValue = new StringBuilder();
            int ncStart = 0;
            bool bKey = true;
            string strKey = "";

            for (int i = 0; i < ncLine; i++)
            {
                if (bKey == true)
                {
                    if (strKeyValue[i] == '=')
                    {
                        strKey = strValue.ToString();

                        bKey = false;
                        // If no quote follows the '=' directly, the first character is kept as
                        // part of the value, and the value then ends at the first quote it meets.
                        if (strKeyValue[i + 1] == '\"')
                        {
                            i++;
                        }
                        ncStart = 0;
                        strValue = null;
                        strValue = new StringBuilder();
                    }
                    else
                    {
                        strValue.Append(strKeyValue[i]);
                        ncStart++;
                    }
                }
                else if (bKey == false)
                {
                    if (strKeyValue[i] == '\"')
                    {
                        // A Section key is recognised but changes nothing on the text box.
                        if (strKey == "Section")
                        {
                        }
                        else if (strKey == "Name")
                        {
                            // Name is written to the field directly. The Name property setter does
                            // the same, so the result is identical.
                            m_strName = strValue.ToString();
                        }
                        else if (strKey == "DataField")
                        {
                            this.DataField = strValue.ToString();
                        }
                        else if (strKey == "FunctionType")
                        {
                            // The number is cast to rmFunctionType and applied through the setter,
                            // which may replace Text. Whichever of the Text and FunctionType keys
                            // comes later in the script decides the final text.
                            this.FunctionType = (rmFunctionType)Convert.ToInt32(strValue.ToString());
                        }
                        else if (strKey == "Buddy")
                        {
                            this.Buddy = strValue.ToString();
                        }
                        else if (strKey == "Format")
                        {
                            this.Format = Convert.ToInt16(strValue.ToString());
                        }
                        else if (strKey == "Text")
                        {
                            this.Text = strValue.ToString();
                        }
                        else if (strKey == "CustomFormat")
                        {
                            this.CustomFormat = strValue.ToString();
                        }
                        else if (strKey == "Alignment")
                        {
                            this.Alignment = (rmCaptionHorizontalAlignment)Convert.ToInt32(strValue.ToString());
                        }
                        else if (strKey == "VerticalAlignment")
                        {
                            this.VerticalAlignment = (rmCaptionVerticalAlignment)Convert.ToInt32(strValue.ToString());
                        }
                        else if (strKey == "FormatType")
                        {
                            this.FormatType = (rmFormatType)Convert.ToInt32(strValue.ToString());
                        }
                        else if (strKey == "BackColor")
                        {
                            // A colour is three space-separated integers taken as red, green and
                            // blue, for example "255 255 0". Parts after the third are ignored,
                            // and Color.FromArgb throws ArgumentException for a component outside
                            // 0 to 255.
                            string[] szValue = strValue.ToString().Split(' ');
                            int n0 = 0;
                            int n1 = 0;
                            int n2 = 0;
                            n0 = Convert.ToInt32(szValue[0]);
                            n1 = Convert.ToInt32(szValue[1]);
                            n2 = Convert.ToInt32(szValue[2]);
                            this.BackColor = Color.FromArgb(n0, n1, n2);
                            szValue = null;
                        }
                        else if (strKey == "ForeColor")
                        {
                            string[] szValue = strValue.ToString().Split(' ');
                            int n0 = 0;
                            int n1 = 0;
                            int n2 = 0;
                            n0 = Convert.ToInt32(szValue[0]);
                            n1 = Convert.ToInt32(szValue[1]);
                            n2 = Convert.ToInt32(szValue[2]);
                            this.ForeColor = Color.FromArgb(n0, n1, n2);
                            szValue = null;
                        }
                        else if (strKey == "BorderColor")
                        {
                            string[] szValue = strValue.ToString().Split(' ');
                            int n0 = 0;
                            int n1 = 0;
                            int n2 = 0;
                            n0 = Convert.ToInt32(szValue[0]);
                            n1 = Convert.ToInt32(szValue[1]);
                            n2 = Convert.ToInt32(szValue[2]);
                            this.BorderColor = Color.FromArgb(n0, n1, n2);
                            szValue = null;
                        }
                        else if (strKey == "BorderWidth")
                        {
                            // Goes through the BorderWidth setter, so an oversized value is
                            // clamped to MAX_BORDER_WIDTH.
                            this.BorderWidth = Convert.ToInt16(strValue.ToString());
                        }
                        else if (strKey == "BorderStyle")
                        {
                            this.BorderStyle = (rmBorderStyle)Convert.ToInt32(strValue.ToString());
                        }
                        else if (strKey == "Left")
                        {
                            // Coordinates are parsed with the invariant culture, so a decimal
                            // point is expected whatever the machine's locale: "1.25" reads as one
                            // and a quarter everywhere. The setter then converts the logical value
                            // to physical units.
                            this.Left = Convert.ToDouble(strValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (strKey == "Top")
                        {
                            this.Top = Convert.ToDouble(strValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (strKey == "Width")
                        {
                            this.Width = Convert.ToDouble(strValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (strKey == "Height")
                        {
                            // The Height key also resets the designed height that AutoExpand and
                            // AutoShrink compare against.
                            this.Height = Convert.ToDouble(strValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (strKey == "LeftMargin")
                        {
                            // Margins go through the checked setters, so each one is compared with
                            // whatever m_nWidth or m_nHeight holds at that moment. A margin that
                            // comes before its Width or Height key is therefore checked against
                            // the earlier size.
                            LeftMargin = Convert.ToInt16(strValue.ToString());
                        }
                        else if (strKey == "TopMargin")
                        {
                            TopMargin = Convert.ToInt16(strValue.ToString());
                        }
                        else if (strKey == "RightMargin")
                        {
                            RightMargin = Convert.ToInt16(strValue.ToString());
                        }
                        else if (strKey == "BottomMargin")
                        {
                            BottomMargin = Convert.ToInt16(strValue.ToString());
                        }
                        else if (strKey == "Font")
                        {
                            // The Font value is eight space-separated integers followed by the
                            // face name in parentheses: character set, bold, italic, underline,
                            // strikeout, width, height and point size. Only the four style flags,
                            // the point size and the face name feed the new Font.
                            string[] szValue = strValue.ToString().Split(' ');
                            int nCharSet = Convert.ToInt32(szValue[0]);
                            int nBold = Convert.ToInt32(szValue[1]);
                            int nItalic = Convert.ToInt32(szValue[2]);
                            int nUnderline = Convert.ToInt32(szValue[3]);
                            int nStrikeout = Convert.ToInt32(szValue[4]);
                            int nWidth = Convert.ToInt32(szValue[5]);
                            int nHeight = Convert.ToInt32(szValue[6]);
                            int nPointSize = Convert.ToInt32(szValue[7]);
                            // The face name is the text between the first '(' and the first ')',
                            // so a name containing spaces is still read whole. The Split above
                            // uses only the first eight parts.
                            string strFaceName = strValue.ToString().Substring(strValue.ToString().IndexOf("(") + 1, strValue.ToString().IndexOf(")") - strValue.ToString().IndexOf("(") - 1);
                            szValue = null;

                            // Bold replaces Regular, which is zero, and the other flags are ORed
                            // on. So bold 1 and italic 1 give Bold | Italic, and any non-zero
                            // number counts as set.
                            FontStyle fs = FontStyle.Regular;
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
                            if (nStrikeout != 0)
                            {
                                fs = fs | FontStyle.Strikeout;
                            }
                            // The point size is stored multiplied by 10000: a value of 100000
                            // gives a 10-point font and 85000 gives 8.5 points. Dividing by a
                            // float keeps the fraction that integer division would drop.
                            Font f = new Font(strFaceName, nPointSize / 10000f, fs, GraphicsUnit.Point);
                            Font = f;
                            // The temporary Font is disposed once the Font setter has run. m_Font
                            // holds the instance that Common.ReportMaxGetFontResource returned.
                            f.Dispose();
                            f = null;
                        }
                        else if (strKey == "Visible")
                        {
                            // Boolean keys are 16-bit integers, and any non-zero value means true,
                            // for example "1" or "-1". A value too large for a short throws
                            // OverflowException.
                            this.Visible = Convert.ToInt16(strValue.ToString()) != 0 ? true : false;
                        }
                        else if (strKey == "Wrap")
                        {
                            this.Wrap = Convert.ToInt16(strValue.ToString()) != 0 ? true : false;
                        }
                        else if (strKey == "Multiline")
                        {
                            this.Multiline = Convert.ToInt16(strValue.ToString()) != 0 ? true : false;
                        }
                        else if (strKey == "Transparent")
                        {
                            this.Transparent = Convert.ToInt16(strValue.ToString()) != 0 ? true : false;
                        }
                        else if (strKey == "AllowExport")
                        {
                            this.AllowExport = Convert.ToInt16(strValue.ToString()) != 0 ? true : false;
                        }
                        else if (strKey == "AutoExpand")
                        {
                            this.AutoExpand = Convert.ToInt16(strValue.ToString()) != 0 ? true : false;
                        }
                        else if (strKey == "AutoShrink")
                        {
                            this.AutoShrink = Convert.ToInt16(strValue.ToString()) != 0 ? true : false;
                        }
                    }
                    else
                    {
                        strValue.Append(strKeyValue[i]);
                        ncStart++;
                    }
                }
            }
            strValue = null;
        }

        /// <summary>
        /// Copies this box's settings, text and running totals onto copy after the base class has
        /// filled in its own part. The copy shares this box's m_Font object rather than receiving a
        /// new Font.
        /// </summary>
        public override void Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            base.Clone(ref copy, bCopyData);
            // base.Clone must leave copy holding a ReportMaxTextbox. Any other type makes this
            // cast throw InvalidCastException.
            ReportMaxTextbox txb = (ReportMaxTextbox)(copy);

            txb.Text = this.Text;
            txb.Name = this.Name;
            txb.Buddy = this.Buddy;
            txb.Alignment = this.Alignment;
            txb.VerticalAlignment = this.VerticalAlignment;
            txb.BackColor = this.BackColor;
            txb.BorderColor = this.BorderColor;
            txb.ForeColor = this.ForeColor;
            txb.BorderStyle = this.BorderStyle;
            // Margins pass through the checked setters, so each is compared with the copy's own
            // current m_nWidth or m_nHeight. A margin that does not fit leaves the copy's previous
            // value in place.
            txb.LeftMargin = this.LeftMargin;
            txb.TopMargin = this.TopMargin;
            txb.RightMargin = this.RightMargin;
            txb.BottomMargin = this.BottomMargin;
            txb.Wrap = this.Wrap;
            txb.Multiline = this.Multiline;
            txb.Visible = this.Visible;
            txb.Transparent = this.Transparent;
            txb.AllowExport = this.AllowExport;
            txb.AutoExpand = this.AutoExpand;
            txb.AutoShrink = this.AutoShrink;

            txb.DataField = this.DataField;
            // FunctionType is copied after Text. Because FunctionType is derived from Text, the
            // setter can only rewrite the same token that Text already holds.
            txb.FunctionType = this.FunctionType;
            txb.Format = this.Format;
            txb.FormatType = this.FormatType;
            txb.CustomFormat = this.CustomFormat;

            txb.m_nTextBegin = m_nTextBegin;
            txb.m_nTextEnd = m_nTextEnd;

            txb.m_nTotalCount = this.m_nTotalCount;
            txb.m_nTotalSum = this.m_nTotalSum;
            txb.m_Font = this.m_Font;
        }

        /// <summary>
        /// Builds the displayed text for one data row. If the row has the DataField column, text
        /// without the COUNT, SUM, AVERAGE or VALUE tokens is replaced entirely by the formatted
        /// column value. Text with any of those tokens has each token replaced in turn, followed by
        /// PAGE_NUMBER and NOW. With no row or no matching column, the method falls through to the
        /// block at the end. Every path ends by assigning Text.
        /// </summary>
        public override void SetData(ReportMaxViewer viewer, DataRow row)
        {
            string strFieldName = this.DataField;
            string strColumnText = "";
            string strText = this.Text;
            object obj = null;

            if (row != null)
            {
                try
                {
                    // IndexOf returns -1 for a name that is not a column of the table, so obj
                    // stays null. Any exception while reading the row is swallowed and also leaves
                    // obj null, which sends control to the no-record block below.
                    if (row.Table.Columns.IndexOf(strFieldName) > -1)
                    {
                        obj = row[strFieldName];
                    }
                }
                catch
                {
                    obj = null;
                }

                if (obj != null)
                {
                    // The aggregate path is chosen only when at least one of these four tokens
                    // appears somewhere in Text. PAGE_NUMBER or NOW on its own does not select it,
                    // so such a text is replaced by the column value in the branch below.
                    if ((strText.IndexOf("[%COUNT%]") == -1) && (strText.IndexOf("[%SUM%]") == -1) && (strText.IndexOf("[%AVERAGE%]") == -1) && (strText.IndexOf("[%VALUE%]") == -1))
                    {
                        // [VALUE|CUSTOM]
                        if (obj.GetType() == typeof(string))
                        {
                            // String column values are used as they are, without any format.
                            strColumnText = obj.ToString();
                        }
                        else
                        {
                            // A non-zero m_nFormat selects a formatter by m_nFormatType. With
                            // m_nFormat 0 the value is only turned into text, and DBNull becomes
                            // an empty string.
                            if (m_nFormat != 0)
                            {
                                if (m_nFormatType == rmFormatType.rmFormatNumber)
                                {
                                    int nNumberOfDecimals = 0;
                                    int nLeadingZero = 0;
                                    int nUseParanthesis = 0;
                                    int nGroupThousands = 0;

                                    // ParseNumberFormat fills the four options from the format
                                    // code and the custom format. GetNumericFormat turns them into
                                    // a format string, and String.Format applies that string to
                                    // the raw column object.
                                    Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                                    string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                    string strValue = String.Format(strNumericFormat, obj);
                                    strColumnText = strValue;

                                    strNumericFormat = null;
                                    strValue = null;
                                }
                                else if (m_nFormatType == rmFormatType.rmFormatCurrency)
                                {
                                    int nNumberOfDecimals = 0;
                                    int nLeadingZero = 0;
                                    int nUseParanthesis = 0;
                                    int nGroupThousands = 0;
                                    string strCurrencySymbol = "";
                                    bool bCurrencyPrefix = true;

                                    // The currency path uses the same numeric format plus a symbol
                                    // and a prefix flag. If the number formats as 1,234.50 and the
                                    // symbol is "$", prefix true gives $1,234.50 and prefix false
                                    // gives 1,234.50$.
                                    Common.ParseCurrencyFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands, ref strCurrencySymbol, ref bCurrencyPrefix);
                                    string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                    string strValue = String.Format(strNumericFormat, obj);
                                    if (bCurrencyPrefix == true)
                                    {
                                        strColumnText = strCurrencySymbol + strValue;
                                    }
                                    else
                                    {
                                        strColumnText = strValue + strCurrencySymbol;
                                    }

                                    strNumericFormat = null;
                                    strValue = null;
                                    strCurrencySymbol = null;
                                }
                                else if (m_nFormatType == rmFormatType.rmFormatDate)
                                {
                                    // Date, time and date-time formatting is done by Common
                                    // helpers, which write their result into strColumnText through
                                    // the ref argument.
                                    Common.FormatDateOutput(obj, m_nFormat, m_strCustomFormat, ref strColumnText);
                                }
                                else if (m_nFormatType == rmFormatType.rmFormatTime)
                                {
                                    Common.FormatTimeOutput(obj, m_nFormat, m_strCustomFormat, ref strColumnText);
                                }
                                else if (m_nFormatType == rmFormatType.rmFormatDateTime)
                                {
                                    Common.FormatDateTimeOutput(obj, m_nFormat, m_strCustomFormat, ref strColumnText);
                                }
                                else
                                {
                                    // If we do not handle a datatype, revert to the default output. 
                                    string strValue = obj.ToString();
                                    strColumnText = strValue;
                                    strValue = null;
                                }
                            }
                            else if (obj.GetType() == typeof(System.DBNull))
                            {
                                strColumnText = "";
                            }
                            else
                            {
                                string strValue = obj.ToString();
                                strColumnText = strValue;
                                strValue = null;
                            }
                        }
                        // Text is replaced by the column text and the method returns here, so none
                        // of the later token handling runs for this row.
                        Text = strColumnText;
                        return;
                    }
                    else
                    {
                        // Each kind of token is handled once, but String.Replace replaces every
                        // occurrence, so a text holding [%COUNT%] twice has both expanded.
                        if (strText.IndexOf("[%COUNT%]") > -1)
                        {
                            // COUNT honours only the number format. A currency, date or other
                            // format type falls back to plain ToString of m_nTotalCount.
                            if (m_nFormat != 0)
                            {
                                if (m_nFormatType == rmFormatType.rmFormatNumber)
                                {
                                    int nNumberOfDecimals = 0;
                                    int nLeadingZero = 0;
                                    int nUseParanthesis = 0;
                                    int nGroupThousands = 0;

                                    Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                                    string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                    string strValue = String.Format(strNumericFormat, this.m_nTotalCount);
                                    strColumnText = strValue;

                                    strNumericFormat = null;
                                    strValue = null;
                                }
                                else
                                {
                                    string strValue = this.m_nTotalCount.ToString();
                                    strColumnText = strValue;
                                    strValue = null;
                                }
                            }
                            else
                            {
                                string strValue = this.m_nTotalCount.ToString();
                                strColumnText = strValue;
                                strValue = null;
                            }
                            strText = strText.Replace("[%COUNT%]", strColumnText);
                        }
                        // SUM supports the number and currency formats. Any other format type, or
                        // a zero format code, prints the double with its default ToString.
                        if (strText.IndexOf("[%SUM%]") > -1)
                        {
                            if (m_nFormat != 0)
                            {
                                if (m_nFormatType == rmFormatType.rmFormatNumber)
                                {
                                    int nNumberOfDecimals = 0;
                                    int nLeadingZero = 0;
                                    int nUseParanthesis = 0;
                                    int nGroupThousands = 0;

                                    Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                                    string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                    string strValue = String.Format(strNumericFormat, this.m_nTotalSum);
                                    strColumnText = strValue;

                                    strNumericFormat = null;
                                    strValue = null;
                                }
                                else if (m_nFormatType == rmFormatType.rmFormatCurrency)
                                {
                                    int nNumberOfDecimals = 0;
                                    int nLeadingZero = 0;
                                    int nUseParanthesis = 0;
                                    int nGroupThousands = 0;
                                    string strCurrencySymbol = "";
                                    bool bCurrencyPrefix = true;

                                    Common.ParseCurrencyFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands, ref strCurrencySymbol, ref bCurrencyPrefix);
                                    string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                    string strValue = String.Format(strNumericFormat, this.m_nTotalSum);
                                    if (bCurrencyPrefix == true)
                                    {
                                        strColumnText = strCurrencySymbol + strValue;
                                    }
                                    else
                                    {
                                        strColumnText = strValue + strCurrencySymbol;
                                    }

                                    strNumericFormat = null;
                                    strValue = null;
                                    strCurrencySymbol = null;
                                }
                                else
                                {
                                    string strValue = this.m_nTotalSum.ToString();
                                    strColumnText = strValue;
                                    strValue = null;
                                }
                            }
                            else
                            {
                                string strValue = this.m_nTotalSum.ToString();
                                strColumnText = strValue;
                                strValue = null;
                            }
                            strText = strText.Replace("[%SUM%]", strColumnText);
                        }
                        if (strText.IndexOf("[%AVERAGE%]") > -1)
                        {
                            double nAverage = 0;
                            // The average is m_nTotalSum divided by m_nTotalCount, or 0 when the
                            // count is 0 or less, so no NaN or infinity reaches the text. Example:
                            // a sum of 250 and a count of 4 give 62.5, which is then formatted the
                            // same way as SUM.
                            if (this.m_nTotalCount > 0)
                            {
                                nAverage = this.m_nTotalSum / this.m_nTotalCount;
                            }
                            if (m_nFormat != 0)
                            {
                                if (m_nFormatType == rmFormatType.rmFormatNumber)
                                {
                                    int nNumberOfDecimals = 0;
                                    int nLeadingZero = 0;
                                    int nUseParanthesis = 0;
                                    int nGroupThousands = 0;

                                    Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                                    string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                    string strValue = String.Format(strNumericFormat, nAverage);
                                    strColumnText = strValue;

                                    strNumericFormat = null;
                                    strValue = null;
                                }
                                else if (m_nFormatType == rmFormatType.rmFormatCurrency)
                                {
                                    int nNumberOfDecimals = 0;
                                    int nLeadingZero = 0;
                                    int nUseParanthesis = 0;
                                    int nGroupThousands = 0;
                                    string strCurrencySymbol = "";
                                    bool bCurrencyPrefix = true;

                                    Common.ParseCurrencyFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands, ref strCurrencySymbol, ref bCurrencyPrefix);
                                    string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                    string strValue = String.Format(strNumericFormat, nAverage);
                                    if (bCurrencyPrefix == true)
                                    {
                                        strColumnText = strCurrencySymbol + strValue;
                                    }
                                    else
                                    {
                                        strColumnText = strValue + strCurrencySymbol;
                                    }

                                    strNumericFormat = null;
                                    strValue = null;
                                    strCurrencySymbol = null;
                                }
                                else
                                {
                                    string strValue = nAverage.ToString();
                                    strColumnText = strValue;
                                    strValue = null;
                                }
                            }
                            else
                            {
                                string strValue = nAverage.ToString();
                                strColumnText = strValue;
                                strValue = null;
                            }
                            strText = strText.Replace("[%AVERAGE%]", strColumnText);
                        }
                        if (strText.IndexOf("[%VALUE%]") > -1)
                        {
                            // VALUE follows the same formatting rules as the plain column path
                            // above. The difference is that only the token is replaced, so
                            // surrounding text and the tokens already expanded stay in place.
                            if (obj.GetType() == typeof(string))
                            {
                                strColumnText = obj.ToString();
                            }
                            else
                            {
                                if (m_nFormat != 0)
                                {
                                    if (m_nFormatType == rmFormatType.rmFormatNumber)
                                    {
                                        int nNumberOfDecimals = 0;
                                        int nLeadingZero = 0;
                                        int nUseParanthesis = 0;
                                        int nGroupThousands = 0;

                                        Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                                        string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                        string strValue = String.Format(strNumericFormat, obj);
                                        strColumnText = strValue;

                                        strNumericFormat = null;
                                        strValue = null;
                                    }
                                    else if (m_nFormatType == rmFormatType.rmFormatCurrency)
                                    {
                                        int nNumberOfDecimals = 0;
                                        int nLeadingZero = 0;
                                        int nUseParanthesis = 0;
                                        int nGroupThousands = 0;
                                        string strCurrencySymbol = "";
                                        bool bCurrencyPrefix = true;

                                        Common.ParseCurrencyFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands, ref strCurrencySymbol, ref bCurrencyPrefix);
                                        string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                        string strValue = String.Format(strNumericFormat, obj);
                                        if (bCurrencyPrefix == true)
                                        {
                                            strColumnText = strCurrencySymbol + strValue;
                                        }
                                        else
                                        {
                                            strColumnText = strValue + strCurrencySymbol;
                                        }

                                        strNumericFormat = null;
                                        strValue = null;
                                        strCurrencySymbol = null;
                                    }
                                    else if (m_nFormatType == rmFormatType.rmFormatDate)
                                    {
                                        Common.FormatDateOutput(obj, m_nFormat, m_strCustomFormat, ref strColumnText);
                                    }
                                    else if (m_nFormatType == rmFormatType.rmFormatTime)
                                    {
                                        Common.FormatTimeOutput(obj, m_nFormat, m_strCustomFormat, ref strColumnText);
                                    }
                                    else if (m_nFormatType == rmFormatType.rmFormatDateTime)
                                    {
                                        Common.FormatDateTimeOutput(obj, m_nFormat, m_strCustomFormat, ref strColumnText);
                                    }
                                    else
                                    {
                                        // If we do not handle a datatype, revert to the default output. 
                                        string strValue = obj.ToString();
                                        strColumnText = strValue;
                                        strValue = null;
                                    }
                                }
                                else if (obj.GetType() == typeof(System.DBNull))
                                {
                                    strColumnText = "";
                                }
                                else
                                {
                                    string strValue = obj.ToString();
                                    strColumnText = strValue;
                                    strValue = null;
                                }
                            }
                            strText = strText.Replace("[%VALUE%]", strColumnText);
                        }
                        if (strText.IndexOf("[%PAGE_NUMBER%]") > -1)
                        {
                            // The page number is the current count of viewer.m_aPrintPages, for
                            // example 2 when that list holds two pages. viewer must not be null
                            // whenever this token is present.
                            strText = strText.Replace("[%PAGE_NUMBER%]", viewer.m_aPrintPages.Count.ToString());
                        }
                        if (strText.IndexOf("[%NOW%]") > -1)
                        {
                            // NOW starts as DateTime.Now in the current culture's default format
                            // and is rewritten only for the date, time or date-time format types.
                            // Unlike the other tokens it does not test m_nFormat first, so the
                            // helper receives m_nFormat even when it is 0.
                            strColumnText = System.DateTime.Now.ToString();
                            if (m_nFormatType == rmFormatType.rmFormatDate)
                            {
                                Common.FormatDateOutput(System.DateTime.Now, m_nFormat, m_strCustomFormat, ref strColumnText);
                            }
                            else if (m_nFormatType == rmFormatType.rmFormatTime)
                            {
                                Common.FormatTimeOutput(System.DateTime.Now, m_nFormat, m_strCustomFormat, ref strColumnText);
                            }
                            else if (m_nFormatType == rmFormatType.rmFormatDateTime)
                            {
                                Common.FormatDateTimeOutput(System.DateTime.Now, m_nFormat, m_strCustomFormat, ref strColumnText);
                            }
                            strText = strText.Replace("[%NOW%]", strColumnText);
                        }
                        // The expanded result becomes Text and the method returns, skipping the
                        // no-record block below.
                        Text = strText;
                        strText = null;
                        return;
                    }
                }
            }
                // Even if there is no record, a footer box may have a non-default value. 
                if (strText.IndexOf("[%COUNT%]") > -1)
                {
                    // The no-record block formats COUNT the same way as the aggregate path: with
                    // the number format when m_nFormat is non-zero, and with plain ToString
                    // otherwise.
                    if (m_nFormat != 0)
                    {
                        if (m_nFormatType == rmFormatType.rmFormatNumber)
                        {
                            int nNumberOfDecimals = 0;
                            int nLeadingZero = 0;
                            int nUseParanthesis = 0;
                            int nGroupThousands = 0;

                            Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                            string strNumericFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                            string strValue = String.Format(strNumericFormat, this.m_nTotalCount);
                            strColumnText = strValue;

                            strNumericFormat = null;
                            strValue = null;
                        }
                        else
                        {
                            string strValue = this.m_nTotalCount.ToString();
                            strColumnText = strValue;
                            strValue = null;
                        }
                    }
                    else
                    {
                        string strValue = this.m_nTotalCount.ToString();
                        strColumnText = strValue;
                        strValue = null;
                    }
                    strText = strText.Replace("[%COUNT%]", strColumnText);
                }
                // In this block SUM and AVERAGE are replaced without checking for them first, and
                // always in default ToString form, ignoring m_nFormat. The average is again 0 when
                // the count is not positive, and [%VALUE%] is not expanded here.
                strText = strText.Replace("[%SUM%]", this.m_nTotalSum.ToString());
                strText = strText.Replace("[%AVERAGE%]", (this.m_nTotalCount > 0 ? this.m_nTotalSum / this.m_nTotalCount : 0).ToString());
                if (strText.IndexOf("[%PAGE_NUMBER%]") > -1)
                {
                    strText = strText.Replace("[%PAGE_NUMBER%]", viewer.m_aPrintPages.Count.ToString());
                }
                if (strText.IndexOf("[%NOW%]") > -1)
                {
                    strColumnText = System.DateTime.Now.ToString();
                    if (m_nFormatType == rmFormatType.rmFormatDate)
                    {
                        Common.FormatDateOutput(System.DateTime.Now, m_nFormat, m_strCustomFormat, ref strColumnText);
                    }
                    else if (m_nFormatType == rmFormatType.rmFormatTime)
                    {
                        Common.FormatTimeOutput(System.DateTime.Now, m_nFormat, m_strCustomFormat, ref strColumnText);
                    }
                    else if (m_nFormatType == rmFormatType.rmFormatDateTime)
                    {
                        Common.FormatDateTimeOutput(System.DateTime.Now, m_nFormat, m_strCustomFormat, ref strColumnText);
                    }
                    strText = strText.Replace("[%NOW%]", strColumnText);
                }
                // This also runs when row is null, so a box with no record still gets its count,
                // totals, page number or time.
                Text = strText;
                strText = null;
        }

        /// <summary>
        /// Lays the box out on the current page. It measures the text, settles the height from
        /// AutoExpand and AutoShrink, then decides whether the box fits in the height the viewer
        /// has left or must continue on the next page. PageOut is always PageIn. The return value
        /// is the box's bottom edge, m_nTop plus the height placed here plus m_nPartialBegin, or 0
        /// when the box is invisible. For example, top 50 with a fitting height of 30 returns 80.
        /// </summary>
        public override int FormatControl(ReportMaxViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {
            PageOut = PageIn;

            if (m_bVisible == false)
            {
                return 0;
            }

            // The inner rectangle uses m_nOriginalHeight, so measurement is always bounded by the
            // designed height, whatever height an earlier call left in m_nHeight.
            Rectangle rcTxb = new Rectangle(m_nLeft + m_nLeftMargin, m_nTop + m_nTopMargin, m_nWidth - m_nRightMargin - m_nLeftMargin, m_nOriginalHeight - m_nBottomMargin - m_nTopMargin);
            int nMeasureHeight;
            // Measurement uses a screen Graphics from the zero window handle, which is disposed as
            // soon as the text has been measured.
            Graphics DrawGraphics = Graphics.FromHwnd(new IntPtr(0));
            SizeF sizeMeasure = DrawGraphics.MeasureString("A", m_Font);
            int nFontHeight = (int)sizeMeasure.Height;
            
            // When multiline is true, the text can wrap. 
            if (m_bWrap == true || m_bMultiline == true)
            {
                // MeasureString with a layout size wraps the text at the inner width. Both
                // branches measure the same way; the wrap setting only affects how the text is
                // drawn.
                SizeF sizeBounds = new SizeF(rcTxb.Width, rcTxb.Height);
                SizeF sizeFrame = DrawGraphics.MeasureString(m_strText, m_Font, sizeBounds);
                m_nTextHeight = (int)sizeFrame.Height;
                m_nTextWidth = (int)sizeFrame.Width;
                nMeasureHeight = m_nTextHeight;
            }
            else
            {
                SizeF sizeBounds = new SizeF(rcTxb.Width, rcTxb.Height);
                SizeF sizeFrame = DrawGraphics.MeasureString(m_strText, m_Font, sizeBounds);
                m_nTextWidth = (int)sizeFrame.Width;
                m_nTextHeight = (int)sizeFrame.Height;
                nMeasureHeight = m_nTextHeight;
            }
            DrawGraphics.Dispose();
            DrawGraphics = null;

            // The margins are added back so the measured height can be compared with the full box
            // height. Example: text 50 high with margins 3 and 3 gives 56.
            nMeasureHeight += m_nTopMargin + m_nBottomMargin;

            // AutoExpand and AutoShrink should not consider the height of the label. 
            int nOriginalHeight = m_nOriginalHeight;
            int nHeight = nOriginalHeight;
            // Continuing the example with a designed height of 40: AutoExpand raises the height to
            // 56. With AutoShrink and text only 14 high, 20 would replace 40. With neither flag
            // set the box stays 40, whatever the text needs.
            if ((m_bAutoExpand == true) && (nMeasureHeight > nOriginalHeight))
            {
                nHeight = nMeasureHeight;
            }
            if ((m_bAutoShrink == true) && (nMeasureHeight < nOriginalHeight))
            {
                nHeight = nMeasureHeight;
            }
            // m_nHeight now holds the full formatted height. The page split below changes only the
            // local nHeight and the partial fields.
            m_nHeight = nHeight;

            // m_nPartialBegin is the part of the box already placed on earlier pages, and only the
            // rest is fitted here. Example: height 100, begin 40, available 120, top 10 gives need
            // 60 and remain 110, so the box finishes with end 100.
            if (m_bPartial == true)         // Continue from last partial state, m_nPartialBegin unchanged
            {
                // m_bPartialBegan is cleared once a split box is being continued. Only the branch
                // for a box that does not fit at all sets it again.
                m_bPartialBegan = false;

                int nSpaceNeed = nHeight - m_nPartialBegin;
                int nSpaceRemain = viewer.m_nAvailHeight - m_nTop;
                if (nSpaceRemain >= nSpaceNeed)         // Finished within this page
                {
                    nHeight = nSpaceNeed;
                    m_nPartialEnd = m_nPartialBegin + nSpaceNeed;
                    m_bPartialFinished = true;
                    // When the rest fits, the box stays marked partial if it began on an earlier
                    // page (begin greater than 0), so Paint and Print clip off the part already
                    // placed. With begin 0 it is treated as a normal box. In the example above,
                    // begin 40 keeps partial true and the method returns 10 + 60 + 40 = 110.
                    m_bPartial = m_nPartialBegin > 0;
                }
                else    // Go on to next page
                {
                    // When the rest does not fit, only the remaining space is used on this page,
                    // the end value records how far the box reaches, and the box is queued in
                    // viewer.m_aPartialControls. Example: begin 40, height 100 and 30 units
                    // remaining give end 70.
                    nHeight = nSpaceRemain;
                    m_bPartial = true;
                    m_nPartialEnd = m_nPartialBegin + nHeight;
                    m_bPartialFinished = false;

                    viewer.m_aPartialControls.Add(this);
                }
            }
            else            // Control not in partial status
            {
                // A box that has not been split either fits whole, which resets every partial
                // field, or is not placed on this page at all.
                int nSpaceNeed = nHeight;
                int nSpaceRemain = viewer.m_nAvailHeight - m_nTop;
                if (nSpaceRemain >= nSpaceNeed)                 // Finished within this page
                {
                    nHeight = nSpaceNeed;
                    m_bPartial = false;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = 0;
                    m_bPartialFinished = true;
                    m_bPartialBegan = false;
                }
                else        // No any space to draw this control, goto next page
                {
                    // Nothing of the box is placed on this page. End -1 is below begin 0, which
                    // makes Paint and Print return without drawing, and the box is queued for the
                    // next page. Example: available 200, top 180 and height 40 leave only 20, so
                    // the box moves on and the method returns 180.
                    nHeight = 0;
                    m_bPartial = true;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = -1;
                    m_bPartialFinished = false;
                    m_bPartialBegan = true;

                    viewer.m_aPartialControls.Add(this);
                }
            }

            return m_nTop + nHeight + m_nPartialBegin;
        }

        /// <summary>
        /// Draws the box on screen into rcBounds, with margins, border width and font size scaled
        /// by nPercentage. Drawing is clipped to the section region and, for a box split over
        /// pages, to the slice FormatControl assigned to this page. The background, border and text
        /// are drawn in that order.
        /// </summary>
        public override void Paint(Graphics g, Rectangle rcBounds, float nPercentage, Region rgnSection)
        {
            if (m_bVisible == false)
            {
                return;
            }

            // Skips drawing when the slice for this page is empty, including the end -1 state that
            // FormatControl sets when the box did not fit at all.
            if (m_bPartial == true && m_nPartialEnd <= m_nPartialBegin)
            {
                return;
            }

            short nSavedBottomMargin = m_nBottomMargin;
            short nSavedTopMargin = m_nTopMargin;

            Region rgnClip;

            if (m_bPartial == true)
            {
                if (m_bPartialFinished == true)
                {
                    // For the last slice of a split box, the clip starts m_nPartialBegin scaled
                    // units below the top and runs to the bottom of rcBounds, hiding the part
                    // placed on earlier pages.
                    RectangleF rcF = new RectangleF(rcBounds.Left, rcBounds.Top + m_nPartialBegin * nPercentage, rcBounds.Width, rcBounds.Height - m_nPartialBegin * nPercentage);
                    rgnClip = new Region(rcF);
                }
                else
                {
                    // For a slice that continues on another page, the clip covers only the range
                    // from begin to end, scaled. Example: rcBounds.Top 100, begin 40, end 70 and
                    // nPercentage 0.5 give a band starting at 120 that is 15 high.
                    RectangleF rcF = new RectangleF(rcBounds.Left, rcBounds.Top + m_nPartialBegin * nPercentage, rcBounds.Width, (m_nPartialEnd - m_nPartialBegin) * nPercentage);
                    rgnClip = new Region(rcF);
                }
            }
            else
            {
                Rectangle rc = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
                // The clip for an unsplit box is one pixel larger on every side. DrawRectangle
                // strokes the right and bottom edges along rcBounds, which lie just outside a
                // region of the same rectangle, so without the extra pixel those edges would be
                // cut off.
                rc.Inflate(1, 1);
                rgnClip = new Region(rc);
            }

            // Replace first discards any earlier clip on g. Intersect then limits drawing to the
            // part of this control's clip that lies inside the section.
            g.SetClip(rgnSection, System.Drawing.Drawing2D.CombineMode.Replace);
            g.SetClip(rgnClip, System.Drawing.Drawing2D.CombineMode.Intersect);

            float fScale = nPercentage;

            StringFormat sf = new StringFormat();
            if (m_nAlignment == rmCaptionHorizontalAlignment.rmHAlignLeft)
            {
                sf.Alignment = StringAlignment.Near;
            }
            else if (m_nAlignment == rmCaptionHorizontalAlignment.rmHAlignRight)
            {
                sf.Alignment = StringAlignment.Far;
            }
            else if (m_nAlignment == rmCaptionHorizontalAlignment.rmHAlignCenter)
            {
                sf.Alignment = StringAlignment.Center;
            }
            else
            {
                sf.Alignment = StringAlignment.Near;
            }
            if (m_nVerticalAlignment == rmCaptionVerticalAlignment.rmVAlignTop)
            {
                sf.LineAlignment = StringAlignment.Near;
            }
            else if (m_nVerticalAlignment == rmCaptionVerticalAlignment.rmVAlignBottom)
            {
                sf.LineAlignment = StringAlignment.Far;
            }
            else if (m_nVerticalAlignment == rmCaptionVerticalAlignment.rmVAlignCenter)
            {
                sf.LineAlignment = StringAlignment.Center;
            }
            else
            {
                sf.LineAlignment = StringAlignment.Center;
            }

            // The inner text rectangle subtracts the scaled margins. Example: rcBounds 200 wide,
            // margins 3 and 3 and a scale of 2 give a rectangle inset by 6 and 188 wide.
            Rectangle rcTxb = new Rectangle(rcBounds.Left + (int)(m_nLeftMargin * fScale), rcBounds.Top + (int)(m_nTopMargin * fScale),
            rcBounds.Width - (int)((m_nRightMargin + m_nLeftMargin) * fScale), rcBounds.Height - (int)((m_nBottomMargin + m_nTopMargin) * fScale));

            if (m_bTransparent == false)
            {
                Brush b = new SolidBrush(m_crBackColor);
                // The background fills the whole of rcBounds, margins included, not just the text
                // rectangle.
                g.FillRectangle(b, rcBounds);
                b.Dispose();
                b = null;
            }

            // Pens.Transparent is the stock fallback for no border or an unknown style. The
            // reference check after drawing keeps that shared pen from being disposed, so only
            // pens created here are disposed.
            Pen p = Pens.Transparent;
            if (m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
            {
                if (m_nBorderStyle == rmBorderStyle.rmBorderStyleSolid)
                {
                    p = new Pen(m_crBorderColor, m_nBorderWidth * fScale);
                }
                else if (m_nBorderStyle == rmBorderStyle.rmBorderStyleDot)
                {
                    p = new Pen(m_crBorderColor, m_nBorderWidth * fScale);
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                }
                else if (m_nBorderStyle == rmBorderStyle.rmBorderStyleDash)
                {
                    p = new Pen(m_crBorderColor, m_nBorderWidth * fScale);
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                }
            }
            g.DrawRectangle(p, rcBounds);

            if (p != Pens.Transparent)
            {
                p.Dispose();
                p = null;
            }

            Brush brForeColor = new SolidBrush(m_crForeColor);
            // The drawing font is a scaled copy of m_Font in points: a 10-point m_Font at
            // nPercentage 1.5 draws at 15 points. This copy is disposed after drawing, and m_Font
            // is left untouched.
            Font f = new Font(m_Font.FontFamily, m_Font.Size * fScale, m_Font.Style);

            RectangleF rcF2 = new RectangleF(rcTxb.Left, rcTxb.Top, rcTxb.Width, rcTxb.Height);

            if (m_bWrap == true || m_bMultiline == true)
            {
                SizeF sizeBounds = new SizeF(rcTxb.Width, rcTxb.Height);
                SizeF sizeFrame = g.MeasureString(m_strText, f, sizeBounds);
                m_nTextWidth = (int)sizeFrame.Width;
                m_nTextHeight = (int)sizeFrame.Height;

                // When wrapping, drawing is also clipped to the inner text rectangle so wrapped
                // lines stay inside the margins. ResetClip then removes every clip, the section
                // clip included.
                Region rgn = new Region(rcTxb);
                g.SetClip(rgn, System.Drawing.Drawing2D.CombineMode.Intersect);
                g.DrawString(m_strText, f, brForeColor, rcF2, sf);
                g.ResetClip();
                rgn.Dispose();
                rgn = null;
            }
            else
            {
                SizeF sizeBounds = new SizeF(rcTxb.Width, rcTxb.Height);
                SizeF sizeFrame = g.MeasureString(m_strText, f, sizeBounds);
                m_nTextWidth = (int)sizeFrame.Width;
                m_nTextHeight = (int)sizeFrame.Height;
                // NoWrap stops the text from breaking at the rectangle's width, and no inner clip
                // is added. Long text can therefore run into the margins, but never beyond the
                // control clip set above.
                sf.FormatFlags = StringFormatFlags.NoWrap;
                g.DrawString(m_strText, f, brForeColor, rcF2, sf);
            }

            f.Dispose();
            f = null;
            brForeColor.Dispose();

            // Clearing the clip leaves g without any clip for whatever draws next.
            g.ResetClip();
            rgnClip.Dispose();
            rgnClip = null;
            sf.Dispose();
            sf = null;

            m_nBottomMargin = nSavedBottomMargin;
            m_nTopMargin = nSavedTopMargin;
        }

        /// <summary>
        /// Printer counterpart of Paint, with separate horizontal and vertical scale factors.
        /// nScaleX scales the left and right margins. nScaleY scales the top and bottom margins,
        /// the slice offsets, the border width and the font size. Clipping, alignment, background,
        /// border and text follow the same steps as Paint.
        /// </summary>
        public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
        {
            if (m_bVisible == false)
            {
                return;
            }

            // Uses the same empty-slice test as Paint, so a box with end -1 prints nothing on this
            // page.
            if (m_bPartial == true && m_nPartialEnd <= m_nPartialBegin)
            {
                return;
            }

            short nSavedBottomMargin = m_nBottomMargin;
            short nSavedTopMargin = m_nTopMargin;

            Region rgnClip;
            if (m_bPartial == true)
            {
                if (m_bPartialFinished == true)
                {
                    // The slice offsets are scaled with nScaleY only: begin 40 at nScaleY 2.5
                    // moves the top of the clip down by 100.
                    RectangleF rcF = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, rcBounds.Height - (float)(m_nPartialBegin * nScaleY));
                    rgnClip = new Region(rcF);
                }
                else
                {
                    RectangleF rcF = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
                    rgnClip = new Region(rcF);
                }
            }
            else
            {
                Rectangle rc = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
                rc.Inflate(1, 1);
                rgnClip = new Region(rc);
            }

            g.SetClip(rgnSection, System.Drawing.Drawing2D.CombineMode.Replace);
            g.SetClip(rgnClip, System.Drawing.Drawing2D.CombineMode.Intersect);

            StringFormat sf = new StringFormat();
            if (m_nAlignment == rmCaptionHorizontalAlignment.rmHAlignLeft)
            {
                sf.Alignment = StringAlignment.Near;
            }
            else if (m_nAlignment == rmCaptionHorizontalAlignment.rmHAlignRight)
            {
                sf.Alignment = StringAlignment.Far;
            }
            else if (m_nAlignment == rmCaptionHorizontalAlignment.rmHAlignCenter)
            {
                sf.Alignment = StringAlignment.Center;
            }
            else
            {
                sf.Alignment = StringAlignment.Near;
            }
            if (m_nVerticalAlignment == rmCaptionVerticalAlignment.rmVAlignTop)
            {
                sf.LineAlignment = StringAlignment.Near;
            }
            else if (m_nVerticalAlignment == rmCaptionVerticalAlignment.rmVAlignBottom)
            {
                sf.LineAlignment = StringAlignment.Far;
            }
            else if (m_nVerticalAlignment == rmCaptionVerticalAlignment.rmVAlignCenter)
            {
                sf.LineAlignment = StringAlignment.Center;
            }
            else
            {
                sf.LineAlignment = StringAlignment.Center;
            }

            // Example: nScaleX 2 and nScaleY 3 with every margin at 3 inset the text by 6
            // horizontally and 9 vertically. The text rectangle is then 12 narrower and 18 shorter
            // than rcBounds.
            Rectangle rcTxb = new Rectangle(rcBounds.Left + (int)(m_nLeftMargin * nScaleX), rcBounds.Top + (int)(m_nTopMargin * nScaleY),
            rcBounds.Width - (int)((m_nRightMargin + m_nLeftMargin) * nScaleX), rcBounds.Height - (int)((m_nBottomMargin + m_nTopMargin) * nScaleY));

            if (m_bTransparent == false)
            {
                Brush b = new SolidBrush(m_crBackColor);
                g.FillRectangle(b, rcBounds);
                b.Dispose();
                b = null;
            }

            Pen p = Pens.Transparent;
            if (m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
            {
                if (m_nBorderStyle == rmBorderStyle.rmBorderStyleSolid)
                {
                    // The border width follows the vertical scale on every side, so a width of 2
                    // at nScaleY 3 draws with a 6-unit pen.
                    p = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
                }
                else if (m_nBorderStyle == rmBorderStyle.rmBorderStyleDot)
                {
                    p = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                }
                else if (m_nBorderStyle == rmBorderStyle.rmBorderStyleDash)
                {
                    p = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                }
            }
            g.DrawRectangle(p, rcBounds);

            if (p != Pens.Transparent)
            {
                p.Dispose();
                p = null;
            }

            Brush brForeColor = new SolidBrush(m_crForeColor);
            // The print font is m_Font scaled by nScaleY, so the text size follows the vertical
            // scale even when nScaleX differs. Only the margins reflect nScaleX.
            Font f = new Font(m_Font.FontFamily, (float)(m_Font.Size * nScaleY), m_Font.Style);

            RectangleF rcF2 = new RectangleF(rcTxb.Left, rcTxb.Top, rcTxb.Width, rcTxb.Height);
            if (m_bWrap == true || m_bMultiline == true)
            {
                SizeF sizeBounds = new SizeF(rcTxb.Width, rcTxb.Height);
                SizeF sizeFrame = g.MeasureString(m_strText, f, sizeBounds);
                m_nTextWidth = (int)sizeFrame.Width;
                m_nTextHeight = (int)sizeFrame.Height;

                Region rgn = new Region(rcTxb);
                g.SetClip(rgn, System.Drawing.Drawing2D.CombineMode.Intersect);
                g.DrawString(m_strText, f, brForeColor, rcF2, sf);
                g.ResetClip();
                rgn.Dispose();
                rgn = null;
            }
            else
            {
                SizeF sizeBounds = new SizeF(rcTxb.Width, rcTxb.Height);
                SizeF sizeFrame = g.MeasureString(m_strText, f, sizeBounds);
                m_nTextWidth = (int)sizeFrame.Width;
                m_nTextHeight = (int)sizeFrame.Height;
                // As in Paint, the unwrapped text gets no inner clip and may extend into the
                // margins, within the control clip set above.
                sf.FormatFlags = StringFormatFlags.NoWrap;
                g.DrawString(m_strText, f, brForeColor, rcF2, sf);
            }

            f.Dispose();
            f = null;
            brForeColor.Dispose();

            g.ResetClip();
            rgnClip.Dispose();
            rgnClip = null;
            sf.Dispose();
            sf = null;

            m_nBottomMargin = nSavedBottomMargin;
            m_nTopMargin = nSavedTopMargin;
        }
    }
}
