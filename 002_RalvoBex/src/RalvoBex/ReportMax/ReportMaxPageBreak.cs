/*
 * Represents a page break in a report layout. Its settings come from a key="value" script read by
 * SetInfoScript and ProcessKeyValueScript. It loads no data, paints only through the base class,
 * and prints nothing. When formatted while enabled, it marks itself partial with an open-ended
 * band, registers in the viewer's m_aPartialControls and returns int.MaxValue; ExecuteReport's
 * no-data layout repeats its section sequence while that list has entries.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.ComponentModel.Design;



namespace RalvoBex.ReportMax
{
    public class ReportMaxPageBreak : ReportMaxControl
    {
        internal ReportMaxPage m_DatasourcePage;
        internal string m_strName = "";
        internal bool m_bEnabled = true;
        internal string m_strBuddy = "";
        public override string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }
        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }
        /// <summary>
        /// Takes and returns logical units, converted to or from the stored physical value through
        /// a screen Graphics that is created and disposed on each access.
        /// </summary>
        public double Top
        {
            get
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                double nTop = this.PhysicalToLogicalPoint(g, this.m_nTop);
                g.Dispose();
                return nTop;
            }
            set
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                this.m_nTop = this.LogicalToPhysicalPoint(g, value);
                g.Dispose();
            }
        }

        public override string Buddy
        {
            get { return m_strBuddy; }
            set { m_strBuddy = value; }
        }
        /// <summary>
        /// Scanning starts at index 11. iLevel counts the characters of the current pair, so spaces
        /// are dropped only before a pair begins. The first quote switches to the value, and the
        /// next quote ends it and sends the whole pair to ProcessKeyValueScript.
        /// </summary>
        public override void SetInfoScript(string strScript)
        {
            int nLen = strScript.Length;

            System.Text.StringBuilder sb
                = new System.Text.StringBuilder();
            bool bKey = true;
            int iLevel = 0;
            for (int i = 11; i < nLen; i++)
            {
                if (!bKey && strScript[i] == '\"')
                {
                    sb.Append(strScript[i]);
                    this.ProcessKeyValueScript(sb.ToString());

                    sb = null;
                    sb = new System.Text.StringBuilder();
                    bKey = true;
                    iLevel = 0;
                    continue;
                }
                else if (bKey && strScript[i] == '\"')
                {
                    sb.Append(strScript[i]);
                    bKey = false;
                    iLevel++;
                    continue;
                }
                else if (iLevel == 0 && strScript[i] == ' ')
                {
                    continue;
                }
                else
                {
                    sb.Append(strScript[i]);
                    iLevel++;
                }
            }
            sb = null;
        }
        /// <summary>
        /// Text before '=' is the key, the quote after it is skipped, and the closing quote applies
        /// the value. Only Name, Buddy, Enabled (0 is false, any other integer true) and Top, read
        /// with the invariant culture, are recognised; other keys are ignored.
        /// </summary>
        private void ProcessKeyValueScript(string strKeyValue)
        {
            int nLen = strKeyValue.Length;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int iLevel = 0;
            bool bKey = true;
            string strKey = "";
            for (int i = 0; i < nLen; i++)
            {
                if (bKey && strKeyValue[i] == '=')
                {
                    strKey = sb.ToString();
                    bKey = false;
                    if (strKeyValue[i + 1] == '\"')
                        i++;// escape \"
                    iLevel = 0;
                    sb = null;
                    sb = new System.Text.StringBuilder();
                    continue;
                }
                else if (!bKey && strKeyValue[i] == '\"')
                {
                    if (strKey == "Name")
                    {
                        this.m_strName = sb.ToString();
                    }
                    else if (strKey == "Buddy")
                    {
                        this.Buddy = sb.ToString();
                    }
                    else if (strKey == "Enabled")
                    {
                        this.Enabled = (Convert.ToInt16(sb.ToString()) == 0) ? false : true;
                    }
                    else if (strKey == "Top")
                    {
                        this.Top = Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }

                }
                else
                {
                    sb.Append(strKeyValue[i]);
                    iLevel++;
                }
            }
            sb = null;
        }
        public override void Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            base.Clone(ref copy, bCopyData);
            ReportMaxPageBreak mycopy = (ReportMaxPageBreak)copy;
            mycopy.Name = this.Name;
            mycopy.Buddy = this.Buddy;
            mycopy.Enabled = this.Enabled;
            // Top is copied through the logical-unit property, so the value is converted to
            // logical units and back rather than copied as stored.
            mycopy.Top = this.Top;
        }
        public override void SetData(ReportMaxWebViewer viewer, DataRow row)
        {
            // do nothing
        }
        /// <summary>
        /// PageOut always stays PageIn. An enabled break sets a band from 0 to int.MaxValue, adds
        /// itself to viewer.m_aPartialControls and returns int.MaxValue; a disabled one changes
        /// nothing and returns 0.
        /// </summary>
        public override int FormatControl(ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {
            PageOut = PageIn;
            if (this.m_bEnabled)
            {
                this.m_bPartial = true;
                this.m_nPartialEnd = int.MaxValue;
                this.m_nPartialBegin = 0;

                viewer.m_aPartialControls.Add(this);

                return int.MaxValue;
            }

            return 0;
        }
        public override void Paint(ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds)
        {
            base.Paint(viewer, writer, rcBounds);
        }
        public override void Print(System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
        {
        }
    }
}
