/*
 * Lays out a report template into a list of printable pages, then paints the current page, the
 * toolbar and the scroll ranges of the viewer control. ExecuteReport fills the rows of the first
 * table of a query result, or of a dataset supplied by a handler, into copies of the template page
 * (m_FilePage), adding report, page, group, detail and footer sections in order through the Add*
 * methods. It collects the results in m_aPrintPages and then substitutes the final page count into
 * text boxes. HandlePaint draws into an off-screen bitmap, calls DrawPage for
 * m_aPrintPages[m_nCurrentPage], and copies the result to the screen clipped to the area between
 * the toolbar and the scroll bars. DrawPage renders the page at full size, using
 * DrawPageBackground for paper, image and frame, and scales it only when it copies the result.
 * Scroll offsets are doubled on the way to the screen, which the scroll-range setters allow for by
 * rounding their maxima to multiples of 4.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data.OleDb;
using System.Drawing.Imaging;

namespace RalvoBex.ReportMax
{
	public partial class ReportMaxViewer : UserControl
	{
		/// <summary>
		/// Returns -1 when the template has no sections, -3 when a handler reports an error or an
		/// exception escapes the layout block, and 0 on success. The handlers run in this order:
		/// ReportStart, ReportSetDataSource, ReportNewPageFormat, and finally ReportEnd with the
		/// built page list.
		/// </summary>
		public int ExecuteReport()
		{
			if (m_FilePage.m_aSections.Count == 0)
			{
				return -1;
			}

			bool bError = false;

			// A ReportStart handler can cancel the run by setting bError, before any measuring or
			// database work is done.
			if (ReportStart != null) ReportStart(m_FilePage, ref bError);
			if (bError) return -3;

			int nReportWidth = 0;
			int nReportHeight = 0;
			RalvoBex.ReportMax.Common.GetPageSizeDims(m_FilePage, ref nReportWidth, ref nReportHeight);

			ReportMaxSection rmFooterSection;
			int nTotalHeight;
			// The usable body height is the page height minus the top and bottom margins minus the
			// page footer height; a 1100-high page with 50/50 margins and an 80-high footer leaves
			// 920.
			nTotalHeight = nReportHeight;
			nTotalHeight -= m_FilePage.m_nTopMargin;
			nTotalHeight -= m_FilePage.m_nBottomMargin;

			rmFooterSection = Common.LocateSection(m_FilePage, rmSectionType.rmPageFooter);

			int nFooterHeight = 0;
            if (rmFooterSection != null)
			{
				// The footer is measured with no data row, so its reserved height does not depend
				// on the record being printed.
				nFooterHeight = MeasurePageFooter(m_FilePage, rmFooterSection, null, nTotalHeight);
			}

			nTotalHeight -= nFooterHeight;
			// m_nAvailHeight is shared state that the Add* methods work against; it starts without
			// the footer's height, and that height is added back just before each page footer is
			// placed.
			m_nAvailHeight = nTotalHeight;

			string sConnectionString = m_FilePage.ConnectionString;
			string sSQLQuery = m_FilePage.SQL;

			DataSet dataset = null;
			OleDbConnection dbConnection = null;
			OleDbDataAdapter dbAdapter;

            // The query runs only when both the connection string and the SQL are non-empty.
            // Otherwise dataset stays null and the no-data branch is used, unless the Report_SetDataSource handler puts a
            // dataset in its place.
            if (sConnectionString != "" && sSQLQuery != "")
            {
                dbConnection = new OleDbConnection(sConnectionString);
                if (dbConnection != null)
                {
					dbConnection.Open();
					// The open connection is also kept in m_ds for the length of the run; the -3
					// and 0 returns below set m_ds back to null.
					this.m_ds = dbConnection;
                    dbAdapter = new OleDbDataAdapter(sSQLQuery, dbConnection);
                    if (dbAdapter != null)
                    {
                        dataset = new DataSet();
                        dbAdapter.Fill(dataset);
                        dbAdapter = null;
                    }
                }
            }

			// dataset is passed by ref, so the Report_SetDataSource handler can replace or supply the data even when no query
			// ran.
			if (ReportSetDataSource != null)  ReportSetDataSource(ref dataset, ref bError);
			// An error raised by the data-source handler closes the connection and ends the run
			// before any page is created.
			if (bError)
			{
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
			// The group count gives the innermost group index: headers are found by index 1..n,
			// and footers are closed from n down to 1.
			int nGroupHeaderCount = 0;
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
				// The no-data branch covers every form of empty input: no dataset, no table, a
				// table with no columns, or a table with no rows.
				if (dataset == null || dataset.Tables.Count == 0 || dataset.Tables[0].Columns.Count == 0 ||
					dataset.Tables[0].Rows.Count == 0)
				{
					// ReportNewPageFormat may still adjust m_FilePage here, because the first page
					// is cloned from it only after this call.
					if (ReportNewPageFormat != null) ReportNewPageFormat(m_FilePage, ref bError);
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
					m_FilePage.Clone(newPage, false);
					// The page is added to the list before any section is placed, so the Count ==
					// 1 test below identifies the first page and gives only that page the report
					// header.
					m_aPrintPages.Add(newPage);

					// Sections are laid out with a null row. The sequence repeats for as long as
					// m_aPartialControls still holds entries after the page footer.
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

						// A m_nMaxRows of 0 suppresses group and detail sections entirely, so only
						// report headers, page headers and footers appear.
						if (m_FilePage.m_nMaxRows != 0)
						{
							nGroup = 1;
							rmGroupHeaderSection = RalvoBex.ReportMax.Common.LocateGroupHeader(m_FilePage, nGroup);
						}
						else
						{
							rmGroupHeaderSection = null;
						}
						// Group headers go out outermost first, index 1 upward, and stop at the
						// first index that LocateGroupHeader cannot find.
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
							// Group footers close innermost first, counting down from the header
							// count, which mirrors the order in which the headers were opened.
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
							// The footer height held back from the body is restored so the page
							// footer has room in the space reserved for it.
							m_nAvailHeight += nFooterHeight;

							// add it to output document
							AddPageFooter(newPage, rmFooterSection, null, nTotalHeight);
						}

						#endregion

					} while (m_aPartialControls.Count > 0);
				}
				else
				{
					if (ReportNewPageFormat != null) ReportNewPageFormat(m_FilePage, ref bError);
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
					// Row 0 feeds the report and page headers, so any data fields in those
					// sections show values from the first record.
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
						// A value of -1 means no row limit and is mapped to int.MaxValue; any
						// other positive value caps the number of rows processed, so a limit of 2
						// on a 5-row table lays out rows 0 and 1.
						long nMaxRows = m_FilePage.m_nMaxRows;
						if (nMaxRows == -1)
						{
							nMaxRows = int.MaxValue;
						}

						dataRow = dataset.Tables[0].Rows[nRow];
						DataRow previousDataRow = null;
						do
						{
							// First pass, innermost group outward: for each group whose field
							// value differs from the stored one, close the group with the previous
							// row. With groups Region and City and rows
							// (East,A),(East,B),(West,C), row 2 closes City, and row 3 closes City
							// and then Region.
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
									// Values are compared through ToString. A database null is
									// returned by DataRow as DBNull.Value rather than null, so it
									// still takes part in the comparison.
									dataFieldValue = dataRow[sDataField];
									if (dataFieldValue != null)
									{
										if (rmGroupHeaderSection.m_vCurrentDataFieldValue == null ||
											dataFieldValue.ToString() != rmGroupHeaderSection.m_vCurrentDataFieldValue.ToString())
										{
											// end this group
											if (rmGroupHeaderSection.m_vCurrentDataFieldValue != null)
											{
												// A footer is emitted only when a value was already
												// stored, which keeps the very first row from
												// closing groups that were never opened.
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
							// Second pass, outermost group inward: open a header for every group
							// whose value changed, then store the new value so that later rows in
							// the same group do not repeat the header.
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

							// previousDataRow keeps the row that was just printed; group footers
							// raised by the next row's change use it, so footer totals or fields
							// refer to the group that is ending.
							nRow++;
							nRowsProcessed++;
							if (previousDataRow != null)
							{
								previousDataRow = null;
							}
							previousDataRow = dataRow;
							// The next row is fetched only while one exists; on the last iteration
							// dataRow still points to the row just printed, and the loop condition
							// stops the walk.
							if (nRow < dataset.Tables[0].Rows.Count)
							{
								dataRow = dataset.Tables[0].Rows[nRow];
							}
						} while (nRow < dataset.Tables[0].Rows.Count && nRowsProcessed < nMaxRows);
						#region |  Remaining Group footer  |

						// The remaining footers and the report footer receive the last row
						// actually processed, which under a row limit may not be the last row in
						// the table.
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

					// The table rows are cleared once every section has been built from them.
					dataset.Tables[0].Rows.Clear();
					dataset = null;
				}
			}
			catch (Exception)
			{
				// Any exception thrown during layout discards every page built so far, so the
				// caller gets -3 and an empty page list rather than a partial report.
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
			// Page totals can only be filled in after layout, when the final page count is known.
			// Every text box on every page is scanned.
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
							pTextbox = (ReportMaxTextbox)pField;

							sText = pTextbox.Text;
							// Text such as "Page 2 of [%PAGE_TOTAL%]" becomes "Page 2 of 3" when
							// there are 3 pages; the text is rewritten in place, so the marker is
							// gone for any later pass.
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

			// ReportEnd receives the finished pages, with the page totals already substituted.
			if (ReportEnd != null) ReportEnd(m_aPrintPages);

			if (dbConnection != null) { dbConnection.Dispose(); dbConnection = null; }
			if (dataset != null) dataset = null;
			m_ds = null;

			return 0;
		}
		/// <summary>
		/// Paints the whole client area into a bitmap first and copies it to the screen in a single
		/// draw, so the partly drawn state never shows.
		/// </summary>
		private void HandlePaint(Object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;

			Rectangle rc = this.ClientRectangle;
			Bitmap bmp = new Bitmap(rc.Width, rc.Height);
			Graphics g2 = Graphics.FromImage(bmp);

			// paint the grey background
			Rectangle rcBack = new
				Rectangle(rc.Left, rc.Top + (m_bShowToolbar ? 20 : 0), rc.Width, rc.Height - (m_bShowToolbar ? 20 : 0));
			// Grey fills the area below the toolbar strip, 20 pixels high when the toolbar is
			// shown, and forms the backdrop around the page.
			Brush BckBrush = Brushes.Gray;
			g2.FillRectangle(BckBrush, rcBack);

			ReportMaxPage pPage;
			if (m_aPrintPages.Count > 0)
			{
				// m_nCurrentPage indexes m_aPrintPages directly, so it must lie within the built
				// page list whenever pages exist.
				pPage = m_aPrintPages[m_nCurrentPage];
				DrawPage(pPage, g2, rc, m_nZoomPercentage);
			}

			// The visible area leaves out the toolbar height, the width of the vertical scroll bar
			// and the height of the horizontal scroll bar, so the page image cannot paint over
			// those controls.
			Rectangle rcVisual = new Rectangle(this.ClientRectangle.Left, this.ClientRectangle.Top +
				(m_bShowToolbar ? tbMain.Height : 0), this.ClientRectangle.Width - vScrollBar.Width,
				this.ClientRectangle.Height - (m_bShowToolbar ? tbMain.Height : 0) - hScrollBar.Height);
			Region visualClip = new Region(rcVisual);

			g.SetClip(visualClip, System.Drawing.Drawing2D.CombineMode.Replace);
			g.DrawImageUnscaled(bmp, 0, 0);
			g.ResetClip();
			visualClip.Dispose(); visualClip = null;
			bmp.Dispose();
			g2.Dispose();
		}

		/// <summary>
		/// Renders a page at its full paper size into its own bitmap, then scales that bitmap by
		/// nPercentage as it is copied onto g, offset by the scroll positions.
		/// </summary>
		private void DrawPage(ReportMaxPage Page, System.Drawing.Graphics g, System.Drawing.Rectangle rcBounds,
			float nPercentage)
		{
			float nOldPercentage = nPercentage;
			// The size is read at a factor of 1.0 to give the unscaled bitmap dimensions; the zoom
			// value is restored straight after to compute the on-screen size.
			nPercentage = 1.0f;
			// get the paper dimensions
			int nWidth = 0;
			int nHeight = 0;

			RalvoBex.ReportMax.Common.GetPageSizeDims(Page, ref nWidth, ref nHeight);
			Point ptAdj = new Point(nWidth, nHeight);
			int nAdjustedWidth = ptAdj.X;
			int nAdjustedHeight = ptAdj.Y;

			nPercentage = nOldPercentage;

			// scale percentage
			nWidth = (int)(nWidth * nPercentage);
			// nPercentage is applied as a direct multiplier, so a value of 0.5 turns an 850 by
			// 1100 page into 425 by 550 on screen.
			nHeight = (int)(nHeight * nPercentage);

			ptAdj.X = nWidth;
			ptAdj.Y = nHeight;

			int nScaledAdjustedWidth = ptAdj.X;
			int nScaledAdjustedHeight = ptAdj.Y;

			Bitmap bmp = new Bitmap(nAdjustedWidth, nAdjustedHeight);

			// draw the background first
			ReportMaxSection rmSection;
			ReportMaxControl rmControl;

			// Sections other than the page footer are stacked downward from the top margin, each
			// one starting where the previous one ended.
			int yTempPos = Page.m_nTopMargin;
			Rectangle rcSrc;
			bmp.MakeTransparent();
			Graphics g3 = Graphics.FromImage(bmp);
			nPercentage = 1.0f;
			// From here on nPercentage is 1.0, so the background, every section band and every
			// control are drawn at paper size, and zoom is applied only by the final DrawImage.
			DrawPageBackground(Page, g3, rcBounds, nPercentage);
			Region visualClip = null;
			for (int i = 0; i < Page.m_aSections.Count; i++)
			{
				rmSection = Page.m_aSections[i];

				if (rmSection.m_nType != rmSectionType.rmPageFooter)
				{
					// Each section gets a clip band from the left margin across the page width and
					// as tall as the section, which keeps its controls from drawing outside it.
					rcSrc = new Rectangle(Page.m_nLeftMargin, yTempPos,
						(int)(Page.m_nWidth * nPercentage) - Page.m_nLeftMargin,
						(int)(rmSection.m_nHeight * nPercentage));

					visualClip = new Region(rcSrc);
				}
				else // page footer section
				{
					// The page footer is anchored to the bottom of the page regardless of how much
					// body content there is: with a page height of 1100, a footer 60 high and a
					// bottom margin of 40, the band starts at y 1000.
					rcSrc = new Rectangle(Page.m_nLeftMargin, nAdjustedHeight - (int)(rmSection.m_nHeight * nPercentage) -
						Page.m_nBottomMargin, (int)(Page.m_nWidth * nPercentage) - Page.m_nLeftMargin,
						(int)(rmSection.m_nHeight * nPercentage));

					visualClip = new Region(rcSrc);
				}

				g3.SetClip(visualClip, System.Drawing.Drawing2D.CombineMode.Replace);
				for (int j = 0; j < rmSection.m_aFields.Count; j++)
				{
					rmControl = rmSection.m_aFields[j];

					// The clip is set again before each control, so a clip change made inside one
					// control's Paint does not carry over to the next control.
					g3.SetClip(visualClip, System.Drawing.Drawing2D.CombineMode.Replace);

					Point[] ptSrc = new Point[3];

					// Entries 0 and 2 hold the control's top-left and bottom-right corners; their
					// difference gives the drawing size. Control coordinates are relative to their
					// section and are shifted by the section's y position below.
					ptSrc[0].X = (int)(rmControl.m_nLeft * nPercentage);
					ptSrc[0].Y = (int)(rmControl.m_nTop * nPercentage);
					ptSrc[1].X = (int)(rmControl.m_nWidth * nPercentage);
					ptSrc[1].Y = (int)(rmControl.m_nHeight * nPercentage);
					ptSrc[2].X = (int)((rmControl.m_nLeft + rmControl.m_nWidth) * nPercentage);
					ptSrc[2].Y = (int)((rmControl.m_nTop + rmControl.m_nHeight) * nPercentage);

					Rectangle rcDraw;
					if (rmSection.m_nType != rmSectionType.rmPageFooter)
					{
						rcDraw = new Rectangle(ptSrc[0].X,
							yTempPos + (ptSrc[0].Y),
							ptSrc[2].X - ptSrc[0].X,
							ptSrc[2].Y - ptSrc[0].Y);
					}
					else // page footer section
					{
						rcDraw = new Rectangle(ptSrc[0].X,
							nAdjustedHeight - (int)(rmSection.m_nHeight * nPercentage) +
							ptSrc[0].Y - Page.m_nBottomMargin,
							ptSrc[2].X - ptSrc[0].X,
							ptSrc[2].Y - ptSrc[0].Y);
					}
					rmControl.Paint(g3, rcDraw, nPercentage, visualClip);
				}

				// advance to next section position
				if (rmSection.m_nType != rmSectionType.rmPageFooter)
				{
					// Only body sections advance the running y position, because the page footer
					// has its own fixed position at the bottom.
					yTempPos += (int)(rmSection.m_nHeight * nPercentage);
				}

				g.ResetClip();
				visualClip.Dispose();
			}

			// blit memory DC to visible screen
			Rectangle rcOffset = new Rectangle(-m_nHorizontalScroll * 2 + 20, -m_nVerticalScroll * 2 + (m_bShowToolbar ? 40 : 20),
				nScaledAdjustedWidth, nScaledAdjustedHeight);

			// Scroll positions are doubled here, and the page is inset by 20 pixels, plus 20 more
			// when the toolbar is shown.
			g.DrawImage(bmp, rcOffset);

			bmp.Dispose();
			g3.Dispose();
			nPercentage = nOldPercentage;
		}

		/// <summary>
		/// Lays out the toolbar buttons left to right, each bitmap's width plus a 3-pixel gap
		/// apart, and marks the button at m_nToolbarButtonIndex (0 for save through 7 for go-to)
		/// with a frame, or a filled box while the mouse is down.
		/// </summary>
		private void DrawToolbar(Graphics g, Rectangle rcBounds)
		{
			// create the toolbar buttons
			Point ptMin = new Point(rcBounds.Left, rcBounds.Top);
			Point ptMax = new Point(rcBounds.Left + rcBounds.Width, rcBounds.Top + 20);

			// create the linear fill of the page toolbar
			Rectangle rcPage = new Rectangle(ptMin.X, ptMin.Y,
				ptMax.X - ptMin.X,
				ptMax.Y - ptMin.Y);

			System.Drawing.Drawing2D.LinearGradientBrush lgBrush =
				new System.Drawing.Drawing2D.LinearGradientBrush(rcPage,
				Color.FromArgb(251, 250, 247), Color.FromArgb(181, 181, 154),
				(float)90.0);
			Pen BorderPen = new Pen(Color.FromArgb(146, 146, 118));

			g.FillRectangle(lgBrush, rcPage);

			// nLeftPos is the running x position; every button advances it, so adding, removing or
			// reordering buttons shifts everything after it.
			int nLeftPos = 3; // left position

			Rectangle rcButton;
			SolidBrush blackBrush = new SolidBrush(Color.Black);
			Pen blackPen = new Pen(Color.Black);

			Bitmap bmp;

			// save button
			bmp = (Bitmap)Main.ResourceManager.GetObject("IDB_SAVE");
			// Pure white is made transparent so the bitmap sits on the gradient; the zoom bitmaps
			// use their own near-white key color.
			bmp.MakeTransparent(Color.FromArgb(255, 255, 255));
			rcButton = new Rectangle(nLeftPos, rcBounds.Top + (20 - bmp.Height) / 2, bmp.Width,
				bmp.Height);

			g.DrawImageUnscaled(bmp, rcButton.Left, rcButton.Top);

			// The highlight box is inflated 2 pixels on each side so it surrounds the icon rather
			// than covering its edge.
			if (m_nToolbarButtonIndex == 0)
			{
				rcButton.Inflate(2, 2);
				if (m_bMouseDown)
				{
					g.FillRectangle(blackBrush, rcButton);
				}
				else
				{
					g.DrawRectangle(blackPen, rcButton);
				}
			}

			nLeftPos += bmp.Width + 3;

			bmp.Dispose();
			bmp = null;

			// print button
			bmp = (Bitmap)Main.ResourceManager.GetObject("IDB_PRINT");
			bmp.MakeTransparent(Color.FromArgb(255, 255, 255));
			rcButton = new Rectangle(nLeftPos, rcBounds.Top + (20 - bmp.Height) / 2, bmp.Width,
				bmp.Height);

			g.DrawImageUnscaled(bmp, rcButton.Left, rcButton.Top);

			if (m_nToolbarButtonIndex == 1)
			{
				rcButton.Inflate(2, 2);
				if (m_bMouseDown)
				{
					g.FillRectangle(blackBrush, rcButton);
				}
				else
				{
					g.DrawRectangle(blackPen, rcButton);
				}
			}

			nLeftPos += bmp.Width + 3;
			bmp.Dispose();
			bmp = null;

			// page up button
			bmp = (Bitmap)Main.ResourceManager.GetObject("IDB_PAGEUP");
			bmp.MakeTransparent(Color.FromArgb(255, 255, 255));
			rcButton = new Rectangle(nLeftPos, rcBounds.Top + (20 - bmp.Height) / 2, bmp.Width,
				bmp.Height);

			g.DrawImageUnscaled(bmp, rcButton.Left, rcButton.Top);

			if (m_nToolbarButtonIndex == 2)
			{
				rcButton.Inflate(2, 2);
				if (m_bMouseDown)
				{
					g.FillRectangle(blackBrush, rcButton);
				}
				else
				{
					g.DrawRectangle(blackPen, rcButton);
				}
			}

			nLeftPos += bmp.Width + 3;

			bmp.Dispose();
			bmp = null;

			// page down button
			bmp = (Bitmap)Main.ResourceManager.GetObject("IDB_PAGEDOWN");
			bmp.MakeTransparent(Color.FromArgb(255, 255, 255));
			rcButton = new Rectangle(nLeftPos, rcBounds.Top + (20 - bmp.Height) / 2, bmp.Width,
				bmp.Height);

			g.DrawImageUnscaled(bmp, rcButton.Left, rcButton.Top);

			if (m_nToolbarButtonIndex == 3)
			{
				rcButton.Inflate(2, 2);
				if (m_bMouseDown)
				{
					g.FillRectangle(blackBrush, rcButton);
				}
				else
				{
					g.DrawRectangle(blackPen, rcButton);
				}
			}

			nLeftPos += bmp.Width + 3;

			bmp.Dispose();
			bmp = null;

			// zoom in button
			bmp = (Bitmap)Main.ResourceManager.GetObject("IDB_ZOOMIN");
			bmp.MakeTransparent(Color.FromArgb(252, 254, 252));
			rcButton = new Rectangle(nLeftPos, rcBounds.Top + (20 - bmp.Height) / 2, bmp.Width,
				bmp.Height);

			g.DrawImageUnscaled(bmp, rcButton.Left, rcButton.Top);

			if (m_nToolbarButtonIndex == 4)
			{
				rcButton.Inflate(2, 2);
				if (m_bMouseDown)
				{
					g.FillRectangle(blackBrush, rcButton);
				}
				else
				{
					g.DrawRectangle(blackPen, rcButton);
				}
			}

			nLeftPos += bmp.Width + 3;

			bmp.Dispose(); bmp = null;

			// zoom out button
			bmp = (Bitmap)Main.ResourceManager.GetObject("IDB_ZOOMOUT");
			bmp.MakeTransparent(Color.FromArgb(252, 254, 252));
			rcButton = new Rectangle(nLeftPos, rcBounds.Top + (20 - bmp.Height) / 2, bmp.Width,
				bmp.Height);

			g.DrawImageUnscaled(bmp, rcButton.Left, rcButton.Top);

			if (m_nToolbarButtonIndex == 5)
			{
				rcButton.Inflate(2, 2);
				if (m_bMouseDown)
				{
					g.FillRectangle(blackBrush, rcButton);
				}
				else
				{
					g.DrawRectangle(blackPen, rcButton);
				}
			}

			nLeftPos += bmp.Width + 3;

			bmp.Dispose(); bmp = null;

			// refresh button
			bmp = (Bitmap)Main.ResourceManager.GetObject("IDB_REFRESH");
			bmp.MakeTransparent(Color.FromArgb(255, 255, 255));
			rcButton = new Rectangle(nLeftPos, rcBounds.Top + (20 - bmp.Height) / 2, bmp.Width,
				bmp.Height);

			g.DrawImageUnscaled(bmp, rcButton.Left, rcButton.Top);

			if (m_nToolbarButtonIndex == 6)
			{
				rcButton.Inflate(2, 2);
				if (m_bMouseDown)
				{
					g.FillRectangle(blackBrush, rcButton);
				}
				else
				{
					g.DrawRectangle(blackPen, rcButton);
				}
			}

			nLeftPos += bmp.Width + 3;

			bmp.Dispose();
			bmp = null;

			// create the total page display
			nLeftPos += 55;

			// A 55-pixel gap is left before the "of N" total, and the text is vertically centred
			// in the 20-pixel strip.
			Font fontTotal = new Font("Arial", 9);
			string sTotalPages = string.Format("of {0}", m_aPrintPages.Count);
			SizeF stringsize = g.MeasureString(sTotalPages, fontTotal);
			RectangleF rcTotal = new RectangleF(nLeftPos, (20 - (int)stringsize.Height) / 2, nLeftPos + 100, 19);

			g.DrawString(sTotalPages, fontTotal, blackBrush, rcTotal);
			fontTotal.Dispose();
			fontTotal = null;

			nLeftPos += (int)stringsize.Width + 5;

			// go to button
			bmp = (Bitmap)Main.ResourceManager.GetObject("IDB_GOTO");
			bmp.MakeTransparent(Color.FromArgb(255, 255, 255));
			rcButton = new Rectangle(nLeftPos, rcBounds.Top + (20 - bmp.Height) / 2, bmp.Width,
				bmp.Height);

			g.DrawImageUnscaled(bmp, rcButton.Left, rcButton.Top);

			if (m_nToolbarButtonIndex == 7)
			{
				rcButton.Inflate(2, 2);
				if (m_bMouseDown)
				{
					g.FillRectangle(blackBrush, rcButton);
				}
				else
				{
					g.DrawRectangle(blackPen, rcButton);
				}
			}

			nLeftPos += bmp.Width + 3;
			bmp.Dispose();
			bmp = null;

			// The go-to button's rectangle is saved in m_rcGotoImage, including the 2-pixel
			// inflation when that button is highlighted.
			m_rcGotoImage = new Rectangle(rcButton.Location, rcButton.Size);

			g.DrawLine(BorderPen, rcBounds.Left, rcBounds.Top + 20,
				rcBounds.Left + rcBounds.Width, rcBounds.Top + 20);

			// post the progress on the toolbar
			if (m_bExportInProgress && m_bShowToolbar)
			{
				// The progress box is 95 pixels wide, 5 pixels in from the right edge, and is
				// drawn only when an export has flagged progress and the toolbar is visible.
				Rectangle rcProgressRange = new Rectangle(rcBounds.Left + rcBounds.Width - 100,
					rcBounds.Top + 1,
					95,
					18);
				g.DrawRectangle(blackPen, rcProgressRange);

				int nPos = 0;
				if (m_nTotalExportSteps > 0)
				{
					// The fill width is proportional to the steps completed; step 3 of 10 gives
					// 285 / 10 = 28 pixels by integer division. A zero total leaves the bar empty
					// rather than dividing by zero.
					nPos = (m_nCurrentExportStep * 95) / m_nTotalExportSteps;
				}

				Rectangle rcProgressPos = new Rectangle(rcBounds.Left + rcBounds.Width - 100,
					rcBounds.Top + 1,
					nPos,
					18);

				g.FillRectangle(blackBrush, rcProgressPos);
				// The flag is cleared once the bar is drawn, so the bar appears only on the paint
				// that follows each time it is set.
				m_bExportInProgress = false;
			}

			// clean up
			blackBrush.Dispose(); blackBrush = null;
			BorderPen.Dispose(); BorderPen = null;
			lgBrush.Dispose(); lgBrush = null;
			blackPen.Dispose(); blackPen = null;
		}

		/// <summary>
		/// Sets the horizontal scroll maximum to the page overhang plus 58, rounded up to a
		/// multiple of 4. An overhang of 150 gives 208, which is already a multiple of 4, and the
		/// rounding still adds 4 to make 212.
		/// </summary>
		private void SetHorizontalScrollRange(Rectangle rcBounds, Rectangle rcPage)
		{
			hScrollBar.Maximum = Math.Max(0, rcPage.Width - rcBounds.Width + 58);
			// make it even so that when we divide by two we won't end up with decimals
			hScrollBar.Maximum += 4 - hScrollBar.Maximum % 4;

			// Large and small steps are one half and one quarter of the range, so two large steps
			// cover it.
			hScrollBar.LargeChange = hScrollBar.Maximum / 2;
			hScrollBar.SmallChange = hScrollBar.Maximum / 4;
		}

		/// <summary>
		/// Same rounding as the horizontal range, with 83 pixels of slack for the toolbar and page
		/// insets; an overhang of 200 gives 283, rounded up to 284.
		/// </summary>
		private void SetVerticalScrollRange(Rectangle rcBounds, Rectangle rcPage)
		{
			vScrollBar.Maximum = Math.Max(0, rcPage.Height - rcBounds.Height + 83);
			// make it even so that when we divide by two we won't end up with decimals
			vScrollBar.Maximum += 4 - vScrollBar.Maximum % 4;

			vScrollBar.LargeChange = vScrollBar.Maximum / 2;
			vScrollBar.SmallChange = vScrollBar.Maximum / 4;
		}

		/// <summary>
		/// Draws the paper at full size: white fill, an optional background image in one of three
		/// placements, a black page outline and an optional styled frame inset by the border
		/// margins.
		/// </summary>
		private void DrawPageBackground(ReportMaxPage Page, System.Drawing.Graphics g, Rectangle rcBounds,
			float nPercentage)
		{
			// The "of N" label is refreshed on every background draw, so it stays in step with the
			// page list after each execution.
			lblOf.Text = " of " + m_aPrintPages.Count.ToString();

			// get the paper dimensions
			int nWidth = 0;
			int nHeight = 0;

			RalvoBex.ReportMax.Common.GetPageSizeDims(Page, ref nWidth, ref nHeight);

			Point ptAdj = new Point(nWidth, nHeight);

			int nAdjustedWidth = ptAdj.X;
			int nAdjustedHeight = ptAdj.Y;

			// The paper is composed in its own bitmap at paper size and copied unscaled to the
			// page rectangle at the origin of rcBounds.
			Bitmap bmp = new Bitmap(ptAdj.X, ptAdj.Y);
			bmp.MakeTransparent();

			Graphics g2 = Graphics.FromImage(bmp);
			Rectangle rcGraph = new Rectangle(0, 0, ptAdj.X, ptAdj.Y);
			Brush whiteBrush = Brushes.White;
			g2.FillRectangle(whiteBrush, rcGraph);

			// Only the outline and frame rectangles use the scaled size; the paper bitmap itself
			// is never scaled here.
			ptAdj.X = (int)(ptAdj.X * nPercentage);
			ptAdj.Y = (int)(ptAdj.Y * nPercentage);

			int nLeft = rcBounds.Left;
			int nTop = rcBounds.Top;

			Rectangle rcPage = new Rectangle(nLeft, nTop, ptAdj.X, ptAdj.Y);

			int nMarginLeft = 0;
			int nMarginTop = 0;
			int nMarginRight = 0;
			int nMarginBottom = 0;
			Rectangle rcMargins = Rectangle.Empty;

			if (Page != null)
			{
				ptAdj.X = Page.m_nBorderLeftMargin;
				ptAdj.Y = Page.m_nBorderTopMargin;

				nMarginLeft = ptAdj.X;
				nMarginTop = ptAdj.Y;

				ptAdj.X = Page.m_nBorderRightMargin;
				ptAdj.Y = Page.m_nBorderBottomMargin;

				nMarginRight = ptAdj.X;
				nMarginBottom = ptAdj.Y;

				// The frame rectangle is the page rectangle inset by the four border margins, each
				// scaled by nPercentage.
				rcMargins = new Rectangle(
					rcPage.Left + (int)(nMarginLeft * nPercentage),
					rcPage.Top + (int)(nMarginTop * nPercentage),
					rcPage.Width - (int)((nMarginRight + nMarginLeft) * nPercentage),
					rcPage.Height - (int)((nMarginTop + nMarginBottom) * nPercentage));
			}

			if (Page.m_Image != null)
			{
				Bitmap bmpImage = Page.m_Image;
				Rectangle rcDraw;
				// Stretched images fill the page, or only the area inside the border margins when
				// m_bInsideFrame is set; centred images keep their own size and are placed at the
				// middle of the paper.
				if (Page.m_nImageStyle == rmImageStyle.rmImageStyleStretched)
				{
					if (Page.m_bInsideFrame == true)
					{
						// On an 850 by 1100 page with margins of 50 all round, the image is
						// stretched into the rectangle at (50,50) measuring 750 by 1000.
						rcDraw = new Rectangle(nMarginLeft, nMarginTop,
							nWidth - nMarginRight - nMarginLeft, nHeight - nMarginBottom - nMarginTop);
					}
					else
					{
						rcDraw = new Rectangle(0, 0, nWidth, nHeight);
					}

					if (Page.m_bTranslucent)
					{
						RalvoBex.ReportMax.Common.StretchTranslucentImage(g2, bmpImage, rcDraw, Page.m_nTranslucencyLevel);
					}
					else
					{
						RalvoBex.ReportMax.Common.StretchImage(g2, bmpImage, rcDraw, Color.White);
					}
				}
				else if (Page.m_nImageStyle == rmImageStyle.rmImageStyleCentered)
				{
					rcDraw = new Rectangle(
						(nWidth - bmpImage.Width) / 2,
						(nHeight - bmpImage.Height) / 2,
						bmpImage.Width,
						bmpImage.Height);

					if (Page.m_bTranslucent)
					{
						RalvoBex.ReportMax.Common.DrawTranslucentImage(g2, bmpImage, rcDraw,
							Page.m_nTranslucencyLevel);
					}
					else
					{
						RalvoBex.ReportMax.Common.DrawImage(g2, bmpImage, rcDraw, Color.White);
					}
				}
				else // normal
				{
					// Normal placement draws the image at its own size at the page's m_nLeft and
					// m_nTop position.
					Point ptOffset = new Point(Page.m_nLeft, Page.m_nTop);
					rcDraw = new Rectangle(ptOffset.X, ptOffset.Y, bmpImage.Width, bmpImage.Height);
					if (Page.m_bTranslucent)
					{
						RalvoBex.ReportMax.Common.DrawTranslucentImage(g2, bmpImage, rcDraw,
							Page.m_nTranslucencyLevel);
					}
					else
					{
						RalvoBex.ReportMax.Common.DrawImage(g2, bmpImage, rcDraw, Color.White);
					}
				}
			}
			g.DrawImageUnscaled(bmp, rcPage); // draw it
			bmp.Dispose();
			g2.Dispose();

			Rectangle rcNoMargins = rcPage;

			Pen blackPen = Pens.Black;
			// The page outline is drawn after the paper, so it lies on top of the paper's edge.
			g.DrawRectangle(blackPen, rcNoMargins);

			if (Page != null)
			{
				Pen marginsPen = null;
				// Solid, dot and dash frames share a pen of the border color and scaled width;
				// only the dash style differs between them.
				if (Page.m_nFrameStyle != rmBorderStyle.rmBorderStyleNone)
				{
					switch (Page.m_nFrameStyle)
					{
						case rmBorderStyle.rmBorderStyleSolid:
						{
							marginsPen = new Pen(Page.m_crBorderColor, (int)(nPercentage * Page.m_nBorderWidth));
							break;
						}
						case rmBorderStyle.rmBorderStyleDot:
						{
							marginsPen = new Pen(Page.m_crBorderColor, (int)(nPercentage * Page.m_nBorderWidth));
							marginsPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
							break;
						}
						case rmBorderStyle.rmBorderStyleDash:
						{
							marginsPen = new Pen(Page.m_crBorderColor, (int)(nPercentage * Page.m_nBorderWidth));
							marginsPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
							break;
						}
					}
					g.DrawRectangle(marginsPen, rcMargins);
					marginsPen.Dispose();
				}
			}
		}

		private void ReportMaxViewer_Scroll(Object sender, ScrollEventArgs e)
		{
			// Refresh repaints at once, so the page moves as the scroll bar is dragged, using the
			// new scroll offsets in DrawPage.
			this.Refresh();
		}

		/// <summary>
		/// Background erasing is skipped because HandlePaint draws a client-sized bitmap over the
		/// whole control.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// leave this blank 
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
		}

		private void ReportMaxViewer_KeyDown(object sender, KeyEventArgs e)
		{
			// Key handling is passed to HandleKeyDown by reference, so it can change the event
			// arguments.
			this.HandleKeyDown(ref e);
		}

		/// <summary>
		/// Places the 18-pixel scroll bars along the right and bottom edges, with the vertical bar
		/// starting below the toolbar when the toolbar is shown, and fills the corner between them
		/// with pnCorner.
		/// </summary>
		private void ReportMaxViewer_SizeChanged(object sender, EventArgs e)
		{
			vScrollBar.Location = new System.Drawing.Point(this.ClientRectangle.Left + this.ClientRectangle.Width -
				18, m_bShowToolbar ? tbMain.Height : ClientRectangle.Top);
			vScrollBar.Size = new Size(18, this.ClientRectangle.Height - 18 - (m_bShowToolbar ? tbMain.Height : 0));

			hScrollBar.Location = new Point(0, this.ClientRectangle.Top + this.ClientRectangle.Height - 18);
			hScrollBar.Size = new Size(this.ClientRectangle.Width - 18, 18);

			pnCorner.Location = new Point(this.ClientRectangle.Left + this.ClientRectangle.Width - 18,
				this.ClientRectangle.Top + this.ClientRectangle.Height - 18);
			pnCorner.Size = new Size(18, 18);

			// Scroll ranges depend on the client size, so they are recalculated after every
			// resize.
			UpdateScrollRanges();
		}
	}
}
