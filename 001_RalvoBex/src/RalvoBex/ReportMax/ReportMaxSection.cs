/*
 * Holds one band of a report page: its flags, background colour, height and the controls placed in
 * it. SetInfoScript reads a text description of the section. It sends each quoted key/value pair
 * of the SECTION tag to ProcessKeyValueScript and builds one control per element inside CONTROLS
 * through InitializeField. m_Page must be set before parsing or setting Height, because heights
 * convert through the page and the page's summed height is rebuilt. When the report runs, SetData
 * pushes a data row into the controls and Format lays them out, places buddy controls beneath the
 * control they name, resizes the section and charges its height against the viewer's remaining
 * space.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// A report section: its settings live in the public m_ fields, which the properties, the
    /// script parser and Clone all read and write directly.
    /// </summary>
    public class ReportMaxSection
    {
        public ReportMaxSection() { }

        // Properties
        public rmSectionType SectionType
        {
            // Read-only here; the type is set only by the script's Type key or by Clone.
            get
            {
                return m_nType;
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
        /// <summary>
        /// Height is given in the page's logical units but stored in m_nHeight in physical units,
        /// so each get or set converts through m_Page and needs it to be non-null.
        /// </summary>
        public double Height
        {
            get
            {
                ReportMaxPage Page = m_Page;

                int nHeight = m_nHeight;

                // A Graphics for the screen (window handle zero) is used only as the device for
                // the conversion and is disposed right after. The height travels as the X of a
                // single point, and only X is read back.
                Graphics pdc = Graphics.FromHwnd(IntPtr.Zero);

                List<PointF> aPoints = new List<PointF>();
                aPoints.Add(new Point(nHeight, 0));
                Page.PhysicalToLogicalPoint(pdc, ref aPoints, 1);
                pdc.Dispose();
                pdc = null;

                double dHeight = (aPoints[0]).X;
                aPoints.Clear();
                aPoints = null;

                return dHeight;
            }
            set
            {
                ReportMaxPage Page = m_Page;

                List<PointF> aPoints = new List<PointF>();
                aPoints.Add(new PointF((float)value, 0));
                Graphics pdc = Graphics.FromHwnd(IntPtr.Zero);

                Page.LogicalToPhysicalPoint(pdc, ref aPoints, 1);
                // The converted value is rounded to a whole physical unit; for example, 12.6 is
                // stored as 13.
                m_nHeight = (int)Math.Round((aPoints[0]).X);
                aPoints.Clear();
                aPoints = null;
                pdc.Dispose();
                pdc = null;

                // After any height change, the page height is rebuilt as the sum of every
                // section's m_nHeight on that page, so it stays equal to that total.
                Page.m_nHeight = 0;
                for (int i = 0; i < Page.m_aSections.Count; i++)
                {
                    Page.m_nHeight += Page.m_aSections[i].m_nHeight;
                }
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
        /// <summary>
        /// Read-only; set from the script's Name key or copied by Clone.
        /// </summary>
        public string Name
        {
            get
            {
                return m_strName;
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
                return m_bKeepTogether;
            }
            set
            {
                m_bKeepTogether = value;
            }
        }

        // Methods
        public void SetInfoScript(string strScript)
        {
            // Parses a section script in two passes. The first reads the attributes of the SECTION
            // tag up to CONTROLS; the second cuts control elements off the front of the CONTROLS
            // body one at a time. If either tag is absent, nothing is changed.
            string strKeyValue = "";
            string strBuffer = "";

            int nStart = strScript.IndexOf("<SECTION ");
            int nEnd = strScript.IndexOf("<CONTROLS>");
            // Both markers must be present; a script lacking either one leaves the section
            // untouched and builds no controls.
            if (nStart == -1 || nEnd == -1) return;

            string strFullText = strScript.Substring(nStart);
            string strControls = strScript.Substring(nEnd);
            if (strFullText == null || strFullText == "" ||  strControls == null || strControls == "")
            {return;}

            //SECTION Information Header
            strBuffer = strScript.Substring(nStart, nEnd - nStart + 1);

            // The header buffer runs from SECTION through the first character of CONTROLS.
            int nPos = "<SECTION ".Length;
            int nKeyValueCount = 0;

            bool bOutsideValue = true;

            // Starts at 9, the length of "<SECTION ", so the tag name is skipped. bOutsideValue is true
            // outside a quoted value; blanks there are dropped. Each closing quote sends one pair
            // such as Name="Detail" to ProcessKeyValueScript. A quote followed by another quote
            // does not end the value.
            for (int nLen = strBuffer.Length; nPos < nLen; nPos++)
            {
                if (!bOutsideValue && (strBuffer[nPos] == '\"' && strBuffer[nPos + 1] != '\"'))
                {
                    strKeyValue += strBuffer[nPos];
                    ProcessKeyValueScript(strKeyValue);
                    nKeyValueCount = 0;
                    strKeyValue = "";
                    bOutsideValue = true;
                }
                else if (bOutsideValue && strBuffer[nPos] == '\"')
                {
                    // The opening quote is kept in the pair, so ProcessKeyValueScript sees text
                    // such as Name="Detail" and skips that quote itself.
                    strKeyValue += strBuffer[nPos];
                    nKeyValueCount++;
                    bOutsideValue = false;
                }
                else if (bOutsideValue)
                {
                    // Only blanks and tabs are dropped. Line breaks and other characters outside
                    // quotes, such as the tag's closing '>', are gathered but never sent on unless
                    // a quoted value follows.
                    if (strBuffer[nPos] != ' ' &&
                     strBuffer[nPos] != '\t')
                    {
                        strKeyValue += strBuffer[nPos];
                        nKeyValueCount++;
                    }
                }
                else
                {
                    strKeyValue += strBuffer[nPos];
                    nKeyValueCount++;
                }
            }

            strBuffer = "";

            //Control Information

            nEnd = strControls.IndexOf("<CONTROLS>");
            // strControls begins at CONTROLS, so the search just above yields 0, and this index is
            // relative to the same string.
            int nEndControls = strControls.IndexOf("</CONTROLS>");
            string strFullText2 = strControls.Substring(nEnd);

            // Skips the CONTROLS tag plus one line break. For "<CONTROLS>\n<LABEL
            // ...></LABEL>\n</CONTROLS>", the body becomes "<LABEL ...></LABEL>\n".
            nEnd += "<CONTROLS>\n".Length;

            strBuffer = strFullText2.Substring(nEnd, nEndControls - nEnd);
            int n = 0;

            // Each pass recognises one element only when it starts at position 0 of what is left,
            // then cuts it off, so elements must follow one another directly.
            while (strBuffer != "")
            {
                // n stays 0, so each element's text runs from the buffer start through its closing
                // tag and is handed whole to the new control's own parser.
                if (strBuffer.IndexOf("<TEXTBOX ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</TEXTBOX>");
                    strKeyValue = strBuffer.Substring(n, nEndControls - n + "</TEXTBOX>".Length);
                    ReportMaxTextbox pNew = new ReportMaxTextbox();
                    ReportMaxControl field = pNew;
                    // The page is attached before InitializeField, so the control's own parsing
                    // can already reach the page.
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    // Name and Text start empty; values in the element's script then overwrite
                    // them.
                    pNew.Text = pNew.Name;
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldText);
                    // The cut skips the closing tag plus one more character, such as the line
                    // break between elements.
                    nEndControls += "</TEXTBOX>".Length + 1;
                }
                else if (strBuffer.IndexOf("<LABEL ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</LABEL>");
                    strKeyValue = strBuffer.Substring(n, nEndControls -n + "</LABEL>".Length);
                    ReportMaxLabel pNew = new ReportMaxLabel();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    pNew.Text = pNew.Name;
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldLabel);
                    nEndControls += "</LABEL>".Length + 1;
                }
                else if (strBuffer.IndexOf("<IMAGE ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</IMAGE>");
                    strKeyValue = strBuffer.Substring(n, nEndControls -n + "</IMAGE>".Length);
                    ReportMaxImage pNew = new ReportMaxImage();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldImage);
                    nEndControls += "</IMAGE>".Length + 1;
                }
                else if (strBuffer.IndexOf("<CHART ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</CHART>");
                    strKeyValue = strBuffer.Substring(n, nEndControls -n + "</CHART>".Length);
                    ReportMaxChart pNew = new ReportMaxChart();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldChart);
                    nEndControls += "</CHART>".Length + 1;
                }
                else if (strBuffer.IndexOf("<LINE ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</LINE>");
                    strKeyValue = strBuffer.Substring(n, nEndControls - n + "</LINE>".Length);
                    ReportMaxLine pNew = new ReportMaxLine();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldLine);
                    nEndControls += "</LINE>".Length + 1;
                }
                else if (strBuffer.IndexOf("<SHAPE ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</SHAPE>");
                    strKeyValue = strBuffer.Substring(n, nEndControls - n + "</SHAPE>".Length);
                    ReportMaxShape pNew = new ReportMaxShape();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldShape);
                    nEndControls += "</SHAPE>".Length + 1;
                }
                else if (strBuffer.IndexOf("<TABLE ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</TABLE>");
                    strKeyValue = strBuffer.Substring(n, nEndControls - n + "</TABLE>".Length);
                    ReportMaxTable pNew = new ReportMaxTable();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldTable);
                    nEndControls += "</TABLE>".Length + 1;
                }
                else if (strBuffer.IndexOf("<SUBREPORT ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</SUBREPORT>");
                    strKeyValue = strBuffer.Substring(n, nEndControls - n + "</SUBREPORT>".Length);
                    ReportMaxSubReport pNew = new ReportMaxSubReport();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldSubReport);
                    nEndControls += "</SUBREPORT>".Length + 1;
                }
                else if (strBuffer.IndexOf("<LIST ") == 0)
                {
                    // No list control is built; the cut passes over its element.
                    nEndControls = strBuffer.IndexOf("</LIST>") + "</LIST>".Length + 1;
                }
                else if (strBuffer.IndexOf("<CHECKBOX ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</CHECKBOX>");
                    strKeyValue = strBuffer.Substring(n, nEndControls -n + "</CHECKBOX>".Length);
                    ReportMaxCheckbox pNew = new ReportMaxCheckbox();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    pNew.Caption = pNew.Name;
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldCheckbox);
                    nEndControls += "</CHECKBOX>".Length + 1;
                }
                else if (strBuffer.IndexOf("<PAGEBREAK ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</PAGEBREAK>");
                    strKeyValue = strBuffer.Substring(n, nEndControls -n + "</PAGEBREAK>".Length);
                    ReportMaxPageBreak pNew = new ReportMaxPageBreak();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldPageBreak);
                    nEndControls += "</PAGEBREAK>".Length + 1;
                }
                else if (strBuffer.IndexOf("<BARCODE ") == 0)
                {
                    nEndControls = strBuffer.IndexOf("</BARCODE>");
                    strKeyValue = strBuffer.Substring(n, nEndControls -n + "</BARCODE>".Length);
                    ReportMaxBarcode pNew = new ReportMaxBarcode();
                    ReportMaxControl field = pNew;
                    field.m_Page = m_Page;
                    pNew.Name = "";
                    InitializeField(field, strKeyValue, rmReportFieldType.rmFieldBarcode);
                    nEndControls += "</BARCODE>".Length + 1;
                }

                // Drops the handled element; the loop ends when nothing is left.
                strBuffer = strBuffer.Substring(nEndControls);
            }

            strBuffer = null;
            strKeyValue = null;
        }
        /// <summary>
        /// Applies one pair such as Name="Detail". Characters up to the first '=' form the key, and
        /// the quote right after '=' is skipped. At each later quote, the text gathered so far is
        /// stored under the key. Unknown keys are ignored.
        /// </summary>
        public void ProcessKeyValueScript(string lpKeyValue)
        {
            int nCount = lpKeyValue.Length;

            string strBuffer = "";
            int nValueCount = 0;
            bool bEqual = true;
            string strKey = "";

            for (int i = 0; i < nCount; i++)
            {
                // Only the first '=' splits the pair; later '=' characters stay in the value.
                if (bEqual && lpKeyValue[i] == '=')
                {
                    strKey = strBuffer;
                    bEqual = false;
                    if (lpKeyValue[i + 1] == '\"') i++;
                    nValueCount = 0;
                    strBuffer = "";
                }
                else if (!bEqual && lpKeyValue[i] == '\"')
                {
                    // The value buffer is not cleared after storing, so every quote re-stores the
                    // text so far and the last quote wins. With Name="a""b", the stored name ends
                    // up as ab.
                    if (strKey == "Name") m_strName = strBuffer;
                    else if (strKey == "DataField") DataField = strBuffer;
                    else if (strKey == "Type") m_nType = (rmSectionType)System.Convert.ToInt32(strBuffer);
                    else if (strKey == "Index") m_nIndex = System.Convert.ToInt32(strBuffer);
                    else if (strKey == "AutoExpand") AutoExpand = ((System.Convert.ToInt32(strBuffer) == 0)) ? false : true;
                    else if (strKey == "AutoShrink") AutoShrink = ((System.Convert.ToInt32(strBuffer) == 0)) ? false : true;
                    else if (strKey == "KeepTogether") KeepTogether = ((System.Convert.ToInt32(strBuffer) == 0)) ? false : true;
                    else if (strKey == "Visible") Visible = ((System.Convert.ToInt32(strBuffer) == 0)) ? false : true;
                    else if (strKey == "BackColor")
                    {
                        char[] seperator = new char[1];
                        seperator[0] = ' ';
                        // BackColor is three space-separated integers, red, green and blue; "255 0
                        // 0" gives red.
                        string[] arrStrings = strBuffer.Split(seperator);

                        int r = 0, g = 0, b = 0;

                        r = System.Convert.ToInt32(arrStrings[0]);
                        g = System.Convert.ToInt32(arrStrings[1]);
                        b = System.Convert.ToInt32(arrStrings[2]);
                        BackColor = Color.FromArgb(r, g, b);
                        arrStrings = null;
                    }
                    else if (strKey == "Height")
                    {
                        // Parsed with the invariant culture, so the decimal point is always '.'.
                        // It goes through the Height setter, which converts to physical units and
                        // rebuilds the page total.
                        Height = System.Convert.ToDouble(strBuffer, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    strBuffer += lpKeyValue[i];
                    nValueCount++;
                }
            }
            strBuffer = null;
        }
        /// <summary>
        /// Registers a new control with this section, stamps its type, gives it a default
        /// 200-by-200 box at 100,100, and then lets the control parse its own script so that any
        /// geometry in the script overrides these defaults.
        /// </summary>
        public void InitializeField(ReportMaxControl field, string lpBuffer, rmReportFieldType flt)
        {
            field.m_Section = this;
            // The control is added before its script is parsed, so it is in m_aFields even if its
            // own parsing stops early.
            m_aFields.Add(field);

            field.m_nType = flt;

            field.m_nLeft = 100;
            field.m_nTop = 100;
            field.m_nWidth = 200;
            field.m_nHeight = 200;

            // Must come last, so that values read from the script replace the defaults set above.
            field.SetInfoScript(lpBuffer);
        }
        /// <summary>
        /// Copies this section's settings into an existing section. The page reference is shared,
        /// not duplicated. m_nIndex and m_vCurrentDataFieldValue are not copied.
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
            // Controls are appended to copy.m_aFields without clearing it first. Each new control
            // is built by type and filled by the source control's Clone, which is passed
            // bCopyData.
            if (bCopyControls)
            {
                ReportMaxControl pNew = null;
                for (int i = 0; i < m_aFields.Count; i++)
                {
                    ReportMaxControl field = this.m_aFields[i];
                    switch (field.m_nType)
                    {
                        case rmReportFieldType.rmFieldCheckbox:
                            pNew = new ReportMaxCheckbox();
                            break;
                        case rmReportFieldType.rmFieldImage:
                            pNew = new ReportMaxImage();
                            break;
                        case rmReportFieldType.rmFieldChart:
                            pNew = new ReportMaxChart();
                            break;
                        case rmReportFieldType.rmFieldLabel:
                            pNew = new ReportMaxLabel();
                            break;
                        case rmReportFieldType.rmFieldLine:
                            pNew = new ReportMaxLine();
                            break;
                        case rmReportFieldType.rmFieldPageBreak:
                            pNew = new ReportMaxPageBreak();
                            break;
                        case rmReportFieldType.rmFieldShape:
                            pNew = new ReportMaxShape();
                            break;
                        case rmReportFieldType.rmFieldTable:
                            pNew = new ReportMaxTable();
                            break;
                        case rmReportFieldType.rmFieldSubReport:
                            pNew = new ReportMaxSubReport();
                            break;
                        case rmReportFieldType.rmFieldText:
                            pNew = new ReportMaxTextbox();
                            break;
                        case rmReportFieldType.rmFieldBarcode:
                            pNew = new ReportMaxBarcode();
                            break;
                    }
                    field.Clone(ref pNew, bCopyData);
                    copy.m_aFields.Add(pNew);
                }
            }
        }
        /// <summary>
        /// Lays out the section for one data row. It orders the controls so each buddy directly
        /// follows the control it names, formats them, moves buddies below their lead, and resizes
        /// the section when AutoExpand or AutoShrink allow it. It then subtracts the height used
        /// from viewer.m_nAvailHeight.
        /// </summary>
        public ReportMaxPage Format(ReportMaxViewer viewer, System.Data.DataRow row, ref ReportMaxPage PageIn)
        {
            ReportMaxPage Page = PageIn;
            // A hidden section formats nothing and takes no height from the viewer.
            if (m_bVisible == false)
            {
                return PageIn;
            }

            int nMaxHeight = 0;
            int nHeight = m_nHeight;
            ReportMaxControl field;
            ReportMaxControl fieldBuddy;
            string strBuddyName;
            string strName;

            //sorting..
            List<ReportMaxControl> aFields = new List<ReportMaxControl>();
            // Builds the layout order. A control already placed is skipped. A control without a
            // buddy is appended. A buddy goes right after its named control if that control is
            // already placed. If the named control is not yet placed, both are appended, lead
            // first. If the name matches nothing, the buddy is simply appended.
            for (int i = 0; i < m_aFields.Count; i++)
            {
                fieldBuddy = m_aFields[i];
                bool bFound = false;
                for (int j = 0; j < aFields.Count; j++)
                {
                    if (aFields[j] == fieldBuddy)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    strBuddyName = fieldBuddy.Buddy;
                    if (strBuddyName == "")
                    {
                        aFields.Add(fieldBuddy);
                    }
                    else
                    {
                        bool bInsertBuddy = false;
                        for (int j = 0; j < aFields.Count; j++)
                        {
                            ReportMaxControl TField = aFields[j];
                            strName = TField.Name;
                            if (strName == strBuddyName)
                            {
                                bInsertBuddy = true;
                                aFields.Insert(j + 1, fieldBuddy);
                                break;
                            }
                        }

                        if (!bInsertBuddy)
                        {
                            // Example: with m_aFields [B (buddy A), A, C], B pulls A in first,
                            // giving [A, B]. A is then skipped as already placed, and C is
                            // appended, giving [A, B, C].
                            for (int j = 0; j < m_aFields.Count; j++)
                            {
                                ReportMaxControl TField = m_aFields[j];
                                strName = TField.Name;
                                if (strName == strBuddyName)
                                {
                                    bInsertBuddy = true;
                                    aFields.Add(TField);
                                    aFields.Add(fieldBuddy);
                                    break;
                                }
                            }
                        }

                        if (!bInsertBuddy)
                        {
                            aFields.Add(fieldBuddy);
                        }
                    }
                }
            }

            for (int i = 0; i < aFields.Count; i++)
            {
                field = aFields[i];
                // PageIn is passed by ref, so a control can switch the page seen by later controls
                // and by the caller. The page returned at the end is the one held on entry.
                int nTempHeight = field.FormatControl(viewer, PageIn, ref PageIn);
                if (field.m_nType == rmReportFieldType.rmFieldLine)
                {
                    // A line with zero height would report no extent, so its border width is added
                    // to the height it reports.
                    if (field.m_nHeight == 0)
                    {
                        nTempHeight += ((ReportMaxLine)field).m_nBorderWidth;
                    }
                }
                if (nTempHeight > nMaxHeight)
                {
                    nMaxHeight = nTempHeight;
                }
                strName = field.Name;
                // Looks at the controls directly after this one. The scan stops at the first
                // control that does not name this one as its buddy.
                for (int j = i + 1; j < aFields.Count; j++)
                {
                    fieldBuddy = aFields[j];
                    strBuddyName = fieldBuddy.Buddy;

                    // Buddies are moved only when they follow their lead without a gap, which the
                    // ordering above sets up.
                    if (strBuddyName == "" || (strBuddyName != "" && strBuddyName != strName)) break;

                    if (field.m_bPartial)
                    {
                        if (field.m_bPartialFinished)
                        {
                            strBuddyName = fieldBuddy.Name;
                            // The buddy is moved to the lead's bottom plus the gap the viewer
                            // keeps for that buddy's name.
                            fieldBuddy.m_nTop = field.m_nTop + field.m_nHeight + viewer.GetBuddyDiffHeight(strBuddyName);
                            strBuddyName = null;
                        }
                        else
                        {
                            // While the lead is only partly printed, its buddy is removed from the
                            // section itself, not just from this pass. It is then absent in later
                            // rows and later Format calls.
                            for (int k = 0; k < m_aFields.Count; k++)
                            {
                                if (m_aFields[k] == fieldBuddy)
                                {
                                    fieldBuddy = null;
                                    m_aFields.RemoveAt(k);
                                    k--;
                                    aFields.RemoveAt(j);
                                    j--;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        strBuddyName = fieldBuddy.Name;
                        fieldBuddy.m_nTop = field.m_nTop + field.m_nHeight + viewer.GetBuddyDiffHeight(strBuddyName);
                        strBuddyName = null;
                    }
                }
            }

            aFields.Clear();

            int nNewHeight = nHeight;
            // Page and report footers keep their designed height. Other sections grow to the
            // tallest control result; for example, a height of 500 with a maximum of 650 becomes
            // 650, and m_nHeight keeps that value for later rows.
            if (m_bAutoExpand && m_nType != rmSectionType.rmPageFooter && m_nType != rmSectionType.rmReportFooter && nMaxHeight > nHeight)
            {
                m_nHeight = nMaxHeight;
                nNewHeight = nMaxHeight;
            }

            // Shrinking is the mirror case, so at most one of the two applies. A section with no
            // controls has a maximum of 0 and shrinks to 0.
            if (m_bAutoShrink && m_nType != rmSectionType.rmPageFooter && m_nType != rmSectionType.rmReportFooter && nMaxHeight < nHeight)
            {
                m_nHeight = nMaxHeight;
                nNewHeight = nMaxHeight;
            }

            // Remaining space on the viewer never drops below zero, even when the section is
            // taller than what is left.
            viewer.m_nAvailHeight -= nNewHeight;
            viewer.m_nAvailHeight = Math.Max(0, viewer.m_nAvailHeight);
            return Page;
        }
        /// <summary>
        /// Passes the row to each control in list order; unlike Format, it skips no control, even
        /// when the section is hidden.
        /// </summary>
        public void SetData(ReportMaxViewer viewer, System.Data.DataRow row)
        {
            for (int i = 0; i < m_aFields.Count; i++)
            {
                ReportMaxControl field = this.m_aFields[i];
                field.SetData(viewer, row);
            }
        }

        // Variables
        public int m_nHeight;
        /// <summary>
        /// Must be set before Height is used or controls are parsed, since both go through it.
        /// </summary>
        public ReportMaxPage m_Page;
        public rmSectionType m_nType;
        public bool m_bAutoExpand;
        public bool m_bAutoShrink;
        /// <summary>
        /// Taken from the script's Index key; not copied by Clone.
        /// </summary>
        public int m_nIndex;
        /// <summary>
        /// Controls in file order; Format reorders a copy of this list, but it removes buddies of
        /// unfinished partial controls from this list itself.
        /// </summary>
        public List<ReportMaxControl> m_aFields = new List<ReportMaxControl>();
        public string m_strName = "";
        public bool m_bVisible = true;
        /// <summary>
        /// White until a BackColor key or Clone sets it.
        /// </summary>
        public Color m_crBackColor = Color.FromArgb(255, 255, 255);
        public string m_strDataField = "";
        public bool m_bKeepTogether = true;
        public object m_vCurrentDataFieldValue;

    }
}
