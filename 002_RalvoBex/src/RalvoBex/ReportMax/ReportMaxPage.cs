/*
 * Holds one report page's layout and data-source settings and rebuilds them, along with the page's
 * sections, from a tagged text script. Sizes, margins and image offsets are kept as whole screen
 * device units in public fields, while the matching double properties read and write them in the
 * page's logical unit (inches, millimeters or centimeters), converting each time through a
 * Graphics object for the screen. SetInfoScript drives loading: it splits out the PAGE attributes
 * and hands each key="value" pair to ProcessKeyValueScript, decodes the base64 IMG block into the
 * background image, then creates a ReportMaxSection for every SECTION block and lets it parse its
 * own text. Clone copies the layout, a separate copy of the image and, on request, copies of the
 * sections into another page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// A page owns its list of sections and its background bitmap; the bitmap is disposed when it
    /// is replaced through the Image property.
    /// </summary>
    public class ReportMaxPage
    {
        /// <summary>
        /// Device units; PrintWidth converts this value to and from the logical unit.
        /// </summary>
        public int m_nWidth = 614;	// Page width
        /// <summary>
        /// No property here converts the height; only Clone reads and writes it.
        /// </summary>
        public int m_nHeight = 621;	// Page height
        /// <summary>
        /// Set from the MaxRows script key through Convert.ToInt32, so script values are limited to
        /// the int range even though the field is long.
        /// </summary>
        public long m_nMaxRows = -1;		// Maximum rows to print from data source

        // Page Frame Settings
		public rmBorderStyle m_nFrameStyle;			// Page frame border style
		public Color m_crBorderColor = Color.Black;			// Border color
		public short m_nBorderWidth = 1;			// Border width used to draw border outline and page margin of frame     
		/// <summary>
		/// The curve sizes are kept exactly as given, with no unit conversion, unlike the frame
		/// margins below.
		/// </summary>
		public short m_nCurveWidth = 60;			// Page frame control border edge width (for rounded border styles)
		public short m_nCurveHeight = 60;			// Page frame control border edge height (for rounded border styles)

		/// <summary>
		/// The four frame margins are device units; FrameLeftMargin and its siblings convert them,
		/// each through the X coordinate of a one-point list.
		/// </summary>
		public int m_nBorderLeftMargin = 30;			// Border left margin
		public int m_nBorderTopMargin = 30;			// Border top margin
		public int m_nBorderRightMargin = 30;			// Page frame right margin
		public int m_nBorderBottomMargin = 30;			// Page frame bottom margin

        // Page Image Settings
		public Bitmap m_Image;				// Page background image
		public bool m_bInsideFrame;			// True = image inside frame, false = image fills whole page
		public rmImageStyle m_nImageStyle;			// Image tiled or stretched on page
        /// <summary>
        /// Image offsets are device units; ImageLeft and ImageTop convert them with the
        /// single-value conversion overloads.
        /// </summary>
        public int m_nLeft;					// Image left location
        public int m_nTop;					// Image top location
        public bool m_bTranslucent;				// True = translucent image, false = normal image
		public short m_nTranslucencyLevel = 128;	// Level of image translucency (used by background images)

        // Title
        public string m_strName = "";			// Name of object

        // Grid

		public bool m_bShowGrid = true;			// TRUE = visible
		/// <summary>
		/// Grid spacing is stored as given, with no unit conversion.
		/// </summary>
		public short m_nGridSpacing = 15;			// Width of grid snap and grid points

        // Aligment
		public bool m_bAlignToGrid;			// True = snap control outside rectangle of section to grid

        // Paper size
		public rmPrintOrientation m_nOrientation;		// Printing page orientation

		/// <summary>
		/// Chooses the conversion used by every logical-unit property: inches convert with
		/// GraphicsUnit.Inch, and every other value, centimeters included, converts with
		/// GraphicsUnit.Millimeter, with centimeters scaled by 10 on the way. Because the unit is
		/// read at conversion time, changing it does not rescale stored fields; it only changes how
		/// they are reported and how later values are stored.
		/// </summary>
		public rmUnitType m_nUnitType;				// Logical unit type used by page
		/// <summary>
		/// Read from the UseReportConnection script key as an integer flag.
		/// </summary>
		public bool m_bUseReportConnection;		// True = SQL database connection string same as page connection string

        // Sections
        public List<ReportMaxSection> m_aSections = new List<ReportMaxSection>();

        // Data source
        public string m_strSQL = "";			// SQL SELECT query to retrieve database records
        /// <summary>
        /// Set by the ConnectionString key; Clone does not copy it.
        /// </summary>
        public string m_strConnectionString = "";		// Database connection string

        /// <summary>
        /// Not assigned anywhere in this class and not copied by Clone.
        /// </summary>
        public ReportMaxWebViewer m_Viewer;				// Viewer that owns the page
		/// <summary>
		/// Starts as this page in the constructor. Clone hands the source page's value to the copy,
		/// so a copy shares the original's data source page instead of pointing to itself.
		/// </summary>
		public ReportMaxPage m_DatasourcePage;			// Datasource page

        // Margins
		public int m_nLeftMargin = 30;			// Page left margin
		public int m_nTopMargin = 30;			// Page top margin
		public int m_nRightMargin = 30;		// Page right margin
		public int m_nBottomMargin = 30;		// Page bottom margin
		/// <summary>
		/// Raw index taken from the PageSize script key; nothing here converts or checks it.
		/// </summary>
		public int m_nPageSizeIndex;		// Page size array value

		public string m_strDocumentName = "";		// Database document name [optional]

        /// <summary>
        /// Every page built by the constructor starts true; Clone sets it to false on the target
        /// page.
        /// </summary>
        public bool m_bOriginal = true;			// True = original page, false = copy made by Clone

        public ReportMaxPage()
        {
            // A new page serves as its own data source page until another is assigned.
            m_DatasourcePage = this;
        }

        // Name attribute query and setting functions
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        // Show grid attribute query and setting functions
        public bool ShowGrid
        {
            get { return m_bShowGrid; }
            set { m_bShowGrid = value; }
        }

        // Grid spacing attribute query and setting functions
        public short GridSpacing
        {
            get { return m_nGridSpacing; }
            set { m_nGridSpacing = value; }
        }

        // Align to grid attribute query and setting functions
        public bool AlignToGrid
        {
            get { return m_bAlignToGrid; }
            set { m_bAlignToGrid = value; }
        }

        // Print width
        public double PrintWidth
        {
            // Converts the stored device width to logical units through a screen Graphics. With
            // inches on a 96 DPI screen, 614 device units read back as about 6.40. The Point is
            // widened to a PointF to fit the list, and only X is used.
            get
            {
                List<PointF> points = new List<PointF>();
                points.Add(new Point(m_nWidth, 0));
                // A Graphics for window handle zero measures against the screen, so conversions
                // use the display's DPI rather than a printer's; it is disposed right after the
                // conversion.
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                PhysicalToLogicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                double dWidth = points[0].X;
                points.Clear();
                points = null;
                return dWidth;
            }
            set
            {
                // The result is rounded to the nearest whole device unit, so a width that is set
                // and then read back can differ slightly. With centimeters at 96 DPI, 16.2 becomes
                // 162 mm and then 612 device units, which read back as about 16.19.
                List<PointF> points = new List<PointF>();
                points.Add(new PointF((float)value, 0));
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                LogicalToPhysicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                this.m_nWidth = (int)Math.Round(points[0].X);
                points.Clear();
                points = null;
            }
        }

        // Print orientation
        public rmPrintOrientation Orientation
        {
            get { return m_nOrientation; }
            set { m_nOrientation = value; }
        }

        // Page frame attribute query and setting functions
        public rmBorderStyle FrameStyle
        {
            get { return m_nFrameStyle; }
            set { m_nFrameStyle = value; }
        }

        // Border width
        public Int16 FrameWidth
        {
            get { return m_nBorderWidth; }
            set { m_nBorderWidth = value; }
        }

        // Border color
        public Color FrameColor
        {
            get { return m_crBorderColor; }
            set { m_crBorderColor = value; }
        }

        // Frame left margin
        public double FrameLeftMargin
        {
            get
            {
                // Same conversion as PrintWidth: the margin goes in as the X of a one-point list,
                // and the converted X is returned.
                List<PointF> points = new List<PointF>();
                points.Add(new Point(m_nBorderLeftMargin, 0));
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                PhysicalToLogicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                double dLeft = points[0].X;
                points.Clear();
                points = null;
                return dLeft;
            }
            set 
            {
                // The logical value is rounded to whole device units before it is stored, as in
                // every margin setter.
                List<PointF> points = new List<PointF>();
                points.Add(new PointF((float)value, 0));
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                LogicalToPhysicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                m_nBorderLeftMargin = (int)Math.Round(points[0].X);
                points.Clear();
                points = null;
            }
        }

        // Frame top margin
        public double FrameTopMargin
        {
            get
            {
                // The top margin is also converted along X, like the other frame margins.
                List<PointF> points = new List<PointF>();
                points.Add(new Point(m_nBorderTopMargin, 0));
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                PhysicalToLogicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                double dTop = points[0].X;
                points.Clear();
                points = null;
                return dTop;
            }
            set 
            {
                List<PointF> points = new List<PointF>();
                points.Add(new PointF((float)value, 0));
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                LogicalToPhysicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                m_nBorderTopMargin = (int)Math.Round(points[0].X);
                points.Clear();
                points = null;
            }
        }

        // Frame right margin
        public double FrameRightMargin
        {
            get
            {
                List<PointF> points = new List<PointF>();
                points.Add(new Point(m_nBorderRightMargin, 0));
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                PhysicalToLogicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                double dRight = points[0].X;
                points.Clear();
                points = null;
                return dRight;
            }
            set 
            {
                List<PointF> points = new List<PointF>();
                points.Add(new PointF((float)value, 0));
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                LogicalToPhysicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                m_nBorderRightMargin = (int)Math.Round(points[0].X);
                points.Clear();
                points = null;
            }
        }

        // Frame bottom margin
        public double FrameBottomMargin
        {
            get
            {
                List<PointF> points = new List<PointF>();
                points.Add(new Point(m_nBorderBottomMargin, 0));
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                PhysicalToLogicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                double dBottom = points[0].X;
                points.Clear();
                points = null;
                return dBottom;
            }
            set 
            {
                List<PointF> points = new List<PointF>();
                points.Add(new PointF((float)value, 0));
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                LogicalToPhysicalPoint(g, ref points, 1);
                g.Dispose();
                g = null;
                m_nBorderBottomMargin = (int)Math.Round(points[0].X);
                points.Clear();
                points = null;
            }
        }

        // Rounded border curve width
        public Int16 FrameCurveWidth
        {
            get { return m_nCurveWidth; }
            set { m_nCurveWidth = value; }
        }

        // Rounded border curve height
        public Int16 FrameCurveHeight
        {
            get { return m_nCurveHeight; }
            set { m_nCurveHeight = value; }
        }

        // Image attribute query and setting functions
        public Bitmap Image
        {
            get { return m_Image; }
            set
            {
                // Disposes the current bitmap before taking the new one, so the page owns whatever
                // is assigned. Assigning null releases the old image, which SetInfoScript relies
                // on before it decodes a new one.
                if (m_Image != null) { m_Image.Dispose(); }
                m_Image = value;
            }
        }

        // Image style
        public rmImageStyle ImageStyle
        {
            get { return m_nImageStyle; }
            set { m_nImageStyle = value; }
        }

        // True = image inside frame
        public bool ImageInsideFrame
        {
            get { return m_bInsideFrame; }
            set { m_bInsideFrame = value; }
        }

        // Image left top point
        public double ImageLeft
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                // Uses the single-value overload, which converts one number along X and returns it
                // unrounded as a double.
                double dbl = PhysicalToLogicalPoint(g, m_nLeft);
                g.Dispose();
                g = null;
                return dbl;
            }
            set
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                // LogicalToPhysicalPoint rounds the value to whole device units before it is
                // stored.
                m_nLeft = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        // Image top top point
        public double ImageTop
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                double dbl = PhysicalToLogicalPoint(g, m_nTop);
                g.Dispose();
                g = null;
                return dbl;
            }
            set
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                m_nTop = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        // Translucent image
        public bool TranslucentImage
        {
            get { return m_bTranslucent; }
            set { m_bTranslucent = value; }
        }

        // Image translucency level
        public Int16 ImageTranslucencyLevel
        {
            get { return m_nTranslucencyLevel; }
            set { m_nTranslucencyLevel = value; }
        }

        // Unit type
        public rmUnitType UnitType
        {
            get { return m_nUnitType; }
            set { m_nUnitType = value; }
        }

        // Use report connection
        public bool UseReportConnection
        {
            get { return m_bUseReportConnection; }
            set { m_bUseReportConnection = value; }
        }

        // Connection string
        public string ConnectionString
        {
            get { return m_strConnectionString; }
            set { m_strConnectionString = value; }
        }

        // SQL expression
        public string SQL
        {
            get { return m_strSQL; }
            set { m_strSQL = value; }
        }

        // Document name
        public string DocumentName
        {
            get { return m_strDocumentName; }
            set { m_strDocumentName = value; }
        }

        // Page left margin
        public double LeftMargin
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                // Example with millimeters at 96 DPI: the default 30 device units read as about
                // 7.94.
                double dbl = PhysicalToLogicalPoint(g, m_nLeftMargin);
                g.Dispose();
                g = null;
                return dbl;
            }
            set 
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                // Example with inches at 96 DPI: 0.5 stores 48 device units.
                m_nLeftMargin = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        // Page top margin
        public double TopMargin
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                double dbl = PhysicalToLogicalPoint(g, m_nTopMargin);
                g.Dispose();
                g = null;
                return dbl;
            }
            set 
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                m_nTopMargin = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        // Page right margin
        public double RightMargin
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                double dbl = PhysicalToLogicalPoint(g, m_nRightMargin);
                g.Dispose();
                g = null;
                return dbl;
            }
            set 
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                m_nRightMargin = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        // Page bottom margin
        public double BottomMargin
        {
            get
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                double dbl = PhysicalToLogicalPoint(g, m_nBottomMargin);
                g.Dispose();
                g = null;
                return dbl;
            }
            set 
            {
                Graphics g = Graphics.FromHwnd((IntPtr)0);
                m_nBottomMargin = LogicalToPhysicalPoint(g, value);
                g.Dispose();
                g = null;
            }
        }

        // Page maximum rows
        public long MaxRows
        {
            get { return m_nMaxRows; }
            set { m_nMaxRows = value; }
        }


        // Function converts logical page units used by the report page to device points
        public void LogicalToPhysicalPoint(Graphics g, ref List<PointF> pts, int nPtCount)
        {
            int i;

            // Centimeters have no GraphicsUnit, so the first nPtCount points are scaled to
            // millimeters in the caller's list itself before the transform, e.g. 2.5 becomes 25.
            if (this.UnitType == rmUnitType.rmUnitTypeCentimeter)
            {
                for (i = 0;i < nPtCount;i++)
                {
                    pts[i] = new PointF(pts[i].X * 10.0F, pts[i].Y * 10.0F);
                }
            }

            // TransformPoints works on an array, so the list is copied, converted and copied back
            // element by element. The caller's list is updated in place, and every point in it is
            // transformed.
            PointF[] points = pts.ToArray();

            // The caller's page unit is saved and restored at the end, so g is left with the unit
            // it came in with. The page scale is not touched, so the result also depends on
            // whatever scale g carries.
            System.Drawing.GraphicsUnit unit = g.PageUnit;

            if (this.UnitType == rmUnitType.rmUnitTypeInches)
            {
                g.PageUnit = GraphicsUnit.Inch;
            }
            else
            {
                g.PageUnit = GraphicsUnit.Millimeter;
            }

            // TransformPoints takes the destination space first, so this maps page coordinates in
            // the chosen unit to device pixels, e.g. 1 inch to 96 on a 96 DPI screen.
            g.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Device, System.Drawing.Drawing2D.CoordinateSpace.Page, points);

            for (i = 0; i < points.Length; i++)
            {
                pts[i] = points[i];
            }

            g.PageUnit = unit;
            points = null;
        }

        // Function converts device points to the logical page units
        // used by the report page. 
        public void PhysicalToLogicalPoint(Graphics g, ref List<PointF> pts, int nPtCount)
        {
            // The reverse path: device to page first, then the centimeter division, because the
            // Graphics itself only works in millimeters.
            PointF[] points = pts.ToArray();

            System.Drawing.GraphicsUnit unit = g.PageUnit;

            if (this.UnitType == rmUnitType.rmUnitTypeInches)
            {
                g.PageUnit = GraphicsUnit.Inch;
            }
            else
            {
                g.PageUnit = GraphicsUnit.Millimeter;
            }

            // Page is the destination here. At 96 DPI with millimeters, 96 device units become
            // 25.4.
            g.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Page, System.Drawing.Drawing2D.CoordinateSpace.Device, points);

            for (int i = 0; i < points.Length; i++)
            {
                // Each converted point is divided by 10, so millimeters come back as centimeters,
                // e.g. 25.4 becomes 2.54.
                if (this.UnitType == rmUnitType.rmUnitTypeCentimeter)
                {
                    points[i] = new PointF(points[i].X / 10.0F, points[i].Y / 10.0F);
                }
                pts[i] = points[i];
            }

            g.PageUnit = unit;

            points = null;
        }

        // Conversion functions
        public int LogicalToPhysicalPoint(Graphics g, double nValue)
        {
            // Only X carries the value, and centimeters are first turned into millimeters. For
            // example, 2.5 cm becomes 25 mm, which at 96 DPI transforms to about 94.49 and rounds
            // to 94.
            PointF[] points = { new PointF((float)(this.UnitType == rmUnitType.rmUnitTypeCentimeter ? nValue * 10.0 : nValue), 0) };

            System.Drawing.GraphicsUnit unit = g.PageUnit;

            if (this.UnitType == rmUnitType.rmUnitTypeInches)
            {
                g.PageUnit = GraphicsUnit.Inch;
            }
            else
            {
                g.PageUnit = GraphicsUnit.Millimeter;
            }

            g.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Device, System.Drawing.Drawing2D.CoordinateSpace.Page, points);

            // Math.Round rounds halves to even by default, so an exact .5 can land on either
            // neighbour.
            int nPoint = (int)Math.Round(points[0].X);

            points = null;
            g.PageUnit = unit;

            return nPoint;
        }

        // Conversion functions
        public double PhysicalToLogicalPoint(Graphics g, int nValue)
        {
            // The int is taken as a device X coordinate.
            PointF[] points = { new PointF(nValue, 0) };

            System.Drawing.GraphicsUnit unit = g.PageUnit;

            if (this.UnitType == rmUnitType.rmUnitTypeInches)
            {
                g.PageUnit = GraphicsUnit.Inch;
            }
            else
            {
                g.PageUnit = GraphicsUnit.Millimeter;
            }

            g.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Page, System.Drawing.Drawing2D.CoordinateSpace.Device, points);

            // Not rounded, so the logical value keeps its fraction. For example, 94 device units
            // at 96 DPI are about 24.87 mm, returned as 2.487 when centimeters are used.
            double nPoint = this.UnitType == rmUnitType.rmUnitTypeCentimeter ? points[0].X / 10.0 : points[0].X;

            points = null;
            g.PageUnit = unit;

            return nPoint;
        }

        // The same conversions against the screen
        public int LogicalToPhysicalPoint(double nValue)
        {
            // Creates and disposes a Graphics for the screen, so callers without a Graphics of
            // their own get screen-DPI results.
            Graphics g = Graphics.FromHwnd((IntPtr)0);
            int nPoint = LogicalToPhysicalPoint(g, nValue);
            g.Dispose();
            return nPoint;
        }

        public double PhysicalToLogicalPoint(int nValue)
        {
            Graphics g = Graphics.FromHwnd((IntPtr)0);
            double nPoint = PhysicalToLogicalPoint(g, nValue);
            g.Dispose();
            return nPoint;
        }

        // Returns a pointer to control with name specified by sName
        public ReportMaxControl FindControl(string sName)
        {
            // Both names are upper-cased, so the match ignores case. Sections are searched in list
            // order and fields in each section's order, and the first hit wins, so duplicate names
            // resolve to the earliest one. A null name throws here.
            sName = sName.ToUpper();
            foreach (ReportMaxSection sec in m_aSections)
            {
                foreach (ReportMaxControl ctrl in sec.m_aFields)
                {
                    if (ctrl.Name.ToUpper() == sName)
                    {
                        return ctrl;
                    }
                }
            }
            return null; // Not found
        }

        // Set the object info script
        public void SetInfoScript(string strScript)
        {
            char[] p;
            int nLen = 0;
            int nPos, nPos2;
            string strPage = "";
            string strSection = "";

            // Find page and image blocks
            nPos = strScript.IndexOf("<PAGE ");
            // Both the PAGE tag and the IMG tag must be present; if either is missing, the method
            // returns before the image or the sections are changed.
            nPos2 = strScript.IndexOf("<IMG>");

            if (nPos == -1 || nPos2 == -1)
            {
                return;
            }

            // Everything from <IMG> to the end of the script. The image and all section blocks are
            // searched only in this tail, so sections placed before <IMG> are never loaded.
            string strImage = strScript.Substring(nPos2);

            int nClipPageEnd;

            // Take PAGE blocks
            strPage = strScript.Substring(nPos, nPos2 - nPos + 1);

            // The PAGE text runs from <PAGE up to and including the '<' of <IMG>. Keeping that '<'
            // means a closing quote is never the last character, so the look-ahead at j + 1 below
            // stays inside the string.
            nClipPageEnd = strPage.Length;

            int nKeyLen = 0;
            // bSkipSpace is true while outside a quoted value. Spaces and tabs are dropped there,
            // and the first quote switches into the value, where every character is kept.
            bool bSkipSpace = true;

            string strKey = "";

            // j starts at 6 to step past "<PAGE ". For example, <PAGE Name="Rep" ShowGrid="1">
            // sends Name="Rep" and then ShowGrid="1" to ProcessKeyValueScript. Characters after
            // the last closing quote, such as the tag's '>' and line breaks, build up in strKey
            // but are never processed.
            for (int i = nClipPageEnd, j = 6; j < i; j++)
            {
                // end key value pair element

                if (bSkipSpace == false && strPage[j] == '\"' && strPage[j + 1] != '\"')
                {
                    // A quote closes the value only when the next character is not also a quote;
                    // the first quote of a doubled pair falls to the last branch and is kept in
                    // the value.
                    strKey += strPage[j];
                    ProcessKeyValueScript(strKey);

                    // The state resets, so the next pair starts outside a value with an empty key.
                    nKeyLen = 0;
                    strKey = "";
                    bSkipSpace = true;
                }
                else if (bSkipSpace && strPage[j] == '\"')
                {
                    // The opening quote is kept in strKey, because ProcessKeyValueScript expects
                    // key="value" with both quotes.
                    strKey += strPage[j];
                    nKeyLen++;
                    bSkipSpace = false;
                }
                else if (bSkipSpace)
                {
                    if (strPage[j] != ' ' && strPage[j] != '\t')
                    {
                        strKey += strPage[j];
                        nKeyLen++;
                    }
                }
                else
                {
                    strKey += strPage[j];
                    nKeyLen++;
                }
            }

            // Process <IMG> and </IMG>
            int nImgStart = strImage.IndexOf("<IMG>");
            // Because strImage begins with <IMG>, nImgStart is 0 here, and the block is the text
            // between the 5-character <IMG> tag and </IMG>.
            int nImgEnd = strImage.IndexOf("</IMG>");

            string sImage = strImage.Substring(nImgStart);

            strPage = "";

            // Without </IMG> the block stays empty and no image is loaded.
            if (nImgStart > -1 && nImgEnd > -1)
            {
                // Take IMG block
                strPage = sImage.Substring(5, nImgEnd - nImgStart - 5);
            }

            // Process image object
            Image = null;
            // The Image = null above has already disposed the previous bitmap, so a script with an
            // empty IMG block leaves the page with no image.
            nLen = strPage.Length;

            p = strPage.ToCharArray();
            byte[] binary;

            if (strPage != "")
            {

                // The block must be plain base64 text; invalid characters make Convert throw,
                // after the old image has already been released.
                binary = System.Convert.FromBase64CharArray(p, 0, nLen);
                System.IO.MemoryStream ms = new System.IO.MemoryStream(binary);

                Bitmap bmp = (Bitmap)Bitmap.FromStream(ms);

                // The decoded bitmap stays tied to its memory stream, so a separate Bitmap copy is
                // kept and the stream-backed one is disposed.
                Bitmap bmpHold = new Bitmap(bmp);

                if (bmp != null)
                {
                    this.Image = bmpHold;
                }
                bmp.Dispose(); bmp = null;
                bmpHold = null;
                binary = null;
                p = null;
                ms = null;
            }

            // Sections are rebuilt from scratch. The old ones are dropped before parsing, so they
            // are replaced even when the script has no SECTION blocks.
            m_aSections.Clear();

            int nSectionBegin = strImage.IndexOf("<SECTION ");
            int nSectionEnd = strImage.IndexOf("</SECTION>");

            ReportMaxSection section;
            while (nSectionBegin > -1 && nSectionEnd > -1)
            {
                // The + 10 keeps the 10-character </SECTION> tag in the text passed to the
                // section.
                strSection = strImage.Substring(nSectionBegin, nSectionEnd - nSectionBegin + 10);
                section = new ReportMaxSection();
                // The back-reference to this page and the list entry already exist when the
                // section parses its own text.
                section.m_Page = this;
                this.m_aSections.Add(section);
                section.SetInfoScript(strSection);

                // The next search starts after this end tag; the loop stops as soon as either tag
                // is no longer found.
                nClipPageEnd = nSectionEnd + 10;
                nSectionBegin = strImage.IndexOf("<SECTION ", nClipPageEnd);
                nSectionEnd = strImage.IndexOf("</SECTION>", nClipPageEnd);
            }

            strSection = "";
            strPage = "";
        }

        // Process keyvalue pairs
        public void ProcessKeyValueScript(string lpKeyValue)
        {
            int nKLen = lpKeyValue.Length;
            string strKeyValue = "";
            int nKeyLen = 0;
            bool bKey = true;
            string key = "";

            // Input has the form key="value", e.g. FrameWidth="2". Characters before the first '='
            // form the key, the quote after '=' is skipped, and characters up to the next quote
            // form the value, which is applied when that quote is reached.
            for (int j = 0; j < nKLen; j++)
            {
                if (bKey && (lpKeyValue[j] == '='))
                {
                    key = strKeyValue;
                    bKey = false;
                    // Skips the opening quote, so it does not end the value at once.
                    if (lpKeyValue[j + 1] == '\"') { j++; }
                    nKeyLen = 0;
                    strKeyValue = "";
                }
                else if (bKey == false && lpKeyValue[j] == '\"')
                {
                    // Keys match exactly and case-sensitively, and an unknown key is ignored.
                    // Integer and boolean values go through Convert without a culture argument,
                    // doubles use the invariant culture, and a value that does not parse throws.
                    if (key == "Name")
                    {
                        m_strName = strKeyValue;
                    }
                    else if (key == "ConnectionString")
                    {
                        ConnectionString = strKeyValue;
                    }
                    else if (key == "SQL")
                    {
                        SQL = strKeyValue;
                    }
                    else if (key == "DocumentName")
                    {
                        DocumentName = strKeyValue;
                    }
                    else if (key == "UseReportConnection")
                    {
                        // Booleans are written as integers: 0 is false, and any other number is
                        // true.
                        UseReportConnection = Convert.ToInt16(strKeyValue) == 0 ? false : true;
                    }
                    else if (key == "UnitType")
                    {
                        // Stored as given, with no check that it names a defined unit.
                        // Unit-dependent keys (PrintWidth, the margins, ImageLeft, ImageTop) use
                        // whatever unit is set when they are reached, so UnitType must come first.
                        // For example, LeftMargin="0.5" read while still in millimeters stores 2
                        // device units at 96 DPI, not the 48 that inches would give.
                        this.UnitType = (rmUnitType)Convert.ToInt32(strKeyValue);
                    }
                    else if (key == "Orientation")
                    {
                        Orientation = (rmPrintOrientation)Convert.ToInt32(strKeyValue);
                    }
                    else if (key == "MaxRows")
                    {
                        // Parsed as an int and widened to the long field.
                        MaxRows = Convert.ToInt32(strKeyValue);
                    }
                    else if (key == "FrameStyle")
                    {
                        FrameStyle = (rmBorderStyle)Convert.ToInt32(strKeyValue);
                    }
                    else if (key == "FrameWidth")
                    {
                        FrameWidth = Convert.ToInt16(strKeyValue);
                    }
                    else if (key == "FrameCurveWidth")
                    {
                        FrameCurveWidth = Convert.ToInt16(strKeyValue);
                    }
                    else if (key == "FrameCurveHeight")
                    {
                        FrameCurveHeight = Convert.ToInt16(strKeyValue);
                    }
                    else if (key == "ImageStyle")
                    {
                        ImageStyle = (rmImageStyle)Convert.ToInt32(strKeyValue);
                    }
                    else if (key == "ImageTranslucencyLevel")
                    {
                        ImageTranslucencyLevel = Convert.ToInt16(strKeyValue);
                    }
                    else if (key == "ShowGrid")
                    {
                        ShowGrid = Convert.ToInt16(strKeyValue) == 0 ? false : true;
                    }
                    else if (key == "AlignToGrid")
                    {
                        AlignToGrid = Convert.ToInt16(strKeyValue) == 0 ? false : true;
                    }
                    else if (key == "ImageInsideFrame")
                    {
                        ImageInsideFrame = Convert.ToInt16(strKeyValue) == 0 ? false : true;
                    }
                    else if (key == "TranslucentImage")
                    {
                        TranslucentImage = Convert.ToInt16(strKeyValue) == 0 ? false : true;
                    }
                    else if (key == "FrameColor")
                    {
                        // Expects three space-separated integers for red, green and blue, e.g.
                        // "255 0 0" gives opaque red. Fewer than three parts throws, extra parts
                        // are ignored, and doubled spaces produce empty parts that fail to parse.
                        char[] delim = { ' ' };
                        string[] cols = strKeyValue.Split(delim);
                        int nRed = 0, nGreen = 0, nBlue = 0;
                        nRed = Convert.ToInt32(cols[0]);
                        nGreen = Convert.ToInt32(cols[1]);
                        nBlue = Convert.ToInt32(cols[2]);

                        FrameColor = Color.FromArgb(nRed, nGreen, nBlue);

                        cols = null;
                    }
                    else if (key == "GridSpacing") GridSpacing = Convert.ToInt16(strKeyValue);
                    else if (key == "PrintWidth") PrintWidth = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "FrameLeftMargin") FrameLeftMargin = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "FrameTopMargin") FrameTopMargin = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "FrameRightMargin") FrameRightMargin = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "FrameBottomMargin") FrameBottomMargin = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "LeftMargin") LeftMargin = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "TopMargin") TopMargin = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "RightMargin") RightMargin = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "BottomMargin") BottomMargin = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "ImageLeft") ImageLeft = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "ImageTop") ImageTop = Convert.ToDouble(strKeyValue, System.Globalization.CultureInfo.InvariantCulture);
                    else if (key == "PageSize") m_nPageSizeIndex = Convert.ToInt32(strKeyValue);
                }
                else
                {
                    // Collects key or value text; an '=' inside a value is kept because bKey is
                    // already false.
                    strKeyValue += lpKeyValue[j];
                    nKeyLen++;
                }
            }
            key = null;
            strKeyValue = null;
            lpKeyValue = null;
        }
        // CLONE
        public void Clone(ReportMaxPage copy, bool bCopySections)
        {
            // Copies field by field into an existing page rather than creating one. The name, SQL,
            // connection string, document name and viewer are not copied, so the target keeps its
            // own values for them.
            copy.m_nWidth = this.m_nWidth;
            copy.m_nHeight = this.m_nHeight;
            copy.m_bOriginal = false;
            copy.m_nFrameStyle = this.m_nFrameStyle;
            copy.m_crBorderColor = this.m_crBorderColor;
            copy.m_nBorderWidth = this.m_nBorderWidth;
            copy.m_nCurveWidth = this.m_nCurveWidth;
            copy.m_nCurveHeight = this.m_nCurveHeight;
            copy.m_nBorderLeftMargin = this.m_nBorderLeftMargin;
            copy.m_nBorderTopMargin = this.m_nBorderTopMargin;
            copy.m_nBorderRightMargin = this.m_nBorderRightMargin;
            copy.m_nBorderBottomMargin = this.m_nBorderBottomMargin;
            copy.m_nLeftMargin = this.m_nLeftMargin;
            copy.m_nTopMargin = this.m_nTopMargin;
            copy.m_nRightMargin = this.m_nRightMargin;
            copy.m_nBottomMargin = this.m_nBottomMargin;
            copy.m_nPageSizeIndex = this.m_nPageSizeIndex;
            copy.m_nMaxRows = this.m_nMaxRows;
            // The copy keeps the source's data source page, not itself.
            copy.m_DatasourcePage = this.m_DatasourcePage;
            // Bitmap.Clone gives the copy its own bitmap, so disposing one page's image leaves the
            // other's intact.
            copy.m_Image = (this.m_Image == null) ? null : (Bitmap)this.m_Image.Clone();
            copy.m_bInsideFrame = this.m_bInsideFrame;
            copy.m_nImageStyle = this.m_nImageStyle;
            copy.m_nLeft = this.m_nLeft;
            copy.m_nTop = this.m_nTop;
            copy.m_bTranslucent = this.m_bTranslucent;
            copy.m_nTranslucencyLevel = this.m_nTranslucencyLevel;
            copy.m_bUseReportConnection = this.m_bUseReportConnection;
            copy.m_bShowGrid = this.m_bShowGrid;
            copy.m_bAlignToGrid = this.m_bAlignToGrid;
            copy.m_nGridSpacing = this.m_nGridSpacing;
            copy.m_nOrientation = this.m_nOrientation;
            copy.m_nUnitType = this.m_nUnitType;

            // Section copies are appended to the target's existing list, which is not cleared
            // first; each source section fills a new ReportMaxSection through its own Clone.
            if (bCopySections == true)
            {
                ReportMaxSection sectionCopy, sectionTemp;

                for (int i = 0; i < m_aSections.Count; i++)
                {
                    sectionTemp = this.m_aSections[i];
                    sectionCopy = new ReportMaxSection();
                    sectionTemp.Clone(sectionCopy, true, true);
                    copy.m_aSections.Add(sectionCopy);
                }
            }
        }
    }
}
