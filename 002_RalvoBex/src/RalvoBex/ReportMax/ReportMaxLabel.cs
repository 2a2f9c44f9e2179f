/*
 * Represents a static text box in a report. It reads its settings from a script of quoted
 * key="value" pairs, fits itself against the page height a viewer has left, and draws itself
 * either as an absolutely positioned HTML div or onto a GDI+ Graphics for printing. SetInfoScript
 * splits the script into pairs, and ProcessKeyValueScript routes each pair through the property
 * setters, so their conversions, clamps and range checks apply and pairs take effect in script
 * order. FormatControl sets the partial-page state (m_bPartial, m_nPartialBegin, m_nPartialEnd,
 * m_bPartialFinished) that Paint and Print then read to show only the slice of a label split
 * across pages.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Data;
using System.Web;
using System.Text;
using System.Drawing.Drawing2D;
using System.Web.UI;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// A report control that shows fixed text. Position and size live in inherited physical-unit
    /// fields and are exposed here as doubles, while colours, font, margins and flags are kept in
    /// the fields below.
    /// </summary>
    public class ReportMaxLabel : ReportMaxControl
    {
        public ReportMaxLabel()
        {
        }

        /// <summary>
        /// Caption drawn by Paint and Print; it starts empty rather than null, so the Replace and
        /// MeasureString calls have a string to work on.
        /// </summary>
        internal string m_strText = "";
        internal string m_strDataField = "";
        internal string m_strName = "";

        internal rmCaptionHorizontalAlignment m_nAlignment;
        internal rmCaptionVerticalAlignment m_nVerticalAlignment = rmCaptionVerticalAlignment.rmVAlignCenter;
        internal Color m_crBackColor = Color.White;
        internal Color m_crBorderColor = Color.LightGray;
        internal Color m_crForeColor = Color.Black;
        internal Font m_font;
        internal rmBorderStyle m_nBorderStyle;
        /// <summary>
        /// Inner padding in physical units, 3 on each side by default. FormatControl, Paint and
        /// Print all subtract these from the outer rectangle before placing text.
        /// </summary>
        internal short m_nLeftMargin = 3;
        internal short m_nTopMargin = 3;
        internal short m_nRightMargin = 3;
        internal short m_nBottomMargin = 3;
        internal bool m_bWrap;
        internal bool m_bTransparent;
        /// <summary>
        /// Starts as true, so a label is exportable unless a script sets AllowExport="0".
        /// </summary>
        internal bool m_bAllowExport = true;
        internal string m_strBuddy = "";
        internal rmVerticalCaption m_nVerticalCaption;
        /// <summary>
        /// Measured text size, rewritten by FormatControl (screen units) and again by Print (in the
        /// scaled print units), so the value reflects whichever of the two ran last.
        /// </summary>
        internal int m_nTextHeight;
        internal int m_nTextWidth;

        #region Properties

        /// <summary>
        /// Name is backed by its own field here rather than anything inherited;
        /// ProcessKeyValueScript writes m_strName directly.
        /// </summary>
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
        /// The getter may return null until a font has been set. SetInfoScript sets it from a Font
        /// key, and Paint and Print read m_font without a null check.
        /// </summary>
        public Font Font
        {
            get
            {
                return m_font;
            }
            set
            {
                // The label stores whatever the shared font registry in Common returns for this
                // font, not the argument itself. If the registry has no entry yet, the font is
                // first added and then looked up again.
                Font font = Common.ReportMaxGetFontResource( value );
                if (font !=  null)
                {
                    m_font = font;
                }
                else
                {
                    Common.ReportMaxAddFontResource( value );
                    m_font = Common.ReportMaxGetFontResource( value );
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
        /// Left, Top, Width and Height expose physical-unit fields as logical doubles. Each access
        /// opens a Graphics on the screen (handle zero) only to supply the device resolution for
        /// the inherited conversion, and disposes it at once.
        /// </summary>
        public double Left
        {
            get
            {
                Graphics hDC = Graphics.FromHwnd( System.IntPtr.Zero );
                double nPos = PhysicalToLogicalPoint( hDC, m_nLeft );
                hDC.Dispose();
                return nPos;
            }
            set
            {
                Graphics hDC = Graphics.FromHwnd( System.IntPtr.Zero );
                m_nLeft = LogicalToPhysicalPoint( hDC, value);
                hDC.Dispose();
            }
        }

        public double Top
        {
            get
            {
                Graphics hDC = Graphics.FromHwnd( System.IntPtr.Zero );
                double nPos = PhysicalToLogicalPoint( hDC, m_nTop);
                hDC.Dispose();
                return nPos;
            }
            set
            {
                Graphics hDC = Graphics.FromHwnd( System.IntPtr.Zero );
                m_nTop = LogicalToPhysicalPoint( hDC, value);
                hDC.Dispose();
            }
        }

        public double Width
        {
            get
            {
                Graphics hDC = Graphics.FromHwnd( System.IntPtr.Zero );
                double nSize = PhysicalToLogicalPoint( hDC, m_nWidth);
                hDC.Dispose();
                return nSize;
            }
            set
            {
                Graphics hDC = Graphics.FromHwnd( System.IntPtr.Zero );
                m_nWidth = LogicalToPhysicalPoint( hDC, value);
                hDC.Dispose();
            }
        }

        public double Height
        {
            get
            {
                Graphics hDC = Graphics.FromHwnd( System.IntPtr.Zero );
                double nSize = PhysicalToLogicalPoint( hDC, m_nHeight);
                hDC.Dispose();
                return nSize;
            }
            // Setting Height also records m_nOriginalHeight. FormatControl resets m_nHeight from
            // that value on every pass, so a label shortened by a page split gets its full height
            // back.
            set
            {
                Graphics hDC = Graphics.FromHwnd( System.IntPtr.Zero );
                m_nHeight = LogicalToPhysicalPoint( hDC, value);
                m_nOriginalHeight = m_nHeight;
                hDC.Dispose();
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
                // Values above MAX_BORDER_WIDTH are clamped to it rather than rejected. Smaller
                // values, including zero, are stored as given.
                if ( value > MAX_BORDER_WIDTH )
                {
                    m_nBorderWidth = MAX_BORDER_WIDTH;
                }
                else
                {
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
                // The margin setters silently ignore a value that would make the opposite margins
                // exceed the control's current size. For example, with width 100 and right margin
                // 3, a left margin of 98 (sum 101) is dropped and 97 is kept. Because the check
                // uses the current m_nWidth/m_nHeight, Width and Height must be set before the
                // margins in a script.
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
            set
            {
                if (( value + m_nBottomMargin) <= m_nHeight)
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
            set
            {
                if ((value + m_nTopMargin) <= m_nHeight)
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
        #endregion

        /// <summary>
        /// Splits a control script into key="value" pairs and hands each one to
        /// ProcessKeyValueScript. Scanning starts at index 7, so the first seven characters are
        /// never read. Leading spaces before a pair are skipped, the first double quote switches to
        /// the value part, and the next double quote closes the pair. For example, ` Text="Hi
        /// there" Left="1.5"` yields `Text="Hi there"` and then `Left="1.5"`.
        /// </summary>
        public override void SetInfoScript( string strScript )
		{
            int nLength = strScript.Length;

            StringBuilder sb = new StringBuilder();

            bool bIsKeyPart = true;
            int nCharCount = 0;

            for (int i = 7; i < nLength; i++)
            {
                // Closing quote: the completed pair, quotes included, is processed, and the buffer
                // and counters are reset for the next pair. A value can therefore never contain a
                // double quote.
                if ( bIsKeyPart == false && strScript[i] == '\"' )
                {
                    sb.Append( strScript[i] );
                    ProcessKeyValueScript( sb.ToString() );
                    sb = null;
                    sb = new StringBuilder();
                    bIsKeyPart = true;
                    nCharCount = 0;
                }
                else if (  bIsKeyPart == true && strScript[i] == '\"' )
                {
                    sb.Append( strScript[i] );
                    bIsKeyPart = false;
                    nCharCount++;
                }
                else if ( !( nCharCount == 0 && strScript[i] == ' ') )
                {
                    sb.Append( strScript[i] );
                    nCharCount++;
                }
            }
            sb = null;
		}

        /// <summary>
        /// Applies a single key="value" pair. It collects the key up to '=', skips the opening
        /// quote, collects the value up to the closing quote, and then dispatches on the key. Most
        /// keys go through the public setters, so Width/Height are unit-converted, BorderWidth is
        /// clamped and margins are range-checked. Unknown keys are passed over without any effect.
        /// </summary>
        private void ProcessKeyValueScript( string strKeyValue )
        {
            int nLength = strKeyValue.Length;

            StringBuilder sb = new StringBuilder();

            int nCharCount = 0;
            bool bKey = true;

            string strKey = "";

            for (int i = 0; i < nLength; i++)
            {
                if ( bKey == true && strKeyValue[i] == '=' )
                {
                    strKey = sb.ToString();
                    bKey = false;
                    // Skips the opening quote so it does not become the first character of the
                    // value.
                    if ( strKeyValue[i+1] == '\"')
                    {
                        i++ ;
                    }
                    nCharCount = 0;
                    sb = null;
                    sb = new StringBuilder();
                }
                else if ( bKey == false && strKeyValue[i] == '\"' )
                {
                    // A Section key is matched and consumed, but nothing on the label is set from
                    // it.
                    if ( strKey == "Section" )
                    {
                    }
                    else if ( strKey == "Name" )
                    {
                        m_strName = sb.ToString();
                    }
                    else if ( strKey == "DataField" )
                    {
                        DataField = sb.ToString();
                    }
                    else if ( strKey == "Buddy" )
                    {
                        Buddy = sb.ToString();
                    }
                    else if ( strKey == "Text" )
                    {
                        Text = sb.ToString();
                    }
                    else if ( strKey == "Alignment" )
                    {
                        // Enum-valued keys carry their underlying integer, e.g. Alignment="2" is
                        // cast directly to rmCaptionHorizontalAlignment. A non-numeric value makes
                        // Convert.ToInt32 throw.
                        Alignment = (rmCaptionHorizontalAlignment)Convert.ToInt32( sb.ToString() );
                    }
                    else if ( strKey == "VerticalAlignment" )
                    {
                        VerticalAlignment = (rmCaptionVerticalAlignment)Convert.ToInt32( sb.ToString() );
                    }
                    else if ( strKey == "VerticalCaption" )
                    {
                        VerticalCaption = (rmVerticalCaption)Convert.ToInt32( sb.ToString() );
                    }
                    else if ( strKey == "BackColor" )
                    {
                        // Colours are three space-separated decimal components in red, green, blue
                        // order. For example, "255 0 0" gives opaque red through Color.FromArgb.
                        char [] sSeparator = new char[1];
                        sSeparator[0] = ' ';

                        string [] bcRGB = sb.ToString().Split( sSeparator );

                        int nR = 0;
                        int nG = 0;
                        int nB = 0;

                        nR = Convert.ToInt32( bcRGB[0] );
                        nG = Convert.ToInt32( bcRGB[1] );
                        nB = Convert.ToInt32( bcRGB[2] );

                        BackColor = Color.FromArgb( nR, nG, nB );

                        bcRGB = null;
                    }
                    else if ( strKey == "ForeColor" )
                    {
                        char [] sSeparator = new char[1];
                        sSeparator[0] = ' ';

                        string [] fcRGB = sb.ToString().Split( sSeparator );

                        int nR = 0;
                        int nG = 0;
                        int nB = 0;

                        nR = Convert.ToInt32( fcRGB[0] );
                        nG = Convert.ToInt32( fcRGB[1] );
                        nB = Convert.ToInt32( fcRGB[2] );

                        ForeColor = Color.FromArgb( nR, nG, nB );

                        fcRGB = null;
                    }
                    else if ( strKey == "BorderColor" )
                    {
                        char [] sSeparator = new char[1];
                        sSeparator[0] = ' ';

                        string [] bcRGB = sb.ToString().Split( sSeparator);

                        int nR = 0;
                        int nG = 0;
                        int nB = 0;

                        nR = Convert.ToInt32( bcRGB[0] );
                        nG = Convert.ToInt32( bcRGB[1] );
                        nB = Convert.ToInt32( bcRGB[2] );

                        BorderColor = Color.FromArgb( nR, nG, nB );

                        bcRGB = null;
                    }
                    else if ( strKey == "Left" )
                    {
                        // Coordinates are parsed with the invariant culture, so "1.5" reads the
                        // same on any machine locale. The setter then converts the value to
                        // physical units.
                        Left = Convert.ToDouble( sb.ToString(), System.Globalization.CultureInfo.InvariantCulture );
                    }
                    else if ( strKey == "Top" )
                    {
                        Top = Convert.ToDouble( sb.ToString(), System.Globalization.CultureInfo.InvariantCulture );
                    }
                    else if ( strKey == "Width" )
                    {
                        Width = Convert.ToDouble( sb.ToString(), System.Globalization.CultureInfo.InvariantCulture );
                    }
                    else if ( strKey == "Height" )
                    {
                        Height = Convert.ToDouble( sb.ToString(), System.Globalization.CultureInfo.InvariantCulture );
                    }
                    else if ( strKey == "BorderWidth" )
                    {
                        BorderWidth = Convert.ToInt16( sb.ToString() );
                    }
                    else if ( strKey == "BorderStyle" )
                    {
                        BorderStyle = (rmBorderStyle) Convert.ToInt32( sb.ToString() );
                    }
                    else if ( strKey == "LeftMargin" )
                    {
                        LeftMargin = Convert.ToInt16( sb.ToString() );
                    }
                    else if ( strKey == "TopMargin" )
                    {
                        TopMargin = Convert.ToInt16( sb.ToString() );
                    }
                    else if ( strKey == "RightMargin" )
                    {
                        RightMargin = Convert.ToInt16( sb.ToString() );
                    }
                    else if ( strKey == "BottomMargin" )
                    {
                        BottomMargin = Convert.ToInt16( sb.ToString() );
                    }
                    else if ( strKey == "Font" )
                    {
                        // The font value holds eight space-separated integers followed by the
                        // family name in parentheses. Only entries 1–4 (bold, italic, underline,
                        // strikeout flags) and entry 7 (size) are used to build the font.
                        char [] sSeparator = new char[1];
                        sSeparator[0] = ' ';

                        string [] fontDesc = sb.ToString().Split(sSeparator);

                        int nPoints = Convert.ToInt32( fontDesc[0] );
                        int bBold = Convert.ToInt32( fontDesc[1] );
                        int bItalic = Convert.ToInt32( fontDesc[ 2 ] );
                        int bUnderline = Convert.ToInt32( fontDesc[3] );
                        int bStrikeout = Convert.ToInt32( fontDesc[ 4 ] );
                        int bCharSet = Convert.ToInt32( fontDesc[ 5 ] );
                        int bWidth = Convert.ToInt32( fontDesc[ 6 ] );
                        int nSize = Convert.ToInt32( fontDesc[ 7 ] );

                        // The family is the text between the first '(' and the first ')', so it
                        // may contain spaces. For example, "(Times New Roman)" gives "Times New
                        // Roman".
                        string strFamily = sb.ToString().Substring( sb.ToString().IndexOf("(")+1, sb.ToString().IndexOf(")")-sb.ToString().IndexOf("(")-1);

                        fontDesc = null;

                        System.Drawing.FontStyle fs = System.Drawing.FontStyle.Regular;

                        if ( bBold != 0 )
                        {
                            fs = fs | System.Drawing.FontStyle.Bold;
                        }
                        if ( bItalic != 0 )
                        {
                            fs = fs | System.Drawing.FontStyle.Italic;
                        }
                        if ( bUnderline != 0 )
                        {
                            fs = fs | System.Drawing.FontStyle.Underline;
                        }
                        if ( bStrikeout != 0 )
                        {
                            fs = fs | System.Drawing.FontStyle.Strikeout;
                        }

                        // The size field is in ten-thousandths of a point. For example, 100000 /
                        // 10000f gives a 10 pt font.
                        Font newFont = new Font( strFamily,  nSize / 10000f, fs, GraphicsUnit.Point);
                        Font = newFont;
                        // The temporary font is disposed right after assignment. The label keeps
                        // the object the Font setter got back from the Common registry.
                        newFont.Dispose();
                        newFont = null;
                    }
                    else if ( strKey == "Visible" )
                    {
                        // Boolean keys treat any non-zero 16-bit integer as true and "0" as false.
                        Visible = Convert.ToInt16( sb.ToString() ) == 0 ? false : true;
                    }
                    else if ( strKey == "Wrap" )
                    {
                        Wrap = Convert.ToInt16( sb.ToString() ) == 0 ? false : true;
                    }
                    else if ( strKey == "Transparent" )
                    {
                        Transparent = Convert.ToInt16( sb.ToString() ) == 0 ? false : true;
                    }
                    else if ( strKey == "AllowExport" )
                    {
                        AllowExport = Convert.ToInt16( sb.ToString() ) == 0 ? false : true;
                    }
                }
                else
                {
                    sb.Append( strKeyValue[i] );
                    nCharCount++;
                }
            }
            sb = null;
        }

        /// <summary>
        /// Copies the label-specific settings onto a copy already filled by the base Clone and cast
        /// to ReportMaxLabel. The margins go through the setters, so each is kept only if it fits
        /// the copy's current width or height. The font is shared by reference rather than
        /// duplicated.
        /// </summary>
        public override void Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            base.Clone (ref copy , bCopyData);
            ReportMaxLabel copyLabel = (ReportMaxLabel) copy;

            copyLabel.Text = this.Text;
            copyLabel.Name = this.Name;
            copyLabel.Buddy = this.Buddy;
			copyLabel.Alignment = this.Alignment;
			copyLabel.VerticalAlignment = this.VerticalAlignment;
			copyLabel.BackColor = this.BackColor;
			copyLabel.BorderColor = this.BorderColor;
			copyLabel.ForeColor = this.ForeColor;
			copyLabel.BorderStyle = this.BorderStyle;
			copyLabel.LeftMargin = this.LeftMargin;
			copyLabel.TopMargin = this.TopMargin;
			copyLabel.RightMargin = this.RightMargin;
			copyLabel.BottomMargin = this.BottomMargin;
			copyLabel.Wrap = this.Wrap;
            copyLabel.Visible = this.Visible;
			copyLabel.Transparent = this.Transparent;
			copyLabel.AllowExport = this.AllowExport;
			copyLabel.DataField = this.DataField;
			// Assigned to the field directly, bypassing the Font setter and its registry lookup,
			// so both labels hold the same Font object.
			copyLabel.m_font = m_font;
			copyLabel.VerticalCaption = VerticalCaption;
        }

		public override void SetData( ReportMaxWebViewer viewer, DataRow row )
		{
		}


        /// <summary>
        /// Fits the label against the space left on the page and returns the y position where it
        /// ends. It sets the partial-page state that Paint and Print read, and queues the label on
        /// viewer.m_aPartialControls when part of it must move to a following page. PageOut is
        /// always the incoming page.
        /// </summary>
        public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut )
        {
            PageOut = PageIn;

            if ( m_bVisible == false )
                return 0;

            // Text area is the outer box minus the margins, using the unshortened
            // m_nOriginalHeight. For example, a 100×40 box with all margins 3 gives a 94×34 area.
            Rectangle rcBound = new Rectangle( m_nLeft + m_nLeftMargin, m_nTop + m_nTopMargin , m_nWidth - m_nRightMargin - m_nLeftMargin , m_nOriginalHeight - m_nBottomMargin - m_nTopMargin );

            Graphics gfx = Graphics.FromHwnd(System.IntPtr.Zero);
            SizeF size = gfx.MeasureString("A", m_font);

            SizeF theSize;
            SizeF size2;

            // When wrapping, the text is measured within the width and height of the text area.
            // Otherwise it is measured as a single unconstrained line.
            if (m_bWrap)
            {
                theSize = new SizeF(rcBound.Width, rcBound.Height);
                size2 = gfx.MeasureString( m_strText, m_font, theSize);
                m_nTextHeight = (int)size2.Height;
                m_nTextWidth = (int)size2.Width;
            }
            else
            {
                size2 = gfx.MeasureString( m_strText, m_font);
                m_nTextWidth = (int)size2.Width;
                m_nTextHeight = (int)size2.Height;
            }

            gfx.Dispose();

            gfx = null;

            int ht = m_nOriginalHeight;
            m_nHeight = ht;
            // Continuing a label already split across pages: the part still to show runs from
            // m_nPartialBegin to the full height. For example, with height 120, begin 50, top 100
            // and 200 available, 70 remains and 100 can be used. The remainder fits, so end
            // becomes 120 and the method returns 100+70+50 = 220.
            if ( m_bPartial == true )
            {
                m_bPartialBegan = false;
                int nPartialLeftHeight = ht - m_nPartialBegin;
                int nHeigthTobeUsed = viewer.m_nAvailHeight - m_nTop;

                if (nHeigthTobeUsed >= nPartialLeftHeight )
                {
                    ht = nPartialLeftHeight;
                    m_nPartialEnd = m_nPartialBegin + nPartialLeftHeight;
                    m_bPartialFinished = true;
                    // The flag stays true when this piece starts partway down, so Paint and Print
                    // still offset and clip to the last slice.
                    m_bPartial = m_nPartialBegin > 0;
                }
                else
                {
                    // not enough space, send this control to next page after showing nHeigthTobeUsed
                    ht = nHeigthTobeUsed;
                    m_bPartial = true;
                    m_nPartialEnd = m_nPartialBegin + ht;
                    m_bPartialFinished = false;
                    viewer.m_aPartialControls.Add( this );
                }
            }
            else
            {
                int nHeightNeeded = ht;
                int nHeightToBeUsed = viewer.m_nAvailHeight - m_nTop;

                if (nHeightToBeUsed >= nHeightNeeded )
                {
                    // can handle in one shot
                    ht = nHeightNeeded;
                    m_bPartial = false;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = 0;
                    m_bPartialFinished = true;
                    m_bPartialBegan = false;
                }
                else
                {
                    // cant handle in one shot.
                    ht = 0;
                    m_bPartial = true;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = -1;
                    m_bPartialFinished = false;
                    m_bPartialBegan = true;
                    viewer.m_aPartialControls.Add( this );
                }
            }
            // Bottom edge used on this page: top, plus the height placed, plus any offset already
            // shown on earlier pages.
            return m_nTop + ht + m_nPartialBegin;
        }

        /// <summary>
        /// Writes the label as one div whose inline styles carry alignment, colours, border, font,
        /// position and size. Every style and attribute is added before RenderBeginTag, because
        /// HtmlTextWriter applies the pending ones to the next tag it opens.
        /// </summary>
        public override void Paint( ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds )
        {
            if ( m_bVisible == false )
                return;

            // A partial label with an empty or negative slice (such as the end of -1 set by
            // FormatControl) draws nothing on this page.
            if (m_bPartial == true && m_nPartialEnd <= m_nPartialBegin)
            {
                return;
            }

            Rectangle rcPaint;
            if ( m_bPartial )
            {
                if ( m_bPartialFinished == true )
                {
                    // A finished slice starts m_nPartialBegin below the bounds' top and keeps the
                    // rest of the height. An unfinished slice is exactly m_nPartialEnd −
                    // m_nPartialBegin tall.
                    rcPaint= new Rectangle( rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, rcBounds.Height - m_nPartialBegin ); 
                }
                else
                {
                    rcPaint= new Rectangle( rcBounds.Left, rcBounds.Top + m_nPartialBegin, rcBounds.Width, m_nPartialEnd - m_nPartialBegin ); 
                }
            }
            else
            {
                rcPaint = new Rectangle( rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height); 
            }

            // Grows the rectangle by one pixel at the top and bottom, adding 2 to its height.
            rcPaint.Inflate( 0, 1 );

            // Left alignment adds no text-align style and relies on the default.
            if ( m_nAlignment == rmCaptionHorizontalAlignment.rmHAlignRight )
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "right");
            }
            else if ( m_nAlignment == rmCaptionHorizontalAlignment.rmHAlignCenter )
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
            }

            switch (m_nVerticalAlignment)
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

            String sColor;
            // A transparent label emits no background colour, so whatever lies behind it shows
            // through.
            if ( m_bTransparent == false)
            {
                sColor = Common.ColorToJavascript( m_crBackColor );
                writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, sColor);
            }

            // Border colour, width and style are emitted only when a border style is set. Width is
            // the raw m_nBorderWidth in pixels.
            if ( m_nBorderStyle != rmBorderStyle.rmBorderStyleNone )
            {
                sColor = Common.ColorToJavascript( m_crBorderColor );
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderColor, sColor );
                writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, m_nBorderWidth.ToString()+"px" );

                if ( m_nBorderStyle == rmBorderStyle.rmBorderStyleSolid )
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "solid" );
                }
                else if ( m_nBorderStyle == rmBorderStyle.rmBorderStyleDot )
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "dotted" );
                }
                else if ( m_nBorderStyle == rmBorderStyle.rmBorderStyleDash )
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "dashed" );
                }
            }
            sColor = Common.ColorToJavascript( m_crForeColor );
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, sColor);

            writer.AddStyleAttribute(HtmlTextWriterStyle.FontFamily, m_font.Name);
            // Font size is formatted with the invariant culture, so a fractional size is written
            // as e.g. "10.5pt" with a dot.
            writer.AddStyleAttribute(HtmlTextWriterStyle.FontSize, m_font.Size.ToString(System.Globalization.CultureInfo.InvariantCulture) + "pt");
            if ( m_font.Bold )
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "bold" );
            }
            if ( m_font.Italic )
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.FontStyle, "italic" );
            }

            // Without wrapping, the div gets the CSS class rmwvcss1. That class is the only
            // difference the wrap setting makes in the markup.
            if ( m_bWrap == false )
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmwvcss1");
            }

            // Position and size are the paint rectangle moved inward by the margins. For example,
            // a paint width of 100 with 3 px margins on each side gives 94px. Size is written both
            // as width/height attributes and as styles.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Left, (rcPaint.Left + m_nLeftMargin).ToString()+"px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Top, (rcPaint.Top + m_nTopMargin).ToString()+"px");

            writer.AddAttribute(HtmlTextWriterAttribute.Width, (rcPaint.Width - m_nLeftMargin - m_nRightMargin).ToString()+"px");
            writer.AddAttribute(HtmlTextWriterAttribute.Height, (rcPaint.Height - m_nTopMargin - m_nBottomMargin).ToString()+"px");

            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, (rcPaint.Width - m_nLeftMargin - m_nRightMargin).ToString()+"px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, (rcPaint.Height - m_nTopMargin - m_nBottomMargin).ToString()+"px");

            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            // Spaces become &nbsp; so runs of spaces survive in HTML. This also stops the browser
            // from breaking lines at them.
            writer.Write( Text.Replace( " ", "&nbsp;") );
            writer.RenderEndTag();
        }

        /// <summary>
        /// Draws the label on a printer or preview Graphics. Margins, slice offsets, border width
        /// and font size are scaled by nScaleX/nScaleY, and drawing is clipped to the section
        /// region intersected with the label's own slice.
        /// </summary>
        public override void Print( System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection )
        {
            if ( m_bVisible == false )
                return;

            if (m_bPartial == true && m_nPartialEnd <= m_nPartialBegin)
            {
                return;
            }

            short nBottomMargin = m_nBottomMargin;
            short nTopMargin = m_nTopMargin;

            Region rgnLabel;

            if ( m_bPartial )
            {
                if ( m_bPartialFinished == true )
                {
                    // Slice offsets are in unscaled units, so they are multiplied by nScaleY. For
                    // example, begin 50 at scale 2 moves the clip top down by 100.
                    RectangleF rcF = new RectangleF( rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, rcBounds.Height - (float)(m_nPartialBegin * nScaleY) ); 
                    rgnLabel = new Region( rcF );
                }
                else
                {
                    RectangleF rcF = new RectangleF( rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY) ); 
                    rgnLabel = new Region( rcF );
                }
            }
            else
            {
                Rectangle rcNew = new Rectangle( rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
                // The whole-label clip is grown by one unit on every side, so an outline drawn on
                // rcBounds itself is not cut off.
                rcNew.Inflate( 1, 1 );
                rgnLabel = new Region( rcNew );
            }

            // Replacing first and then intersecting makes the clip the overlap of the section and
            // the label, discarding any clip the Graphics had before.
            g.SetClip( rgnSection, CombineMode.Replace);
            g.SetClip( rgnLabel, CombineMode.Intersect );

            StringFormat sf = new StringFormat();

            switch (m_nAlignment)
            {
                case rmCaptionHorizontalAlignment.rmHAlignLeft:
                    sf.Alignment = StringAlignment.Near;
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignRight:
                    sf.Alignment = StringAlignment.Far;
                    break;
                case rmCaptionHorizontalAlignment.rmHAlignCenter:
                    sf.Alignment = StringAlignment.Center;
                    break;
                default:
                    sf.Alignment = StringAlignment.Near;
                    break;
            }

            switch (m_nVerticalAlignment)
            {
                case rmCaptionVerticalAlignment.rmVAlignTop:
                    sf.LineAlignment = StringAlignment.Near;
                    break;
                case rmCaptionVerticalAlignment.rmVAlignBottom:
                    sf.LineAlignment = StringAlignment.Far;
                    break;
                case rmCaptionVerticalAlignment.rmVAlignCenter:
                    sf.LineAlignment = StringAlignment.Center;
                    break;
                default:
                    sf.LineAlignment = StringAlignment.Center;
                    break;
            }

            // Text area is the bounds minus the scaled margins. For example, width 200 with left
            // and right margins of 3 at scaleX 2 gives 200 − 12 = 188.
            Rectangle rcInner = new Rectangle( rcBounds.Left + (int)(m_nLeftMargin * nScaleX), rcBounds.Top + (int)(m_nTopMargin * nScaleY),
                                                rcBounds.Width - (int)((m_nRightMargin + m_nLeftMargin) * nScaleX), rcBounds.Height - (int)((m_nBottomMargin + m_nTopMargin) * nScaleY) );

            if ( m_bTransparent == false )
            {
                Brush bkBrush = new SolidBrush(m_crBackColor);
                g.FillRectangle( bkBrush, rcBounds );
                bkBrush.Dispose();
                bkBrush = null;
            }

            // Starts as the shared transparent pen, so the DrawRectangle call below still runs
            // when there is no border. That shared system pen is not disposed afterwards; only a
            // pen created here is.
            Pen p = Pens.Transparent;
            if ( m_nBorderStyle != rmBorderStyle.rmBorderStyleNone )
            {
                if ( m_nBorderStyle == rmBorderStyle.rmBorderStyleSolid )
                {
                    // Pen width is the border width scaled by the vertical factor for every side.
                    p = new Pen( m_crBorderColor, (float)(m_nBorderWidth * nScaleY) );
                }
                else if ( m_nBorderStyle == rmBorderStyle.rmBorderStyleDot )
                {
                    p = new Pen( m_crBorderColor, (float)(m_nBorderWidth * nScaleY) );
                    p.DashStyle = DashStyle.Dot;
                }
                else if ( m_nBorderStyle == rmBorderStyle.rmBorderStyleDash )
                {
                    p = new Pen( m_crBorderColor, (float)(m_nBorderWidth * nScaleY) );
                    p.DashStyle = DashStyle.Dash;
                }
            }

            g.DrawRectangle( p, rcBounds  );

            if ( p != Pens.Transparent )
            {
                p.Dispose();
                p = null;
            }

            Brush fcBrush = new SolidBrush(m_crForeColor);
            // Font size is scaled by nScaleY only. For example, a 10 pt font at scale 1.5 is drawn
            // at 15 pt.
            Font newF = new Font(m_font.FontFamily, (float)(m_font.Size * nScaleY), m_font.Style, GraphicsUnit.Point );

            RectangleF rcLabel = new RectangleF(rcInner.Left, rcInner.Top, rcInner.Width, rcInner.Height );

            if ( m_bWrap == true )
            {
                SizeF theSize = new SizeF(rcInner.Width, rcInner.Height);

                SizeF size = g.MeasureString( Text, newF, theSize);
                m_nTextWidth = (int)size.Width;
                m_nTextHeight = (int)size.Height;

                // Wrapped text is clipped to the inner rectangle on top of the section/label clip.
                // ResetClip afterwards removes all clipping, but nothing else is drawn after it.
                Region rgn = new Region( rcInner);
                g.SetClip( rgn, CombineMode.Intersect );
                g.DrawString(Text, newF, fcBrush, rcLabel, sf);
                g.ResetClip();
                rgn.Dispose();
                rgn = null;
            }
            else
            {
                SizeF theSize = new SizeF(rcInner.Width, rcInner.Height);

                SizeF size = g.MeasureString( Text, newF, theSize);
                m_nTextWidth = (int)size.Width;
                m_nTextHeight = (int)size.Height;

                // Unwrapped text is laid out on one line. It is not clipped to the inner
                // rectangle, so long text can run into the margins up to the section/label clip.
                sf.FormatFlags = StringFormatFlags.NoWrap;

                g.DrawString(Text, newF, fcBrush, rcLabel, sf);
            }

            newF.Dispose();
            newF = null;
            fcBrush.Dispose();

            g.ResetClip();

            rgnLabel.Dispose();
            rgnLabel = null;

            sf.Dispose();
            sf = null;

            m_nBottomMargin = nBottomMargin;
            m_nTopMargin = nTopMargin;
        }
    }
}
