/*
 * Embeds one page of a separate report layout as a control inside a parent report and renders it
 * again for each parent row. SetInfoScript reads the control's attributes and, for a named report,
 * LoadFromFile and LoadFromMemory load the chosen page into m_FilePage. SetData then fills
 * m_Dataset from that page's SQL, with parent.Field references taken from the outer row, and
 * builds m_PrintPage from formatted copies of the layout sections. FormatControl sizes the control
 * from m_PrintPage and splits it across pages when it does not fit, and Paint and Print draw
 * m_PrintPage section by section. SetData needs m_FilePage loaded first, and FormatControl, Paint
 * and Print need the m_PrintPage that SetData builds.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Data.OleDb;
using System.Data.Odbc;


namespace RalvoBex.ReportMax
{
    /// <summary>
    /// A report control that holds a whole sub-report: m_FilePage is the layout page read from the
    /// report file, and m_PrintPage is the laid-out result for the current parent row. Clones share
    /// both pages and the dataset with the original instance.
    /// </summary>
    public class ReportMaxSubReport:ReportMaxControl
    {
	    /// <summary>
	    /// Set directly by the "Name" attribute. It is also the name passed to every sub-report
	    /// event.
	    /// </summary>
	    internal string m_strName = "";
	    internal String m_strReportFile = "";
	    internal bool m_bAutoShrink = true;
        internal bool m_bAutoExpand = true;
        internal String m_strBuddy = ""; 
	    /// <summary>
	    /// Only rmNamed makes SetInfoScript load ReportFile on its own.
	    /// </summary>
	    internal rmSubReportType m_nReportType;
	    /// <summary>
	    /// Zero-based index of the PAGE element that LoadFromMemory picks out of the report file.
	    /// </summary>
	    internal short m_nReportIndex;
	    internal int m_nCurrentCompressionIndex;
	    /// <summary>
	    /// Layout page parsed from the file. AddDetail, AddGroupFooter and AddReportFooter keep
	    /// running totals in its text boxes, so it is reused across parent rows.
	    /// </summary>
	    internal ReportMaxPage m_FilePage;
	    /// <summary>
	    /// Rows for the sub-report. SetData rebuilds it, and the host can replace it through the
	    /// set-data-source event.
	    /// </summary>
	    internal DataSet m_Dataset;
	    /// <summary>
	    /// Output page rebuilt by each SetData call. FormatControl, Paint and Print read only this
	    /// page.
	    /// </summary>
	    internal ReportMaxPage m_PrintPage;
	   

	    public ReportMaxSubReport()
	    {
	    }

        public override String Name
        {
            get { return m_strName; }
            set { m_strName = value;}
        }

        /// <summary>
        /// Public positions and sizes are logical doubles, while the base class keeps physical
        /// values in m_nLeft and related fields. Each access converts through a screen Graphics
        /// that is created and disposed on the spot.
        /// </summary>
        public double Left
        {
            get 
            {
                Graphics graph = Graphics.FromHwnd(IntPtr.Zero);
                double nLeft = PhysicalToLogicalPoint(graph,m_nLeft);
                graph.Dispose();
                return nLeft;
            }
            set 
            {
                Graphics graph = Graphics.FromHwnd(IntPtr.Zero);
                m_nLeft = LogicalToPhysicalPoint(graph,value);
                graph.Dispose();
            }
        }

        public double Top
        {
            get 
            {
                Graphics graph = Graphics.FromHwnd(IntPtr.Zero);
                double nTop = PhysicalToLogicalPoint(graph,m_nTop);
                graph.Dispose();
                return nTop;
            }
            set 
            {
                Graphics graph = Graphics.FromHwnd(IntPtr.Zero);
                m_nTop = LogicalToPhysicalPoint(graph,value);
                graph.Dispose();
            }
        }

        public double Width
        {
            get 
            {
                Graphics graph = Graphics.FromHwnd(IntPtr.Zero);
                double nWidth = PhysicalToLogicalPoint(graph,m_nWidth);
                graph.Dispose();
                return nWidth;
            }
            set 
            {
                Graphics graph = Graphics.FromHwnd(IntPtr.Zero);
                m_nWidth = LogicalToPhysicalPoint(graph,value);
                graph.Dispose();
            }
        }

        public double Height
        {
            get 
            {
                Graphics graph = Graphics.FromHwnd(IntPtr.Zero);
                double nHeight = PhysicalToLogicalPoint(graph,m_nHeight);
                graph.Dispose();
                return nHeight;
            }
            // Besides converting, the setter also resets m_nOriginalHeight. Any later assignment
            // through Height therefore changes the height the control was designed with.
            set 
            {
                Graphics graph = Graphics.FromHwnd(IntPtr.Zero);
                m_nHeight = LogicalToPhysicalPoint(graph,value);
                m_nOriginalHeight = m_nHeight;
                graph.Dispose();
            }
        }

        /// <summary>
        /// The Editor attribute shows a file-name picker for this property in a property grid.
        /// </summary>
        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public String ReportFile
        {
            get { return m_strReportFile; }
            set { m_strReportFile = value; }
        }

        public Boolean AutoExpand
        {
            get { return m_bAutoExpand; }
            set { m_bAutoExpand = value; }
        }

        public Boolean AutoShrink
        {
            get { return m_bAutoShrink; }
            set { m_bAutoShrink = value; }
        }

        public Boolean Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }

        public override String Buddy
        {
            get { return m_strBuddy; }
            set { m_strBuddy = value;  }
        }

        public rmSubReportType ReportType
        {
            get { return m_nReportType; }
            set { m_nReportType = value; }
        }

        public short ReportIndex
        {
            get { return m_nReportIndex; }
            set { m_nReportIndex = value; }
        }

        /// <summary>
        /// Returns rmFileError when the file cannot be opened. Otherwise it returns
        /// LoadFromMemory's status and records the path in m_strReportFile even when parsing fails.
        /// </summary>
        public int LoadFromFile(String strFilePath,int nPageIndex)
        {
            int nRetVal = 0;

            TextReader reader = null;

            try
            {
                reader = new StreamReader(strFilePath);
            }
            catch (Exception)
            {
                return (int)rmDataStatus.rmFileError;
            }

            if (reader != null)
            {
                String strRead = reader.ReadToEnd();
                reader.Close();
                m_strReportFile = strFilePath;
                nRetVal = LoadFromMemory(strRead, strRead.Length,nPageIndex);
                strRead = null;
            }
            return nRetVal;
        }

        /// <summary>
        /// The text must start with the exact XML declaration followed by CRLF, and must contain a
        /// REPORTMAX element. Either check failing returns rmInvalidRMFile, and m_FilePage is left
        /// untouched. The dwLen argument is not read.
        /// </summary>
        public int LoadFromMemory(String strScript, long dwLen,int nPageIndex)
        {
            if (strScript.IndexOf("<?xml version=\"1.0\" encoding=\"unicode\"?>\r\n", 0) != 0 )
            {
                return (int)rmDataStatus.rmInvalidRMFile;
            }

            if (strScript.IndexOf("<REPORTMAX ") == -1)
            {
                return (int)rmDataStatus.rmInvalidRMFile;
            }

            //skip the first two lines
            int nIndex = "<?xml version=\"1.0\" encoding=\"unicode\"?>\r\n".Length;

            // The root line must be the version 1.0 tag with Compressed 0 or 1, ending in a bare
            // LF. Any other root line is rejected.
            if(strScript.IndexOf("<REPORTMAX Version=\"1.0\" Compressed=\"0\">\n",nIndex) != nIndex)
            {
                if(strScript.IndexOf("<REPORTMAX Version=\"1.0\" Compressed=\"1\">\n",nIndex) == nIndex)
                {
                    nIndex += "<REPORTMAX Version=\"1.0\" Compressed=\"1\">\n".Length;                
                }
                else
                {
                    return (int)rmDataStatus.rmInvalidRMFile;
                }
            }

            // The page scan starts at offset 0, not at nIndex. nEnd carries the search position
            // from one page to the next.
            int nBegin = 0, nEnd = 0;
            int nCurrentPage = 0;
       	    String strTemp = "";

            // Walks the PAGE elements in order until the one numbered nPageIndex is reached. For
            // nPageIndex 1, the first PAGE is skipped, nEnd moves past its closing tag,
            // nCurrentPage becomes 1, and the next PAGE is loaded. An index past the last page
            // ends the loop without loading anything and still returns 0.
            while (true)
            {
                nBegin  = strScript.IndexOf("<PAGE ", nEnd);
		        nEnd    = strScript.IndexOf("</PAGE>",nEnd);

                if ( (nBegin == -1) || (nEnd == -1))
                {
                    break;
                }

		        // The slice runs from "<PAGE " through the closing tag, eight characters from
		        // where that tag starts.
		        strTemp = strScript.Substring(nBegin,nEnd - nBegin + 8);
       	

                if (nPageIndex == nCurrentPage)
                {
			        m_FilePage = new ReportMaxPage();
			        m_FilePage.SetInfoScript(strTemp);
			        break;
		        }

		        // Steps past the closing tag so the next search finds the following page.
		        nEnd += 8;

                if (nEnd >= strScript.Length)
                {
                    break;
                }

                nCurrentPage ++;
            }

            strTemp = null;

            return 0;
        }
        /// <summary>
        /// Only the original instance releases anything; clones hold the same page and dataset
        /// references and do nothing here. Clearing m_aSections empties the shared page object, so
        /// clones that still point to it see no sections afterwards.
        /// </summary>
        public void Release()
        {
            if ((m_bOriginal) && (m_FilePage != null))
            {
                m_FilePage.m_aSections.Clear();
            }

            if ((m_bOriginal) && (m_Dataset != null))
            {
                m_Dataset = null;
            }

            if ((m_bOriginal) && (m_FilePage != null))
            {
                m_FilePage = null;
            }
        }
        /// <summary>
        /// Tokenises an attribute list such as Name="Sub1" ReportType="1" into Key="value" pieces,
        /// scanning from index 11. bQuot true means the scan is outside a quoted value. A closing
        /// quote completes a token and hands it to ProcessKeyValueScript. Spaces are dropped only
        /// between tokens, so spaces inside a quoted value are kept.
        /// </summary>
        public override void SetInfoScript(String strScript)
        {
            int nLen = strScript.Length;
            String strKeyValue = "";
            int nKeyLen = 0;
            bool bQuot = true;

            for (int i= 11;i<nLen;i++)
            {
                if ( ( (bQuot == false)  && (strScript[i] == '"') )  )
				{
						strKeyValue = strKeyValue + strScript[i];
						ProcessKeyValueScript(strKeyValue);
						nKeyLen = 0;
						strKeyValue = "";
						bQuot = true ;
				}
				else if ( (bQuot == true) && (strScript[i] == '"'))
				{
                        strKeyValue = strKeyValue + strScript[i];
						nKeyLen ++;
						bQuot = false;
				}
				else if ( (nKeyLen == 0) && (strScript[i] == ' '))
				{
				}
				else
				{
                        strKeyValue = strKeyValue + strScript[i];
						nKeyLen ++;
				}				
			}
			strKeyValue = null;

			// A named sub-report loads its layout right away, using the page number given by
			// ReportIndex. Any error status from LoadFromFile is ignored here.
			if (m_nReportType == rmSubReportType.rmNamed)
			{
				if (m_strReportFile != "")
				{
					LoadFromFile(m_strReportFile,m_nReportIndex);
				}
			}		


			//Call back user to decide the page to be loaded
			ReportMaxViewer viewer = m_Page.m_Viewer;
			if (viewer != null)
			{
				viewer.FireSubReportLoadEvent(m_strName);
			}

        }

        /// <summary>
        /// Applies one Key="value" token. Characters before '=' form the key, the opening quote
        /// after '=' is skipped, and the closing quote applies the value. For Left="1.5", the key
        /// "Left" is collected, then "1.5", and the closing quote sets Left to 1.5 through the
        /// logical-to-physical setter. Unknown keys are ignored.
        /// </summary>
        private void ProcessKeyValueScript(String strKeyValue)
        {
            int nLen = strKeyValue.Length;
            StringBuilder strTemp = new StringBuilder();
            int nNumQuot = 0;
            bool bQuot = true;
            String strKey = "";

            for (int i = 0; i < nLen; i++)
            {
                if ((bQuot == true) && (strKeyValue[i] == '=') )
				{
						strKey = strTemp.ToString();
						bQuot = false;

						if (strKeyValue[i+1] == '"')
						{
							i ++;
						}

						nNumQuot = 0;
						strTemp = null;
						strTemp  = new StringBuilder();
				}
				else if ((bQuot == false) && (strKeyValue[i]  == '"' ) )
				{
					if (strKey == "Section")
					{
						strTemp.ToString();
					}
                    else if (strKey == "Name")
                        {
                            m_strName = strTemp.ToString();
                    } 
                    else if (strKey == "ReportFile")
                        {
                                ReportFile = strTemp.ToString();
                    }
					else if (strKey == "Buddy")
					{
						Buddy = strTemp.ToString();
					}
					else if (strKey == "ReportType")
					{
						// Integer attributes go through Convert, so a non-numeric value throws out
						// of SetInfoScript.
						ReportType = (rmSubReportType)  Convert.ToInt32 (strTemp.ToString());
					}
					else if (strKey == "ReportIndex")
					{
						ReportIndex = Convert.ToInt16(strTemp.ToString());
					}
					else if (strKey == "AutoExpand")
					{
						// Flags are stored as numbers: 0 means false and any other integer means
						// true.
						AutoExpand = (Convert.ToInt16(strTemp.ToString()) == 0 ? false : true);
					}
					else if (strKey == "AutoShrink")
					{
						AutoShrink = (Convert.ToInt16(strTemp.ToString()) == 0 ? false : true);
					}
					else if (strKey == "Visible")
					{
						Visible = (Convert.ToInt16(strTemp.ToString()) == 0 ? false : true);
					}
					else if (strKey == "Left")
					{
						// The invariant culture makes "1.5" parse the same way whatever the
						// machine's locale.
						Left = Convert.ToDouble(strTemp.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (strKey == "Top")
					{
						Top = Convert.ToDouble(strTemp.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (strKey == "Width")
                    {
                        Width = Convert.ToDouble(strTemp.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (strKey == "Height")
					{
					    Height = Convert.ToDouble(strTemp.ToString(), System.Globalization.CultureInfo.InvariantCulture);
					}
				}
				else
				{
					strTemp.Append(strKeyValue[i]);
					nNumQuot ++;
				}
				
			}
			strTemp = null;
        }

        /// <summary>
        /// copy must really be a ReportMaxSubReport, or the cast throws. The base fields are copied
        /// first, then the sub-report's own fields.
        /// </summary>
        public override void Clone(ref ReportMaxControl copy, bool bCopyData)
        {
            ReportMaxSubReport subreport = (ReportMaxSubReport) copy;

            //clone ReportMaxControl
            base.Clone(ref copy,bCopyData);

            subreport.m_strName = m_strName;
            subreport.m_strReportFile  = m_strReportFile ;
            subreport.m_strBuddy = m_strBuddy;
            subreport.m_bAutoShrink = m_bAutoShrink;
            subreport.m_bAutoExpand = m_bAutoExpand;            
            subreport.m_bVisible = m_bVisible;

            // The clone is marked as not original so that Release on it leaves the shared dataset
            // and pages alone.
            subreport.m_bOriginal = false;
            subreport.m_Dataset = m_Dataset;
            subreport.m_FilePage = m_FilePage;
            subreport.m_PrintPage = m_PrintPage;
			
        }

        /// <summary>
        /// Builds m_PrintPage for one parent row. It fetches the sub-report's rows, then lays out
        /// header, group, detail and footer sections as in a normal report. Every added section is
        /// formatted with unlimited available height.
        /// </summary>
        public override void SetData(ReportMaxViewer viewer, DataRow row)
        {

            //callback to decide the report file
            viewer.FireSubReportStartEvent(m_strReportFile,m_FilePage);

            //create database connection
            OleDbConnection con = null ;

            // With m_bUseReportConnection the sub-report reuses the viewer's open connection.
            // Otherwise it opens its own connection from the page's ConnectionString further down.
            if (m_FilePage.m_bUseReportConnection)
            {
                if (viewer.m_ds != null)
                    con = viewer.m_ds;
                else
                    con = null;
            }
            else
            {
                con = null;
            }

            String strConnectionString = m_FilePage.ConnectionString;
            String strRecordSource = m_FilePage.SQL;

            // Replaces each parent.Field in the SQL with that field's value from the outer row.
            // Strings and DateTimes are quoted with embedded quotes doubled, and other types are
            // written as-is. With CustID 42, "WHERE CustID = parent.CustID" becomes "WHERE CustID
            // = 42", and the name O'Neil becomes 'O''Neil'.
            if (strRecordSource != "")
            {
                String strTemp = "";
                int nParentPos = strRecordSource.IndexOf("parent.");
                int nCopyFrom = 0;

                if (nParentPos > -1)
                {
                    while (nParentPos > -1)
                    {
                        strTemp = strTemp + strRecordSource.Substring(nCopyFrom,nParentPos-nCopyFrom) ;
                        nParentPos += "parent.".Length;

                        String strFieldName = "";
                        int nFieldLen = 0;
                        // The field name stops at the first character that is not a letter or
                        // digit, so an underscore ends it.
                        for (int i=nParentPos;i<strRecordSource.Length;i++)
                        {
                            if (!Char.IsLetterOrDigit(strRecordSource[i]))
                            {
                                break;
                            }

                            strFieldName = strFieldName + strRecordSource[i];
                            nFieldLen ++;
                        }

                        // If the column is missing or the name is empty, the parent. prefix and
                        // the name are dropped and nothing is put in their place. A DBNull value
                        // is not a String, so its empty text is appended unquoted.
                        if(strFieldName != "")
                        {
                            Object vValue = null;

                            try
                            {
                                if (row.Table.Columns.IndexOf(strFieldName) > -1)
                                {
                                    vValue = row[strFieldName];
                                }
                            }
                            catch 
                            {
                                vValue=null;
                            }

                            if (vValue != null)
                            {
                                if ((vValue.GetType() == typeof(String)) ||
                                    (vValue.GetType() == typeof(DateTime)))
                                {
                                    strTemp = strTemp +  "'" ;
                                    strTemp = strTemp + vValue.ToString().Replace("'", "''");
                                    strTemp = strTemp +  "'" ;
                                }
                                else
                                {
                                    strTemp = strTemp + vValue.ToString();
                                }
                            }
                        }

                        // Resumes copying right after the field name, so the text between
                        // references is kept unchanged.
                        nCopyFrom = nParentPos + nFieldLen;
                        nParentPos = strRecordSource.IndexOf("parent.",nCopyFrom);
                    }

                    if (nCopyFrom > -1)
                    {
                        strTemp = strTemp + strRecordSource.Substring(nCopyFrom);
                    }
                   strRecordSource = strTemp;
                }
                strTemp = null;

                // A new empty DataSet replaces the previous one only when there is SQL. With empty
                // SQL, m_Dataset keeps whatever it held before.
                m_Dataset = new DataSet();

                // Taken as a whole, this condition holds when the report connection is used or a
                // connection string is set.
                if (((m_FilePage.m_bUseReportConnection) || ((!m_FilePage.m_bUseReportConnection)) && (strConnectionString != "")))
                {
                    if (strRecordSource != "")
                    {
                        if (!m_FilePage.m_bUseReportConnection)
                        {
                            con = new OleDbConnection(strConnectionString);
                            con.Open();
                        }
                        else
                        {
                            con = viewer.m_ds;
                        }
                        if (con != null)
                        {
                            OleDbDataAdapter ada = new OleDbDataAdapter(strRecordSource, con);	
                            // A connection opened here is closed in finally even when Fill throws.
                            // The shared report connection is left open.
                            try
                            {
                            if (ada != null)
                            {	
                                ada.Fill(m_Dataset);
                                ada = null;
                            }
                            }
                            finally
                            {
                            if (!m_FilePage.m_bUseReportConnection)
                            {
                                con.Close();
                            }
                            }
                        }
                    }
                }
            }

            //callback to program to choose dataset
            viewer.FireSubReportSetDataSourceEvent(m_strName,row,ref m_Dataset);

            ReportMaxSection section;
            DataRow vSaveRow = null;

			//First we save the current value
			int nSaveAvailHeight;


			// Available height is raised to Int32.MaxValue while sections are formatted, so
			// nothing inside the sub-report breaks to a new page. The viewer's value is put back
			// at the end.
			nSaveAvailHeight = viewer.m_nAvailHeight;
			//we put a really high number here
			viewer.m_nAvailHeight = Int32.MaxValue;

            // If we don't have any dataset, we process it in a simple way
            if (m_Dataset == null || m_Dataset.Tables.Count == 0 || m_Dataset.Tables[0].Columns.Count == 0 ||
                	m_Dataset.Tables[0].Rows.Count == 0)
			{
				m_PrintPage = new ReportMaxPage();
				m_PrintPage.m_Viewer = viewer;
                m_FilePage.Clone(m_PrintPage, false);

				for (int i=0;i < m_FilePage.m_aSections.Count ;i++ )
				{
					section = m_FilePage.m_aSections[i];
					switch (section.m_nType)
					{

						case rmSectionType.rmReportHeader:
							AddReportHeader(viewer,m_PrintPage, section , null );
							break;
						case rmSectionType.rmGroupHeader:
							AddGroupHeader(viewer,m_PrintPage, section , null,section.Name);
							break;
						case rmSectionType.rmDetail:
							AddDetail(viewer,m_PrintPage, section , null );
							break;
						case rmSectionType.rmGroupFooter:
							AddGroupFooter(viewer,m_PrintPage, section , null,section.Name);
							break;
						case rmSectionType.rmReportFooter:
							AddReportFooter(viewer,m_PrintPage, section , null );
							break;
					}
                
				}
			}
			else
			{
				m_PrintPage = new ReportMaxPage();
				m_PrintPage.m_Viewer = viewer;
                m_FilePage.Clone(m_PrintPage, false);

				int j = 0;
				int k;
				int nGroupLevel;
				Object vColumnValue = null;


				//count the group levels
				nGroupLevel = 0;
				for (int i=0;i < m_FilePage.m_aSections.Count; i++ )
				{
					if (m_FilePage.m_aSections[i].m_nType == rmSectionType.rmGroupHeader)
					{
						nGroupLevel ++;
						m_FilePage.m_aSections[i].m_vCurrentDataFieldValue = null;
					}
				}

                //process report header
				row = m_Dataset.Tables[0].Rows[j];
	
				section = Common.LocateSection(m_FilePage,rmSectionType.rmReportHeader);
				if (section != null)
				{
					AddReportHeader(viewer,m_PrintPage, section , row );
				}

				// m_nMaxRows 0 skips the row loop entirely, -1 means no limit, and any other value
				// caps how many rows are laid out.
				if (m_FilePage.m_nMaxRows != 0)
				{
					long nNumRows = 0;
					long  nLimitNumRows;

					if (m_FilePage.m_nMaxRows == -1)
						nLimitNumRows = long.MaxValue;
					else
                    {
						nLimitNumRows = m_FilePage.m_nMaxRows;
                    }

					// Each row first closes changed groups from the innermost level outwards, then
					// opens changed groups from the outermost level inwards, then adds the detail.
					// For rows grouped by country US, US, UK: row 0 opens US, row 1 adds only a
					// detail, and row 2 closes US using row 1 and then opens UK.
					do 
					{
						row = m_Dataset.Tables[0].Rows[j];
						k = nGroupLevel;

                        // Levels are looked up as 1 to nGroupLevel. The walk stops at the first
                        // level with no group header.
                        ReportMaxSection groupHeader = Common.LocateGroupHeader(m_FilePage, k);
						while (groupHeader != null)
						{
							String strGroupName = groupHeader.Name;
							String strDataField = groupHeader.DataField;
							if (strDataField != "")
							{
								vColumnValue = null;
								try
								{
									if (row.Table.Columns.IndexOf(strDataField) > -1)
									{
										vColumnValue = row[strDataField];
									}
								}
								catch 
								{
									vColumnValue=null;
								}

								if (vColumnValue != null)
								{
									if ((groupHeader.m_vCurrentDataFieldValue != null)
										&& (vColumnValue.ToString() != groupHeader.m_vCurrentDataFieldValue.ToString()))
									{
                                        ReportMaxSection groupfooter = Common.LocateGroupFooter(m_FilePage, k);
										if (groupfooter != null)
										{
											// The footer gets vSaveRow, the previous row, so it
											// shows values from the group that is ending.
											AddGroupFooter(viewer,m_PrintPage, groupfooter , vSaveRow,strGroupName);
										}
									}
								}
							}
							k --;
                            groupHeader = Common.LocateGroupHeader(m_FilePage, k);
						}

						k = 1;
                        groupHeader = Common.LocateGroupHeader(m_FilePage, k);
						while (groupHeader != null)
						{
							String strGroupName =  groupHeader.Name;
							String strDataField =  groupHeader.DataField;
							if (strDataField != "")
							{
								vColumnValue = null;

								try
								{
									if (row.Table.Columns.IndexOf(strDataField) > -1)
									{
										vColumnValue = row[strDataField];
									}
								}
								catch 
								{
                                    vColumnValue=null;
                                }
							}
							else
							{
								vColumnValue = null;
							}

							if (vColumnValue != null)
							{
								// A header is emitted when its value is first seen or differs by
								// string form from the stored one. The new value is stored for
								// comparison with later rows.
								if ((groupHeader.m_vCurrentDataFieldValue == null) || (vColumnValue.ToString() !=	groupHeader.m_vCurrentDataFieldValue.ToString()))
								{
									AddGroupHeader(viewer,m_PrintPage,groupHeader,row,strGroupName);

                                    //record current groupheader
									groupHeader.m_vCurrentDataFieldValue = vColumnValue;
								}
							}
							k ++;
                            groupHeader = Common.LocateGroupHeader(m_FilePage, k);
						}

                        section = Common.LocateSection(m_FilePage, rmSectionType.rmDetail);
                        if (section != null)
                        {
                            AddDetail(viewer, m_PrintPage, section, row);
                        }

						j ++;

						nNumRows ++;
						vSaveRow = row;
					} while ((j < m_Dataset.Tables[0].Rows.Count) && 
						(nNumRows < nLimitNumRows));

				}
				// After the loop, every group still open is closed from the innermost level
				// outwards using the last row. If m_nMaxRows was 0 that row is null.
				row = vSaveRow;

				k = nGroupLevel;
                ReportMaxSection sectionFooter = Common.LocateGroupFooter(m_FilePage, k);
				while (sectionFooter != null)
				{
					String strGroupName =  sectionFooter.Name;
					AddGroupFooter(viewer,m_PrintPage,sectionFooter,row,strGroupName);

					k --;
                    sectionFooter = Common.LocateGroupFooter(m_FilePage, k);
				}

                // Report footer
                row = m_Dataset.Tables[0].Rows[0];
                section = Common.LocateSection(m_FilePage, rmSectionType.rmReportFooter);
                if (section != null)
                {
                    AddReportFooter(viewer, m_PrintPage, section, row);
                }
			}

			viewer.m_nAvailHeight = nSaveAvailHeight;

            // A connection opened by this method is already closed in the finally block, and
            // closing it again has no effect.
            if ((con != null) && (!m_FilePage.m_bUseReportConnection))
            {
                con.Close();
                con = null;
            }

            viewer.FireSubReportEndEvent(m_strName,m_PrintPage);
        }

        /// <summary>
        /// Returns the bottom position of the control. Height is first fitted to the total height
        /// of m_PrintPage's sections: with a designed height of 1000, content of 1500 gives 1500
        /// when AutoExpand is on, and content of 600 gives 600 when AutoShrink is on. If the
        /// control does not fit in the viewer's available height, it is cut at a control boundary
        /// and registered for continuation.
        /// </summary>
        public override int FormatControl(ReportMaxViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
        {

			int nHeight;

			if (!m_bVisible)
			{
				return 0;
			}


            int nLogicalSectionHeight = 0;
			ReportMaxSection section;

            for (int i = 0; i < m_PrintPage.m_aSections.Count; i++)
            {
                section = m_PrintPage.m_aSections[i];
                nLogicalSectionHeight = nLogicalSectionHeight + section.m_nHeight;
            }

            nHeight = m_nHeight;

			if ((m_bAutoExpand) && (nLogicalSectionHeight > nHeight))
			{
				nHeight = nLogicalSectionHeight;
			}

			if ((m_bAutoShrink) && (nLogicalSectionHeight < nHeight))
			{
				nHeight = nLogicalSectionHeight;
			}

			// The fitted height is written back, so later layout passes start from it.
			m_nHeight = nHeight;

            // Continuing a split control: it finishes if everything below m_nPartialBegin fits.
            // Otherwise it takes another slice and stays in the viewer's partial list.
            if (m_bPartial)
            {
                m_bPartialBegan = false;
				int nWholeRemainingHeight = nHeight - m_nPartialBegin;
				int nAvailHeight = viewer.m_nAvailHeight - m_nTop - m_nPartialBegin;

                if (nAvailHeight >= nWholeRemainingHeight)
                {
                    nHeight = nWholeRemainingHeight;
                    m_nPartialEnd = m_nPartialBegin + nWholeRemainingHeight;
                    m_bPartialFinished = true;
                }
                else
                {
					nAvailHeight = FindNearestPoint(m_PrintPage,m_nPartialBegin + nAvailHeight) - m_nPartialBegin;
					nHeight = nAvailHeight;
					m_bPartial = true;
                    m_nPartialEnd = m_nPartialBegin + nHeight;
                    m_bPartialFinished = false;
                    viewer.m_aPartialControls.Add(this);
                }
            }
            else
            {
				// First placement: with top 200, height 1500 and 1000 available, 800 remains.
				// FindNearestPoint may pull the cut up to, say, 750, so the slice covers 0 to 750
				// and the method returns 950.
				int nWholeRemainingHeight = nHeight;
				int nAvailHeight = viewer.m_nAvailHeight - m_nTop;

                if (nAvailHeight >= nWholeRemainingHeight)
                {
					m_bPartial = false;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = 0;
                    m_bPartialFinished = true;
                    m_bPartialBegan = false;
                }
                else
                {
					nAvailHeight = FindNearestPoint(m_PrintPage,nAvailHeight);
					nHeight = nAvailHeight;
					m_bPartial = true;
                    m_nPartialBegin = 0;
                    m_nPartialEnd = nHeight;
                    m_bPartialFinished = false;
                    m_bPartialBegan = true;
                    viewer.m_aPartialControls.Add(this);
                }
            }


			return m_nTop+nHeight+ m_nPartialBegin;
        }

		/// <summary>
		/// Draws the child controls of m_PrintPage, stacking sections downwards from rcBounds.Top
		/// and scaling by nPercentage. Each child is clipped to the section region, the control's
		/// region and its own section band.
		/// </summary>
		public override void Paint(Graphics g, Rectangle rcBounds, float nPercentage, Region rgnSection)
        {
			if (!m_bVisible)
			{
				return;
			}

            // A split slice with no height draws nothing.
            if ((m_bPartial) && (m_nPartialEnd <= m_nPartialBegin))
			{
				return;
			}

			Region rgnControl;

			// A finished split control clips from m_nPartialBegin to the bottom. An unfinished one
			// clips only to the current slice, between m_nPartialBegin and m_nPartialEnd.
			if (m_bPartial)
			{
				if (m_bPartialFinished)
				{
					RectangleF rcClip = new RectangleF(rcBounds.Left,rcBounds.Top + m_nPartialBegin * nPercentage,rcBounds.Width,
						rcBounds.Height - m_nPartialBegin * nPercentage);
					rgnControl = new Region(rcClip) ;
				}
				else
				{
					RectangleF rcClip = new RectangleF(rcBounds.Left,
						rcBounds.Top + m_nPartialBegin * nPercentage,
						rcBounds.Width,
						(m_nPartialEnd - m_nPartialBegin) * nPercentage);
					rgnControl = new Region(rcClip);
				}
			}
			else
			{
				Rectangle rcClip = new Rectangle(rcBounds.Left,rcBounds.Top,rcBounds.Width,rcBounds.Height);
				// A whole control gets one extra pixel of clip on every side.
				rcClip.Inflate(1,1);
				rgnControl = new Region(rcClip);
			}

            Rectangle rcBoundsSection;

            ReportMaxSection section;

			Point [] pts = new Point[3];
            int nTop;
            nTop = rcBounds.Top;

			for (int k=0;k < m_PrintPage.m_aSections.Count; k++ )
			{
				section = m_PrintPage.m_aSections[k];

                rcBoundsSection = new Rectangle(rcBounds.Left,nTop,rcBounds.Width,(int)(section.m_nHeight * nPercentage));

                Region rgnSect = new Region(rcBoundsSection);

				for (int i=0;i < section.m_aFields.Count;i++ )
				{
					ReportMaxControl control = section.m_aFields[i];

					g.SetClip(rgnSection,System.Drawing.Drawing2D.CombineMode.Replace);
					g.SetClip(rgnControl,System.Drawing.Drawing2D.CombineMode.Intersect);
					g.SetClip(rgnSect,System.Drawing.Drawing2D.CombineMode.Intersect);

					pts[0].X = rcBounds.Left + (int)(control.m_nLeft * nPercentage);
					pts[0].Y = (int)(control.m_nTop * nPercentage);

					pts[1].X = (int)(control.m_nWidth * nPercentage);
					pts[1].Y = (int)(control.m_nHeight * nPercentage);

					// Width and height come from the scaled right and bottom edges minus the
					// scaled left and top. After truncation, controls that share an edge therefore
					// meet on the same pixel.
					pts[2].X = rcBounds.Left + (int)((control.m_nLeft + control.m_nWidth) * nPercentage);
					pts[2].Y = (int)((control.m_nTop + control.m_nHeight) * nPercentage);

					Rectangle r = new Rectangle(pts[0].X,nTop+pts[0].Y,pts[2].X - pts[0].X,pts[2].Y - pts[0].Y);
					control.Paint(g,r,nPercentage,g.Clip);
				}
                nTop = nTop + (int)(section.m_nHeight * nPercentage);
				g.ResetClip();

                rgnSect.Dispose();
                rgnSect = null;
            }
		
			g.ResetClip();
            
            rgnControl.Dispose();
            rgnControl = null;
        }

        /// <summary>
        /// Same layout and clipping as Paint, but with separate X and Y scale factors. Each child
        /// is printed through Print with no user control.
        /// </summary>
        public override void Print(UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
        {

			if (!m_bVisible)
			{
				return;
			}

            if ((m_bPartial) && (m_nPartialEnd <= m_nPartialBegin))
			{
				return;
			}

			Region rgnControl;

			if (m_bPartial)
			{
				if (m_bPartialFinished)
				{
					RectangleF rcClip = new RectangleF(rcBounds.Left,(float)(rcBounds.Top + m_nPartialBegin * nScaleY),rcBounds.Width,
						(float)(rcBounds.Height - m_nPartialBegin * nScaleY));
					rgnControl = new Region(rcClip) ;
				}
				else
				{
					RectangleF rcClip = new RectangleF(rcBounds.Left,
						rcBounds.Top + (float)(m_nPartialBegin * nScaleY), 
						rcBounds.Width, 
						(float)((m_nPartialEnd - m_nPartialBegin) * nScaleY));
					rgnControl = new Region(rcClip);
				}
			}
			else
			{
				Rectangle rcClip = new Rectangle(rcBounds.Left,rcBounds.Top,rcBounds.Width,rcBounds.Height);
				rcClip.Inflate(1,1);
				rgnControl = new Region(rcClip);
			}

            Rectangle rcBoundsSection;

            ReportMaxSection section;

			Point [] pts = new Point[3];
            int nTop;
            nTop = rcBounds.Top;

			for (int k=0;k < m_PrintPage.m_aSections.Count; k++ )
			{
				section = m_PrintPage.m_aSections[k];

                rcBoundsSection = new Rectangle(rcBounds.Left,nTop,rcBounds.Width,(int)(section.m_nHeight * nScaleY));

                Region rgnSect = new Region(rcBoundsSection);

				for (int i=0;i < section.m_aFields.Count;i++ )
				{
					ReportMaxControl control = section.m_aFields[i];

					g.SetClip(rgnSection,System.Drawing.Drawing2D.CombineMode.Replace);
					g.SetClip(rgnControl,System.Drawing.Drawing2D.CombineMode.Intersect);
					g.SetClip(rgnSect,System.Drawing.Drawing2D.CombineMode.Intersect);

					pts[0].X = rcBounds.Left + (int)(control.m_nLeft * nScaleX);
					pts[0].Y = (int)(control.m_nTop * nScaleY);

					pts[1].X = (int)(control.m_nWidth * nScaleX);
					pts[1].Y = (int)(control.m_nHeight * nScaleY);

					pts[2].X = rcBounds.Left + (int)((control.m_nLeft + control.m_nWidth) * nScaleX);
					pts[2].Y = (int)((control.m_nTop + control.m_nHeight) * nScaleY);

					Rectangle r = new Rectangle(pts[0].X,nTop+pts[0].Y,pts[2].X - pts[0].X,pts[2].Y - pts[0].Y);
					control.Print(null,g,r,nScaleX,nScaleY,g.Clip);
				}
                nTop = nTop + (int)(section.m_nHeight * nScaleY);
				g.ResetClip();

                rgnSect.Dispose();
                rgnSect = null;
            }
		
			g.ResetClip();
            
            rgnControl.Dispose();
            rgnControl = null;
        }


    
        /// <summary>
        /// Adds one detail section for a row. It first adds the row's value into the running totals
        /// of footer text boxes in the layout page.
        /// </summary>
        private void AddDetail( ReportMaxViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row )
        {
            //pre-prepare summation field
				ReportMaxControl control;
				ReportMaxTextbox textbox;
				ReportMaxSection pSection;
            
				//process summation
				for (int j=0;j < m_FilePage.m_aSections.Count; j++ )
				{
					pSection = m_FilePage.m_aSections[j];
					if ((pSection.m_nType == rmSectionType.rmPageFooter) || (pSection.m_nType == rmSectionType.rmGroupFooter)
				    || (pSection.m_nType == rmSectionType.rmReportFooter))   
					{					
						for (int i=0;i < pSection.m_aFields.Count;i++ )
						{
							control = pSection.m_aFields[i];
							if (control.m_nType == rmReportFieldType.rmFieldText)
							{
								textbox = (ReportMaxTextbox)control;
								String strText = textbox.Text;
								if ((strText.IndexOf("[%SUM%]") > -1) || (strText.IndexOf("[%AVERAGE%]" ) > -1) )  
								{
									String strDataField = textbox.DataField;
									if (strDataField != "")
									{	
                                        Object vValue = null;

                                        try
                                        {
                                            // A null row, as in the no-data branch, throws inside
                                            // this try and is caught, so it adds nothing to the
                                            // sum.
                                            if (row.Table.Columns.IndexOf(strDataField) > -1)
                                            {
                                                vValue = row[strDataField];
                                            }
                                        }
                                        catch 
                                        {
                                            vValue=null;
                                        }


										if (vValue != null)
										{    
											String strValue = vValue.ToString();

											double dblTemp;
											// Double.TryParse here uses the current culture,
											// unlike the invariant parsing of attributes.
											if ((Double.TryParse(strValue,out dblTemp)) == false)
											{
												dblTemp = 0.0;
											}
												
                                            textbox.m_nTotalSum = textbox.m_nTotalSum + dblTemp;
											strValue = null;
										}

									}
								}
								textbox.m_nTotalCount ++;
							}
						}
					}
				}

            // Data is set on the copy because the layout section serves every outer row. The copy
            // is added to Page before SetData and Format run.
            ReportMaxSection pInfo = new ReportMaxSection();
			Section.Clone(pInfo,true,false);
			Page.m_aSections.Add(pInfo);

            //Setting data on the copy: the layout's section serves every outer row
            pInfo.SetData(viewer,row);

			String strName = this.Name;
			viewer.FireSubReportDetailFormatEvent(strName, pInfo,row);

            pInfo.Format(viewer,row,ref Page);

        }


        /// <summary>
        /// Adds a formatted copy of the report header. The event receives the whole page rather
        /// than the section copy.
        /// </summary>
        private void AddReportHeader( ReportMaxViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row )
        {
            ReportMaxSection pInfo = new ReportMaxSection();
			Section.Clone(pInfo,true,false);
			Page.m_aSections.Add(pInfo);
            pInfo.SetData(viewer,row);

			String strName = this.Name;
            viewer.FireSubReportReportHeaderFormat(strName,Page);
            
            pInfo.Format(viewer,row,ref Page);

        }


        /// <summary>
        /// The footer is formatted before the totals are cleared, so it shows the sums gathered
        /// from the details. The clearing acts on the layout section's text boxes, which are the
        /// ones AddDetail adds to, so the next parent row starts from zero.
        /// </summary>
        private void AddReportFooter( ReportMaxViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row )
        {
            ReportMaxSection pInfo = new ReportMaxSection();
            Section.Clone(pInfo,true,false);
			Page.m_aSections.Add(pInfo);
            pInfo.SetData(viewer,row);

			String strName = this.Name;
			viewer.FireSubReportReportFooterFormat(strName,Page);

			pInfo.Format(viewer,row,ref Page);


			//zero out the total count and total sum of the textboxes
			ReportMaxControl control;
			ReportMaxTextbox textbox;
			for (int i=0;i < Section.m_aFields.Count;i++ )
			{
				control = Section.m_aFields[i];
				if (control.m_nType == rmReportFieldType.rmFieldText)
				{
					textbox = (ReportMaxTextbox)control;
                    textbox.m_nTotalCount = 0;
                    textbox.m_nTotalSum = 0.0;
				}
			}

        }


        private void AddGroupHeader( ReportMaxViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row, String strGroupName )
        {

            ReportMaxSection pInfo = new ReportMaxSection();
			Section.Clone(pInfo,true,false);
			Page.m_aSections.Add(pInfo);
            pInfo.SetData(viewer,row);

            String strName = this.Name;
            viewer.FireSubReportGroupHeaderFormat(strName,pInfo,row,strGroupName);

			pInfo.Format(viewer,row,ref Page);
        }


        /// <summary>
        /// Group totals are shown and then cleared each time a group closes, so each group's sum
        /// covers only its own rows. Page footer totals are not cleared by this class.
        /// </summary>
        private void AddGroupFooter( ReportMaxViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row, String strGroupName )
        {
			ReportMaxControl control;
			ReportMaxTextbox textbox;

			ReportMaxSection pInfo = new ReportMaxSection();
			Section.Clone(pInfo,true,false);
			Page.m_aSections.Add(pInfo);
            pInfo.SetData(viewer,row);

            String strName = this.Name;
            viewer.FireSubReportGroupFooterFormat(strName,pInfo,row,strGroupName);

			pInfo.Format(viewer,row,ref Page);			

			//zero out the total count and total sum variable
			for (int i=0;i < Section.m_aFields.Count;i++ )
			{
				control = Section.m_aFields[i];
				if (control.m_nType == rmReportFieldType.rmFieldText)
				{
					textbox = (ReportMaxTextbox)control;
					textbox.m_nTotalCount = 0;
					textbox.m_nTotalSum = 0.0;
				}
			}
        }

		/// <summary>
		/// Finds where to cut the page so no control is split. nHeight is the top of the current
		/// section within the page. When a control spans the cut, the cut moves up to that
		/// control's top. With sections of 500 and 500 and a control in the second at top 100 and
		/// height 200, a cut at 700 moves to 600. Later controls are tested against the moved
		/// value, and the cut is unchanged if no control spans it.
		/// </summary>
		private int FindNearestPoint(ReportMaxPage Page,int nAvailHeight)
		{
			ReportMaxSection section;
			ReportMaxControl control;
			int nHeight = 0;

			for (int i=0;i < Page.m_aSections.Count;i++ )
			{
                section = Page.m_aSections[i];
				for (int j=0;j < section.m_aFields.Count;j++ )
				{
                    control = section.m_aFields[j];
					if ((control.m_nTop + nHeight <= nAvailHeight)&&(control.m_nTop + control.m_nHeight + nHeight >= nAvailHeight))
					{
						nAvailHeight = nHeight + control.m_nTop;
					}
				}
                nHeight = nHeight + section.m_nHeight;
			}
			return nAvailHeight;
		}

    }

}
