/*
 * Holds one band of a report page (its height, colour, visibility, data field and the controls
 * placed on it) and lays those controls out while a report is produced. SetInfoScript reads a
 * section tag and the CONTROLS block that follows it from a tag-style script. It builds a typed
 * control for each element and hands that element's text to the control's own SetInfoScript
 * through InitializeField. Format orders the controls so each follows the control its Buddy names,
 * formats them against the viewer, moves followers below their leaders, resizes the section when
 * auto expand or shrink applies, and charges the final height to the viewer's available space.
 * SetData passes a data row to every control, Clone copies settings and optionally controls, and
 * Height converts the stored integer height through the owning page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Every control added through InitializeField points back here through m_Section, and controls
    /// built by SetInfoScript receive this section's m_Page.
    /// </summary>
    public class ReportMaxSection
    {
        #region Properties

		/// <summary>
		/// Set only from the script's Name key or by Clone, because the Name property is read-only.
		/// </summary>
		public string m_strName = "";
        /// <summary>
        /// Stored integer height produced by the page's LogicalToPhysicalPoint; the Height setter
        /// writes it and sums it into the page height, and Format can overwrite it when auto expand
        /// or shrink applies.
        /// </summary>
        public int m_nHeight = 0;
        public bool m_bVisible = true;
        /// <summary>
        /// Must be set before Height is read or written, as both accessors call conversion methods
        /// on it; SetInfoScript also passes it to each new control before that control reads its
        /// script.
        /// </summary>
        public ReportMaxPage m_Page = null;
        /// <summary>
        /// Opaque white by default; the BackColor key of the script replaces it.
        /// </summary>
        public System.Drawing.Color m_crBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
        /// <summary>
        /// Controls in script order; InitializeField appends, Format can remove followers of an
        /// unfinished partial control, and SetData walks the list in order.
        /// </summary>
        public List<ReportMaxControl> m_aFields = new List<ReportMaxControl>();

        /// <summary>
        /// Defaults to detail; the Type key sets it from an integer, and page and report footers
        /// are exempt from Format's auto expand and shrink.
        /// </summary>
        public rmSectionType m_nType = rmSectionType.rmDetail;
        /// <summary>
        /// Set from the DataField key of the section tag and copied by Clone.
        /// </summary>
        public String m_strDataField = "";
        public bool m_bKeepTogether = true;
        /// <summary>
        /// Lets Format raise m_nHeight to the tallest value returned by the formatted controls.
        /// </summary>
        public bool m_bAutoExpand = false;
        /// <summary>
        /// Lets Format lower m_nHeight to the tallest value returned by the formatted controls.
        /// </summary>
        public bool m_bAutoShrink = false;
        /// <summary>
        /// Filled from the Index key of the section tag as an integer.
        /// </summary>
        public int m_nIndex = 0;
        public object m_vCurrentDataFieldValue = null;

        #endregion

        /// <summary>
        /// Leaves every field at its initialiser value.
        /// </summary>
        public ReportMaxSection()
        {
        }

        #region Get/Set

        /// <summary>
        /// Read-only; the type changes only through the Type script key or Clone.
        /// </summary>
        public rmSectionType SectionType
        {
            get
            {
                return (m_nType);
            }
        }

        public bool AutoExpand
        {
            get
            {
                return (m_bAutoExpand);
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
                return (m_bAutoShrink);
            }
            set
            {
                m_bAutoShrink = value;
            }
        }

        /// <summary>
        /// Exposes m_nHeight in the page's logical units. The page's helpers convert lists of
        /// points, so the single height value travels as the X coordinate of one point.
        /// </summary>
        public double Height
        {
            get
            {
                double dRet = 0;
                ReportMaxPage page = m_Page;
                int nHeight = m_nHeight;
                
                {
                    // A Graphics for window handle zero supplies the device context the conversion
                    // needs; it is disposed as soon as the conversion is done.
                    Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                
                    List<PointF> aPoints = new List<PointF>();
                    aPoints.Add(new Point(nHeight, 0));
                    page.PhysicalToLogicalPoint(g, ref aPoints, 1);

                    g.Dispose(); g = null;

                    // The converted X is the height; the Y of zero is never read.
                    dRet = aPoints[0].X;
                    aPoints.Clear(); aPoints = null;
                    return (dRet);
                }
                
            }
            // Converts a logical value back to the stored integer, then refreshes the page's total
            // height.
            set
            {
                ReportMaxPage page = m_Page;
                List<PointF> aPoints = new List<PointF>();

                aPoints.Add(new PointF((float)value, 0));
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                page.LogicalToPhysicalPoint(g, ref aPoints, 1);
                
                // The cast truncates toward zero, so a converted 12.9 is stored as 12.
                m_nHeight = (int)aPoints[0].X;
                aPoints.Clear(); aPoints = null;

                g.Dispose(); g = null;

                // Page height is rebuilt as the sum of every section's stored height, visible or
                // not, so it matches after any one section changes; sections of 100, 250 and 80
                // give 430.
                page.m_nHeight = 0;
                for (int i = 0; i < page.m_aSections.Count; ++i)
                {
                    page.m_nHeight += page.m_aSections[i].m_nHeight;
                }
            }
        }

        public System.Drawing.Color BackColor
        {
            get
            {
                return (m_crBackColor);
            }
            set
            {
                m_crBackColor = value;
            }
        }

        public bool Visible
        {
            get
            {
                return (m_bVisible);
            }
            set
            {
                m_bVisible = value;
            }
        }

        public string Name
        {
            get
            {
                return (m_strName);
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

        public bool KeepTogether
        {
            get
            {
                return (m_bKeepTogether);
            }
            set
            {
                m_bKeepTogether = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the section's attributes from the first SECTION tag, then builds one control per
        /// element inside the CONTROLS block.
        /// </summary>
        public void SetInfoScript(string strScript)
        {
            String lpBufferSection;
            String lpBuffer;

            lpBufferSection = "";
            lpBuffer = "";

            int nPoint1;
            int nPoint2;

            // Section Information

            nPoint1 = strScript.IndexOf("<SECTION ");
            nPoint2 = strScript.IndexOf("<CONTROLS>");

            // Both markers must be present; otherwise nothing is parsed and the section keeps its
            // current values.
            if (nPoint1 == -1 || nPoint2 == -1)
            {
                return;
            }

            String strFullText = strScript.Substring(nPoint1);
            // strControls holds everything from the CONTROLS tag onward and is the source for the
            // control block below.
            String strControls = strScript.Substring(nPoint2);

            if (strFullText == null || strFullText == "" || strControls == null || strControls == "")
            {
                return;
            }
            
            // The slice runs from the SECTION tag through the first character of the CONTROLS tag,
            // so the attribute scan below ends on that '<' with no closing quote left to act on.
            lpBufferSection = strScript.Substring(nPoint1, nPoint2 - nPoint1 + 1);

            int nStart = "<SECTION ".Length;
            int nIndex = 0;
            bool bOutsideValue = true;
            // Builds one key="value" pair at a time: outside a value, spaces and tabs are dropped,
            // the first quote opens the value, and a quote not followed by another quote closes it
            // and hands the pair on. For example, Name="Body" Height="1.5" yields the separate
            // calls Name="Body" and Height="1.5".
            for (int i = nStart, nLen = lpBufferSection.Length; i < nLen; ++i)
            {
                // A quote followed directly by another quote does not close the value; it falls
                // through to the last branch and is kept as text.
                if (!bOutsideValue && lpBufferSection[i] == '"' && lpBufferSection[i + 1] != '"')
                {
                    lpBuffer += lpBufferSection[i];
                    ProcessKeyValueScript(lpBuffer);
                    nIndex = 0;
                    lpBuffer = "";
                    bOutsideValue = true;
                }
                else if (bOutsideValue && lpBufferSection[i] == '"')
                {
                    lpBuffer += lpBufferSection[i];
                    nIndex++;
                    bOutsideValue = false;
                }
                else if (bOutsideValue)
                {
                    // Text after the last closing quote, such as the tag's closing bracket,
                    // collects here and is never passed to ProcessKeyValueScript.
                    if (lpBufferSection[i] != ' ' && lpBufferSection[i] != '\t')
                    {
                        lpBuffer += lpBufferSection[i];
                        nIndex++;
                    }
                }
                else
                {
                    // Inside a value every character is kept, spaces included, because only the
                    // outside branch drops whitespace.
                    lpBuffer += lpBufferSection[i];
                    nIndex++;
                }
            }

            // Controls Information

            lpBufferSection = "";

            String lpBufferFild;
            String lpBufferControls;
            lpBufferControls = "";

            nPoint1 = strControls.IndexOf("<CONTROLS>");
            nPoint2 = strControls.IndexOf("</CONTROLS>");

            lpBufferControls = strControls.Substring(nPoint1);
            // Within strControls the opening tag sits at offset 0, so content starts after the tag
            // plus one more character, which this length counts as a newline.
            nPoint1 += "<CONTROLS>\n".Length;
            // For the text <CONTROLS>, a newline, X, </CONTROLS>, nPoint1 becomes 11 and nPoint2
            // is 12, so the content is just X.
            lpBufferControls = lpBufferControls.Substring(nPoint1, nPoint2 - nPoint1);
            lpBufferSection = lpBufferControls;

            // Always zero, so every element is cut from the front of the remaining text.
            int nSortIndex = 0;

            // Each pass recognises the element at the very start of the remaining text, cuts it
            // through its closing tag, then drops it plus one separator character. Elements are
            // therefore expected to begin at the front and to be separated by exactly one
            // character, such as a newline.
            while (lpBufferSection != "")
            {
                if (lpBufferSection.IndexOf("<TEXTBOX ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</TEXTBOX>");
                    // With </TEXTBOX> at offset 40, the element is the first 50 characters,
                    // closing tag included.
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</TEXTBOX>".Length);
                    
                    ReportMaxTextbox txt = new ReportMaxTextbox();
                    ReportMaxControl field = txt;
                    // The page is attached before InitializeField, so the control already has it
                    // when its own SetInfoScript runs.
                    field.m_Page = m_Page;

                    // Name and Text are set empty before the element's own attributes are read.
                    txt.Name = "";
                    txt.Text = txt.Name;

                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldText);
                    
                    // Skips the closing tag and one separator, giving the offset where the next
                    // element starts; 51 in the example above.
                    nPoint2 += "</TEXTBOX>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<LABEL ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</LABEL>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</LABEL>".Length);
                    
                    ReportMaxLabel label = new ReportMaxLabel();
                    ReportMaxControl field = label;
                    field.m_Page = m_Page;

                    label.Name = "";
                    label.Text = label.Name;

                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldLabel);
                    
                    nPoint2 += "</LABEL>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<IMAGE ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</IMAGE>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</IMAGE>".Length);

                    ReportMaxImage image = new ReportMaxImage();
                    ReportMaxControl field = image;
                    field.m_Page = m_Page;

                    // Image, chart, line, shape, table, subreport, page break and barcode controls
                    // get only an empty Name, with no Text default.
                    image.Name = "";

                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldImage);
                    
                    nPoint2 += "</IMAGE>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<CHART ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</CHART>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</CHART>".Length);

                    ReportMaxChart chart = new ReportMaxChart();
                    ReportMaxControl field = chart;
                    field.m_Page = m_Page;

                    chart.Name = "";

                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldChart);

                    nPoint2 += "</CHART>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<LINE ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</LINE>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</LINE>".Length);

                    ReportMaxLine line = new ReportMaxLine();
                    ReportMaxControl field = line;
                    field.m_Page = m_Page;

                    line.Name = "";
                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldLine);

                    nPoint2 += "</LINE>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<SHAPE ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</SHAPE>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</SHAPE>".Length);

                    ReportMaxShape shape = new ReportMaxShape();
                    ReportMaxControl field = shape;
                    field.m_Page = m_Page;

                    shape.Name = "";
                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldShape);

                    nPoint2 += "</SHAPE>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<TABLE ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</TABLE>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</TABLE>".Length);

                    ReportMaxTable table = new ReportMaxTable();
                    ReportMaxControl field = table;
                    field.m_Page = m_Page;

                    table.Name = "";
                    
                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldTable);

                    nPoint2 += "</TABLE>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<SUBREPORT ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</SUBREPORT>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</SUBREPORT>".Length);

                    ReportMaxSubReport subr = new ReportMaxSubReport();
                    ReportMaxControl field = subr;
                    field.m_Page = m_Page;

                    subr.Name = "";

                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldSubReport);

                    nPoint2 += "</SUBREPORT>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<LIST ") == 0)
                {
                    // No list control is built; the cut passes over its element.
                    nPoint2 = lpBufferSection.IndexOf("</LIST>") + "</LIST>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<CHECKBOX ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</CHECKBOX>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</CHECKBOX>".Length);

                    ReportMaxCheckbox cb = new ReportMaxCheckbox();
                    ReportMaxControl field = cb;
                    field.m_Page = m_Page;

                    cb.Name = "";
                    // For a checkbox the Caption, rather than Text, starts empty.
                    cb.Caption = cb.Name;

                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldCheckbox);

                    nPoint2 += "</CHECKBOX>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<PAGEBREAK ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</PAGEBREAK>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</PAGEBREAK>".Length);

                    ReportMaxPageBreak pageBreak = new ReportMaxPageBreak();
                    ReportMaxControl field = pageBreak;
                    field.m_Page = m_Page;

                    pageBreak.Name = "";
                    
                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldPageBreak);

                    nPoint2 += "</PAGEBREAK>".Length + 1;
                }
                else if (lpBufferSection.IndexOf("<BARCODE ") == 0)
                {
                    nPoint1 = 0;
                    nPoint2 = lpBufferSection.IndexOf("</BARCODE>");
                    lpBufferFild = lpBufferSection.Substring(nSortIndex, nPoint2 - nSortIndex + "</BARCODE>".Length);

                    ReportMaxBarcode barcode = new ReportMaxBarcode();
                    ReportMaxControl field = barcode;
                    field.m_Page = m_Page;

                    barcode.Name = "";

                    InitializeField(field, lpBufferFild, rmReportFieldType.rmFieldBarcode);

                    nPoint2 += "</BARCODE>".Length + 1;
                }
                // Drops the processed element; the loop ends once nothing is left.
                lpBufferSection = lpBufferSection.Substring(nPoint2);
            }

            lpBufferSection = null;
            lpBuffer = null;
        }

        /// <summary>
        /// Applies one key="value" pair to the section. Characters before '=' form the key, the
        /// quote after '=' is skipped, and characters up to the next quote form the value, which is
        /// dispatched by key; unknown keys are ignored. For example, Visible="0" gives key Visible
        /// and value 0, so Visible becomes false.
        /// </summary>
        public void ProcessKeyValueScript(String lpKeyValue)
        {
            int nScriptLen = lpKeyValue.Length;

            String lpBuffer;
            int nIndex = 0;

            lpBuffer = "";

            bool bIsKey = true;

            String strKey = "";

            for (int i = 0; i < nScriptLen; ++i)
            {
                if (bIsKey && lpKeyValue[i] == '=')
                {
                    strKey = lpBuffer;
                    bIsKey = false;
                    // Skipping the opening quote keeps it out of the value, so the next quote met
                    // is the closing one.
                    if (lpKeyValue[i + 1] == '"')
                    {
                        ++i;
                    }
                    nIndex = 0;
                    lpBuffer = "";
                }
                else if (!bIsKey && lpKeyValue[i] == '"')
                {
                    if (strKey == "Name")
                    {
                        m_strName = lpBuffer;
                    }
                    else if (strKey == "DataField")
                    {
                        DataField = lpBuffer;
                    }
                    else if (strKey == "Type")
                    {
                        // The integer is cast straight to the section type.
                        m_nType = (rmSectionType)(Convert.ToInt32(lpBuffer));
                    }
                    else if (strKey == "Index")
                    {
                        m_nIndex = Convert.ToInt32(lpBuffer);
                    }
                    else if (strKey == "AutoExpand")
                    {
                        // Any non-zero integer counts as true; text that is not an integer makes
                        // Convert.ToInt32 throw, and the same holds for the flags below.
                        AutoExpand = (Convert.ToInt32(lpBuffer) == 0 ? false : true);
                    }
                    else if (strKey == "AutoShrink")
                    {
                        AutoShrink = (Convert.ToInt32(lpBuffer) == 0 ? false : true);
                    }
                    else if (strKey == "KeepTogether")
                    {
                        KeepTogether = (Convert.ToInt32(lpBuffer) == 0 ? false : true);
                    }
                    else if (strKey == "Visible")
                    {
                        Visible = (Convert.ToInt32(lpBuffer) == 0 ? false : true);
                    }

                    else if (strKey == "BackColor")
                    {
                        // Expects three space-separated integers for red, green and blue; "255 0
                        // 0" gives red, and the three-argument FromArgb makes it fully opaque.
                        string[] arrayBackColor = lpBuffer.Split(' ');

                        int nRed = 0, nGreen = 0, nBlue = 0;
                        nRed = Convert.ToInt32(arrayBackColor[0]);
                        nGreen = Convert.ToInt32(arrayBackColor[1]);
                        nBlue = Convert.ToInt32(arrayBackColor[2]);
                        BackColor = Color.FromArgb(nRed, nGreen, nBlue);
                        arrayBackColor = null;

                    }
                    else if (strKey == "Height")
                    {
                        // The invariant culture makes a dot the decimal separator on any machine.
                        // The value goes through the Height setter, so it is converted to stored
                        // units and the page height is recomputed, which needs m_Page set first.
                        Height = Convert.ToDouble(lpBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    lpBuffer += lpKeyValue[i];
                    ++nIndex;
                }
            }

            lpBuffer = null;
        }

        /// <summary>
        /// Registers a new control with this section and lets it read its own element text. The
        /// control is linked back and appended to m_aFields before parsing, and its type is
        /// recorded for Clone and Format. A default position of 100, 100 and size of 200 by 200 are
        /// set before the control's SetInfoScript runs.
        /// </summary>
        public void InitializeField(ReportMaxControl field, String lpBuffer, rmReportFieldType flt)
        {
            field.m_Section = this;
            m_aFields.Add(field);
            field.m_nType = flt;

            field.m_nLeft = 100;
            field.m_nTop = 100;
            field.m_nWidth = 200;
            field.m_nHeight = 200;

            field.SetInfoScript(lpBuffer);
        }


        /// <summary>
        /// Copies this section's settings into an existing section; m_Page is shared, not
        /// duplicated. With bCopyControls, each control is recreated as the concrete type matching
        /// its m_nType, filled by that control's Clone with bCopyData passed through, and appended
        /// after any controls the copy already holds.
        /// </summary>
        public void Clone(ReportMaxSection copy, bool bCopyControls, bool bCopyData)
        {
            copy.m_Page = m_Page;
            copy.m_strName = m_strName;
            copy.m_nHeight = m_nHeight;
            copy.m_nType = m_nType;
            copy.m_bAutoExpand = m_bAutoExpand;
            copy.m_bAutoShrink = m_bAutoShrink;
            copy.m_bVisible = m_bVisible;
            copy.m_crBackColor = m_crBackColor;
            copy.m_bKeepTogether = m_bKeepTogether;
            copy.m_strDataField = m_strDataField;

            // if TRUE, the function copy the controls
    
            if (bCopyControls)
            {
                ReportMaxControl control = null;

                // iterate through the list
                for (int i = 0; i < m_aFields.Count; ++i)
                {
                    ReportMaxControl field = m_aFields[i];

                    // check the type of control

                    switch(field.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            control = new ReportMaxCheckbox();
                            break;
                        case rmReportFieldType.rmFieldImage:
                            control = new ReportMaxImage();
                            break;
                        case rmReportFieldType.rmFieldChart:
                            control = new ReportMaxChart();
                            break;
                        case rmReportFieldType.rmFieldLabel:
                            control = new ReportMaxLabel();
                            break;
                        case rmReportFieldType.rmFieldLine:
                            control = new ReportMaxLine();
                            break;
                        case rmReportFieldType.rmFieldPageBreak:
                            control = new ReportMaxPageBreak();
                            break;
                        case rmReportFieldType.rmFieldShape:
                            control = new ReportMaxShape();
                            break;
                        case rmReportFieldType.rmFieldTable:
                            control = new ReportMaxTable();
                            break;
                        case rmReportFieldType.rmFieldSubReport:
                            control = new ReportMaxSubReport();
                            break;
                        case rmReportFieldType.rmFieldText:
                            control = new ReportMaxTextbox();
                            break;
                        case rmReportFieldType.rmFieldBarcode:
                            control = new ReportMaxBarcode();
                            break;
                    }

                    // copy the properties
                    field.Clone(ref control, bCopyData);
                    // Appending in source order keeps the copy's control order the same as this
                    // section's.
                    copy.m_aFields.Add(control);
                }
            }
        }

        /// <summary>
        /// Lays out the section's controls and returns the page as it was on entry. FormatControl
        /// receives PageIn by reference, so any page it switches to reaches the caller through
        /// PageIn rather than through the return value.
        /// </summary>
        public ReportMaxPage Format(ReportMaxWebViewer viewer, DataRow row, ref ReportMaxPage PageIn)
        {
            ReportMaxPage pRetPage = PageIn;

            // A hidden section formats nothing and takes no height from the viewer.
            if (!m_bVisible)
            {
                return (PageIn);
            }

            int nRequiredHeight = 0;
            // Kept so the auto-size rules compare against the height from before this pass changes
            // m_nHeight.
            int nPreviousHeight = m_nHeight;

            List<ReportMaxControl> aBuddies = new List<ReportMaxControl>();
            String strBuddy;
            String strControlName;

            bool found;

            // Controls with no Buddy are appended, and a control whose leader is already listed is
            // inserted right after it. A leader not yet listed is pulled from m_aFields and
            // appended ahead of its follower, and a Buddy naming no control appends the control
            // alone. For example, fields B (Buddy A), A, C give the order A, B, C, and A is
            // skipped on its own turn because it is already listed.
            for (int i = 0; i < m_aFields.Count; ++i)
            {
                ReportMaxControl pControl = m_aFields[i];
                found = false;

                // Skips a control already placed earlier as another control's leader.
                for (int j = 0; j < aBuddies.Count; ++j)
                {
                    if (aBuddies[j] == pControl)
                    {
                        found = true;
                        break;
                    }
                }

                if(found)
                    continue;

                strBuddy = pControl.Buddy;

                if(strBuddy == "")
                {
                    aBuddies.Add(pControl);
                    continue;
                }

                found = false;

                for (int j = 0; j < aBuddies.Count; ++j)
                {
                    ReportMaxControl pBuddy = aBuddies[j];
                    strControlName = pBuddy.Name;
                    if(strControlName == strBuddy)
                    {
                        found = true;
                        // Inserting at j + 1 puts a newer follower ahead of older followers of the
                        // same leader, so A, B (Buddy A), D (Buddy A) become A, D, B.
                        aBuddies.Insert(j + 1, pControl);
                        break;
                    }
                }
                if (!found)
                {
                    for (int j = 0; j < m_aFields.Count; ++j)
                    {
                        ReportMaxControl pObj = m_aFields[j];
                        strControlName = pObj.Name;

                        if (strControlName == strBuddy)
                        {
                            found = true;
                            aBuddies.Add(pObj);
                            aBuddies.Add(pControl);
                            break;
                        }
                    }
                }

                if(!found)
                {
                    aBuddies.Add(pControl);
                }
            }

            int nControlHeight;
            // Formats each control in the built order and tracks the largest height returned, then
            // moves the run of entries right after it whose Buddy names it.
            for (int i = 0; i < aBuddies.Count; ++i)
            {
                ReportMaxControl pControl = aBuddies[i];
                nControlHeight = pControl.FormatControl(viewer, PageIn, ref PageIn);

                // A line of zero height adds its border width, so that width counts toward the
                // required height.
                if (pControl.m_nType == rmReportFieldType.rmFieldLine && pControl.m_nHeight == 0)
                {
                    nControlHeight += ((ReportMaxLine)pControl).m_nBorderWidth;
                }

                if (nControlHeight > nRequiredHeight)
                {
                    nRequiredHeight = nControlHeight;
                }

                strControlName = pControl.Name;

                // The run stops at the first entry whose Buddy is empty or names another control,
                // so only the followers grouped just after this control are moved.
                for (int j = i + 1; j < aBuddies.Count; ++j)
                {
                    ReportMaxControl pBuddy = aBuddies[j];

                    strBuddy = pBuddy.Buddy;

                    if (strBuddy == "" || (strBuddy != "" && strBuddy != strControlName))
                        break;
                    // When the leader is partial and not finished, its followers are removed from
                    // both m_aFields and the order list. Decrementing j keeps the loop on the
                    // entry that moved into the removed slot.
                    if (pControl.m_bPartial)
                    {
                        if (pControl.m_bPartialFinished)
                        {
                            String strBuddyName = pBuddy.Name;
                            // A follower goes below its leader's formatted top and height, plus
                            // the gap the viewer reports for the follower's name; top 100, height
                            // 60 and a gap of 10 place it at 170.
                            pBuddy.m_nTop = pControl.m_nTop + pControl.m_nHeight + viewer.GetBuddyDiffHeight(strBuddyName);
                        }
                        else
                        {
                            for (int k = 0; k < m_aFields.Count; ++k)
                            {
                                if (m_aFields[k] == pBuddy)
                                {
                                    pBuddy = null;
                                    m_aFields.RemoveAt(k);
                                    --k;
                                    aBuddies.RemoveAt(j);
                                     --j;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        String strBuddyName = pBuddy.Name;
                        pBuddy.m_nTop = pControl.m_nTop + pControl.m_nHeight + viewer.GetBuddyDiffHeight(strBuddyName);
                    }
                }

            }

            aBuddies.Clear();
            // Without auto sizing, the section keeps its previous height.
            int nSectionHeight = nPreviousHeight;

            // Page and report footers never change size here. AutoExpand raises the height to the
            // required one when larger (300 becomes 450), and AutoShrink lowers it when smaller
            // (300 becomes 120). The new value stays in m_nHeight and is the starting height of
            // the next pass.
            if(m_bAutoExpand && m_nType != rmSectionType.rmPageFooter && m_nType != rmSectionType.rmReportFooter)
            {
                if (nRequiredHeight > nPreviousHeight)
                {
                    m_nHeight = nRequiredHeight;
                    nSectionHeight = nRequiredHeight;
                }
            }
            if(m_bAutoShrink && m_nType != rmSectionType.rmPageFooter && m_nType != rmSectionType.rmReportFooter)
            {
                if(nRequiredHeight < nPreviousHeight)
                {
                    m_nHeight = nRequiredHeight;
                    nSectionHeight = nRequiredHeight;
                }
            }
    
            // The section's height is charged to the viewer's remaining space, floored at zero:
            // 200 available minus 450 leaves 0.
            viewer.m_nAvailHeight -= nSectionHeight;
            viewer.m_nAvailHeight = Math.Max(0, viewer.m_nAvailHeight);

            return (pRetPage);
        }

        /// <summary>
        /// Passes the viewer and row to every control in list order; the section keeps nothing from
        /// the row.
        /// </summary>
        public void SetData(ReportMaxWebViewer viewer, DataRow row)
        {
            for (int i = 0; i < m_aFields.Count; ++i)
            {
                ReportMaxControl pControl = m_aFields[i];
                pControl.SetData(viewer, row);
            }
        }

        #endregion
    }
}
