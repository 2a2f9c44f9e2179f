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
    internal class BarcodeBase
    {
        internal int i_LenBuf;
        internal byte[] ia_Buf = new byte[4096];
        internal int i_Ratio = 3;

        public BarcodeBase()
        {
            // constructor
            //---
            Clear();
        }

        public void Clear()
        {
            ia_Buf = null;
            ia_Buf = new byte[4096];
            i_LenBuf = 0;
        }

        private int GetEncodeLength()
        {
            int i = 0;
            int j;
            int iLen = 0;

            for (j = 0; j < this.i_LenBuf; j++)
            {
                if ((this.ia_Buf[i] & 2) != 0)
                {
                    iLen += i_Ratio - 1;
                }
                i++;
            }
            return (iLen + this.i_LenBuf);
        }
        private int GetBufferLength()
        {
            return this.i_LenBuf;
        }
        private byte GetAt(int i)
        {
            return this.ia_Buf[i];
        }
        private int GetRatio()
        {
            return this.i_Ratio;
        }
        private int SetRatio(int iRatio)
        {
            this.i_Ratio = iRatio;
            if (this.i_Ratio <= 0)
            {
                this.i_Ratio = 1;
            }
            return (this.i_Ratio);
        }

        internal int DrawBarcode(Graphics g, int iX, int iY0, int iY10, int iY11,
            Color clrBar, Color clrSpace, int iPenW, int nWidth, int nAlignment)
        {
            Pen objPenBar = new System.Drawing.Pen(clrBar, (float)iPenW);
            Pen objPenSpace = new System.Drawing.Pen(clrSpace, (float)iPenW);
            int i = 0;
            int j;
            int icx = this.i_LenBuf;
            byte bBar;
            int k, iRatio, iY1;
            int iXEnd = 0;

            for (j = 0; j < icx; j++)
            {
                iRatio = ((this.ia_Buf[i] & 2) != 0) ? i_Ratio : 1;
                for (k = 0; k < iRatio; k++)
                {
                    iXEnd += iPenW;
                }
                i++;
            }

            // adjust postion
            //---
            i = 0;
            if (nAlignment == 2)
            {
                iX += (nWidth - iXEnd) / 2;
            }
            else if (nAlignment == 1)
            {
                iX = iX + (nWidth - iXEnd);
            }

            // draw barcode
            //---
            for (j = 0; j < icx; j++)
            {
                bBar = (byte)(this.ia_Buf[i] & 1);
                iRatio = ((this.ia_Buf[i] & 2) != 0) ? i_Ratio : 1;
                iY1 = ((this.ia_Buf[i] & 4) != 0) ? iY11 : iY10;

                for (k = 0; k < iRatio; k++)
                {
                    if (bBar != 0)
                    {
                        g.DrawLine(objPenBar, new Point(iX, iY0), new Point(iX, iY1));
                    }
                    else
                    {
                        g.DrawLine(objPenSpace, new Point(iX, iY0), new Point(iX, iY1));
                    }
                    iX += iPenW;
                }
                i++;
            }

            objPenSpace.Dispose();
            objPenSpace = null;
            objPenBar.Dispose();
            objPenBar = null;
            return iXEnd;
        }

        public struct IntString
        {
            public char ch;
            public string psz;

            public IntString(char c, string z)
            {
                ch = c;
                psz = z;
            }
        }
    }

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
                        this.Top = (double)Convert.ToDouble(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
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
            mycopy.Top = this.Top;
        }
        public override void SetData(ReportMaxWebViewer viewer, DataRow row)
        {
            // do nothing
        }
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
