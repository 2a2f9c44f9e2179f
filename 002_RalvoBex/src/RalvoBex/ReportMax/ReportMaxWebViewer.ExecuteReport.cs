/*
 * Builds the printable pages of a report from the layout page m_FilePage. It first works out the
 * height a page has for content, then fills a DataSet from an OLE DB query when one is set, and
 * adds report, page, group, detail and footer sections to pages in m_aPrintPages. At the end it
 * writes the page count into text boxes. Report_Start, Report_SetDataSource and
 * Report_NewPage_Format can stop the run by setting their error flag. Most Add* calls assign the
 * page they return to newPage, so later sections go on whatever page that call hands back.
 */
using System;
using System.Drawing;
using System.Data;
using System.Data.OleDb;

namespace RalvoBex.ReportMax
{
	public partial class ReportMaxWebViewer
	{
		/// <summary>
		/// Returns 0 when pages were built, -1 when the layout has no sections, and -3 when a
		/// handler set the error flag or an exception was thrown while building. The report header
		/// is placed only when the new page is the first entry in m_aPrintPages, so the list is
		/// expected to be empty on entry.
		/// </summary>
		public int ExecuteReport()
		{
			if (m_FilePage.m_aSections.Count == 0)
			{
				return -1;
			}

			bool bError = false;

			if (Report_Start != null) Report_Start(m_FilePage, ref bError);
			if (bError) return -3;

			int nReportWidth = 0;
			int nReportHeight = 0;
			RalvoBex.ReportMax.Common.GetPageSizeDims(m_FilePage, ref nReportWidth, ref nReportHeight);

			ReportMaxSection rmFooterSection;
			int nTotalHeight;
			// Content height is the page height less both margins and, once measured, the page
			// footer. For example, an 1100-high page with margins of 50 and a 100-high footer
			// leaves 900.
			nTotalHeight = nReportHeight;
			nTotalHeight -= m_FilePage.m_nTopMargin;
			nTotalHeight -= m_FilePage.m_nBottomMargin;

			rmFooterSection = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);

			int nFooterHeight = 0;
            if (rmFooterSection != null)
			{
				// The footer is measured once, with no data row, and that height is reserved for
				// content layout from the start.
				nFooterHeight = MeasurePageFooter(m_FilePage, rmFooterSection, null, nTotalHeight);
			}

			nTotalHeight -= nFooterHeight;
			// m_nAvailHeight starts without the footer's room. That room is added back just before
			// AddPageFooter at the end of each branch.
			m_nAvailHeight = nTotalHeight;

			string sConnectionString = m_FilePage.ConnectionString;
			string sSQLQuery = m_FilePage.SQL;

			DataSet dataset = null;
			OleDbConnection dbConnection = null;
			OleDbDataAdapter dbAdapter;

            // The query runs only when both the connection string and the SQL are non-empty.
            // Otherwise dataset stays null and the no-data branch is used, unless Report_SetDataSource puts a
            // dataset in its place.
            if (sConnectionString != "" && sSQLQuery != "")
            {
                dbConnection = new OleDbConnection(sConnectionString);
                if (dbConnection != null)
                {
					dbConnection.Open();
					// m_ds holds the open connection while pages are built. Each return below sets
					// it back to null.
					this.m_ds = dbConnection;
                    dbAdapter = new OleDbDataAdapter(sSQLQuery, dbConnection);
                    if (dbAdapter != null)
                    {
                        dataset = new DataSet();
                        // Fill loads every row, but only Tables[0] is read below.
                        dbAdapter.Fill(dataset);
                        dbAdapter = null;
                    }
                }
            }

			// dataset is passed by ref, so Report_SetDataSource can replace or supply the data even when no query
			// ran.
			if (Report_SetDataSource != null)  Report_SetDataSource(ref dataset, ref bError);
			if (bError)
			{
				// The connection is disposed and m_ds is cleared before returning -3, here and on
				// each later error return.
				if (dbConnection != null) { dbConnection.Dispose(); dbConnection = null; }
				if (dataset != null) dataset = null;
				m_ds = null;
				return -3;
			}
			ReportMaxSection rmHeaderSection;
			ReportMaxSection rmDetailSection;
			ReportMaxSection rmGroupHeaderSection;
			ReportMaxSection rmGroupFooterSection;
			string sGroupName;
			int nGroupHeaderCount = 0;
			// The number of group headers is the innermost group level, where closing group
			// footers start.
			for (int k = 0; k < m_FilePage.m_aSections.Count; k++)
			{
				if (m_FilePage.m_aSections[k].m_nType == rmSectionType.rmGroupHeader)
				{
					nGroupHeaderCount++;
				}
			}
			int nGroup;
			try
			{
				nGroup = 0;
				// With no dataset, no table, no columns or no rows, the layout is filled once
				// without data, and every section gets a null row.
				if (dataset == null || dataset.Tables.Count == 0 || dataset.Tables[0].Columns.Count == 0 ||
					dataset.Tables[0].Rows.Count == 0)
				{
					if (Report_NewPage_Format != null) Report_NewPage_Format(m_FilePage, ref bError);
					if (bError)
					{
						if (dbConnection != null) { dbConnection.Dispose(); dbConnection = null; }
						if (dataset != null) dataset = null;
						m_ds = null;
						return -3;
					}

					ReportMaxPage newPage;

					newPage = new ReportMaxPage();
					newPage.m_Viewer = this;
					// The new page starts as a copy of the layout page and is put in m_aPrintPages
					// before any section is added.
					m_FilePage.Clone(newPage, false);
					m_aPrintPages.Add(newPage);

					// This pass repeats for as long as m_aPartialControls still holds entries
					// after the page footer has been added.
					do
					{
						if (m_aPrintPages.Count == 1)
						{
							rmHeaderSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmReportHeader);
							if (rmHeaderSection != null)
							{
								AddReportHeader(newPage, rmHeaderSection, null, nTotalHeight);
							}
						}

						rmHeaderSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmPageHeader);
						if (rmHeaderSection != null)
						{
							newPage = AddPageHeader(newPage, rmHeaderSection, null, nTotalHeight);
						}

						// When m_nMaxRows is 0, no group or detail sections are added, only
						// headers and footers.
						if (m_FilePage.m_nMaxRows != 0)
						{
							// Group headers are visited from level 1 upward until
							// LocateGroupHeader returns null, so a gap in the level numbers ends
							// the walk.
							nGroup = 1;
							rmGroupHeaderSection = RalvoBex.ReportMax.Common.LocateGroupHeader(m_FilePage, nGroup);
						}
						else
						{
							rmGroupHeaderSection = null;
						}
						while (rmGroupHeaderSection != null)
						{
							sGroupName = rmGroupHeaderSection.Name;

							// add it to output document
							newPage = AddGroupHeader(newPage, rmGroupHeaderSection, null, nTotalHeight,
								sGroupName);

							nGroup++;
							rmGroupHeaderSection = RalvoBex.ReportMax.Common.LocateGroupHeader(m_FilePage, nGroup);
						}

						# region |   Detail Section   |

						if (m_FilePage.m_nMaxRows != 0)
						{
							rmDetailSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmDetail);

							// add it to output document
							if (rmDetailSection != null)
							{
								newPage = AddDetail(newPage, rmDetailSection, null, nTotalHeight);
							}

							#endregion

							# region |   Group Footer Section   |

							// on to the group footer
							nGroup = nGroupHeaderCount;
							// Group footers are added from the innermost level down to level 1.
							rmGroupFooterSection = RalvoBex.ReportMax.Common.LocateGroupFooter(m_FilePage, nGroup);

							while (rmGroupFooterSection != null)
							{
								sGroupName = rmGroupFooterSection.Name;
								newPage = AddGroupFooter(newPage, rmGroupFooterSection, null, nTotalHeight,
									sGroupName);
								// the next lower group footer
								nGroup--;
								rmGroupFooterSection = RalvoBex.ReportMax.Common.LocateGroupFooter(m_FilePage, nGroup);
							}
						}

						#endregion

						# region |   Report Footer Section   |

						rmFooterSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmReportFooter);
						// add it to output document
						if (rmFooterSection != null)
						{
							AddReportFooter(newPage, rmFooterSection, null, nTotalHeight);
						}

						#endregion

						# region |   Page Footer Section   |

						rmFooterSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
						if (rmFooterSection != null)
						{
							// The room reserved for the footer is given back so that AddPageFooter
							// can use it.
							m_nAvailHeight += nFooterHeight;

							// add it to output document
							AddPageFooter(newPage, rmFooterSection, null, nTotalHeight);
						}

						#endregion

					} while (m_aPartialControls.Count > 0);
				}
				else
				{
					if (Report_NewPage_Format != null) Report_NewPage_Format(m_FilePage, ref bError);
					if (bError)
					{
						if (dbConnection != null) { dbConnection.Dispose(); dbConnection = null; }
						if (dataset != null) dataset = null;
						m_ds = null;
						return -3;
					}

					// create a new blank page

					ReportMaxPage newPage;

					newPage = new ReportMaxPage();
					newPage.m_Viewer = this;
					m_FilePage.Clone(newPage, false);
					m_aPrintPages.Add(newPage);

					// pick the first row.
					int nRow = 0;
					// The first row also feeds the report header and the page header.
					DataRow dataRow = dataset.Tables[0].Rows[nRow];
					if (m_aPrintPages.Count == 1)
					{
						rmHeaderSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmReportHeader);
						if (rmHeaderSection != null)
						{
							newPage = AddReportHeader(newPage, rmHeaderSection, dataRow, nTotalHeight);
						}
					}

					rmHeaderSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmPageHeader);
					if (rmHeaderSection != null)
					{
						newPage = AddPageHeader(newPage, rmHeaderSection, dataRow, nTotalHeight);
					}

					if (m_FilePage.m_nMaxRows != 0)
					{
						// create row data and add to new page
						long nRowsProcessed = 0;
						long nMaxRows = m_FilePage.m_nMaxRows;
						// A value of -1 means no limit. With m_nMaxRows of 3 on 10 rows, details
						// are added for rows 0 to 2 only.
						if (nMaxRows == -1)
						{
							nMaxRows = int.MaxValue;
						}

						dataRow = dataset.Tables[0].Rows[nRow];
						DataRow previousDataRow = null;
						do
						{
							// First pass, from the innermost group outward: a group whose field
							// value differs from the value it last opened with gets its footer,
							// filled from the previous row. This closes the group before any
							// header is opened for the current row.
							nGroup = nGroupHeaderCount;
							rmGroupHeaderSection = RalvoBex.ReportMax.Common.LocateGroupHeader(m_FilePage, nGroup);
							// search for the group that changed
							while (rmGroupHeaderSection != null)
							{
								sGroupName = rmGroupHeaderSection.Name;
								object dataFieldValue = null;

								string sDataField = rmGroupHeaderSection.DataField;
								if (sDataField != "")
								{
									dataFieldValue = dataRow[sDataField];
									if (dataFieldValue != null)
									{
										// Values are compared by their ToString text, so an int 5
										// and a string "5" count as the same group.
										if (rmGroupHeaderSection.m_vCurrentDataFieldValue == null ||
											dataFieldValue.ToString() != rmGroupHeaderSection.m_vCurrentDataFieldValue.ToString())
										{
											// end this group
											if (rmGroupHeaderSection.m_vCurrentDataFieldValue != null)
											{
												// On the first row every group's stored value is
												// still null, so no footer is added.
												rmGroupFooterSection = RalvoBex.ReportMax.Common.LocateGroupFooter(m_FilePage, nGroup);
												if (rmGroupFooterSection != null)
												{
													newPage = AddGroupFooter(newPage, rmGroupFooterSection, previousDataRow, nTotalHeight, sGroupName);
												}
											}
										}
									}
								}
								// the next lower group
								nGroup--;
								rmGroupHeaderSection = RalvoBex.ReportMax.Common.LocateGroupHeader(m_FilePage, nGroup);
							}
							// Second pass, from the outermost group inward: each changed group
							// gets its header and stores the new value for later rows to compare
							// against. For example, with groups Region then City and rows (East,
							// A) and (East, B), the second row closes and reopens only City.
							nGroup = 1;
							rmGroupHeaderSection = RalvoBex.ReportMax.Common.LocateGroupHeader(m_FilePage, nGroup);
							while (rmGroupHeaderSection != null)
							{
								sGroupName = rmGroupHeaderSection.Name;
								object dataFieldValue = null;

								string sDataField = rmGroupHeaderSection.DataField;
								if (sDataField != "")
								{
									dataFieldValue = dataRow[sDataField];
									if (dataFieldValue != null)
									{
										if (rmGroupHeaderSection.m_vCurrentDataFieldValue == null ||
											dataFieldValue.ToString() != rmGroupHeaderSection.m_vCurrentDataFieldValue.ToString())
										{
											newPage = AddGroupHeader(newPage, rmGroupHeaderSection, dataRow, nTotalHeight,
												sGroupName);
											rmGroupHeaderSection.m_vCurrentDataFieldValue = dataFieldValue;
										}
									}
								}
								nGroup++;
								rmGroupHeaderSection = RalvoBex.ReportMax.Common.LocateGroupHeader(m_FilePage, nGroup);
							}
							rmDetailSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmDetail);
							if (rmDetailSection != null)
							{
								newPage = AddDetail(newPage, rmDetailSection, dataRow, nTotalHeight);
							}

							// dataRow moves on only while rows remain, so after the last row it
							// still refers to that row.
							nRow++;
							nRowsProcessed++;
							if (previousDataRow != null)
							{
								previousDataRow = null;
							}
							previousDataRow = dataRow;
							if (nRow < dataset.Tables[0].Rows.Count)
							{
								dataRow = dataset.Tables[0].Rows[nRow];
							}
						} while (nRow < dataset.Tables[0].Rows.Count && nRowsProcessed < nMaxRows);
						#region |  Remaining Group footer  |

						// After the loop, previousDataRow is the last processed row. Every group
						// is closed with it, innermost first, whether or not its value changed.
						dataRow = previousDataRow;

						nGroup = nGroupHeaderCount;
						rmGroupFooterSection = RalvoBex.ReportMax.Common.LocateGroupFooter(m_FilePage, nGroup);
						// terminate the most nested group first
						while (rmGroupFooterSection != null)
						{
							sGroupName = rmGroupFooterSection.Name;
							newPage = AddGroupFooter(newPage, rmGroupFooterSection, dataRow, nTotalHeight, sGroupName);

							// the next lower group footer
							nGroup--;
							rmGroupFooterSection = RalvoBex.ReportMax.Common.LocateGroupFooter(m_FilePage, nGroup);
						}

						#endregion
					}

					// Here dataRow is the last processed row, or the first row when m_nMaxRows is
					// 0.
					rmFooterSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmReportFooter);
					// add it to output document
					if (rmFooterSection != null)
					{
						newPage = AddReportFooter(newPage, rmFooterSection, dataRow, nTotalHeight);
					}

					rmFooterSection = RalvoBex.ReportMax.Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);
					if (rmFooterSection != null)
					{
						m_nAvailHeight += nFooterHeight;

						// add it to output document
						AddPageFooter(newPage, rmFooterSection, dataRow, nTotalHeight);
					}
					if (dataRow != null)
					{
						dataRow = null;
					}

					dataset.Tables[0].Rows.Clear();
					dataset = null;
				}
			}
			catch (Exception)
			{
				// An exception discards every page built so far, not only the page in progress.
				m_aPrintPages.Clear();
				if (dbConnection != null) { dbConnection.Dispose(); dbConnection = null; }
				if (dataset != null) dataset = null;
				m_ds = null;
				return -3;
			}

			ReportMaxPage pPage;
			ReportMaxSection pSection;
			ReportMaxControl pField;
			ReportMaxTextbox pTextbox;
			string sText;
			string sPageCount;
			// The page total is known only once all pages exist. With 5 pages, "Page 2 of
			// [%PAGE_TOTAL%]" becomes "Page 2 of 5", and every occurrence in the text is replaced.
			for (int k = 0; k < m_aPrintPages.Count; k++)
			{
				pPage = m_aPrintPages[k];

				// walk through all the fields of type 'textbox'
				for (int j = 0; j < pPage.m_aSections.Count; j++)
				{
					pSection = pPage.m_aSections[j];
					for (int i = 0; i < pSection.m_aFields.Count; i++)
					{
						pField = pSection.m_aFields[i];
						if (pField.m_nType == rmReportFieldType.rmFieldText)
						{
							// Any field of type rmFieldText is treated as a ReportMaxTextbox.
							pTextbox = (ReportMaxTextbox)pField;

							sText = pTextbox.Text;
							if (sText.IndexOf("[%PAGE_TOTAL%]") > -1)
							{
								sPageCount = m_aPrintPages.Count.ToString();
								sText = sText.Replace("[%PAGE_TOTAL%]", sPageCount);
								pTextbox.Text = sText;
							}
						}
					}
				}
			}

			// Report_End is reached only on the success path and receives the finished page list.
			if (Report_End != null) Report_End(m_aPrintPages);

			if (dbConnection != null) { dbConnection.Dispose(); dbConnection = null; }
			if (dataset != null) dataset = null;
			m_ds = null;

			return 0;
		}
	}
}
