/*
 * A report control that wraps a Windows Forms Chart: a script string of key="value" pairs sets its
 * name, buddy and geometry, and printing renders the chart into a clipped bitmap. SetInfoScript
 * cuts the script into single pairs and hands each one to ProcessKeyValueScript, which assigns
 * geometry through the Left/Top/Width/Height setters. Those setters convert logical values to
 * physical ones with a screen Graphics, store them in the base fields and copy them onto the
 * wrapped Chart, so the two stay in step. Clone gives the copy the same Chart object, not a new
 * one.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Data;
using System.Web.UI;

namespace RalvoBex.ReportMax
{
    public class ReportMaxChart : ReportMaxControl
    {
        internal String m_strName = "";
        internal String m_strBuddy = "";
        /// <summary>
        /// The wrapped chart. The geometry setters write to it, and Print draws it, so it must be
        /// non-null before either is used.
        /// </summary>
        internal Chart m_chart;

        public override String Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public double Left
        {
            get
            {
                // A Graphics from a zero window handle is a screen context. It is used only for
                // the unit conversion and is disposed at once.
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                double retVal = PhysicalToLogicalPoint(g, m_nLeft);
                g.Dispose();

                return retVal;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                m_nLeft = LogicalToPhysicalPoint(g, value);
                g.Dispose();

                // The physical value is pushed to the Chart so that its size and position match
                // the stored field.
                m_chart.Left = m_nLeft;
            }
        }

        public double Top
        {
            get
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                double retVal = PhysicalToLogicalPoint(g, m_nTop);
                g.Dispose();

                return retVal;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                m_nTop = LogicalToPhysicalPoint(g, value);
                g.Dispose();

                m_chart.Top = m_nTop;
            }
        }

        public double Width
        {
            get
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                double retVal = PhysicalToLogicalPoint(g, m_nWidth);
                g.Dispose();

                return retVal;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                m_nWidth = LogicalToPhysicalPoint(g, value);
                g.Dispose();

                m_chart.Width = m_nWidth;
            }
        }

        public double Height
        {
            get
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                double retVal = PhysicalToLogicalPoint(g, m_nHeight);
                g.Dispose();

                return retVal;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                m_nHeight = LogicalToPhysicalPoint(g, value);
                // Height is the only setter that also records m_nOriginalHeight, keeping it equal
                // to the height set here.
                m_nOriginalHeight = m_nHeight;
                g.Dispose();

                m_chart.Height = m_nHeight;
            }
        }

        public override string Buddy
        {
            get { return m_strBuddy; }
            set { m_strBuddy = value; }
        }

        ////////////////////////////////////
        // ReportMaxChart()
        public ReportMaxChart()
        {
            m_chart = new Chart();
        }

        ////////////////////////////////////
        // ~ReportMaxChart()
        ~ReportMaxChart()
        {
        }

        //////////////////////////////////////
        // SetInfoScript(String strScript)
        public override void SetInfoScript(String strScript)
        {
            // A small state machine that splits the script into pairs such as Name="Chart1". The
            // first seven characters are never read, so a script of seven characters or fewer does
            // nothing.
            int     nLength = strScript.Length;
            StringBuilder   sb = new StringBuilder();

            bool            bSplit = true;
            int             nCount = 0;

            for (int i = 7; i < nLength; i++)
            {
                // A quote seen while inside a value closes the pair. The whole pair, including
                // both quotes, is processed, and the state is reset for the next one.
                if (bSplit == false && strScript[i] == '"')
                {
                    sb.Append(strScript[i]);
                    ProcessKeyValueScript(sb.ToString());
                    sb = null; sb = new StringBuilder() ;
                    bSplit = true;
                    nCount = 0;
                }
                else if (bSplit == true && strScript[i] == '"')
                {
                    // The first quote of a pair opens its value. Characters up to the next quote
                    // are collected as they are, including spaces.
                    sb.Append(strScript[i]);
                    bSplit = false;
                    nCount++;
                }
                else
                {
                    // Spaces are dropped only before a pair starts (nCount is 0). This removes the
                    // separators between pairs but keeps spaces inside keys and values.
                    if (nCount == 0 && strScript[i] == ' ')
                    {
                    }
                    else
                    {
                        sb.Append(strScript[i]);
                        nCount++;
                    }
                }
            }
            // Text after the last closing quote is never processed and is discarded here.
            sb = null;
        }

        //////////////////////////////////////
        // ProcessKeyValueScript(String strKeyValue)
        private void ProcessKeyValueScript(String strKeyValue)
        {
            // Splits one pair into key and value. For example, Left="1.5" gives the key Left and
            // the value 1.5, and the value is applied when the closing quote is reached.
            int     nLength = strKeyValue.Length;
            StringBuilder   sb = new StringBuilder();

            int             nCount = 0;
            bool            bSplitKey = true;
            String          strCurKey = "";

            for (int i = 0; i < nLength; i++)
            {
                //	it's a key string
                if (bSplitKey == true && strKeyValue[i] == '=')
                {
                    strCurKey = sb.ToString();
                    bSplitKey = false;

                    // A pair from SetInfoScript always ends in a quote, so '=' is never its last
                    // character and reading i+1 stays in range. Skipping the opening quote keeps
                    // it out of the value.
                    if (strKeyValue[i+1] == '"')
                        i++;

                    nCount = 0;

                    sb = null; sb = new StringBuilder();
                }
                //	it's a end of a value string
                else if (bSplitKey == false && strKeyValue[i] == '"')
                {
                    // A Section value is read and thrown away, and unknown keys are ignored.
                    // Numbers are parsed with the invariant culture, so "1.5" works under any
                    // locale, and text that is not a number throws a FormatException.
                    if (strCurKey == "Section")
                        sb.ToString();
                    else if (strCurKey == "Name")
                        m_strName = sb.ToString();
                    else if (strCurKey == "Buddy")
                        Buddy = sb.ToString();
                    else if (strCurKey == "Left")
                        Left = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    else if (strCurKey == "Top")
                        Top = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    else if (strCurKey == "Width")
                        Width = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    else if (strCurKey == "Height")
                        Height = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    sb.Append(strKeyValue[i]);
                    nCount++;
                }
            }

            sb = null; 
        }

        ////////////////////////////////////
        // Clone(ref ReportMaxControl copy, Boolean bCopyData)
        public override void Clone(ref ReportMaxControl copy, Boolean bCopyData)
        {
            base.Clone(ref copy, bCopyData);

            // The cast needs base.Clone to have left a ReportMaxChart in copy; any other type
            // throws an InvalidCastException.
            ReportMaxChart newChart = (ReportMaxChart)copy;
            newChart.Name = Name;
            newChart.Buddy = Buddy;
            // This copies the reference, so the original and the copy draw the same Chart object.
            // A change to that object shows in both, until either one calls UpdateChart.
            newChart.m_chart = GetChart();
            newChart.m_bOriginal = false;
        }

        public Chart GetChart()
        {
            return m_chart;
        }

        /// <summary>
        /// Only the reference is replaced. The stored m_nLeft/m_nTop/m_nWidth/m_nHeight are not
        /// applied to the new chart until a geometry setter runs again.
        /// </summary>
        public void UpdateChart(Chart chart)
        {
            m_chart = chart;
        }

        ////////////////////////////////////
        // SetData(ReportMaxWebViewer viewer, DataRow row)
        public override void SetData(ReportMaxWebViewer viewer, DataRow row)
        {
        }

        ////////////////////////////////////
        // FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {
            return base.FormatControl(viewer, PageIn, ref PageOut);
        }

        ////////////////////////////////////
        // Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
        public override void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
        {
            base.Paint(viewer, writer, rcBounds);
        }

        ////////////////////////////////////
        // Print(UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
        public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds,
                            double nScaleX, double nScaleY, Region rgnSection)
        {
            // Builds the region the chart may show, in three cases. A partial control that is
            // finished shows from m_nPartialBegin to the bottom. A partial control that is not
            // finished shows from m_nPartialBegin to m_nPartialEnd. A whole control shows its full
            // bounds. Offsets are scaled by nScaleY.
            Region  rgn = null;

            if (m_bPartial == true)
            {
                if (m_bPartialFinished == true)
                {
                    // Example: Top 100, Height 200, m_nPartialBegin 50 and nScaleY 2 give a top of
                    // 200 and a height of 100, before the one-pixel inflate on each side.
                    RectangleF  rcFinish = new RectangleF(rcBounds.Left,
                        (float)(rcBounds.Top + (m_nPartialBegin * nScaleY)),
                        rcBounds.Width,
                        (float)(rcBounds.Height - (m_nPartialBegin * nScaleY)));
                    rcFinish.Inflate(1f, 1f);
                    rgn = new Region(rcFinish);
                }
                else
                {
                    // With the same numbers and m_nPartialEnd 80, the slice starts at 200 and is
                    // (80-50)*2 = 60 high.
                    RectangleF  rcBegin = new RectangleF(rcBounds.Left,
                                         (float)(rcBounds.Top + (m_nPartialBegin * nScaleY)),
                                        rcBounds.Width,
                                        (float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
                    rcBegin.Inflate(1f, 1f);
                    rgn = new Region(rcBegin);
                }
            }
            else
            {
                RectangleF  rc = new RectangleF(rcBounds.Left,
                                    rcBounds.Top,
                                    rcBounds.Width,
                                    rcBounds.Height);
                rc.Inflate(1f, 1f);
                rgn = new Region(rc);
            }

            // The section region replaces any existing clip, then the control region is
            // intersected with it. Drawing therefore appears only where both overlap.
            g.SetClip(rgnSection, CombineMode.Replace);
            g.SetClip(rgn, CombineMode.Intersect);

            // The bitmap takes the size of the full bounds and the resolution of g. The whole
            // chart is rendered into it, and the clip hides the parts outside the slice.
            Bitmap  bmp 
                = new Bitmap(rcBounds.Width, rcBounds.Height, g);

            Rectangle    rcSize = new Rectangle(0, 0, rcBounds.Width, rcBounds.Height);
            m_chart.DrawToBitmap(bmp, rcSize);

            g.DrawImage(bmp, rcBounds);
            bmp.Dispose();
            bmp = null;

            // ResetClip clears the clip to unbounded rather than restoring whatever clip the
            // caller had before Print.
            g.ResetClip();
            rgn.Dispose();
            rgn = null;
        }
    }
}
