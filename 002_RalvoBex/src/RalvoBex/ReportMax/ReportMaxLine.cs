/*
 * Models a straight line on a report page. It reads its settings from a script string, works out
 * how much of the line fits in the current report section, and outputs the line either as an HTML
 * div or as a GDI+ drawing. SetInfoScript cuts the script into Key="value" pieces and passes each
 * one to ProcessKeyValueScript. That method assigns most values through the property setters, so
 * width clamping and coordinate folding still apply. The endpoints are kept in the inherited
 * m_nLeft, m_nTop, m_nWidth and m_nHeight in physical units, and the owning page converts them to
 * and from logical units. FormatControl updates the inherited partial-display flags and hands the
 * line to the viewer when it runs past the section.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Text;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Summary description for ReportMaxLine.
    /// </summary>
    public class ReportMaxLine : ReportMaxControl
    {
        internal string m_strName = "";
        /// <summary>
        /// Starts at the enum's zero value. Print picks the pen's dash pattern from this field:
        /// solid, dot or dash.
        /// </summary>
        internal rmLineStyle m_nLineStyle;
        internal Color m_crLineColor = Color.Black;
        /// <summary>
        /// Held and copied as given; nothing in this class interprets it.
        /// </summary>
        internal string m_strBuddy = "";
        /// <summary>
        /// Only rmLineEndCapStyleSquare changes Print's output; every other value leaves the caps
        /// round.
        /// </summary>
        internal rmLineEndCapStyle m_nLineEndCapStyle;
        public override string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }
        public Color LineColor
        {
            get { return m_crLineColor; }
            set { m_crLineColor = value; }

        }
        public rmLineStyle LineStyle
        {
            get { return m_nLineStyle; }
            set { m_nLineStyle = value; }
        }
        /// <summary>
        /// Shares the inherited m_nBorderWidth, so this is the same thickness that Paint and Print
        /// use.
        /// </summary>
        public Int16 LineWidth
        {
            get { return m_nBorderWidth; }
            set
            {
                Int16 nWidth = value;
                // Values above MAX_BORDER_WIDTH are clamped to it. Values at or below it, zero and
                // negative included, are stored unchanged.
                if (nWidth > MAX_BORDER_WIDTH)
                {
                    // hardcoded max width
                    m_nBorderWidth = nWidth = MAX_BORDER_WIDTH;
                }
                m_nBorderWidth = nWidth;
            }
        }
        // The page whose units X1, Y1, X2 and Y2 are given in
        ReportMaxPage Page
        {
            get { return m_Page; }
        }
        public double X1
        {
            // The getters convert the stored physical values back through the page, so m_Page must
            // be set before any coordinate is read or written.
            get { return Page.PhysicalToLogicalPoint(m_nLeft); }
            // Setting X1 moves the left edge but keeps the width, so the far end moves with it. A
            // negative stored width is folded so that left is the smaller x and width is
            // non-negative.
            set { m_nLeft = Page.LogicalToPhysicalPoint(value); if (m_nWidth < 0) { m_nLeft += m_nWidth; m_nWidth = -m_nWidth; } }
        }
        public double Y1
        {
            get { return Page.PhysicalToLogicalPoint(m_nTop); }
            set { m_nTop = Page.LogicalToPhysicalPoint(value); if (m_nHeight < 0) { m_nTop += m_nHeight; m_nHeight = -m_nHeight; } }
        }
        public double X2
        {
            get { return Page.PhysicalToLogicalPoint(m_nWidth + m_nLeft); }
            // X2 is stored as a width measured from the current m_nLeft, so X1 must be set first.
            // For example, left 100 and an X2 that converts to 40 give width -60, which folds to
            // left 40 and width 60.
            set { m_nWidth = Page.LogicalToPhysicalPoint(value); m_nWidth -= m_nLeft; if (m_nWidth < 0) { m_nLeft += m_nWidth; m_nWidth = -m_nWidth; } }
        }
        public double Y2
        {
            get { return Page.PhysicalToLogicalPoint(m_nHeight + m_nTop); }
            // Stored as a height measured from the current m_nTop, so Y1 must be set first; a
            // negative result folds in the same way as X2.
            set { m_nHeight = Page.LogicalToPhysicalPoint(value); m_nHeight -= m_nTop; if (m_nHeight < 0) { m_nTop += m_nHeight; m_nHeight = -m_nHeight; } }
        }
        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }
        public override string Buddy
        {
            get { return m_strBuddy; }
            set { m_strBuddy = value; }
        }
        public rmLineEndCapStyle LineEndCapStyle
        {
            get { return m_nLineEndCapStyle; }
            set { m_nLineEndCapStyle = value; }
        }

        /// <summary>
        /// Splits the script into pieces of the form Key="value". Each piece keeps both of its
        /// quotes and is applied as soon as its closing quote is read.
        /// </summary>
        public override void SetInfoScript(string strScript)
        {
            int len = strScript.Length;
            StringBuilder sb = new StringBuilder();
            bool bStart = true;
            int nCount = 0;
            // The first six characters are skipped, so parsing begins at the first key.
            for (int idx = 6; idx < len; ++idx) // start with Key= part
            {
                // A quote seen inside a value closes the piece, so a value cannot contain a quote
                // character.
                if (!bStart && strScript[idx] == '\"')
                {
                    sb.Append(strScript[idx]);
                    // process KeyValue Script
                    ProcessKeyValueScript(sb.ToString());
                    sb = null;
                    sb = new StringBuilder();
                    bStart = true;
                    nCount = 0;
                }
                else if (bStart && strScript[idx] == '\"')
                {
                    sb.Append(strScript[idx]);
                    bStart = false;
                    nCount++;
                }
                else
                {
                    // Spaces before a piece's first character are dropped, so pieces may be
                    // separated by blanks; later spaces, including those inside values, are kept.
                    if (nCount == 0 && strScript[idx] == ' ')
                    {
                    }
                    else
                    {
                        sb.Append(strScript[idx]);
                        nCount++;
                    }
                }
            }
            // Any text after the last closing quote is never processed.
            sb = null;
        }
        /// <summary>
        /// Takes the text before the first '=' as the key and the text up to the next quote as the
        /// value, then applies the value by key. "Section" and unrecognized keys change nothing.
        /// </summary>
        void ProcessKeyValueScript(string strKeyValue)
        {
            int len = strKeyValue.Length;
            StringBuilder sb = new StringBuilder();
            int nCount = 0;
            bool bStart = true;
            string strKey = "";
            for (int idx = 0; idx < len; ++idx)
            {
                if (bStart && strKeyValue[idx] == '=')
                {
                    strKey = sb.ToString();
                    bStart = false;
                    // Steps over the opening quote. This reads idx + 1, so '=' must be followed by
                    // at least one character.
                    if (strKeyValue[idx + 1] == '\"')
                    {
                        idx++;
                    }
                    nCount = 0;
                    sb = null;
                    sb = new StringBuilder();
                }
                else if (!bStart && strKeyValue[idx] == '\"')
                {
                    if (strKey == "Section")
                    {
                    }
                    else
                        if (strKey == "Name")
                        {
                            m_strName = sb.ToString();
                        }
                        else
                            if (strKey == "Buddy")
                            {
                                Buddy = sb.ToString();
                            }
                            else
                                if (strKey == "LineWidth")
                                {
                                    // Goes through the LineWidth setter so clamping applies.
                                    // Non-numeric text makes Convert throw a FormatException.
                                    LineWidth = Convert.ToInt16(sb.ToString());
                                }
                                else
                                    if (strKey == "LineStyle")
                                    {
                                        // The number is cast to the enum without a range check.
                                        LineStyle = (rmLineStyle)Convert.ToInt32(sb.ToString());
                                    }
                                    else
                                        if (strKey == "LineEndCapStyle")
                                        {
                                            LineEndCapStyle = (rmLineEndCapStyle)Convert.ToInt32(sb.ToString());
                                        }
                                        else
                                            if (strKey == "Visible")
                                            {
                                                // Any nonzero integer, such as "1" or "-1", shows
                                                // the line; "0" hides it.
                                                Visible = (Convert.ToInt16(sb.ToString()) != 0) ? true : false;
                                            }
                                            else
                                                if (strKey == "LineColor")
                                                {
                                                    // The color is three decimal components separated by
                                                    // single spaces, for example "255 0 0" for red. A
                                                    // doubled space yields an empty part, which fails
                                                    // conversion.
                                                    char[] szSeps = new char[1] { ' ' };
                                                    string[] strArr = sb.ToString().Split(szSeps);
                                                    int red = 0, green = 0, blue = 0;
                                                    red = Convert.ToInt32(strArr[0]);
                                                    green = Convert.ToInt32(strArr[1]);
                                                    blue = Convert.ToInt32(strArr[2]);
                                                    LineColor = Color.FromArgb(red, green, blue);
                                                    strArr = null;
                                                }
                                                else
                                                    if (strKey == "X1")
                                                    {
                                                        // Invariant culture makes '.' the decimal separator
                                                        // whatever the server's culture is.
                                                        X1 = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                    }
                                                    else
                                                        if (strKey == "Y1")
                                                        {
                                                            Y1 = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                        }
                                                        else
                                                            if (strKey == "X2")
                                                            {
                                                                X2 = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                            }
                                                            else
                                                                if (strKey == "Y2")
                                                                {
                                                                    Y2 = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                                }
                }
                else
                {
                    sb.Append(strKeyValue[idx]);
                    nCount++;
                }
            }
            sb = null;
        }
        /// <summary>
        /// base.Clone handles the inherited state, and then the line-specific settings are copied.
        /// The copy must be a ReportMaxLine, otherwise the cast throws InvalidCastException.
        /// </summary>
        public override void Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            base.Clone(ref copy, bCopyData);
            ReportMaxLine ctrl = (ReportMaxLine)copy;
            ctrl.Name = this.Name;
            ctrl.Buddy = this.Buddy;
            ctrl.LineColor = this.LineColor;
            ctrl.LineStyle = this.LineStyle;
            ctrl.Visible = this.Visible;
            ctrl.LineEndCapStyle = this.LineEndCapStyle;
        }
        /// <summary>
        /// A line takes nothing from a data row.
        /// </summary>
        public override void SetData(ReportMaxWebViewer viewer, DataRow row)
        {
        }
        /// <summary>
        /// Returns the y just below the part of the line shown in this section, or 0 when the line
        /// is hidden.
        /// </summary>
        public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {
            if (m_bVisible == false) return 0;
            // A line never moves to another page, so the output page is the input page.
            PageOut = PageIn;
            // for visible control
            int nIntoY = m_nTop;
            int nHeight = m_nHeight; // as it is
            int nOutsideY;
            // Continues a line split in an earlier section, where m_nPartialBegin is the height
            // already shown. For example, height 300, begin 120, m_nAvailHeight 400 and top 50
            // leave 180 to draw with 350 available, so the line finishes and 230 is returned.
            if (m_bPartial) // was partial
            {
                m_bPartialBegan = false;
                // Math.Abs keeps the measured extent non-negative.
                int nRealHeight = Math.Abs(nHeight);
                int nHeightRemain = nRealHeight - m_nPartialBegin;
                int nHeightAvailInCurrentSection = viewer.m_nAvailHeight - m_nTop;
                if (nHeightAvailInCurrentSection >= nHeightRemain)
                {
                    m_bPartialFinished = true;
                    nOutsideY = m_nTop + nHeightRemain;
                }
                else
                {
                    // When the rest still does not fit, m_nPartialEnd records how far the line has
                    // now been shown, and the viewer lists the line again to continue it.
                    m_bPartial = true; // partial again
                    m_nPartialEnd = m_nPartialBegin + nHeightAvailInCurrentSection;
                    m_bPartialFinished = false;
                    viewer.m_aPartialControls.Add(this);
                    nOutsideY = m_nTop + nHeightAvailInCurrentSection;
                }
            }
            else // was full shown last time
            {
                int nRealHeight = Math.Abs(nHeight);
                // The space left below the line's top in this section is used. For example,
                // available height 400 and top 50 leave 350.
                int nHeightAvailInCurrentSection = viewer.m_nAvailHeight - m_nTop;

                // With top 50 and 350 available, a height of 300 fits and 350 is returned. A
                // height of 500 does not fit, so it is split and 400 is returned.
                if (nHeightAvailInCurrentSection >= nRealHeight)
                {
                    // shown in current section
                    m_bPartial = false;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = 0;
                    m_bPartialFinished = true;
                    m_bPartialBegan = false;
                    nOutsideY = m_nTop + nRealHeight;
                }
                else
                {
                    // shown partially in current section
                    m_bPartial = true;
                    m_nPartialBegin = 0;
                    // -1 marks the end as not yet known; this branch leaves it unset.
                    m_nPartialEnd = -1; // will be assigned later
                    m_bPartialFinished = false;
                    m_bPartialBegan = true;
                    // Registering the line with the viewer lets a later section continue drawing
                    // it.
                    viewer.m_aPartialControls.Add(this);
                    nOutsideY = m_nTop + nHeightAvailInCurrentSection;
                }
            }
            return nOutsideY;
        }
        /// <summary>
        /// Emits a single div that is as wide as rcBounds and as tall as the line width, filled
        /// with the line color. rcBounds.Height is not used, so the HTML form is always a
        /// horizontal bar.
        /// </summary>
        public override void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rmwvcss1");
            // Offsetting by half the width centers the bar on the line's coordinate. This uses
            // integer division, so a width of 3 shifts the bar by 1.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Left, (rcBounds.Left - m_nBorderWidth / 2).ToString() + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Top, (rcBounds.Top - m_nBorderWidth / 2).ToString() + "px");
            writer.AddAttribute(HtmlTextWriterAttribute.Width, (rcBounds.Width).ToString() + "px");
            // A zero width still renders a 1px bar.
            writer.AddAttribute(HtmlTextWriterAttribute.Height, (m_nBorderWidth == 0) ? "1px" : m_nBorderWidth.ToString() + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, (rcBounds.Width).ToString() + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, (m_nBorderWidth == 0) ? "1px" : m_nBorderWidth.ToString() + "px");
            string strBackColor = Common.ColorToJavascript(m_crLineColor);
            writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, strBackColor);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // Gives the div content so it is not empty.
            writer.Write("&nbsp;");
            writer.RenderEndTag(); // Drawing Area	
        }
        /// <summary>
        /// Draws the line with GDI+, scaled and clipped to the section region.
        /// </summary>
        public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
        {
            if (m_bVisible == false) return;

            // Replace discards any clip set earlier, so only the section region limits the
            // drawing.
            g.SetClip(rgnSection, System.Drawing.Drawing2D.CombineMode.Replace);

            Pen pen = null;
            switch (m_nLineStyle)
            {
                case rmLineStyle.rmLineStyleSolid:
                    // The pen width is scaled by the vertical scale only. For example, width 2 at
                    // nScaleY 1.5 gives a 3-unit pen.
                    pen = new Pen(m_crLineColor, (float)(m_nBorderWidth * nScaleY));
                    pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                    pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                    if (m_nLineEndCapStyle == rmLineEndCapStyle.rmLineEndCapStyleSquare)
                    {
                        pen.EndCap = System.Drawing.Drawing2D.LineCap.Square;
                        pen.StartCap = System.Drawing.Drawing2D.LineCap.Square;
                    }
                    break;
                case rmLineStyle.rmLineStyleDot:
                    pen = new Pen(m_crLineColor, (float)(m_nBorderWidth * nScaleY));
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                    pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                    if (m_nLineEndCapStyle == rmLineEndCapStyle.rmLineEndCapStyleSquare)
                    {
                        pen.EndCap = System.Drawing.Drawing2D.LineCap.Square;
                        pen.StartCap = System.Drawing.Drawing2D.LineCap.Square;
                    }
                    break;
                case rmLineStyle.rmLineStyleDash:
                    pen = new Pen(m_crLineColor, (float)(m_nBorderWidth * nScaleY));
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                    pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                    if (m_nLineEndCapStyle == rmLineEndCapStyle.rmLineEndCapStyleSquare)
                    {
                        pen.EndCap = System.Drawing.Drawing2D.LineCap.Square;
                        pen.StartCap = System.Drawing.Drawing2D.LineCap.Square;
                    }
                    break;
            }
            // Draws from the top-left to the bottom-right corner of rcBounds, so the bounds alone
            // set the line's direction.
            g.DrawLine(pen, new Point(rcBounds.Left, rcBounds.Top), new Point(rcBounds.Left + rcBounds.Width, rcBounds.Top + rcBounds.Height));

            // Disposing releases the pen's GDI resources.
            pen.Dispose();
            pen = null;


            // Resets the clip so drawing that follows is not confined to this section.
            g.ResetClip();

        }
    }
}
