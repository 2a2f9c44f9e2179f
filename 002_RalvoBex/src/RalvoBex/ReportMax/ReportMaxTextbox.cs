/*
 * A report text box that keeps its text, colors, font, margins, border and format settings. It
 * loads them from a key="value" script, fills its text from a data row or from running totals, and
 * lays itself out against the space left on a page. It then draws itself either as an absolutely
 * positioned HTML div or through GDI+. SetInfoScript splits the script into pairs and passes each
 * to ProcessKeyValueScript, which assigns through the property setters, so their clamping and
 * margin checks also apply while loading. SetData runs before FormatControl, which measures the
 * resulting Text, sets m_nHeight and records in the partial-state fields how much of the box fits;
 * Paint and Print then draw only that slice. The font has to be assigned before FormatControl,
 * Paint or Print run, because they read m_Font directly.
 */
using System;
using System.Text;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Web.UI;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Position and size live in the inherited integer fields m_nLeft, m_nTop, m_nWidth and
    /// m_nHeight, stored as the result of LogicalToPhysicalPoint; the double properties Left, Top,
    /// Width and Height convert on every access, while margins and border width are used directly
    /// in the stored units.
    /// </summary>
    public class ReportMaxTextbox : ReportMaxControl
    {
        /// <summary>
        /// Holds either literal text or a template: SetData replaces the markers [%COUNT%],
        /// [%SUM%], [%AVERAGE%], [%VALUE%], [%PAGE_NUMBER%] and [%NOW%], and FunctionType compares
        /// the whole string with [%PAGE_NUMBER%], [%PAGE_TOTAL%] or [%NOW%].
        /// </summary>
        private string					m_strText = "";
        private string					m_strName = "";
        private rmCaptionHorizontalAlignment	m_nAlignment;
        /// <summary>
        /// Paint and Print also fall back to middle or centered placement for any value not matched
        /// in their switches, so center is the effective default both here and there.
        /// </summary>
        private rmCaptionVerticalAlignment		m_nVerticalAlignment = rmCaptionVerticalAlignment.rmVAlignCenter;
        private Color					m_crBackColor = Color.FromArgb(255, 255, 255);
        /// <summary>
        /// Stays null until the Font property is assigned; FormatControl passes it to MeasureString
        /// and Paint reads its Name, Size, Bold and Italic, so both need it set first.
        /// </summary>
        private Font					m_Font;
        private Color					m_crBorderColor = Color.FromArgb(192, 192, 192);
        private Color					m_crForeColor = Color.FromArgb(0);
        private rmBorderStyle			m_nBorderStyle = rmBorderStyle.rmBorderStyleNone;
        /// <summary>
        /// Margins are kept in the same units as m_nWidth and m_nHeight; the setters keep left plus
        /// right within the width and top plus bottom within the height, but these starting values
        /// are not checked against any size.
        /// </summary>
        private short					m_nLeftMargin = 3;
        private short					m_nTopMargin = 3;
        private short					m_nRightMargin = 3;
        private short					m_nBottomMargin = 3;
        private bool					m_bWrap = false;
        private bool					m_bMultiline = false;
        private bool					m_bAllowExport = true;
        private bool					m_bTransparent = false;
        private bool					m_bAutoExpand = false;
        private bool					m_bAutoShrink = false;
        private string					m_strDataField = "";
        /// <summary>
        /// Zero means SetData shows values unformatted; any other value is a format code that the
        /// Common helpers read together with m_strCustomFormat, in the way selected by
        /// m_nFormatType.
        /// </summary>
        private short					m_nFormat = 0;
        private string					m_strCustomFormat = "";
        private rmFormatType			m_nFormatType;
        private string					m_strBuddy = "";
        public int						m_nTextBegin = 0;
        public int						m_nTextEnd = 0;
        /// <summary>
        /// Text extent from the most recent measurement: FormatControl stores the size measured
        /// with m_Font, and Print overwrites it with the size measured in the scaled print font, so
        /// the value depends on which method ran last.
        /// </summary>
        public int						m_nTextWidth = 0;
        public int						m_nTextHeight = 0;
        /// <summary>
        /// SetData only reads these two totals for the COUNT, SUM and AVERAGE markers; nothing in
        /// this class adds to them, so they must already hold the totals when SetData is called.
        /// </summary>
        public int						m_nTotalCount = 0;
        public double					m_nTotalSum = 0;

        /// <summary>
        /// Leaves every setting at its field default, including a null m_Font.
        /// </summary>
        public ReportMaxTextbox()
        {
        }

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

        public Color BackColor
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

        public bool AutoExpand
        {
            get
            {
                return m_bAutoExpand;
            }
            set
            {
                m_bAutoExpand = value;
            }
        }

        public bool AutoShrink
        {
            get
            {
                return m_bAutoShrink;
            }
            set
            {
                m_bAutoShrink = value;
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

        public Font Font
        {
            get
            {
                return m_Font;
            }
            // Asks Common for a font resource matching value; if it gets null it registers value
            // and asks again. m_Font therefore holds whatever object Common returns, not the
            // argument itself, and it becomes null if the second lookup also returns null.
            set
            {
                Font font = Common.ReportMaxGetFontResource(value);

                if(font != null)
                {
                    m_Font = font;
                }
                else
                {
                    Common.ReportMaxAddFontResource(value);
                    m_Font = Common.ReportMaxGetFontResource(value);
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

        public double Left
        {
            get
            {
                // A Graphics for window handle zero (the desktop) is created only to feed the
                // conversion and is disposed right away, so every read or write of these four
                // properties allocates and frees one.
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                double dbPoint = PhysicalToLogicalPoint(g, m_nLeft);
                g.Dispose();

                return dbPoint;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                // The converted value is stored in an integer field, so reading Left back can give
                // a slightly different double from the one assigned here.
                m_nLeft = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }
        public double Top
        {
            get
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                double dbPoint = PhysicalToLogicalPoint(g, m_nTop);
                g.Dispose();

                return dbPoint;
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
                double dbPoint = PhysicalToLogicalPoint(g, m_nWidth);
                g.Dispose();

                return dbPoint;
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
                double dbPoint = PhysicalToLogicalPoint(g, m_nHeight);
                g.Dispose();

                return dbPoint;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(new IntPtr(0));
                // Also records the height as m_nOriginalHeight. FormatControl starts from that
                // value and overwrites m_nHeight with the expanded or shrunk height, so the
                // designed height survives there across layouts.
                m_nHeight = LogicalToPhysicalPoint(g, value);
                m_nOriginalHeight = m_nHeight;
                g.Dispose();
            }
        }

        public bool Multiline
        {
            get
            {
                return m_bMultiline;
            }
            set
            {
                m_bMultiline = value;
            }
        }

        public short Format
        {
            get
            {
                return m_nFormat;
            }
            set
            {
                m_nFormat = value;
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

        public bool Visible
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
                // Values above MAX_BORDER_WIDTH are stored as MAX_BORDER_WIDTH; there is no lower
                // bound, so zero or negative widths pass through unchanged.
                if(value > MAX_BORDER_WIDTH)
                {
                    m_nBorderWidth = MAX_BORDER_WIDTH;
                }else{
                    m_nBorderWidth = value;
                }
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

        public short LeftMargin
        {
            get
            {
                return m_nLeftMargin;
            }
            set
            {
                // An out-of-range value is dropped silently and the old margin stays. With
                // m_nWidth 100 and a right margin of 3, a left margin of 97 is accepted but 98 is
                // ignored, because 98 + 3 = 101 > 100. The check uses the current width, so it
                // only works once the width has been set.
                if(value + m_nRightMargin <= m_nWidth)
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
            set
            {
                // Checked against the current m_nHeight, which FormatControl overwrites with the
                // expanded or shrunk height, so whether a top margin is accepted can depend on
                // whether layout has already run.
                if(value + m_nBottomMargin <= m_nHeight)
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
            set
            {
                // Same rule as LeftMargin seen from the other side: the new right margin plus the
                // existing left margin must not exceed m_nWidth, or the assignment is ignored.
                if(value + m_nLeftMargin <= m_nWidth)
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
            set
            {
                // The new bottom margin plus the existing top margin must not exceed the current
                // m_nHeight, or the old value stays.
                if(value + m_nTopMargin <= m_nHeight)
                {
                    m_nBottomMargin = value;
                }
            }
        }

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
        public rmFunctionType FunctionType
        {
            get
            {
                rmFunctionType eFunctionType = rmFunctionType.rmFunctionTypeNone;

                // Compares the entire text, case-sensitively; text that contains one of these
                // markers among other characters still reports rmFunctionTypeNone.
                if(m_strText == "[%PAGE_NUMBER%]")
                {
                    eFunctionType = rmFunctionType.rmFunctionTypePageNumber;
                }else if(m_strText == "[%PAGE_TOTAL%]"){
                    eFunctionType = rmFunctionType.rmFunctionTypePageTotal;
                }else if(m_strText == "[%NOW%]"){
                    eFunctionType = rmFunctionType.rmFunctionTypeNow;
                }

                return eFunctionType;
            }
            set
            {
                rmFunctionType eFunctionType = value;

                // Only the three function types rewrite the text with their marker;
                // rmFunctionTypeNone or any other value leaves the current text unchanged and does
                // not clear a marker already there.
                switch(eFunctionType)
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
            get
            {
                return m_strBuddy;
            }
            set
            {
                m_strBuddy = value;
            }
        }

        public string CustomFormat
        {
            get
            {
                return m_strCustomFormat;
            }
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

        public override void SetInfoScript(string strScript)
        {
            // Splits a script of key="value" pairs into single pairs. For the text after the
            // skipped prefix, Name="abc" Text="x y", the loop collects Name=" and switches to the
            // value part at the opening quote. It collects abc up to the closing quote, passes
            // Name="abc" on, resets, skips the next space, and then does the same for Text="x y",
            // keeping the space inside the quotes.
            int nLength = strScript.Length;
            StringBuilder sbKeyValue = new StringBuilder();
            bool bIsKeyPart = true;
            int nCount = 0;

            // Reading starts at index 9, so the first nine characters of the script are never
            // examined; a script shorter than that produces no pairs at all.
            for(int i=9;i<nLength;i++)
            {
                // A quote while in the value part closes the pair. A value therefore cannot
                // contain a double quote, and any characters after the last closing quote are
                // never passed on.
                if(bIsKeyPart == false && strScript[i] == '"')
                {
                    sbKeyValue.Append(strScript[i]);
                    ProcessKeyValueScript(sbKeyValue.ToString());
                    sbKeyValue = null;
                    sbKeyValue = new StringBuilder();
                    bIsKeyPart = true;
                    nCount = 0;
                }else if(bIsKeyPart == true && strScript[i] == '"'){
                    sbKeyValue.Append(strScript[i]);
                    bIsKeyPart = false;
                    nCount++;
                }else if(nCount == 0 && strScript[i] == ' '){
                }else{
                    sbKeyValue.Append(strScript[i]);
                    nCount++;
                }
            }
            sbKeyValue = null;
        }

        /// <summary>
        /// Splits one key="value" string at the first = and applies the value through the matching
        /// property setter once the closing quote is reached. For Name="abc", strKey becomes Name,
        /// the quote after = is skipped, abc is collected, and the final quote triggers the
        /// assignment.
        /// </summary>
        private void ProcessKeyValueScript(string strKeyValue)
        {
            int nLength = strKeyValue.Length;
            StringBuilder sbKeyValue = new StringBuilder();
            int nCount = 0;
            bool bIsKeyPart = true;
            string strKey = "";

            for(int i=0;i<nLength;i++)
            {
                if(bIsKeyPart == true && strKeyValue[i] == '=')
                {
                    strKey = sbKeyValue.ToString();
                    bIsKeyPart = false;
                    // Skips the opening quote right after =, so the value buffer starts at the
                    // first character of the value.
                    if(strKeyValue[i+1] == '"')
                    {
                        i++;
                    }
                    nCount = 0;
                    sbKeyValue = null;
                    sbKeyValue = new StringBuilder();
                }else if(bIsKeyPart == false && strKeyValue[i] == '"'){

                    // Keys match exactly and case-sensitively. Section is recognised and ignored,
                    // and any unknown key is ignored without error. Numeric conversions throw on
                    // text that is not a number; Left, Top, Width and Height are read with the
                    // invariant culture, so they always use a dot as the decimal separator,
                    // whatever the machine's locale.
                    if(strKey == "Section")
                    {
                    }else if(strKey == "Name"){
                        // Writes the field directly; the Name setter does the same assignment, so
                        // the effect is identical.
                        m_strName = sbKeyValue.ToString();
                    }else if(strKey == "DataField"){
                        DataField = sbKeyValue.ToString();
                    }
                    else if(strKey == "FunctionType"){
                        // The integer is cast straight to the enum, so a number outside the
                        // defined members is stored as is, and through the FunctionType setter it
                        // leaves Text unchanged.
                        FunctionType = (rmFunctionType)Convert.ToInt32(sbKeyValue.ToString());
                    }
                    else if(strKey == "Buddy"){
                        Buddy = sbKeyValue.ToString();
                    }else if(strKey =="Format"){
                        // Convert.ToInt16 throws OverflowException for values outside -32768 to
                        // 32767.
                        Format = Convert.ToInt16(sbKeyValue.ToString());
                    }else if(strKey == "BackColor"){

                        // Set BackColor

                        char[] splitter = {' '};
                        // The value holds three integers separated by single spaces, for example
                        // "255 0 128" becomes Color.FromArgb(255, 0, 128). Fewer than three parts
                        // makes the array index throw, and a component outside 0–255 makes
                        // Color.FromArgb throw.
                        string[] strColor = sbKeyValue.ToString().Split(splitter);
                        int r = 0, g = 0, b = 0;
                        r = Convert.ToInt32(strColor[0]);
                        g = Convert.ToInt32(strColor[1]);
                        b = Convert.ToInt32(strColor[2]);
                        BackColor = Color.FromArgb(r, g, b);
                        strColor = null;

                    }else if(strKey == "Text"){

                        // Set text
                        Text = sbKeyValue.ToString();
                        
                    }else if(strKey == "CustomFormat"){
                        CustomFormat = sbKeyValue.ToString();
                    }else if(strKey == "ForeColor"){

                        // Set ForeColor

                        char[] splitter = {' '};
                        string[] strColor = sbKeyValue.ToString().Split(splitter);
                        int r = 0, g = 0, b = 0;
                        r = Convert.ToInt32(strColor[0]);
                        g = Convert.ToInt32(strColor[1]);
                        b = Convert.ToInt32(strColor[2]);
                        ForeColor = Color.FromArgb(r, g, b);
                        strColor = null;

                    }else if(strKey == "Left"){

                        // Set Left

                        Left = Convert.ToDouble(sbKeyValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);

                    }else if(strKey == "Top"){

                        // Set Top

                        Top = Convert.ToDouble(sbKeyValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);

                    }else if(strKey == "Width"){

                        // Set Width

                        Width = Convert.ToDouble(sbKeyValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);

                    }else if(strKey == "Height"){

                        // Set Height

                        Height = Convert.ToDouble(sbKeyValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);

                    }else if(strKey == "Alignment"){
                        // Like the other enum keys, the number is cast without range checking, and
                        // Paint and Print treat unknown alignment values through their default
                        // branches.
                        Alignment = (rmCaptionHorizontalAlignment)Convert.ToInt32(sbKeyValue.ToString());
                        
                    }else if(strKey == "VerticalAlignment"){
                        VerticalAlignment = (rmCaptionVerticalAlignment)Convert.ToInt32(sbKeyValue.ToString());
                    }
                    else if(strKey == "FormatType"){
                        FormatType = (rmFormatType)Convert.ToInt32(sbKeyValue.ToString());
                    }else if(strKey == "BorderColor"){

                        // Set BorderColor

                        char[] splitter = {' '};
                        string[] strColor = sbKeyValue.ToString().Split(splitter);
                        int r = 0, g = 0, b = 0;
                        r = Convert.ToInt32(strColor[0]);
                        g = Convert.ToInt32(strColor[1]);
                        b = Convert.ToInt32(strColor[2]);
                        BorderColor = Color.FromArgb(r, g, b);
                        strColor = null;

                    }else if(strKey == "BorderWidth"){
                        // Goes through the BorderWidth setter, so a scripted width above
                        // MAX_BORDER_WIDTH is clamped.
                        BorderWidth  = Convert.ToInt16(sbKeyValue.ToString());
                    }else if(strKey == "BorderStyle"){
                        BorderStyle = (rmBorderStyle)Convert.ToInt32(sbKeyValue.ToString());
                    }else if(strKey == "LeftMargin"){
                        // The margin setters compare against the current width and height, so in
                        // the script Width and Height must come before the margins; otherwise a
                        // margin larger than the size at that moment is silently dropped.
                        LeftMargin = Convert.ToInt16(sbKeyValue.ToString());
                    }else if(strKey == "TopMargin"){
                        TopMargin = Convert.ToInt16(sbKeyValue.ToString());
                    }else if(strKey == "RightMargin"){
                        RightMargin = Convert.ToInt16(sbKeyValue.ToString());
                    }else if(strKey == "BottomMargin"){
                        BottomMargin = Convert.ToInt16(sbKeyValue.ToString());
                    }else if(strKey == "AutoExpand"){
                        // Any non-zero number means true and "0" means false; text that is not a
                        // number throws rather than defaulting.
                        AutoExpand = (Convert.ToInt16(sbKeyValue.ToString())==0)?false:true;
                    }else if(strKey == "AutoShrink"){
                        AutoShrink = (Convert.ToInt16(sbKeyValue.ToString())==0)?false:true;
                    }else if(strKey == "Multiline"){
                        Multiline = (Convert.ToInt16(sbKeyValue.ToString())==0)?false:true;
                    }else if(strKey == "Visible"){
                        Visible = (Convert.ToInt16(sbKeyValue.ToString())==0)?false:true;
                    }else if(strKey == "Wrap"){
                        Wrap = (Convert.ToInt16(sbKeyValue.ToString())==0)?false:true;
                    }else if(strKey == "Transparent"){
                        Transparent = (Convert.ToInt16(sbKeyValue.ToString())==0)?false:true;
                    }else if(strKey == "AllowExport"){
                        AllowExport = (Convert.ToInt16(sbKeyValue.ToString())==0)?false:true;
                    }else if(strKey == "Font"){

                        // Set Font

                        char[] splitter = {' '};
                        // The value starts with eight space-separated integers read in order as
                        // bold, italic, underline, strikeout, charset, orientation, weight and
                        // size, followed by the face name in parentheses. For example "1 0 0 0 0 0
                        // 700 120000 (Arial)" gives a bold Arial of size 12.
                        string[] strFontInfo = sbKeyValue.ToString().Split(splitter);
                        int nBold = Convert.ToInt32(strFontInfo[0]);
                        int nItalic = Convert.ToInt32(strFontInfo[1]);
                        int nUnderline = Convert.ToInt32(strFontInfo[2]);
                        int nStrikeout = Convert.ToInt32(strFontInfo[3]);
                        int nCharSet = Convert.ToInt32(strFontInfo[4]);
                        int nOrientation = Convert.ToInt32(strFontInfo[5]);
                        int nWeight = Convert.ToInt32(strFontInfo[6]);
                        int nSize = Convert.ToInt32(strFontInfo[7]);
                        // The face name is taken between the first "(" and the first ")", so a
                        // name containing spaces still comes through whole even though the split
                        // also broke it into extra array entries.
                        string strFacename = sbKeyValue.ToString().Substring(sbKeyValue.ToString().IndexOf("(")+1, sbKeyValue.ToString().IndexOf(")") - sbKeyValue.ToString().IndexOf("(")-1);
                        strFontInfo = null;

                        FontStyle fs = FontStyle.Regular;
                        // Bold is assigned rather than OR-ed because fs still holds Regular at
                        // this point; the later flags are combined onto it, so bold plus italic
                        // yields Bold | Italic.
                        if(nBold != 0)
                        {
                            fs = FontStyle.Bold;
                        }
                        if(nItalic != 0)
                        {
                            fs |= FontStyle.Italic;
                        }
                        if(nUnderline != 0)
                        {
                            fs |= FontStyle.Underline;
                        }
                        if(nStrikeout != 0)
                        {
                            fs |= FontStyle.Strikeout;
                        }

                        // The stored size is divided by 10000 to get points, so 120000 becomes
                        // 12pt and 105000 becomes 10.5pt; integer input means no finer step than
                        // 1/10000 of a point.
                        Font font = new Font(strFacename, (float)nSize/10000, fs, GraphicsUnit.Point);
                        Font = font;
                        font.Dispose();
                        font = null;
                    }
                }else{
                    sbKeyValue.Append(strKeyValue[i]);
                    nCount++;
                }
            }
            sbKeyValue = null;
        }

        /// <summary>
        /// Copies every setting of this text box onto copy, which must actually be a
        /// ReportMaxTextbox or the cast throws InvalidCastException. Settings go through the copy's
        /// property setters, so BorderWidth clamping and the margin checks apply on the copy as
        /// well.
        /// </summary>
        public override void Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            // The base class copies its own state first; the margin setters below check against
            // the copy's m_nWidth and m_nHeight, so those must already be in place or a margin
            // stays at the copy's old value.
            base.Clone(ref copy, bCopyData);
            ReportMaxTextbox c = (ReportMaxTextbox) copy;
            c.Text						   = Text;
            c.Name						   = Name;
            c.Buddy						   = Buddy;
            c.Alignment					   = Alignment;
            c.VerticalAlignment			   = VerticalAlignment;
            c.BackColor					   = BackColor;
            c.BorderColor				   = BorderColor;
            c.ForeColor					   = ForeColor;
            c.BorderStyle				   = BorderStyle;
            c.LeftMargin				   = LeftMargin;
            c.TopMargin					   = TopMargin;
            c.RightMargin				   = RightMargin;
            c.BottomMargin				   = BottomMargin;
            c.Wrap						   = Wrap;
            c.Multiline					   = Multiline;
            c.Visible					   = Visible;
            c.Transparent				   = Transparent;
            c.AllowExport				   = AllowExport;
            c.AutoExpand				   = AutoExpand;
            c.AutoShrink				   = AutoShrink;
            c.DataField					   = DataField;
            // Assigned after Text, so for the three function types it only rewrites the same
            // marker text; for rmFunctionTypeNone it leaves the copied text alone.
            c.FunctionType				   = FunctionType;
            c.Format					   = Format;
            c.FormatType				   = FormatType;
            c.CustomFormat				   = CustomFormat;
            c.m_nTextBegin				   = m_nTextBegin;
            c.m_nTextEnd				   = m_nTextEnd;
            c.m_nTotalCount				   = m_nTotalCount;
            c.m_nTotalSum				   = m_nTotalSum;
            // Assigns the field directly, skipping the Font setter's lookup, so the copy refers to
            // the same Font object as this box.
            c.m_Font                       = m_Font;
        }

        /// <summary>
        /// Fills Text for one data row. A field value with no aggregate marker in the text replaces
        /// the text completely with the formatted value. A field value with a marker only has the
        /// markers replaced. With no field value, the count, sum, average, page and time markers
        /// are replaced from the totals, the viewer and the clock.
        /// </summary>
        public override void SetData(ReportMaxWebViewer viewer, DataRow row)
        {
            string strDataField = DataField;
            string strData = "";
            string strText = Text;
            object objData = null;

            // Get data from the datarow

            if(row != null)
            {
                // A missing column gives IndexOf of -1 and leaves objData null; any exception
                // while reading the row is swallowed and also treated as no value, so such rows
                // fall through to the no-data branch.
                try
                {
                    if(row.Table.Columns.IndexOf(strDataField) > -1)
                    {
                        objData = row[strDataField];
                    }
                }
                catch
                {
                    objData = null;
                }
            }

            // Process field

            if(objData != null)    // Not a summary textbox
            {
                // Plain field: none of the four aggregate markers is in the text, so the whole
                // text is replaced by the field value.
                if(strText.IndexOf("[%COUNT%]") == -1
                && strText.IndexOf("[%SUM%]") == -1
                && strText.IndexOf("[%AVERAGE%]") == -1
                && strText.IndexOf("[%VALUE%]") == -1)
                {
                    // String values are shown unchanged whatever the format settings; other types
                    // are formatted only when m_nFormat is non-zero.
                    if(objData.GetType() == typeof(System.String))
                    {
                        strData = objData.ToString();
                    }else if(m_nFormat != 0){
                        if(m_nFormatType == rmFormatType.rmFormatNumber)
                        {
                            int nNumberOfDecimals = 0;
                            int nLeadingZero = 0;
                            int nUseParanthesis = 0;
                            int nGroupThousands = 0;

                            // ParseNumberFormat turns the format code and custom format into
                            // decimals, leading zero, parentheses and thousands grouping;
                            // GetNumericFormat builds a composite format string from those four,
                            // which String.Format applies to the value.
                            Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                            string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                            string strTemp = String.Format(strFormat, objData);
                            strData = strTemp;
                            strFormat = null;
                            strTemp = null;
                        }else if(m_nFormatType == rmFormatType.rmFormatCurrency){
                            int nNumberOfDecimals = 0;
                            int nLeadingZero = 0;
                            int nUseParanthesis = 0;
                            int nGroupThousands = 0;
                            string strCurrencySymbol = "";
                            bool bBefore = true;

                            // Same numeric formatting as above, plus a currency symbol that is put
                            // before the number when bBefore is true and after it otherwise.
                            Common.ParseCurrencyFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands, ref strCurrencySymbol, ref bBefore);
                            string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                            string strTemp = String.Format(strFormat, objData);

                            if(bBefore == true)
                            {
                                strData = strCurrencySymbol + strTemp;
                            }else{
                                strData = strTemp + strCurrencySymbol;
                            }

                            strFormat = null;
                            strTemp = null;
                            strCurrencySymbol = null;
                        }else if(m_nFormatType == rmFormatType.rmFormatDate){
                            // Date and time formats are delegated entirely to Common, which writes
                            // the result into strData.
                            Common.FormatDateOutput(objData, m_nFormat, m_strCustomFormat, ref strData);
                        }else if(m_nFormatType == rmFormatType.rmFormatTime){
                            Common.FormatTimeOutput(objData, m_nFormat, m_strCustomFormat, ref strData);
                        }else if(m_nFormatType == rmFormatType.rmFormatDateTime){
                            Common.FormatDateTimeOutput(objData, m_nFormat, m_strCustomFormat, ref strData);
                        }else{
                            string strTemp = objData.ToString();
                            strData = strTemp;
                            strTemp = null;
                        }
                    }else if(objData.GetType() == typeof(System.DBNull)){
                        // When m_nFormat is zero, DBNull shows as an empty string and every other
                        // type as its ToString().
                        strData = "";
                    }else{
                        string strTemp = objData.ToString();
                        strData = strTemp;
                        strTemp = null;
                    }

                    // The result overwrites Text, so for a plain field the previous text, marker
                    // or literal, is gone for any later call.
                    Text = strData;
                }else{  // Summary textbox

                    // Summary text: each marker present is replaced in turn inside the same
                    // string, so text such as "Total: [%SUM%] ([%COUNT%])" gets both values. Only
                    // the number format type is applied to the count; any other format type prints
                    // the plain integer.
                    if(strText.IndexOf("[%COUNT%]") > -1)
                    {
                        if(m_nFormat != 0)
                        {
                            if(m_nFormatType == rmFormatType.rmFormatNumber)
                            {
                                int nNumberOfDecimals = 0;
                                int nLeadingZero = 0;
                                int nUseParanthesis = 0;
                                int nGroupThousands = 0;

                                Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                                string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                string strTemp = String.Format(strFormat, m_nTotalCount);
                                strData = strTemp;
                                strFormat = null;
                                strTemp = null;
                            }else{
                                string strTemp = m_nTotalCount.ToString();
                                strData = strTemp;
                                strTemp = null;
                            }
                        }else{
                            string strTemp = m_nTotalCount.ToString();
                            strData = strTemp;
                            strTemp = null;
                        }

                        strText = strText.Replace("[%COUNT%]", strData);
                    }

                    // The sum accepts the number and currency format types; date, time or other
                    // format types fall back to the double's ToString(), which uses the current
                    // culture.
                    if(strText.IndexOf("[%SUM%]") > -1)
                    {
                        if(m_nFormat != 0)
                        {
                            if(m_nFormatType == rmFormatType.rmFormatNumber)
                            {
                                int nNumberOfDecimals = 0;
                                int nLeadingZero = 0;
                                int nUseParanthesis = 0;
                                int nGroupThousands = 0;

                                Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                                string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                string strTemp = String.Format(strFormat, m_nTotalSum);
                                strData = strTemp;
                                strFormat = null;
                                strTemp = null;
                            }else if(m_nFormatType == rmFormatType.rmFormatCurrency){
                                int nNumberOfDecimals = 0;
                                int nLeadingZero = 0;
                                int nUseParanthesis = 0;
                                int nGroupThousands = 0;
                                string strCurrencySymbol = "";
                                bool bBefore = true;

                                Common.ParseCurrencyFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands, ref strCurrencySymbol, ref bBefore);
                                string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                string strTemp = String.Format(strFormat, m_nTotalSum);

                                if(bBefore == true)
                                {
                                    strData = strCurrencySymbol + strTemp;
                                }else{
                                    strData = strTemp + strCurrencySymbol;
                                }

                                strFormat = null;
                                strTemp = null;
                                strCurrencySymbol = null;
                            }else{
                                string strTemp = m_nTotalSum.ToString();
                                strData = strTemp;
                                strTemp = null;
                            }
                        }else{
                            string strTemp = m_nTotalSum.ToString();
                            strData = strTemp;
                            strTemp = null;
                        }

                        strText = strText.Replace("[%SUM%]", strData);
                    }

                    if(strText.IndexOf("[%AVERAGE%]") > -1)
                    {
                        // The average is m_nTotalSum / m_nTotalCount when the count is positive,
                        // so a sum of 150 over 4 gives 37.5; a count of zero or less gives 0
                        // instead of dividing.
                        double dbAverage = 0;

                        if(m_nTotalCount > 0)
                        {
                            dbAverage = m_nTotalSum / m_nTotalCount;
                        }

                        if(m_nFormat != 0)
                        {
                            if(m_nFormatType == rmFormatType.rmFormatNumber)
                            {
                                int nNumberOfDecimals = 0;
                                int nLeadingZero = 0;
                                int nUseParanthesis = 0;
                                int nGroupThousands = 0;

                                Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                                string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                string strTemp = String.Format(strFormat, dbAverage);
                                strData = strTemp;
                                strFormat = null;
                                strTemp = null;
                            }else if(m_nFormatType == rmFormatType.rmFormatCurrency){
                                int nNumberOfDecimals = 0;
                                int nLeadingZero = 0;
                                int nUseParanthesis = 0;
                                int nGroupThousands = 0;
                                string strCurrencySymbol = "";
                                bool bBefore = true;

                                Common.ParseCurrencyFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands, ref strCurrencySymbol, ref bBefore);
                                string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                string strTemp = String.Format(strFormat, dbAverage);

                                if(bBefore == true)
                                {
                                    strData = strCurrencySymbol + strTemp;
                                }else{
                                    strData = strTemp + strCurrencySymbol;
                                }

                                strFormat = null;
                                strTemp = null;
                                strCurrencySymbol = null;
                            }else{
                                string strTemp = dbAverage.ToString();
                                strData = strTemp;
                                strTemp = null;
                            }
                        }else{
                            string strTemp = dbAverage.ToString();
                            strData = strTemp;
                            strTemp = null;
                        }

                        strText = strText.Replace("[%AVERAGE%]", strData);
                    }

                    if(strText.IndexOf("[%VALUE%]") > -1)
                    {
                        // [%VALUE%] is formatted with the same rules as a plain field, but only
                        // the marker is replaced, so the surrounding text stays.
                        if(objData.GetType() == typeof(System.String))
                        {
                            strData = objData.ToString();
                        }else if(m_nFormat != 0){
                            if(m_nFormatType == rmFormatType.rmFormatNumber)
                            {
                                int nNumberOfDecimals = 0;
                                int nLeadingZero = 0;
                                int nUseParanthesis = 0;
                                int nGroupThousands = 0;

                                Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                                string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                string strTemp = String.Format(strFormat, objData);
                                strData = strTemp;
                                strFormat = null;
                                strTemp = null;
                            }else if(m_nFormatType == rmFormatType.rmFormatCurrency){
                                int nNumberOfDecimals = 0;
                                int nLeadingZero = 0;
                                int nUseParanthesis = 0;
                                int nGroupThousands = 0;
                                string strCurrencySymbol = "";
                                bool bBefore = true;

                                Common.ParseCurrencyFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands, ref strCurrencySymbol, ref bBefore);
                                string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                                string strTemp = String.Format(strFormat, objData);

                                if(bBefore == true)
                                {
                                    strData = strCurrencySymbol + strTemp;
                                }else{
                                    strData = strTemp + strCurrencySymbol;
                                }

                                strFormat = null;
                                strTemp = null;
                                strCurrencySymbol = null;
                            }else if(m_nFormatType == rmFormatType.rmFormatDate){
                                Common.FormatDateOutput(objData, m_nFormat, m_strCustomFormat, ref strData);
                            }else if(m_nFormatType == rmFormatType.rmFormatTime){
                                Common.FormatTimeOutput(objData, m_nFormat, m_strCustomFormat, ref strData);
                            }else if(m_nFormatType == rmFormatType.rmFormatDateTime){
                                Common.FormatDateTimeOutput(objData, m_nFormat, m_strCustomFormat, ref strData);
                            }else{
                                string strTemp = objData.ToString();
                                strData = strTemp;
                                strTemp = null;
                            }
                        }else if(objData.GetType() == typeof(System.DBNull)){
                            strData = "";
                        }else{
                            string strTemp = objData.ToString();
                            strData = strTemp;
                            strTemp = null;
                        }

                        strText = strText.Replace("[%VALUE%]", strData);
                    }

                    if(strText.IndexOf("[%PAGE_NUMBER%]") > -1)
                    {
                        // The page number is the current count of viewer.m_aPrintPages, so it
                        // depends on how many pages the viewer holds when this runs.
                        strText = strText.Replace("[%PAGE_NUMBER%]", viewer.m_aPrintPages.Count.ToString());
                    }
                    // Process now
                    if(strText.IndexOf("[%NOW%]") > -1)
                    {
                        // Starts from DateTime.Now with default formatting and replaces it only
                        // for the date, time or date-time format types; the helpers receive the
                        // current time, not any field value.
                        strData = DateTime.Now.ToString();
                        if(m_nFormatType == rmFormatType.rmFormatDate)
                        {
                            Common.FormatDateOutput(DateTime.Now, m_nFormat, m_strCustomFormat, ref strData);
                        }else if(m_nFormatType == rmFormatType.rmFormatTime){
                            Common.FormatTimeOutput(DateTime.Now, m_nFormat, m_strCustomFormat, ref strData);
                        }else if(m_nFormatType == rmFormatType.rmFormatDateTime){
                            Common.FormatDateTimeOutput(DateTime.Now, m_nFormat, m_strCustomFormat, ref strData);
                        }

                        strText = strText.Replace("[%NOW%]", strData);
                    }

                    Text = strText;
                }
            }else{
                // No field value (no row, no column, or the read failed): only [%COUNT%] honours
                // the number format here.
                if(strText.IndexOf("[%COUNT%]") > -1)
                {
                    if(m_nFormat != 0)
                    {
                        if(m_nFormatType == rmFormatType.rmFormatNumber)
                        {
                            int nNumberOfDecimals = 0;
                            int nLeadingZero = 0;
                            int nUseParanthesis = 0;
                            int nGroupThousands = 0;

                            Common.ParseNumberFormat(m_nFormat, m_strCustomFormat, ref nNumberOfDecimals, ref nLeadingZero, ref nUseParanthesis, ref nGroupThousands);
                            string strFormat = Common.GetNumericFormat(nNumberOfDecimals, nLeadingZero, nUseParanthesis, nGroupThousands);
                            string strTemp = String.Format(strFormat, m_nTotalCount);
                            strData = strTemp;
                            strFormat = null;
                            strTemp = null;
                        }else{
                            string strTemp = m_nTotalCount.ToString();
                            strData = strTemp;
                            strTemp = null;
                        }
                    }else{
                        string strTemp = m_nTotalCount.ToString();
                        strData = strTemp;
                        strTemp = null;
                    }

                    strText = strText.Replace("[%COUNT%]", strData);
                }
                // Sum and average are always inserted with plain ToString() in this branch,
                // ignoring the format settings; Replace does nothing when the marker is absent.
                strText = strText.Replace("[%SUM%]", m_nTotalSum.ToString());
                strText = strText.Replace("[%AVERAGE%]", (m_nTotalCount > 0 ? m_nTotalSum / m_nTotalCount : 0).ToString());

                if(strText.IndexOf("[%PAGE_NUMBER%]") > -1)
                {
                    strText = strText.Replace("[%PAGE_NUMBER%]", viewer.m_aPrintPages.Count.ToString());
                }
                // Process now
                if(strText.IndexOf("[%NOW%]") > -1)
                {
                    strData = DateTime.Now.ToString();
                    if(m_nFormatType == rmFormatType.rmFormatDate)
                    {
                        Common.FormatDateOutput(DateTime.Now, m_nFormat, m_strCustomFormat, ref strData);
                    }else if(m_nFormatType == rmFormatType.rmFormatTime){
                        Common.FormatTimeOutput(DateTime.Now, m_nFormat, m_strCustomFormat, ref strData);
                    }else if(m_nFormatType == rmFormatType.rmFormatDateTime){
                        Common.FormatDateTimeOutput(DateTime.Now, m_nFormat, m_strCustomFormat, ref strData);
                    }

                    strText = strText.Replace("[%NOW%]", strData);
                }

                Text = strText;
            }
        }

        /// <summary>
        /// Layout pass for one page: measures the current text, decides the box height, and works
        /// out how much of it fits in viewer.m_nAvailHeight. It returns the y coordinate of the
        /// box's bottom edge for this page, or 0 when the box is hidden. PageOut is always the page
        /// passed in.
        /// </summary>
        public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {
            PageOut = PageIn;
            if(m_bVisible == false)
            {
                return 0;
            }
            
            Rectangle rcBounds;
            // Measurements use a desktop Graphics, so they follow screen resolution; the graphics
            // object is disposed once both measurements are done.
            Graphics g = Graphics.FromHwnd(new IntPtr(0));
            SizeF szMeasure = g.MeasureString("A", m_Font);
            float nFontHeight = szMeasure.Height;

            // The text area is the box inset by the four margins, using the designed height
            // m_nOriginalHeight rather than a height left over from an earlier layout.
            rcBounds = new Rectangle(m_nLeft + m_nLeftMargin, m_nTop + m_nTopMargin,
                                     m_nWidth - m_nRightMargin - m_nLeftMargin,
                                     m_nOriginalHeight - m_nBottomMargin - m_nTopMargin);

            int nExpectedExtentY;

            // Calculate height
            if(m_bWrap == true || m_bMultiline == true)
            {
                // With wrap or multiline the text is measured within the inner width, so long text
                // grows downwards; otherwise it is measured as one unconstrained line.
                SizeF szLayout = new SizeF(rcBounds.Width, rcBounds.Height);
                SizeF szText = g.MeasureString(m_strText, m_Font, szLayout);
                m_nTextHeight = (int)szText.Height;
                m_nTextWidth = (int)szText.Width;
                nExpectedExtentY = m_nTextHeight;
            }else{
                SizeF szText = g.MeasureString(m_strText, m_Font);
                m_nTextWidth = (int)szText.Width;
                m_nTextHeight = (int)szText.Height;
                nExpectedExtentY = m_nTextHeight;
            }

            g.Dispose();
            g = null;

            // Adds the vertical margins to the text height. With 40 pixels of text and margins of
            // 3 and 3 the box needs 46; with 10 pixels of text it needs 16.
            nExpectedExtentY += m_nTopMargin + m_nBottomMargin;

            // Calculate size

            int nHeight = m_nOriginalHeight;
            // AutoExpand only grows the box: with a designed height of 20 and a need of 46 it
            // becomes 46. AutoShrink only shrinks it: with a need of 16 it becomes 16. With both
            // off, the designed height is kept.
            if(m_bAutoExpand == true && nExpectedExtentY > nHeight)
            {
                nHeight = nExpectedExtentY;
            }

            if(m_bAutoShrink == true && nExpectedExtentY < nHeight)
            {
                nHeight = nExpectedExtentY;
            }

            // m_nHeight now holds the laid-out height, which the TopMargin and BottomMargin
            // setters will check against from here on.
            m_nHeight = nHeight;

            // When partial
            if(m_bPartial == true){
                // Continuation of a box already split across pages: m_nPartialBegin is the part
                // already placed, and the remainder is compared with the space left below the
                // box's top.
                m_bPartialBegan = false;

                int nPartialHeight = nHeight - m_nPartialBegin;
                // Available space is measured from this box's top, so a box at 10 on a page with
                // 200 available has 190 to use.
                int nAvailHeight = viewer.m_nAvailHeight - m_nTop;

                if(nAvailHeight >= nPartialHeight)
                {
                    nHeight = nPartialHeight;
                    m_nPartialEnd = m_nPartialBegin + nPartialHeight;
                    m_bPartialFinished = true;
                    // The last slice is finished; the box stays marked partial only if an earlier
                    // part was placed before it (begin > 0), which makes Paint and Print draw just
                    // this remaining slice.
                    m_bPartial = m_nPartialBegin > 0;
                }else{
                    // Still too tall: this page takes all the space available, the slice end moves
                    // forward by that much, and the box is queued again in
                    // viewer.m_aPartialControls.
                    nHeight = nAvailHeight;
                    m_bPartial = true;
                    m_nPartialEnd = m_nPartialBegin + nHeight;
                    m_bPartialFinished = false;
                    viewer.m_aPartialControls.Add(this);
                }
            }else{
                // First layout: if the whole box fits, all partial state is reset.
                int nPartialHeight = nHeight;
                int nAvailHeight = viewer.m_nAvailHeight - m_nTop;

                if(nAvailHeight >= nPartialHeight)
                {
                    nHeight = nPartialHeight;
                    m_bPartial = false;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = 0;
                    m_bPartialFinished = true;
                    m_bPartialBegan = false;
                }else{
                    // The box does not fit and gets zero height on this page: it is marked partial
                    // with end -1, so Paint and Print skip it, and it is queued in
                    // viewer.m_aPartialControls.
                    nHeight = 0;
                    m_bPartial = true;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = -1;
                    m_bPartialFinished = false;
                    m_bPartialBegan = true;
                    viewer.m_aPartialControls.Add(this);
                }
            }

            // With top 10, a remaining height of 60 and begin 40, this returns 110, the full
            // bottom edge; for a box deferred whole it returns just m_nTop.
            return m_nTop + nHeight + m_nPartialBegin;
        }

        /// <summary>
        /// Writes the box as one div. All style and attribute calls are queued on the writer and
        /// attached to the div at RenderBeginTag, so they must stay before that call.
        /// </summary>
        public override void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
        {
            if(m_bVisible == false)
            {
                return;
            }

            // A partial box with no slice on this page (for example end -1 after being deferred)
            // draws nothing.
            if(m_bPartial == true && m_nPartialEnd <= m_nPartialBegin)
            {
                return;
            }

            Rectangle rcPaint;

            if(m_bPartial == true)
            {
                if(m_bPartialFinished == true)
                {
                    // A finished continuation draws from its begin offset down to the bottom of
                    // the bounds; an unfinished slice draws only begin to end.
                    rcPaint = new Rectangle(rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, rcBounds.Height - m_nPartialBegin);
                }else{
                    rcPaint = new Rectangle(rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, m_nPartialEnd - m_nPartialBegin);
                }
            }else{
                rcPaint = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
            }

            // Grows the paint rectangle by one pixel at the top and at the bottom: bounds with top
            // 100 and height 20 become top 99 and height 22.
            rcPaint.Inflate(0, 1);

            // Left alignment writes no text-align and relies on the browser's default.
            switch(m_nAlignment)
            {
                case rmCaptionHorizontalAlignment.rmHAlignRight:
                    writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "right");
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignCenter:
                    writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignLeft:
                default:
                    break;
            }
            switch(m_nVerticalAlignment)
            {
                case rmCaptionVerticalAlignment.rmVAlignTop:
                    writer.AddStyleAttribute(HtmlTextWriterStyle.VerticalAlign, "top");
                    break;
                case rmCaptionVerticalAlignment.rmVAlignBottom:
                    writer.AddStyleAttribute(HtmlTextWriterStyle.VerticalAlign, "bottom");
                    break;
                case rmCaptionVerticalAlignment.rmVAlignCenter:
                    writer.AddStyleAttribute(HtmlTextWriterStyle.VerticalAlign, "middle");
                    break;
                default:
                    writer.AddStyleAttribute(HtmlTextWriterStyle.VerticalAlign, "middle");
                    break;
            }

            string strAttr;

            // A transparent box writes no background color, so whatever lies beneath shows
            // through.
            if(m_bTransparent == false)
            {
                strAttr = Common.ColorToJavascript(m_crBackColor);
                writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, strAttr);
            }

            // Border color and width are written for any style other than none; a style not
            // matched below gets no border-style value.
            if(m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
            {
                strAttr = Common.ColorToJavascript(m_crBorderColor);
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderColor, strAttr);
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, m_nBorderWidth.ToString() + "px");
                switch(m_nBorderStyle)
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
                    default:
                        break;
                }
            }

            strAttr = Common.ColorToJavascript(m_crForeColor);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, strAttr);
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, m_Font.Name);
            // The size is written with the invariant culture so fractional sizes read as 10.5pt
            // rather than with a locale's decimal comma. Underline and strikeout are not written.
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, m_Font.Size.ToString(System.Globalization.CultureInfo.InvariantCulture)+ "pt");
            if(m_Font.Bold == true)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "bold");
            }
            if(m_Font.Italic == true)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontStyle, "italic");
            }

            // Boxes without wrap get the rmwvcss1 class; wrapped boxes get no class.
            if(m_bWrap == false)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmwvcss1");
            }

            // Position and size are the paint rectangle inset by the margins: with the rectangle
            // above and margins of 3 the div sits at top 102 with height 16. They are written both
            // as HTML attributes and as CSS styles.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Left, (rcPaint.Left + m_nLeftMargin).ToString() + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Top, (rcPaint.Top + m_nTopMargin).ToString() + "px");
            writer.AddAttribute(HtmlTextWriterAttribute.Width, (rcPaint.Width - m_nLeftMargin - m_nRightMargin).ToString() + "px");
            writer.AddAttribute(HtmlTextWriterAttribute.Height, (rcPaint.Height - m_nTopMargin - m_nBottomMargin).ToString() + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, (rcPaint.Width - m_nLeftMargin - m_nRightMargin).ToString() + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, (rcPaint.Height - m_nTopMargin - m_nBottomMargin).ToString() + "px");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // Encoding comes first so that the ampersand of &nbsp; is not escaped; turning every
            // space into &nbsp; keeps runs of spaces visible in the output.
            writer.Write(System.Web.HttpUtility.HtmlEncode(Text).Replace(" ", "&nbsp;"));
            writer.RenderEndTag();
        }

        /// <summary>
        /// Draws the box with GDI+ at the given scale, clipped to both the section region and this
        /// box's slice. It fills the background, draws the border and then the text, updating
        /// m_nTextWidth and m_nTextHeight from the scaled measurement.
        /// </summary>
        public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
        {
            if(m_bVisible == false)
            {
                return;
            }

            // Skips boxes that have no slice on this page, the same rule Paint uses.
            if(m_bPartial == true && m_nPartialEnd <= m_nPartialBegin)
            {
                return;
            }

            short nSavedMarginBottom = m_nBottomMargin;
            short nSavedMarginTop = m_nTopMargin;

            Region region;
            // Clipping regions
            if(m_bPartial == true)
            {
                if(m_bPartialFinished == true)
                {
                    // Partial offsets are in unscaled units, so they are multiplied by nScaleY: a
                    // begin of 40 at scale 2 starts the clip 80 below the top of the bounds.
                    RectangleF rcPaint = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, rcBounds.Height - (float)(m_nPartialBegin * nScaleY));
                    region = new Region(rcPaint);
                }else{
                    RectangleF rcPaint = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
                    region = new Region(rcPaint);
                }
            }else{
                Rectangle rcPaint = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
                // Whole boxes get one pixel of room on every side, so the border drawn on the edge
                // of rcBounds, whose right and bottom lines fall just outside the rectangle, is
                // not clipped.
                rcPaint.Inflate(1, 1);
                region = new Region(rcPaint);
            }

            // Replace sets the clip to the section, and Intersect then narrows it to this box, so
            // drawing stays inside both.
            g.SetClip(rgnSection, System.Drawing.Drawing2D.CombineMode.Replace);
            g.SetClip(region, System.Drawing.Drawing2D.CombineMode.Intersect);

            // Drawings
            StringFormat sfXFormat = new StringFormat();

            switch(m_nAlignment)
            {
                case rmCaptionHorizontalAlignment.rmHAlignLeft:
                    sfXFormat.Alignment = StringAlignment.Near;
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignRight:
                    sfXFormat.Alignment = StringAlignment.Far;
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignCenter:
                    sfXFormat.Alignment = StringAlignment.Center;
                    break;
                default:
                    sfXFormat.Alignment = StringAlignment.Near;
                    break;
            }
            
            switch(m_nVerticalAlignment)
            {
                case rmCaptionVerticalAlignment.rmVAlignTop:
                    sfXFormat.LineAlignment = StringAlignment.Near;
                    break;
                case rmCaptionVerticalAlignment.rmVAlignBottom:
                    sfXFormat.LineAlignment = StringAlignment.Far;
                    break;
                case rmCaptionVerticalAlignment.rmVAlignCenter:
                    sfXFormat.LineAlignment = StringAlignment.Center;
                    break;
                default:
                    sfXFormat.LineAlignment = StringAlignment.Center;
                    break;
            }

            // The text rectangle is the bounds inset by the scaled margins; with margins of 3 and
            // scale 2 it starts 6 in and is 12 narrower.
            Rectangle rcText = new Rectangle(rcBounds.Left + (int)(m_nLeftMargin * nScaleX),
                                       rcBounds.Top + (int)(m_nTopMargin * nScaleY),
                                       rcBounds.Width - (int)(nScaleX * (m_nRightMargin + m_nLeftMargin)),
                                       rcBounds.Height - (int)(nScaleY * (m_nBottomMargin + m_nTopMargin)));
            Brush brush;
            // Draw back color
            if(m_bTransparent == false)
            {
                // The background covers all of rcBounds, margins included.
                brush = new SolidBrush(m_crBackColor);
                g.FillRectangle(brush, rcBounds);
                brush.Dispose();
                brush = null;
            }

            // Pens.Transparent is a shared system pen; DrawRectangle below always runs, and only a
            // pen created here is disposed, since disposing a system pen throws.
            Pen pen = Pens.Transparent;

            // Draw border
            if(m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
            {
                switch(m_nBorderStyle)
                {
                    case rmBorderStyle.rmBorderStyleSolid:
                        // The border width is scaled by nScaleY for all four sides, including the
                        // vertical ones.
                        pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
                        break;
                    case rmBorderStyle.rmBorderStyleDot:
                        pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
                        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                        break;
                    case rmBorderStyle.rmBorderStyleDash:
                        pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * nScaleY));
                        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        break;
                }
            }
            // Draws the border on rcBounds itself rather than on the text rectangle.
            g.DrawRectangle(pen, rcBounds);
            if(pen != Pens.Transparent)
            {
                pen.Dispose();
                pen = null;
            }

            // Draw foreground text
            brush = new SolidBrush(m_crForeColor);
            // The font size is scaled by nScaleY, so 10pt at scale 0.5 draws at 5pt.
            Font font = new Font(m_Font.FontFamily, (float)(m_Font.Size * nScaleY), m_Font.Style);

            RectangleF rcPaintText = new RectangleF(rcText.Left, rcText.Top, rcText.Width, rcText.Height);

            if(m_bWrap == true || m_bMultiline == true)
            {
                // Calculate measurement
                SizeF szLayout = new SizeF(rcText.Width, rcText.Height);
                SizeF szText = g.MeasureString(m_strText, font, szLayout);
                m_nTextWidth = (int)szText.Width;
                m_nTextHeight = (int)szText.Height;

                // Paint the text
                Region region1 = new Region(rcText);
                // Wrapped or multiline text is clipped to the text rectangle as well, so lines
                // that overflow the margins are cut off.
                g.SetClip(region1, System.Drawing.Drawing2D.CombineMode.Intersect);
                g.DrawString(m_strText, font, brush, rcPaintText, sfXFormat);
                // Clears the whole clip, including the section and box clip set earlier, before
                // the brush and font are released.
                g.ResetClip();
                region1.Dispose();
                region1 = null;
            }else{
                // Calculate measurement
                SizeF szLayout = new SizeF(rcText.Width, rcText.Height);
                SizeF szText = g.MeasureString(m_strText, font, szLayout);
                m_nTextWidth = (int)szText.Width;
                m_nTextHeight = (int)szText.Height;

                // Paint the text
                sfXFormat.FormatFlags = StringFormatFlags.NoWrap;
                // Single-line text is drawn with NoWrap, so overflow continues sideways and is
                // limited only by the box and section clip.
                g.DrawString(m_strText, font, brush, rcPaintText, sfXFormat);
            }

            font.Dispose();
            font = null;
            brush.Dispose();

            // Leaves the Graphics with no clip at all, not the clip it had on entry.
            g.ResetClip();
            region.Dispose();
            region = null;
            sfXFormat.Dispose();
            sfXFormat = null;

            // Puts the top and bottom margins back to the values saved on entry.
            m_nBottomMargin = nSavedMarginBottom;
            m_nTopMargin = nSavedMarginTop;
        }
    }
}
