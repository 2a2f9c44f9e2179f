using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Data;
using System.Text;

namespace RalvoBex.ReportMax
{
    public class ReportMaxBarcode : ReportMaxControl
    {
        public ReportMaxBarcode()
        {
        }

        internal string m_strText = "";
        internal string m_strName = "";
        internal Font m_font = SystemFonts.DefaultFont;
        internal rmCaptionHorizontalAlignment m_nAlignment = rmCaptionHorizontalAlignment.rmHAlignCenter;
        internal Color m_crBackColor = Color.White;
        internal Color m_crBorderColor = Color.LightGray;
        internal Color m_crForeColor = Color.Black;
        internal rmBorderStyle m_nBorderStyle = rmBorderStyle.rmBorderStyleNone;
        internal short m_nLeftMargin = 3;
        internal short m_nTopMargin = 3;
        internal short m_nRightMargin = 3;
        internal short m_nBottomMargin = 3;
        internal string m_strDataField = "";
        internal string m_strBuddy = "";
        internal int m_nTextWidth;
        internal int m_nTextHeight;

        /// <summary>
        /// Sets or gets the name of the control.
        /// </summary>
        public override string Name
        {
            set
            {
                m_strName = value;
            }
            get
            {
                return m_strName;
            }
        }

        /// The value of this property represents the horizontal alignment of the
        /// Barcode symbol within the control.  This property can be one of the
        /// following <a href="html/reportmax_rmvaluesandconstants.htm#rmcaptionhorizontalalignment">ReportMax caption horizontal alignment constants</a>.
        public rmCaptionHorizontalAlignment Alignment
        {
            set
            {
                m_nAlignment = value;
            }
            get
            {
                return m_nAlignment;
            }
        }

        /// The value of this property determines the background color of the control.
        public Color BackColor
        {
            set
            {
                m_crBackColor = value;
            }
            get
            {
                return m_crBackColor;
            }
        }

        /// The value of this property identifies the field name in the DataSource
        /// of the Recordset object to bind with the ReportMaxBarcode control.
        public string DataField
        {
            set
            {
                m_strDataField = value;
            }
            get
            {
                return m_strDataField;
            }
        }

        /// This property specifies the font to be used when drawing the Barcode symbol
        /// in the control.
        public Font Font
        {
            set
            {
                if (value == null)
                {
                    m_font = null;
                }
                else
                {
                    if ((m_font = RalvoBex.ReportMax.Common.ReportMaxGetFontResource(value)) == null)
                    {
                        RalvoBex.ReportMax.Common.ReportMaxAddFontResource(value);
                        m_font = RalvoBex.ReportMax.Common.ReportMaxGetFontResource(value);
                    }
                }
            }
            get
            {
                return m_font;
            }
        }

        internal bool m_bTransparent = false;

        /// The value of this property determines the foreground color of the control.
        public Color ForeColor
        {
            set
            {
                m_crForeColor = value;
            }
            get
            {
                return m_crForeColor;
            }
        }

        /// The value of this property determines the horizontal physical location of
        /// the control.
        public double Left
        {
            set
            {
                Graphics g = Graphics.FromHwnd(System.IntPtr.Zero);
                m_nLeft = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
            get
            {
                Graphics g = Graphics.FromHwnd(System.IntPtr.Zero);
                double nValue = PhysicalToLogicalPoint(g, m_nLeft);
                g.Dispose();
                return nValue;
            }
        }

        /// The value of this property determines the vertical physical location of
        /// the control.
        public double Top
        {
            set
            {
                Graphics g = Graphics.FromHwnd(System.IntPtr.Zero);
                m_nTop = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
            get
            {
                Graphics g = Graphics.FromHwnd(System.IntPtr.Zero);
                double nValue = PhysicalToLogicalPoint(g, m_nTop);
                g.Dispose();
                return nValue;
            }
        }

        /// The value of this property determines the physical width of the control.
        public double Width
        {
            set
            {
                Graphics g = Graphics.FromHwnd(System.IntPtr.Zero);
                m_nWidth = LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
            get
            {
                Graphics g = Graphics.FromHwnd(System.IntPtr.Zero);
                double nValue = PhysicalToLogicalPoint(g, m_nWidth);
                g.Dispose();
                return nValue;
            }
        }

        /// The value of this property determines the physical height of the control.
        public double Height
        {
            set
            {
                Graphics g = Graphics.FromHwnd(System.IntPtr.Zero);
                m_nHeight = LogicalToPhysicalPoint(g, value);
                m_nOriginalHeight = m_nHeight;
                g.Dispose();
            }
            get
            {
                Graphics g = Graphics.FromHwnd(System.IntPtr.Zero);
                double nValue = PhysicalToLogicalPoint(g, m_nHeight);
                g.Dispose();
                return nValue;
            }
        }

        /// The value of this property is the information displayed by the ReportMaxBarcode.
        /// By default, the value of this property is "" (empty).
        public string Text
        {
            set
            {
                m_strText = value;
            }
            get
            {
                return m_strText;
            }
        }

        /// This property determines if the control is visible or hidden.  If the value
        /// of this property is true, the control is visible.  If false, the control
        /// is hidden.
        public bool Visible
        {
            set
            {
                m_bVisible = value;
            }
            get
            {
                return m_bVisible;
            }
        }

        /// The value of this property determines the border color of the control.
        public Color BorderColor
        {
            set
            {
                m_crBorderColor = value;
            }
            get
            {
                return m_crBorderColor;
            }
        }

        /// This property determines the border width of the control.  Values above 10
        /// are limited to 10.
        public short BorderWidth
        {
            set
            {
                if (value > MAX_BORDER_WIDTH)
                {
                    m_nBorderWidth = MAX_BORDER_WIDTH;
                }
                else
                {
                    m_nBorderWidth = value;
                }
            }
            get
            {
                return m_nBorderWidth;
            }
        }

        /// This property sets or gets the border style of the control.  The valid values
        /// of this property of <a href="html/reportmax_rmvaluesandconstants.htm#rmborderstyle">ReportMax border style constants</a>.
        public rmBorderStyle BorderStyle
        {
            set
            {
                m_nBorderStyle = value;
            }
            get
            {
                return m_nBorderStyle;
            }
        }

        /// The value of this property determines the left margin of the control.  Individual
        /// bands can contain multiple ReportMaxControl objects.  The region that can
        /// be occupied by a ReportMaxControl object can be described using a bounding
        /// rectangle.  The LeftMargin property sets the physical x-coordinate for
        /// the bounding rectangle of the ReportMaxControl.
        public short LeftMargin
        {
            set
            {
                if (value + m_nRightMargin <= m_nWidth)
                {
                    m_nLeftMargin = value;
                }
            }
            get
            {
                return m_nLeftMargin;
            }
        }

        /// The value of this property determines the top margin of the control.  Individual
        /// bands can contain multiple ReportMaxControl objects.  The region that can
        /// be occupied by a ReportMaxControl object can be described using a bounding
        /// rectangle.  The TopMargin property sets the physical y-coordinate for
        /// the bounding rectangle of the ReportMaxControl.
        public short TopMargin
        {
            set
            {
                if (value + m_nBottomMargin <= m_nHeight)
                {
                    m_nTopMargin = value;
                }
            }
            get
            {
                return m_nTopMargin;
            }
        }

        /// The value of this property determines the right margin of the control.  Individual
        /// bands can contain multiple ReportMaxControl objects.  The region that can
        /// be occupied by a ReportMaxControl object can be described using a bounding
        /// rectangle.  The RightMargin property sets the physical x-coordinate for
        /// the bounding rectangle of the ReportMaxControl.
        public short RightMargin
        {
            set
            {
                if (value + m_nLeftMargin <= m_nWidth)
                {
                    m_nRightMargin = value;
                }
            }
            get
            {
                return m_nRightMargin;
            }
        }

        /// The value of this property determines the bottom margin of the control.  Individual
        /// bands can contain multiple ReportMaxControl objects.  The region that can
        /// be occupied by a ReportMaxControl object can be described using a bounding
        /// rectangle.  The bottom of the bounding rectangle will equal the value of
        /// the Height property of the ReportMaxControl minus the value of the
        /// BottomMargin property.
        public short BottomMargin
        {
            set
            {
                if (value + m_nTopMargin <= m_nHeight)
                {
                    m_nBottomMargin = value;
                }
            }
            get
            {
                return m_nBottomMargin;
            }
        }

        /// This property specifies the buddy control to decide the Visible property
        /// of the control.  The value of this property is the name of another
        /// ReportMaxControl to be evaluated to decide the Visible property of 
        /// the control.
        /// For the ReportMaxBarcode control, the buddy control can be a ReportMaxCaption,
        /// however, the Buddy property will not affect the Visible property of the
        /// ReportMaxBarcode control.
        public override string Buddy
        {
            set
            {
                m_strBuddy = value;
            }
            get
            {
                return m_strBuddy;
            }
        }

        /// This property determines if the background of the control is transparent
        /// or not.
        public bool Transparent
        {
            set
            {
                m_bTransparent = value;
            }
            get
            {
                return m_bTransparent;
            }
        }

        internal rmBarcodeType m_nBarcodeType = rmBarcodeType.rmBarcodeTypeCode128;

        public rmBarcodeType BarcodeType
        {
            set
            {
                m_nBarcodeType = value;
            }
            get
            {
                return m_nBarcodeType;
            }
        }

        internal short m_nPDF417ColCount = 5;

        public short PDF417ColCount
        {
            set
            {
                m_nPDF417ColCount = value;
            }
            get
            {
                return m_nPDF417ColCount;
            }
        }

        internal short m_nPDF417RowCount = 4;

        public short PDF417RowCount
        {
            set
            {
                m_nPDF417RowCount = value;
            }
            get
            {
                return m_nPDF417RowCount;
            }
        }

        internal short m_nPDF417ErrorLevel = 2;

        public short PDF417ErrorLevel
        {
            set
            {
                m_nPDF417ErrorLevel = value;
            }
            get
            {
                return m_nPDF417ErrorLevel;
            }
        }

        internal short m_nBarWidth = 2;

        public short BarWidth
        {
            set
            {
                m_nBarWidth = value;
            }
            get
            {
                return m_nBarWidth;
            }
        }

        internal bool m_bShowText = true;

        public bool ShowText
        {
            set
            {
                m_bShowText = value;
            }
            get
            {
                return m_bShowText;
            }
        }

        public override void SetInfoScript(string strScript)
        {
            int nLength = strScript.Length;
            StringBuilder sbKeyValue = new StringBuilder();

            bool bStarted = true;
            int i, nValueCount = 0;
            for (i = 9; i < nLength; i++)
            {
                if (!bStarted && strScript[i] == '"')
                {
                    sbKeyValue.Append(strScript[i]);
                    ProcessKeyValueScript(sbKeyValue.ToString());
                    sbKeyValue = null;
                    sbKeyValue = new StringBuilder();
                    bStarted = true;
                    nValueCount = 0;
                }
                else
                {
                    if (bStarted && strScript[i] == '"')
                    {
                        sbKeyValue.Append(strScript[i]);
                        bStarted = false;
                        nValueCount++;
                    }
                    else if (nValueCount != 0 || strScript[i] != ' ')
                    {
                        sbKeyValue.Append(strScript[i]);
                        nValueCount++;
                    }
                }
            }
            sbKeyValue = null;
        }

        private void ProcessKeyValueScript(string strKeyValue)
        {
            // Section="Default"  Name="Barcode3"  DataField="UnitPrice"  Text="$145.00"  Alignment=2  Left="423680"  Top="310"  Width="1664960"  Height="230753"  BackColor=  ForeColor=  Font="Arial Unicode MS,0,0,0,0,0,0,140000,(0)"  BorderColor=  BorderStyle=0  BorderWidth=1  LeftMargin=3  TopMargin=3  RightMargin=3  BottomMargin=3  Visible=1

            int i, nLength = strKeyValue.Length, nValueCount = 0;
            StringBuilder sbValue = new StringBuilder();
            bool bKey = true;
            string[] aColor;
            string strKey = "";

            for (i = 0; i < nLength; i++)
            {
                if (bKey && strKeyValue[i] == '=')
                {
                    strKey = sbValue.ToString();
                    bKey = false;
                    if (strKeyValue[i + 1] == '"')
                    {
                        i += 1;
                    }
                    nValueCount = 0;
                    sbValue = null;
                    sbValue = new StringBuilder();
                    continue;
                }
                else if (!bKey && strKeyValue[i] == '"')
                {
                    if (strKey == "Section")
                    {
                        // ignore
                    }
                    else if (strKey == "Name")
                    {
                        m_strName = sbValue.ToString();
                    }
                    else if (strKey == "DataField")
                    {
                        DataField = sbValue.ToString();
                    }
                    else if (strKey == "Buddy")
                    {
                        Buddy = sbValue.ToString();
                    }
                    else if (strKey == "Text")
                    {
                        Text = sbValue.ToString();
                    }
                    else if (strKey == "Alignment")
                    {
                        Alignment = (rmCaptionHorizontalAlignment )(Convert.ToInt32(sbValue.ToString()));
                    }
                    else if (strKey == "BackColor")
                    {
                        char[] charsToTrim = { ' ' };
                        aColor = sbValue.ToString().Split(charsToTrim);
                        int r = 0, g = 0, b = 0;

                        r = Convert.ToInt32(aColor[0]);
                        g = Convert.ToInt32(aColor[1]);
                        b = Convert.ToInt32(aColor[2]);

                        BackColor = System.Drawing.Color.FromArgb(r, g, b);
                        aColor = null;
                    }
                    else if (strKey == "ForeColor")
                    {
                        char[] charsToTrim = { ' ' };
                        aColor = sbValue.ToString().Split(charsToTrim);
                        int r = 0, g = 0, b = 0;

                        r = Convert.ToInt32(aColor[0]);
                        g = Convert.ToInt32(aColor[1]);
                        b = Convert.ToInt32(aColor[2]);

                        ForeColor = System.Drawing.Color.FromArgb(r, g, b);
                        aColor = null;
                    }
                    else if (strKey == "BorderColor")
                    {
                        char[] charsToTrim = { ' ' };
                        aColor = sbValue.ToString().Split(charsToTrim);
                        int r = 0, g = 0, b = 0;

                        r = Convert.ToInt32(aColor[0]);
                        g = Convert.ToInt32(aColor[1]);
                        b = Convert.ToInt32(aColor[2]);

                        BorderColor = System.Drawing.Color.FromArgb(r, g, b);
                        aColor = null;
                    }
                    else if (strKey == "BorderWidth")
                    {
                        BorderWidth = Convert.ToInt16(sbValue.ToString());
                    }
                    else if (strKey == "BorderStyle")
                    {
                        BorderStyle = (rmBorderStyle)(Convert.ToInt32(sbValue.ToString()));
                    }
                    else if (strKey == "Left")
                    {
                        Left = Convert.ToDouble(sbValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKey == "Top")
                    {
                        Top = Convert.ToDouble(sbValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKey == "Width")
                    {
                        Width = Convert.ToDouble(sbValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKey == "Height")
                    {
                        Height = Convert.ToDouble(sbValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKey == "Font")
                    {
                        char[] charsToTrim = { ' ' };
                        string[] aFont = sbValue.ToString().Split(charsToTrim);
                        int nLange = 0, nBold = 0, nItalic = 0, nUnderline = 0, nStrikeout = 0, nRotation = 0, nScale = 0, nSize = 0;
                        string strName = "";

                        nLange = Convert.ToInt32(aFont[0]);
                        nBold = Convert.ToInt32(aFont[1]);
                        nItalic = Convert.ToInt32(aFont[2]);
                        nUnderline = Convert.ToInt32(aFont[3]);
                        nStrikeout = Convert.ToInt32(aFont[4]);
                        nRotation = Convert.ToInt32(aFont[5]);
                        nScale = Convert.ToInt32(aFont[6]);
                        nSize = Convert.ToInt32(aFont[7]);
                        strName = sbValue.ToString().Substring(sbValue.ToString().IndexOf("(") + 1, sbValue.ToString().IndexOf(")") - sbValue.ToString().IndexOf("(") - 1);

                        aFont = null;

                        FontStyle nStyle = FontStyle.Regular;
                        if (nBold != 0)
                            nStyle = FontStyle.Bold;
                        if (nItalic != 0)
                            nStyle = nStyle | FontStyle.Italic;
                        if (nUnderline != 0)
                            nStyle = nStyle | FontStyle.Underline;
                        if (nStrikeout != 0)
                            nStyle = nStyle | FontStyle.Strikeout;

                        Font font = new Font(strName, nSize / 10000.0f, nStyle, GraphicsUnit.Point);
                        Font = font;
                        font.Dispose();
                        font = null;
                    }
                    else if (strKey == "Type")
                    {
                        BarcodeType = (rmBarcodeType) Convert.ToInt32(sbValue.ToString());
                    }
                    else if (strKey == "PDF417ColCount")
                    {
                        PDF417ColCount = Convert.ToInt16(sbValue.ToString());
                    }
                    else if (strKey == "PDF417RowCount")
                    {
                        PDF417RowCount = Convert.ToInt16(sbValue.ToString());
                    }
                    else if (strKey == "PDF417ErrorLevel")
                    {
                        PDF417ErrorLevel = Convert.ToInt16(sbValue.ToString());
                    }
                    else if (strKey == "BarWidth")
                    {
                        BarWidth = Convert.ToInt16(sbValue.ToString());
                    }
                    else if (strKey == "ShowText")
                    {
                        ShowText = (Convert.ToInt16(sbValue.ToString()) == 0) ? false : true;
                    }
                    else if (strKey == "LeftMargin")
                    {
                        LeftMargin = Convert.ToInt16(sbValue.ToString());
                    }
                    else if (strKey == "TopMargin")
                    {
                        TopMargin = Convert.ToInt16(sbValue.ToString());
                    }
                    else if (strKey == "RightMargin")
                    {
                        RightMargin = Convert.ToInt16(sbValue.ToString());
                    }
                    else if (strKey == "BottomMargin")
                    {
                        BottomMargin = Convert.ToInt16(sbValue.ToString());
                    }
                    else if (strKey == "Visible")
                    {
                        Visible = (Convert.ToInt16(sbValue.ToString()) == 0) ? false : true;
                    }
                    continue;
                }
                else
                {
                    sbValue.Append(strKeyValue[i]);
                    nValueCount++;
                }
            }
            sbValue = null;
        }

        public override void Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            base.Clone(ref copy, bCopyData);

            ReportMaxBarcode objCopy = (ReportMaxBarcode)copy;

            objCopy.m_strText = m_strText;
            objCopy.m_strName = m_strName;

            objCopy.m_strBuddy = m_strBuddy;
            objCopy.m_nAlignment = m_nAlignment;
            objCopy.m_crBackColor = m_crBackColor;
            objCopy.m_crBorderColor = m_crBorderColor;
            objCopy.m_crForeColor = m_crForeColor;
            objCopy.m_nBorderStyle = m_nBorderStyle;
            objCopy.m_nLeftMargin = m_nLeftMargin;
            objCopy.m_nTopMargin = m_nTopMargin;
            objCopy.m_nRightMargin = m_nRightMargin;
            objCopy.m_nBottomMargin = m_nBottomMargin;
            objCopy.m_bVisible = m_bVisible;
            objCopy.m_bTransparent = m_bTransparent;
            objCopy.m_strDataField = m_strDataField;
            objCopy.m_bShowText = m_bShowText;
            objCopy.m_nBarcodeType = m_nBarcodeType;
            objCopy.m_nPDF417ColCount = m_nPDF417ColCount;
            objCopy.m_nPDF417RowCount = m_nPDF417RowCount;

            objCopy.m_nPDF417ErrorLevel = m_nPDF417ErrorLevel;
            objCopy.m_nBarWidth = m_nBarWidth;

            objCopy.m_font = m_font;
        }

        /// This is a method for binding the DataSource with the ReportMaxBarcode control at run time.
        /// DataSource specifies the data row that provides the content to be
        /// bound with the ReportMaxBarcode control.  The value of DataField of the
        /// ReportMaxBarcode control will decide which field to be used from the
        /// DataSource.
        public override void SetData(ReportMaxViewer viewer, DataRow row)
        {
            // can not find the DataReader or Recordset
            if (row == null)
            {
                return;
            }

            string strName = DataField;
            string strValue;
            Object obj = null;

            try
            {
                if (row.Table.Columns.IndexOf(strName)>-1)
                    obj = row[strName];
            }
            catch
            {
                obj = null;
            }

            if (obj != null)
            {
                if (obj.GetType() == typeof(System.String))
                {
                    strValue = (string)obj;
                }
                else
                {
                    strValue = obj.ToString();
                }

                if (strValue != null)
                {
                    Text = strValue;
                }
                strValue = null;
            }
        }

        /// This method will format the contents of a given control based on the
        /// size of a physical data area.  The parameters sent to the PageOut function
        /// will be the same as PageIn function, including a ReportMaxPage object.
        /// The result of this method will be returned in the PageOut parameter.  The
        /// FormatControl method should return the physical bottom of the last line
        /// processed.  For ReportMaxBarcode control, the FormatControl method
        /// simply returns the value of the Top property plus the value of the Height
        /// property of the ReportMaxBarcode control.
        public override int FormatControl(ReportMaxViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {
            PageOut = PageIn;

            if (m_bVisible == false)
                return 0;

            int nDisplayHeight = m_nHeight;

            if (m_bPartial)
            {
                m_bPartialBegan = false;
                int nLeftHeight = nDisplayHeight - m_nPartialBegin;
                int nAvailHeight = viewer.m_nAvailHeight - m_nTop;
                if (nAvailHeight >= nLeftHeight)
                {
                    nDisplayHeight = nLeftHeight;
                    m_nPartialEnd = m_nPartialBegin + nLeftHeight;
                    m_bPartialFinished = true;
                    m_bPartial = m_nPartialBegin > 0;
                }
                else
                {
                    nDisplayHeight = nAvailHeight;
                    m_bPartial = true;
                    m_nPartialEnd = m_nPartialBegin + nDisplayHeight;
                    m_bPartialFinished = false;
                    viewer.m_aPartialControls.Add(this);
                }

            }
            else
            {
                int nObjHeight = nDisplayHeight;
                int nAvailHeight = viewer.m_nAvailHeight - m_nTop;
                if (nAvailHeight >= nObjHeight)
                {
                    nDisplayHeight = nObjHeight;
                    m_bPartial = false;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = 0;
                    m_bPartialFinished = true;
                    m_bPartialBegan = false;
                }
                else
                {
                    nDisplayHeight = 0;
                    m_bPartial = true;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = -1;
                    m_bPartialFinished = false;
                    m_bPartialBegan = true;
                    viewer.m_aPartialControls.Add(this);
                }
            }

            return m_nTop + nDisplayHeight + m_nPartialBegin;
        }

        /// This method will paint the ReportMaxBarcode in a scaled physical rectangle
        /// allocated by the Windows GDI+ environment.  The Rectangle object is
        /// part of the Drawing namespace provided as part of the .NET Framework.
        /// The parameters are the graphic object of the control, the bounding rectangle
        /// of the control, the scale percentage, and the unscaled region to clip the
        /// drawing of the control.
        public override void Paint(Graphics g, Rectangle rcBounds, float nPercentage, Region rgnSection)
        {
            if (m_bVisible == false)
                return;

            if (m_bPartial && m_nPartialEnd <= m_nPartialBegin)
                return;

            Region region;
            if (m_bPartial)
            {
                if (m_bPartialFinished)
                {
                    RectangleF rectFull = new RectangleF(rcBounds.Left, rcBounds.Top + m_nPartialBegin * nPercentage, rcBounds.Width, rcBounds.Height - m_nPartialBegin * nPercentage);
                    region = new Region(rectFull);
                }
                else
                {
                    RectangleF rectFull = new RectangleF(rcBounds.Left, rcBounds.Top + m_nPartialBegin * nPercentage, rcBounds.Width, (m_nPartialEnd - m_nPartialBegin) * nPercentage);
                    region = new Region(rectFull);
                }
            }
            else
            {
                RectangleF rectFull = new RectangleF(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
                region = new Region(rectFull);
            }

            g.SetClip(rgnSection, CombineMode.Replace);
            g.SetClip(region, CombineMode.Intersect);

            float fScaleX, fScaleY;
            fScaleX = nPercentage;
            fScaleY = nPercentage;
            Rectangle rcText;

            rcText = new Rectangle(
                rcBounds.Left + (int)(m_nLeftMargin * fScaleX),
                rcBounds.Top + (int)(m_nTopMargin * fScaleY),
                rcBounds.Width - (int)((m_nRightMargin + m_nLeftMargin) * fScaleX),
                rcBounds.Height - (int)((m_nBottomMargin + m_nTopMargin) * fScaleY)
                );

            // draw the background

            if (m_bTransparent == false)
            {
                Brush bkBrush = new SolidBrush(m_crBackColor);
                g.FillRectangle(bkBrush, rcBounds);
                bkBrush.Dispose();
                bkBrush = null;
            }

            // draw the border
            Pen pen = Pens.Transparent;
            if (m_nBorderStyle != rmBorderStyle.rmBorderStyleNone)
            {
                switch (m_nBorderStyle)
                {
                    case rmBorderStyle.rmBorderStyleSolid:
                        pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * fScaleX));
                        break;
                    case rmBorderStyle.rmBorderStyleDot:
                        pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * fScaleX));
                        pen.DashStyle = DashStyle.Dot;
                        break;
                    case rmBorderStyle.rmBorderStyleDash:
                        pen = new Pen(m_crBorderColor, (float)(m_nBorderWidth * fScaleX));
                        pen.DashStyle = DashStyle.Dash;
                        break;
                }
            }
            g.DrawRectangle(pen, rcBounds);
            if (pen != Pens.Transparent)
            {
                pen.Dispose();
                pen = null;
            }

            // draw the barcode
            Font font = new Font(m_font.FontFamily, m_font.Size * fScaleX, m_font.Style);
            Rectangle rect = new Rectangle(rcText.Left, rcText.Top, rcText.Width, rcText.Height);

            try
            {
                BarcodeGenerator sb = new BarcodeGenerator();
                sb.m_font = font;
                sb.m_bHumanReadable = m_bShowText;
                sb.m_nAlignment = (BarcodeGenerator.barAlignment)m_nAlignment;
                sb.m_nHeight = rect.Height;
                sb.m_nWidth = rect.Width;
                sb.m_bTransparent = m_bTransparent;
                sb.m_crBackColor = m_crBackColor;
                sb.m_crForeColor = m_crForeColor;

                sb.m_nPDF417ColCount = m_nPDF417ColCount;
                sb.m_nPDF417RowCount = m_nPDF417RowCount;
                sb.m_nPDF417ErrorLevel = m_nPDF417ErrorLevel;
                sb.m_nBarWidth = m_nBarWidth;

                switch (m_nBarcodeType)
                {
                    case rmBarcodeType.rmBarcodeTypeUPCA:
                        sb.DrawUPCA(g, m_strText, rect.Left, rect.Top);
                        break;
                        
                    case rmBarcodeType.rmBarcodeTypeUPCE:
                        sb.DrawUPCE(g, m_strText, rect.Left, rect.Top);
                        break;

                    case rmBarcodeType.rmBarcodeTypeCode39:
                        sb.DrawCode39(g, m_strText, rect.Left, rect.Top);
                        break;

                    case rmBarcodeType.rmBarcodeTypeCode93:
                        sb.DrawCode93(g, m_strText, rect.Left, rect.Top);
                        break;

                    case rmBarcodeType.rmBarcodeTypeCode128:
                        sb.DrawCode128(g, m_strText, rect.Left, rect.Top);
                        break;

                    case rmBarcodeType.rmBarcodeTypeInterleaved2of5:
                        sb.DrawInterleaved2of5(g, m_strText, rect.Left, rect.Top);
                        break;

                    case rmBarcodeType.rmBarcodeTypePDF417:
                        sb.DrawPDF417(g, m_strText, rect.Left, rect.Top);
                        break;

                    case rmBarcodeType.rmBarcodeTypeEAN13:
                        sb.DrawEAN13(g, m_strText, rect.Left, rect.Top);
                        break;

                    case rmBarcodeType.rmBarcodeTypeCodabar:
                        sb.DrawCodabar(g, m_strText, rect.Left, rect.Top);
                        break;
                }
            }
            catch
            {
            }

            font.Dispose();
            font = null;

            g.ResetClip();
            region.Dispose();
            region = null;
        }

        /// This method print the ReportMaxBarcode in a scaled physical rectangle
        /// allocated by the Windows Windows.Forms namespace.
        /// The parameters are the UserControl of the control, the graphic object of
        /// the control, the bounding rectangle of the control, the X scale percentage,
        /// the Y scale percentage, and the unscaled region to clip the drawing of the
        /// control.
        public override void Print(
            UserControl uc,
            Graphics g,
            Rectangle rcBounds,
            double nScaleX,
            double nScaleY,
            Region rgnSection
            )
        {
            if (m_bVisible == false)
                return;

            if (m_bPartial && m_nPartialEnd <= m_nPartialBegin)
                return;

            Region region;
            if (m_bPartial)
            {
                if (m_bPartialFinished)
                {
                    RectangleF rectFull = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, rcBounds.Height - (float)(m_nPartialBegin * nScaleY));
                    region = new Region(rectFull);
                }
                else
                {
                    RectangleF rectFull = new RectangleF(rcBounds.Left, rcBounds.Top + (float)(m_nPartialBegin * nScaleY), rcBounds.Width, (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
                    region = new Region(rectFull);
                }
            }
            else
            {
                RectangleF rectFull = new RectangleF(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
                region = new Region(rectFull);
            }

            g.SetClip(rgnSection, CombineMode.Replace);
            g.SetClip(region, CombineMode.Intersect);

            Rectangle rcText;

            rcText = new Rectangle(
                rcBounds.Left + (int)(m_nLeftMargin * nScaleX),
                rcBounds.Top + (int)(m_nTopMargin * nScaleY),
                rcBounds.Width - (int)((m_nRightMargin + m_nLeftMargin) * nScaleX),
                rcBounds.Height - (int)((m_nBottomMargin + m_nTopMargin) * nScaleY)
                );

            // draw the background

            if (m_bTransparent == false)
            {
                Brush bkBrush = new SolidBrush(m_crBackColor);
                g.FillRectangle(bkBrush, rcBounds);
                bkBrush.Dispose();
                bkBrush = null;
            }

            // draw the border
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
            g.DrawRectangle(pen, rcBounds);
            if (pen != Pens.Transparent)
            {
                pen.Dispose();
                pen = null;
            }

            // draw the barcode
            Font font = new Font(m_font.FontFamily, (float)(m_font.Size * nScaleY), m_font.Style);
            Rectangle rect = new Rectangle(rcText.Left, rcText.Top, rcText.Width, rcText.Height);

            try
            {
                BarcodeGenerator sb = new BarcodeGenerator();
                sb.m_font = font;
                sb.m_bHumanReadable = m_bShowText;
                sb.m_nAlignment = (BarcodeGenerator.barAlignment)m_nAlignment;
                sb.m_nHeight = rect.Height;
                sb.m_nWidth = rect.Width;
                sb.m_bTransparent = m_bTransparent;
                sb.m_crBackColor = m_crBackColor;
                sb.m_crForeColor = m_crForeColor;

                sb.m_nPDF417ColCount = m_nPDF417ColCount;
                sb.m_nPDF417RowCount = m_nPDF417RowCount;
                sb.m_nPDF417ErrorLevel = m_nPDF417ErrorLevel;
                sb.m_nBarWidth = (short)(m_nBarWidth * nScaleX);

                switch (m_nBarcodeType)
                {
                    case rmBarcodeType.rmBarcodeTypeUPCA:
                        sb.PrintUPCA(g, m_strText, rect.Left, rect.Top, nScaleX, nScaleY);
                        break;
                        
                    case rmBarcodeType.rmBarcodeTypeUPCE:
                        sb.PrintUPCE(g, m_strText, rect.Left, rect.Top, nScaleX, nScaleY);
                        break;

                    case rmBarcodeType.rmBarcodeTypeCode39:
                        sb.PrintCode39(g, m_strText, rect.Left, rect.Top, nScaleX, nScaleY);
                        break;

                    case rmBarcodeType.rmBarcodeTypeCode93:
                        sb.PrintCode93(g, m_strText, rect.Left, rect.Top, nScaleX, nScaleY);
                        break;

                    case rmBarcodeType.rmBarcodeTypeCode128:
                        sb.PrintCode128(g, m_strText, rect.Left, rect.Top, nScaleX, nScaleY);
                        break;

                    case rmBarcodeType.rmBarcodeTypeInterleaved2of5:
                        sb.PrintInterleaved2of5(g, m_strText, rect.Left, rect.Top, nScaleX, nScaleY);
                        break;

                    case rmBarcodeType.rmBarcodeTypePDF417:
                        sb.PrintPDF417(g, m_strText, rect.Left, rect.Top, nScaleX, nScaleY);
                        break;

                    case rmBarcodeType.rmBarcodeTypeEAN13:
                        sb.PrintEAN13(g, m_strText, rect.Left, rect.Top, nScaleX, nScaleY);
                        break;

                    case rmBarcodeType.rmBarcodeTypeCodabar:
                        sb.PrintCodabar(g, m_strText, rect.Left, rect.Top, nScaleX, nScaleY);
                        break;
                }
            }
            catch
            {
            }

            font.Dispose();
            font = null;

            g.ResetClip();
            region.Dispose();
            region = null;
        }
    }
}
