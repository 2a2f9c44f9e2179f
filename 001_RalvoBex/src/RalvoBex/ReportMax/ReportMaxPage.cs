/*
 * Holds the layout and data settings of one report page: size, page and frame margins, frame
 * style, background image, grid options, query text, connection string and the list of sections it
 * contains. Lengths are stored as integer device pixels and exposed as doubles in the page's
 * chosen unit. Each converting property opens a temporary Graphics, switches its PageUnit, runs
 * TransformPoints and disposes it. SetInfoScript rebuilds a page from a tagged text script: header
 * attributes go through ProcessKeyValueScript, a Base64 image is decoded, and each SECTION block
 * is handed to a new ReportMaxSection. Clone copies the settings onto another page, and
 * FindControl searches the sections' controls by name.
 */
using Microsoft.Win32;

using System;
using System.IO;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Public fields and properties reach the same state, but the m_ length fields hold raw pixels,
    /// so writing a length field directly skips the unit conversion that the matching property
    /// applies.
    /// </summary>
    public class ReportMaxPage
    {
        /// <summary>
        /// Page width in device pixels of the conversion Graphics, exposed in the current unit by
        /// PrintWidth; no property exposes m_nHeight.
        /// </summary>
        public int m_nWidth = 614;
        public int m_nHeight = 621;
        /// <summary>
        /// Frame settings: curve width and height are kept as given with no unit conversion, while
        /// the four border margins below are device pixels converted by FrameLeftMargin,
        /// FrameTopMargin, FrameRightMargin and FrameBottomMargin.
        /// </summary>
        public rmBorderStyle m_nFrameStyle;
        public Color m_crBorderColor = Color.Black;
        public short m_nBorderWidth = 1;
        public short m_nCurveWidth = 60;
        public short m_nCurveHeight = 60;
        public int m_nBorderLeftMargin = 30;
        public int m_nBorderTopMargin = 30;
        public int m_nBorderRightMargin = 30;
        public int m_nBorderBottomMargin = 30;
        /// <summary>
        /// Owned by the page: the Image setter disposes the bitmap held here before replacing it,
        /// and Clone gives the copy its own duplicate.
        /// </summary>
        public Bitmap m_Image = null;
        public bool m_bInsideFrame;
        public rmImageStyle m_nImageStyle = rmImageStyle.rmImageStyleCentered;
        /// <summary>
        /// Image offset in device pixels, read and written in the current unit through ImageLeft
        /// and ImageTop; with no initializer it starts at 0.
        /// </summary>
        public int m_nLeft;
        public int m_nTop = 0;
        public bool m_bTranslucent = false;
        public short m_nTranslucencyLevel = 128;
        public string m_strName = "";
        /// <summary>
        /// Grid values are stored as given; GridSpacing gets no unit conversion.
        /// </summary>
        public bool m_bShowGrid = true;
        public bool m_bAlignToGrid = false;
        public short m_nGridSpacing = 15;
        /// <summary>
        /// Sections in script order; SetInfoScript clears and refills this list, and FindControl
        /// walks it in this order.
        /// </summary>
        public List<ReportMaxSection> m_aSections = new List<ReportMaxSection>();
        /// <summary>
        /// Set from the SQL, ConnectionString and UseReportConnection script keys; Clone copies
        /// only the UseReportConnection flag of the three.
        /// </summary>
        public string m_strSQL = "";
        public string m_strConnectionString = "";
        public bool m_bUseReportConnection = false;
        /// <summary>
        /// Page margins in device pixels, converted by LeftMargin, TopMargin, RightMargin and
        /// BottomMargin.
        /// </summary>
        public int m_nLeftMargin = 30;
        public int m_nTopMargin = 30;
        public int m_nRightMargin = 30;
        public int m_nBottomMargin = 30;
        public rmPrintOrientation m_nOrientation;
        /// <summary>
        /// Chooses the unit of every converting property: inches use GraphicsUnit.Inch, centimetres
        /// use millimetres divided by ten, and any other value is treated as millimetres. With no
        /// initializer it starts at the enum's zero value.
        /// </summary>
        public rmUnitType m_nUnitType;
        /// <summary>
        /// Set from the PageSize script key and copied by Clone.
        /// </summary>
        public int m_nPageSizeIndex = 0;
        /// <summary>
        /// Starts at -1 and is replaced by the MaxRows script key.
        /// </summary>
        public long m_nMaxRows = -1;
        /// <summary>
        /// True on a page built by the constructor; Clone sets it false on the copy.
        /// </summary>
        public bool m_bOriginal = true;
        public ReportMaxViewer m_Viewer;
        /// <summary>
        /// Refers to the page itself after construction; Clone hands the copy the source's
        /// reference, so a clone refers to the same page the source does, which is the source
        /// itself unless the source was also a clone.
        /// </summary>
        public ReportMaxPage m_DatasourcePage;
        public string m_strDocumentName = "";

        public ReportMaxPage()
        {
            m_DatasourcePage = this;
        }

        public string Name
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

        public bool ShowGrid
        {
            get
            {
                return m_bShowGrid;
            }
            set
            {
                m_bShowGrid = value;
            }
        }

        public short GridSpacing
        {
            get
            {
                return m_nGridSpacing;
            }
            set
            {
                m_nGridSpacing = value;
            }
        }

        public bool AlignToGrid
        {
            get
            {
                return m_bAlignToGrid;
            }
            set
            {
                m_bAlignToGrid = value;
            }
        }

        /// <summary>
        /// Converts m_nWidth from device pixels to the current unit through a one-element point
        /// list in which only X is used. Example on a 96 DPI Graphics in inches: 614 pixels read
        /// back as 614 / 96, about 6.40.
        /// </summary>
        public double PrintWidth
        {
            get
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();

                arrPt.Add(new Point(m_nWidth, 0));
                hwnd = new IntPtr();
                // A Graphics created from a zero window handle supplies the device resolution, and
                // its DPI decides how many pixels one unit maps to.
                Graphics g = Graphics.FromHwnd(hwnd);
                PhysicalToLogicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                double ret;
                ret = arrPt[0].X;
                arrPt.Clear();
                arrPt = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();
                arrPt.Add(new PointF((float)value, 0));
                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                LogicalToPhysicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                long lDif;
                // Adding the difference to m_nWidth nets out to the rounded device X, so m_nWidth
                // ends up equal to Math.Round of the converted value; for example 6.4 inches at 96
                // DPI is 614.4 pixels, stored as 614.
                lDif = (long)Math.Round(arrPt[0].X) - m_nWidth;
                m_nWidth = m_nWidth + (int)lDif;
                arrPt.Clear();
                arrPt = null;
            }
        }

        public rmPrintOrientation Orientation
        {
            get
            {
                return m_nOrientation;
            }
            set
            {
                m_nOrientation = value;
            }
        }

        public rmBorderStyle FrameStyle
        {
            get
            {
                return m_nFrameStyle;
            }
            set
            {
                m_nFrameStyle = value;
            }
        }

        public short FrameWidth
        {
            get
            {
                return m_nBorderWidth;
            }
            set
            {
                m_nBorderWidth = value;
            }
        }

        public Color FrameColor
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

        /// <summary>
        /// Same round trip as PrintWidth for the frame's left margin; the setter stores the rounded
        /// pixel value directly, and the top, right and bottom frame margins repeat the pattern on
        /// their own fields.
        /// </summary>
        public double FrameLeftMargin
        {
            get
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();
                arrPt.Add(new Point(m_nBorderLeftMargin, 0));
                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                PhysicalToLogicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                double ret;
                ret = arrPt[0].X;
                arrPt.Clear();
                arrPt = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();
                arrPt.Add(new PointF((float)value, 0));
                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                LogicalToPhysicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                // Rounding to whole pixels means a value read back can differ from the one
                // written: 1 cm at 96 DPI is 37.795 pixels, stored as 38, which reads back as
                // about 1.005 cm.
                m_nBorderLeftMargin = (int)Math.Round(arrPt[0].X);
                arrPt.Clear();
                arrPt = null;
            }
        }
        public double FrameTopMargin
        {
            get
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();
                arrPt.Add(new Point(m_nBorderTopMargin, 0));
                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                PhysicalToLogicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                double ret;
                ret = arrPt[0].X;
                arrPt.Clear();
                arrPt = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();
                arrPt.Add(new PointF((float)value, 0));
                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                LogicalToPhysicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                m_nBorderTopMargin = (int)Math.Round(arrPt[0].X);
                arrPt.Clear();
                arrPt = null;
            }
        }

        public double FrameRightMargin
        {
            get
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();
                arrPt.Add(new Point(m_nBorderRightMargin, 0));
                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                PhysicalToLogicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                double ret;
                ret = arrPt[0].X;
                arrPt.Clear();
                arrPt = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();
                arrPt.Add(new PointF((float)value, 0));
                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                LogicalToPhysicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                m_nBorderRightMargin = (int)Math.Round(arrPt[0].X);
                arrPt.Clear();
                arrPt = null;
            }
        }

        public double FrameBottomMargin
        {
            get
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();
                arrPt.Add(new Point(m_nBorderBottomMargin, 0));
                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                PhysicalToLogicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                double ret;
                ret = arrPt[0].X;
                arrPt.Clear();
                arrPt = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                List<System.Drawing.PointF> arrPt = new List<System.Drawing.PointF>();
                arrPt.Add(new PointF((float)value, 0));

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                LogicalToPhysicalPoint(g, ref arrPt, 1);
                g.Dispose(); //  close the device context
                g = null;
                m_nBorderBottomMargin = (int)Math.Round(arrPt[0].X);
                arrPt.Clear();
                arrPt = null;
            }
        }

        public short FrameCurveWidth
        {
            get
            {
                return m_nCurveWidth;
            }
            set
            {
                m_nCurveWidth = value;
            }
        }

        public short FrameCurveHeight
        {
            get
            {
                return m_nCurveHeight;
            }
            set
            {
                m_nCurveHeight = value;
            }
        }

        /// <summary>
        /// Disposes the bitmap currently held before taking the new one, so a caller must not keep
        /// using a bitmap it has replaced; assigning null just releases the current image.
        /// </summary>
        public Bitmap Image
        {
            get
            {
                return m_Image;
            }
            set
            {
                if (m_Image != null)
                {
                    m_Image.Dispose();
                }
                m_Image = value;
            }
        }

        public rmImageStyle ImageStyle
        {
            get
            {
                return m_nImageStyle;
            }
            set
            {
                m_nImageStyle = value;
            }
        }

        public bool ImageInsideFrame
        {
            get
            {
                return m_bInsideFrame;
            }
            set
            {
                m_bInsideFrame = value;
            }
        }

        /// <summary>
        /// Uses the single-value converters instead of a point list; the setter rounds to the
        /// nearest pixel into m_nLeft, and ImageTop does the same with m_nTop.
        /// </summary>
        public double ImageLeft
        {
            get
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                double ret;
                ret = PhysicalToLogicalPoint(g, m_nLeft);
                g.Dispose(); //  close the device context
                g = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                m_nLeft = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        public double ImageTop
        {
            get
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                double ret;
                ret = PhysicalToLogicalPoint(g, m_nTop);
                g.Dispose(); //  close the device context
                g = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                m_nTop = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        public bool TranslucentImage
        {
            get
            {
                return m_bTranslucent;
            }
            set
            {
                m_bTranslucent = value;
            }
        }

        public short ImageTranslucencyLevel
        {
            get
            {
                return m_nTranslucencyLevel;
            }
            set
            {
                m_nTranslucencyLevel = value;
            }
        }

        public rmUnitType UnitType
        {
            get
            {
                return m_nUnitType;
            }
            set
            {
                m_nUnitType = value;
            }
        }

        public string ConnectionString
        {
            get
            {
                return m_strConnectionString;
            }
            set
            {
                m_strConnectionString = value;
            }
        }

        public string SQL
        {
            get
            {
                return m_strSQL;
            }
            set
            {
                m_strSQL = value;
            }
        }

        public string DocumentName
        {
            get
            {
                return m_strDocumentName;
            }
            set
            {
                m_strDocumentName = value;
            }
        }

        /// <summary>
        /// Page margins use the same single-value conversion as ImageLeft, reading and writing
        /// m_nLeftMargin here and the matching field in the three margin properties that follow.
        /// </summary>
        public double LeftMargin
        {
            get
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                double ret;
                ret = PhysicalToLogicalPoint(g, m_nLeftMargin);
                g.Dispose(); // close the device context
                g = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                m_nLeftMargin = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        public double TopMargin
        {
            get
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                double ret;
                ret = PhysicalToLogicalPoint(g, m_nTopMargin);
                g.Dispose(); // close the device context
                g = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                m_nTopMargin = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        public double RightMargin
        {
            get
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                double ret;
                ret = PhysicalToLogicalPoint(g, m_nRightMargin);
                g.Dispose(); // close the device context
                g = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                m_nRightMargin = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        public double BottomMargin
        {
            get
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                double ret;
                ret = PhysicalToLogicalPoint(g, m_nBottomMargin);
                g.Dispose(); // close the device context
                g = null;
                return ret;
            }
            set
            {
                IntPtr hwnd;

                hwnd = new IntPtr();
                Graphics g = Graphics.FromHwnd(hwnd);
                m_nBottomMargin = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        public bool UseReportConnection
        {
            get
            {
                return m_bUseReportConnection;
            }
            set
            {
                m_bUseReportConnection = value;
            }
        }

        public long MaxRows
        {
            get
            {
                return m_nMaxRows;
            }
            set
            {
                m_nMaxRows = value;
            }
        }

        /// <summary>
        /// Converts the points in pts from the current unit to device pixels in place. Centimetre
        /// values are first scaled to millimetres for the first nPtCount entries, so nPtCount must
        /// not exceed pts.Count. Example: 2.5 cm becomes 25 mm, which at 96 DPI is 25 / 25.4 × 96,
        /// about 94.49 pixels.
        /// </summary>
        public void LogicalToPhysicalPoint(Graphics g, ref System.Collections.Generic.List<System.Drawing.PointF> pts, int nPtCount)
        {
            int i;
            if (m_nUnitType == rmUnitType.rmUnitTypeCentimeter)
            {
                for (i = 0; i < nPtCount; i++)
                {
                    pts[i] = new System.Drawing.PointF(pts[i].X * 10, pts[i].Y * 10);
                }
            }

            System.Drawing.PointF[] poiBuffer;
            poiBuffer = pts.ToArray();
            GraphicsUnit graphicsUnit;
            // The caller's PageUnit is saved here and restored after the transform, so the
            // Graphics is handed back in the unit it came with.
            graphicsUnit = g.PageUnit;
            if (m_nUnitType == rmUnitType.rmUnitTypeInches)
            {
                g.PageUnit = GraphicsUnit.Inch;
            }
            else
            {
                g.PageUnit = GraphicsUnit.Millimeter;
            }
            // TransformPoints takes the destination space first, so this maps Page coordinates in
            // inches or millimetres to Device pixels.
            g.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Device,
                System.Drawing.Drawing2D.CoordinateSpace.Page, poiBuffer);
            for (i = 0; i < poiBuffer.Length; i++)
            {
                pts[i] = poiBuffer[i];
            }

            g.PageUnit = graphicsUnit;
            poiBuffer = null;
        }

        /// <summary>
        /// Inverse of the list overload above: maps device pixels to inches or millimetres and then
        /// divides by ten when the unit is centimetres, writing the results back into pts.
        /// </summary>
        public void PhysicalToLogicalPoint(Graphics g, ref System.Collections.Generic.List<System.Drawing.PointF> pts, int nPtCount)
        {
            PointF[] poiBuffer;
            poiBuffer = pts.ToArray();
            GraphicsUnit graphicsUnit;
            graphicsUnit = g.PageUnit;
            if (m_nUnitType == rmUnitType.rmUnitTypeInches)
            {
                g.PageUnit = GraphicsUnit.Inch;
            }
            else
            {
                g.PageUnit = GraphicsUnit.Millimeter;
            }
            // Destination Page, source Device: pixels become inches or millimetres.
            g.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Page,
                System.Drawing.Drawing2D.CoordinateSpace.Device, poiBuffer);

            for (int i = 0; i < poiBuffer.Length; i++)
            {
                if (m_nUnitType == rmUnitType.rmUnitTypeCentimeter)
                {
                    poiBuffer[i] =
                       new System.Drawing.PointF(poiBuffer[i].X / 10, poiBuffer[i].Y / 10);
                }
                pts[i] = poiBuffer[i];
            }

            g.PageUnit = graphicsUnit;
            poiBuffer = null;
        }

        /// <summary>
        /// Single-value form used by the margin and image-offset properties: one point with Y = 0
        /// is transformed and its X rounded to the nearest pixel. Math.Round rounds halves to even,
        /// so 94.5 pixels becomes 94.
        /// </summary>
        public int LogicalToPhysicalPoint(Graphics g, double nValue)
        {
            System.Drawing.PointF[] poiBuffer;
            poiBuffer = new PointF[] { new PointF((float)((m_nUnitType == rmUnitType.rmUnitTypeCentimeter) ? (nValue * 10) : nValue), 0) };
            GraphicsUnit graphicsUnit;
            graphicsUnit = g.PageUnit;
            if (m_nUnitType == rmUnitType.rmUnitTypeInches)
            {
                g.PageUnit = GraphicsUnit.Inch;
            }
            else
            {
                g.PageUnit = GraphicsUnit.Millimeter;
            }

            g.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Device,
                System.Drawing.Drawing2D.CoordinateSpace.Page, poiBuffer);

            int ret;
            ret = (int)Math.Round(poiBuffer[0].X);
            poiBuffer = null;
            g.PageUnit = graphicsUnit;

            return ret;
        }

        /// <summary>
        /// Reverse of the method above; the result is left unrounded, and centimetres are derived
        /// from millimetres divided by ten.
        /// </summary>
        public double PhysicalToLogicalPoint(Graphics g, int nValue)
        {
            System.Drawing.PointF[] poiBuffer;
            poiBuffer = new PointF[] { new PointF(nValue, 0) };
            GraphicsUnit graphicsUnit;
            graphicsUnit = g.PageUnit;
            if (m_nUnitType == rmUnitType.rmUnitTypeInches)
            {
                g.PageUnit = GraphicsUnit.Inch;
            }
            else
            {
                g.PageUnit = GraphicsUnit.Millimeter;
            }

            g.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Page,
                System.Drawing.Drawing2D.CoordinateSpace.Device, poiBuffer);

            double ret;
            ret = (double)((m_nUnitType == rmUnitType.rmUnitTypeCentimeter) ? (poiBuffer[0].X / 10d) : poiBuffer[0].X);
            poiBuffer = null;
            g.PageUnit = graphicsUnit;

            return ret;
        }

        /// <summary>
        /// Rebuilds the page from a tagged script. The header runs from "&lt;PAGE " up to the first
        /// "&lt;IMG&gt;", and if either tag is missing the method returns with nothing changed.
        /// Header attributes are applied in script order, and because every length setter converts
        /// with the current m_nUnitType, UnitType must come before any width, margin or image
        /// offset it is meant to govern.
        /// </summary>
        public void SetInfoScript(string strScript)
        {
            string strKeyValue = "";
            string strBuffer = "";

            int ptrBegin = strScript.IndexOf("<PAGE ");
            int ptrHeaderEnd = strScript.IndexOf("<IMG>");
            if (ptrBegin == -1 || ptrHeaderEnd == -1)
            {
                return;
            }
            // Everything from <IMG> onward holds the image and the sections; the header substring
            // keeps one extra character, the '<' of <IMG>, which the tokenizer collects as an
            // unquoted character.
            string strSections = strScript.Substring(ptrHeaderEnd);
            strKeyValue = strScript.Substring(ptrBegin, (ptrHeaderEnd - ptrBegin) + 1);

            int nMaxLength;
            nMaxLength = strKeyValue.Length;

            int nCounter = 0;
            bool bFirst = true;

            int iTindex;
            // Starts after the six characters of "<PAGE ". Outside quotes, spaces and tabs are
            // dropped and other characters collected; the first quote switches to value mode, and
            // a later quote not followed by another quote ends the attribute, which is passed
            // whole to ProcessKeyValueScript. Example: Name="Main" ShowGrid="0" yields the tokens
            // Name="Main" and ShowGrid="0".
            for (iTindex = 6; iTindex < nMaxLength; iTindex++)
            {
                if (!bFirst && strKeyValue[iTindex] == '"' && strKeyValue[iTindex + 1] != '"')
                {
                    strBuffer = strBuffer + strKeyValue[iTindex];
                    ProcessKeyValueScript(strBuffer);
                    nCounter = 0;
                    strBuffer = "";
                    bFirst = true;
                }
                else if (bFirst && strKeyValue[iTindex] == '"')
                {
                    strBuffer = strBuffer + strKeyValue[iTindex];
                    nCounter++;
                    bFirst = false;
                }
                else if (bFirst == true)
                {
                    if (strKeyValue[iTindex] != ' ' &&
                        strKeyValue[iTindex] != '\t')
                    {
                        strBuffer = strBuffer + strKeyValue[iTindex];
                        nCounter++;
                    }
                }
                else
                {
                    strBuffer = strBuffer + strKeyValue[iTindex];
                    nCounter++;
                }
            }
            // binary code start
            ReportMaxSection sc;

            // strSections begins with <IMG>, so nIMGBegin is 0 and the Base64 text runs from
            // offset 5, the length of "<IMG>", up to the closing tag. A missing closing tag or an
            // empty element leaves strKeyValue empty and the page without an image.
            int nIMGBegin = strSections.IndexOf("<IMG>");
            int nIMGEnd = strSections.IndexOf("</IMG>");
            string strIMGHeader = strSections.Substring(nIMGBegin);

            strKeyValue = "";
            if (nIMGBegin > -1 && nIMGEnd > -1)
            {
                strKeyValue = strIMGHeader.Substring(5, (nIMGEnd - nIMGBegin) - 5);
            }

            // Setting Image to null disposes any bitmap loaded earlier, so a script without image
            // data clears it.
            Image = null;

            if (strKeyValue != "")
            {
                int nMaxIMGLen = strKeyValue.Length;
                char[] imageData = strKeyValue.ToCharArray();

                // Text that is not valid Base64 makes Convert.FromBase64CharArray throw a
                // FormatException, leaving the header applied, the image cleared and the old
                // sections still in place.
                byte[] data = Convert.FromBase64CharArray(imageData, 0, nMaxIMGLen);
                MemoryStream ms = new MemoryStream(data);
                Bitmap objImage = (Bitmap)Bitmap.FromStream(ms);
                // Bitmap.FromStream needs its stream for the image's lifetime, so the picture is
                // copied into an independent Bitmap before the stream-backed one is disposed.
                Bitmap objPicture = new Bitmap(objImage);
                if (objImage != null)
                {
                    Image = objPicture;
                }

                objImage.Dispose();
                objImage = null;
                objPicture = null;
            }
            // binary code end
            m_aSections.Clear();

            // The old sections are dropped, not reused. Each pass takes one block from a "<SECTION
            // " tag through its "</SECTION>", and the loop stops as soon as either tag is no
            // longer found.
            int iPtrBegin = strSections.IndexOf("<SECTION ");
            int iPtrHeaderEnd = strSections.IndexOf("</SECTION>");

            nIMGEnd = iPtrBegin;

            while (iPtrBegin > -1 && iPtrHeaderEnd > -1)
            {
                // 10 is the length of "</SECTION>", so each block runs from its own start tag to its
                // closing tag. The search for the next block starts past that tag.
                strKeyValue = strSections.Substring(iPtrBegin, (iPtrHeaderEnd - iPtrBegin) + 10);
                // The section gets its page reference and its place in the list before its own
                // SetInfoScript runs, so sections keep the order they have in the script.
                sc = new ReportMaxSection();
                sc.m_Page = this;
                m_aSections.Add(sc);
                sc.SetInfoScript(strKeyValue);
                nIMGEnd = iPtrHeaderEnd + 10;
                iPtrBegin = strSections.IndexOf("<SECTION ",
                    nIMGEnd);
                iPtrHeaderEnd = strSections.IndexOf("</SECTION>",
                    nIMGEnd);
            }
            strKeyValue = null;
            strBuffer = null;
        }

        /// <summary>
        /// Parses one Key="value" token. Characters before the first '=' form the key; the quote
        /// after '=' is skipped, and the characters up to the next quote form the value, which is
        /// applied when that quote is reached. Keys match exactly and case-sensitively, and an
        /// unknown key is ignored. A value that does not parse as its type makes Convert throw,
        /// leaving earlier attributes applied.
        /// </summary>
        public void ProcessKeyValueScript(string lpKeyValue)
        {
            int nLength = lpKeyValue.Length;
            string strBuffer = "";
            int nCounter = 0;
            bool bFirst = true;
            string strKeyBuffer = "";

            for (int iTmp = 0; iTmp < nLength; iTmp++)
            {
                if (bFirst && lpKeyValue[iTmp] == '=')
                {
                    strKeyBuffer = strBuffer;
                    bFirst = false;
                    // Skips the opening quote so it is not taken as the closing one; without that
                    // quote the value runs up to the first quote found later.
                    if (lpKeyValue[iTmp + 1] == '"')
                    {
                        iTmp++;
                    }
                    nCounter = 0;
                    strBuffer = "";
                }
                else if (bFirst == false && lpKeyValue[iTmp] == '"')
                {
                    if (strKeyBuffer == "Name")
                    {
                        m_strName = strBuffer;
                    }
                    else if (strKeyBuffer == "ConnectionString")
                    {
                        ConnectionString = strBuffer;
                    }
                    else if (strKeyBuffer == "SQL")
                    {
                        SQL = strBuffer;
                    }
                    else if (strKeyBuffer == "DocumentName")
                    {
                        DocumentName = strBuffer;
                    }
                    else if (strKeyBuffer == "UseReportConnection")
                    {
                        // Flags accept any integer: zero gives false and every other number true,
                        // so "2" also yields true; ShowGrid, AlignToGrid, ImageInsideFrame and
                        // TranslucentImage follow the same rule.
                        UseReportConnection = (Convert.ToInt16(strBuffer) == 0 ? false : true);
                    }
                    else if (strKeyBuffer == "UnitType")
                    {
                        UnitType = (rmUnitType)Convert.ToInt32(strBuffer);
                    }
                    else if (strKeyBuffer == "Orientation")
                    {
                        Orientation = (rmPrintOrientation)Convert.ToInt32(strBuffer);
                    }
                    else if (strKeyBuffer == "MaxRows")
                    {
                        // MaxRows is stored as a long but parsed as a 32-bit integer, so text
                        // beyond the Int32 range throws an OverflowException.
                        MaxRows = Convert.ToInt32(strBuffer);
                    }
                    else if (strKeyBuffer == "FrameStyle")
                    {
                        FrameStyle = (rmBorderStyle)Convert.ToInt32(strBuffer);
                    }
                    else if (strKeyBuffer == "FrameWidth")
                    {
                        FrameWidth = Convert.ToInt16(strBuffer);
                    }
                    else if (strKeyBuffer == "FrameCurveWidth")
                    {
                        FrameCurveWidth = Convert.ToInt16(strBuffer);
                    }
                    else if (strKeyBuffer == "FrameCurveHeight")
                    {
                        FrameCurveHeight = Convert.ToInt16(strBuffer);
                    }
                    else if (strKeyBuffer == "ImageStyle")
                    {
                        ImageStyle = (rmImageStyle)Convert.ToInt32(strBuffer);
                    }
                    else if (strKeyBuffer == "ImageTranslucencyLevel")
                    {
                        ImageTranslucencyLevel = Convert.ToInt16(strBuffer);
                    }
                    else if (strKeyBuffer == "ShowGrid")
                    {
                        ShowGrid = (Convert.ToInt16(strBuffer) == 0 ? false : true);
                    }
                    else if (strKeyBuffer == "AlignToGrid")
                    {
                        AlignToGrid = (Convert.ToInt16(strBuffer) == 0 ? false : true);
                    }
                    else if (strKeyBuffer == "ImageInsideFrame")
                    {
                        ImageInsideFrame = (Convert.ToInt16(strBuffer) == 0 ? false : true);
                    }
                    else if (strKeyBuffer == "TranslucentImage")
                    {
                        TranslucentImage = (Convert.ToInt16(strBuffer) == 0 ? false : true);
                    }
                    else if (strKeyBuffer == "FrameColor")
                    {
                        // Expects three space-separated decimal components, so "255 128 0" gives R
                        // 255, G 128, B 0 with alpha 255; fewer than three parts throws
                        // IndexOutOfRangeException, and a component outside 0 to 255 makes
                        // Color.FromArgb throw ArgumentException.
                        string[] strColor = strBuffer.Split(new Char[] { ' ' });
                        int R = 0, G = 0, B = 0;
                        R = Convert.ToInt32(strColor[0]);
                        G = Convert.ToInt32(strColor[1]);
                        B = Convert.ToInt32(strColor[2]);
                        FrameColor = Color.FromArgb(R, G, B);
                        strColor = null;
                    }
                    else if (strKeyBuffer == "GridSpacing")
                    {
                        GridSpacing = Convert.ToInt16(strBuffer);
                    }
                    else if (strKeyBuffer == "PrintWidth")
                    {
                        // Lengths are parsed with the invariant culture, so "6.4" means six point
                        // four whatever the system locale, while the integer keys use Convert's
                        // current-culture parsing.
                        PrintWidth = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "FrameLeftMargin")
                    {
                        FrameLeftMargin = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "FrameTopMargin")
                    {
                        FrameTopMargin = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "FrameRightMargin")
                    {
                        FrameRightMargin = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "FrameBottomMargin")
                    {
                        FrameBottomMargin = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "LeftMargin")
                    {
                        LeftMargin = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "TopMargin")
                    {
                        TopMargin = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "RightMargin")
                    {
                        RightMargin = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "BottomMargin")
                    {
                        BottomMargin = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "ImageLeft")
                    {
                        ImageLeft = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "ImageTop")
                    {
                        ImageTop = Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (strKeyBuffer == "PageSize")
                    {
                        m_nPageSizeIndex = Convert.ToInt32(strBuffer);
                    }
                }
                else
                {
                    strBuffer = strBuffer + lpKeyValue[iTmp];
                    nCounter++;
                }
            }

            strBuffer = null;
        }

        /// <summary>
        /// Copies layout, frame, image, grid and unit settings into an existing page and marks it
        /// as not original; Name, SQL, ConnectionString, DocumentName and m_Viewer are not copied.
        /// With bCopySections, each section is cloned into a new ReportMaxSection and added after
        /// any sections the copy already holds, so the target should start empty.
        /// </summary>
        public void Clone(ReportMaxPage copy, bool bCopySections)
        {
            copy.m_nWidth = m_nWidth;
            copy.m_nHeight = m_nHeight;
            copy.m_bOriginal = false;
            copy.m_nFrameStyle = m_nFrameStyle;
            copy.m_crBorderColor = m_crBorderColor;
            copy.m_nBorderWidth = m_nBorderWidth;
            copy.m_nCurveWidth = m_nCurveWidth;
            copy.m_nCurveHeight = m_nCurveHeight;
            copy.m_nBorderLeftMargin = m_nBorderLeftMargin;
            copy.m_nBorderTopMargin = m_nBorderTopMargin;
            copy.m_nBorderRightMargin = m_nBorderRightMargin;
            copy.m_nBorderBottomMargin = m_nBorderBottomMargin;
            copy.m_nLeftMargin = m_nLeftMargin;
            copy.m_nTopMargin = m_nTopMargin;
            copy.m_nRightMargin = m_nRightMargin;
            copy.m_nBottomMargin = m_nBottomMargin;
            copy.m_nPageSizeIndex = m_nPageSizeIndex;
            copy.m_nMaxRows = m_nMaxRows;
            copy.m_DatasourcePage = m_DatasourcePage;
            // The copy gets its own duplicate of the Bitmap, so setting Image on either page
            // disposes only that page's bitmap.
            copy.m_Image = (m_Image == null) ? null : (Bitmap)m_Image.Clone();
            copy.m_bInsideFrame = m_bInsideFrame;
            copy.m_nImageStyle = m_nImageStyle;
            copy.m_nLeft = m_nLeft;
            copy.m_nTop = m_nTop;
            copy.m_bTranslucent = m_bTranslucent;
            copy.m_nTranslucencyLevel = m_nTranslucencyLevel;
            copy.m_bUseReportConnection = m_bUseReportConnection;
            copy.m_bShowGrid = m_bShowGrid;
            copy.m_bAlignToGrid = m_bAlignToGrid;
            copy.m_nGridSpacing = m_nGridSpacing;
            copy.m_nOrientation = m_nOrientation;
            copy.m_nUnitType = m_nUnitType;
            if (bCopySections)
            {
                ReportMaxSection sc, newSc;
                for (int i = 0; i < m_aSections.Count; i++)
                {
                    sc = m_aSections[i];
                    newSc = new ReportMaxSection();
                    sc.Clone(newSc, true, true);
                    copy.m_aSections.Add(newSc);
                }
            }
        }

        /// <summary>
        /// Case-insensitive lookup over every section's m_aFields, returning the first match in
        /// section order and then field order, or null when nothing matches. Both names are
        /// upper-cased with the current culture, and a null sName throws.
        /// </summary>
        public ReportMaxControl FindControl(string sName)
        {
            sName = sName.ToUpper();
            foreach (ReportMaxSection sc in m_aSections)
            {
                foreach (ReportMaxControl ct in sc.m_aFields)
                {
                    if (ct.Name.ToUpper() == sName)
                    {
                        return ct;
                    }
                }
            }
            return null;
        }
    }
}
