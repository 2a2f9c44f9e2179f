/*
 * Embeds a second report inside a report page and renders its rows in the space of one control.
 * SetInfoScript reads the control's attribute tag and, for named sub reports, loads one PAGE block
 * of a report file into m_FilePage. SetData fills m_Dataset from that page's SQL, substituting
 * parent-row values, and expands its sections into m_PrintPage. FormatControl then sizes the
 * control and decides whether it splits across pages. Paint (HTML) and Print (Graphics) draw the
 * slice recorded in the partial fields, so SetData must run before FormatControl, Paint or Print,
 * which all read m_PrintPage.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Web.UI;
using System.Text;
using System.Data.OleDb;
using System.IO;

namespace RalvoBex.ReportMax
{
	public class ReportMaxSubReport : ReportMaxControl
	{
		internal string			m_strName = "";			// name of the sub report
		internal string			m_strReportFile = "";	// subreport file path
		internal bool			m_bAutoShrink = true;	// autoshrink option
		internal bool			m_bAutoExpand = true;	// autoexpand option
		internal string			m_strBuddy = "";		// buddy option
		internal rmSubReportType m_nReportType;			// subreport type(internal or external)
		/// <summary>
		/// Zero-based position of the PAGE block that LoadFromMemory keeps; SetInfoScript passes it
		/// when loading a named file.
		/// </summary>
		internal short			m_nReportIndex;			// report index(internal or external)
		internal int			m_nCurrentCompressionIndex;

		/// <summary>
		/// Clone copies this reference rather than the page, so a clone and its original share one
		/// template; Release empties it only on the original.
		/// </summary>
		internal ReportMaxPage	m_FilePage;			// page structure of loaded subreport file
		internal DataSet		m_Dataset;			// dataset(can be modified from user code)
		internal ReportMaxPage	m_PrintPage;		// ready to print page structure(will be generated automatically)


		//
		// properties
		//

		// Name property
		public override string Name
		{
			get
			{
				return( m_strName );
			}
			set
			{
				m_strName = value;
			}
		}
		// Left property
		public double Left
		{
			get
			{
				// A Graphics for the zero window handle is created only to feed the base-class
				// unit conversion and is disposed at once; the same pattern repeats in every
				// position and size accessor below.
				Graphics	graphics = Graphics.FromHwnd( (IntPtr)0 );
				double		nLeft;
				nLeft = PhysicalToLogicalPoint( graphics, m_nLeft );
				graphics.Dispose();
				return( nLeft );
			}
			set
			{
				Graphics	graphics = Graphics.FromHwnd( (IntPtr)0 );
				// The stored field m_nLeft is in physical units, which FormatControl, Paint and
				// Print read directly; only this property works in logical units.
				m_nLeft = LogicalToPhysicalPoint( graphics, value );
				graphics.Dispose();
			}
		}
		// Top property
		public double Top
		{
			get
			{
				Graphics	graphics = Graphics.FromHwnd( (IntPtr)0 );
				double		nTop;
				nTop = PhysicalToLogicalPoint( graphics, m_nTop );
				graphics.Dispose();
				return( nTop );
			}
			set
			{
				Graphics	graphics = Graphics.FromHwnd( (IntPtr)0 );
				m_nTop = LogicalToPhysicalPoint( graphics, value );
				graphics.Dispose();
			}
		}
		// Width property
		public double Width
		{
			get
			{
				Graphics	graphics = Graphics.FromHwnd( (IntPtr)0 );
				double		nWidth;
				nWidth = PhysicalToLogicalPoint( graphics, m_nWidth );
				graphics.Dispose();
				return( nWidth );
			}
			set
			{
				Graphics	graphics = Graphics.FromHwnd( (IntPtr)0 );
				m_nWidth = LogicalToPhysicalPoint( graphics, value );
				graphics.Dispose();
			}
		}
		// Height property
		public double Height
		{
			get
			{
				Graphics	graphics = Graphics.FromHwnd( (IntPtr)0 );
				double		nHeight;
				nHeight = PhysicalToLogicalPoint( graphics, m_nHeight );
				graphics.Dispose();
				return( nHeight );
			}
			set
			{
				Graphics	graphics = Graphics.FromHwnd( (IntPtr)0 );
				m_nHeight = LogicalToPhysicalPoint( graphics, value );
				// The designed height is also recorded in m_nOriginalHeight, while FormatControl
				// later overwrites only m_nHeight with the auto-expanded or auto-shrunk height.
				m_nOriginalHeight = m_nHeight;
				graphics.Dispose();
			}
		}
		// ReportFile property
		[Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string ReportFile
		{
			get
			{
				return( m_strReportFile );
			}
			set
			{
				m_strReportFile = value;
			}
		}
		// AutoExpand property
		public bool AutoExpand
		{
			get
			{
				return( m_bAutoExpand );
			}
			// Consulted by FormatControl: when set, the control grows to the total height of the
			// generated sections if they exceed m_nHeight.
			set
			{
				m_bAutoExpand = value;
			}
		}
		// AutoShrink property
		public bool AutoShrink
		{
			get
			{
				return( m_bAutoShrink );
			}
			// Consulted by FormatControl: when set, the control shrinks to the total section
			// height if that is smaller than m_nHeight.
			set
			{
				m_bAutoShrink = value;
			}
		}
		// Visible property
		public bool Visible
		{
			get
			{
				return( m_bVisible );
			}
			// FormatControl, Paint and Print all return immediately when this is false, so a
			// hidden sub report takes no height and draws nothing.
			set
			{
				m_bVisible = value;
			}
		}
		// Buddy property
		public override string Buddy
		{
			get
			{
				return( m_strBuddy );
			}
			set
			{
				m_strBuddy = value;
			}
		}
		// ReportType property
		public rmSubReportType ReportType
		{
			get
			{
				return( m_nReportType );
			}
			set
			{
				// Only rmNamed makes SetInfoScript load ReportFile; other values leave m_FilePage
				// to be set some other way.
				m_nReportType = value;
			}
		}
		// ReportIndex property
		public short ReportIndex
		{
			get
			{
				return( m_nReportIndex );
			}
			set
			{
				m_nReportIndex = value;
			}
		}

		//
		// functions
		//

		public int LoadFromFile( string strFilePath, int nPageIndex )
		{
			int			nRes = 0;
			TextReader	sr = null;
			try
			{
			    // Any failure to open the file, such as a missing path or denied access, is
			    // reported as rmFileError rather than thrown.
			    sr = new StreamReader(strFilePath);
			}
			catch( Exception )
			{
				return ( (int)rmDataStatus.rmFileError );
			}			
			string			strScript;
		
			if( sr != null )
			{
				strScript = sr.ReadToEnd();
				// The path is recorded before parsing, so ReportFile holds it even when
				// LoadFromMemory then rejects the content.
				m_strReportFile = strFilePath;
				// The whole file text is handed over; the result of the header checks in
				// LoadFromMemory becomes this method's return value.
				nRes = LoadFromMemory( strScript, strScript.Length, nPageIndex  );
				strScript = null;
				sr.Close();
			}
			
			return( nRes );
		}

		public int LoadFromMemory( string strScript, long dwLen, int nPageIndex )
		{
			
			// The text must begin exactly at index 0 with this declaration, including the CR LF,
			// or the file is rejected.
			if( strScript.IndexOf( "<?xml version=\"1.0\" encoding=\"unicode\"?>\r\n", 0 ) !=  0 )
			{
				return ( (int)rmDataStatus.rmInvalidRMFile );
			}
			if( strScript.IndexOf( "<REPORTMAX " ) == -1 )
			{
				return ( (int)rmDataStatus.rmInvalidRMFile );
			}	
			int		i = "<?xml version=\"1.0\" encoding=\"unicode\"?>\r\n".Length;

			// Right after the declaration, one of exactly two REPORTMAX header lines must follow,
			// either uncompressed or compressed; any other attribute order or spacing is rejected.
			if( strScript.IndexOf( "<REPORTMAX Version=\"1.0\" Compressed=\"0\">\n", i ) != i )
			{
				if( strScript.IndexOf( "<REPORTMAX Version=\"1.0\" Compressed=\"1\">\n", i ) == i )
				{
					i += "<REPORTMAX Version=\"1.0\" Compressed=\"1\">\n".Length;
				}
				else
				{
					return ( (int)rmDataStatus.rmInvalidRMFile );
				}
			}

			int		nCurrentIndex = 0;
			int		nLastIndex = 0;
			int		nPageCounter = 0;
			string	strPageScript = "";
			
			// Scans PAGE blocks in order, counting them from zero, until the block numbered
			// nPageIndex is found or no opening or closing tag remains. m_FilePage is replaced
			// only when the index is reached, and 0 is returned either way.
			while( true )
			{
				nCurrentIndex = strScript.IndexOf( "<PAGE ", nLastIndex );
				// Searching from the end of the previous block pairs each closing tag with the
				// next block in sequence.
				nLastIndex = strScript.IndexOf( "</PAGE>", nLastIndex );
				if( (nCurrentIndex == -1) || (nLastIndex == -1) )
				{	// no more 'Page' info
					break;
				}
				// "</PAGE>" is 7 characters, so adding 8 takes the block through its closing tag
				// plus the one character after it. For example, a block opening at 100 with its
				// closing tag at 500 gives a length of 408, covering indices 100 to 507.
				strPageScript = strScript.Substring( nCurrentIndex, nLastIndex - nCurrentIndex + 8 );
				if( nPageCounter == nPageIndex )
				{
					m_FilePage = new ReportMaxPage();
					m_FilePage.SetInfoScript( strPageScript );
					break;
				}
				// Moves the search start past the closing tag so the next iteration finds the
				// following block.
				nLastIndex += 8;

				if( nLastIndex >= strScript.Length )
				{
					break;
				}
				nPageCounter++;												

			}	// end while( true );

			strPageScript = null;
			return( 0 );
		}

		public void Release()
		{
			// Only the original instance clears the shared file page and drops the dataset. Clone
			// marks its copies non-original, so releasing a copy leaves the shared data intact for
			// the original.
			if( m_bOriginal )	// release from memory forcedly
			{
				if( m_FilePage != null )
				{
					m_FilePage.m_aSections.Clear();
				}
			
				if( m_Dataset != null )
				{
					m_Dataset = null;
				}
			}
			if( m_bOriginal )
			{
				if( m_FilePage != null )
				{
					m_FilePage = null;
				}
			}
		}

		/// <summary>
		/// Splits the attribute tag into key="value" pairs and hands each to ProcessKeyValueScript.
		/// For example, ' Name="Sub1" Left="0.5"&gt;' yields 'Name="Sub1"' and then 'Left="0.5"'.
		/// Loading runs only after every attribute is read, so attribute order does not affect
		/// which file or page index is used.
		/// </summary>
		public override void SetInfoScript( string strScript )
		{
			int			nLen = strScript.Length;
			string		strKeyValue = "";
			int			nCharCount = 0;
			bool		bKey = true;
			// Parsing starts after the 11 characters of "<SUBREPORT ", so the tag name is not part
			// of any key.
			for( int i=( "<SUBREPORT ".Length ); i<nLen; i++ )
			{
				// separate by ' ' and value is in '"'
				if( !bKey && (strScript[i] == '\"') )
				{	// after value end tag('"')
					strKeyValue += strScript[i];
					ProcessKeyValueScript( strKeyValue );
					nCharCount = 0;
					strKeyValue = "";
					bKey = true;
				}
				else if( bKey && (strScript[i] == '\"') )
				{		// value start tag
					strKeyValue += strScript[i];
					nCharCount ++;
					bKey = false;		// now, this is not 'key'
				}
				else if( !(nCharCount == 0 && strScript[i] == ' ') )
				{	// if not first space
					strKeyValue += strScript[i];
					nCharCount ++;
				}
			
			}	// end for

			strKeyValue = null;

			// Loading happens here, after all attributes are applied, so ReportType, ReportFile
			// and ReportIndex are all known regardless of their order in the tag.
			if( (m_nReportType == rmSubReportType.rmNamed) && (m_strReportFile != "") )
			{
				this.LoadFromFile( m_strReportFile, m_nReportIndex );
			}

			//Subreport Load Event
			ReportMaxWebViewer viewer = m_Page.m_Viewer;
			// The load event is raised only when the owning page has a viewer attached.
			if(viewer != null)
			{
				viewer.FireSubReportLoadEvent( m_strName );
			}


		}

		/// <summary>
		/// Receives one 'Key="value"' string. The first '=' ends the key, the quote after it is
		/// skipped, and the final quote triggers the assignment. Keys not listed below are ignored.
		/// </summary>
		private void ProcessKeyValueScript( string strKeyValue )
		{
			int nLen = strKeyValue.Length;
			StringBuilder sb = new StringBuilder();
			int	nCharCount = 0;
			bool bKey = true;
			string strKey="";

			for( int i=0; i<nLen; i++ )
			{

				// Only the first '=' switches to the value. Once bKey is false, further '='
				// characters are kept as part of the value.
				if( bKey && (strKeyValue[i] == '=') )	// parsed item is key
				{
					strKey = sb.ToString();
					bKey = false;
					if( strKeyValue[i+1] == '\"' )
					{
						i++;
					}
					nCharCount = 0;
					sb = null;
					sb = new StringBuilder();
				}
				else if( !bKey && (strKeyValue[i] == '\"') )	// parsed item is value
				{
				
					// determine key and value
					// string
					if( strKey == "Name" )
					{
						m_strName = sb.ToString();
					}
					else if( strKey == "ReportFile" )
					{
						this.ReportFile = sb.ToString();
					}
					else if( strKey == "Buddy" )
					{
						this.Buddy = sb.ToString();
					}
					else if( strKey == "ReportType" )
					{
						// Numeric attributes go through Convert, so a non-numeric value throws
						// FormatException out of SetInfoScript.
						this.ReportType = (rmSubReportType)(Convert.ToInt32( sb.ToString() ));
					}
					else if( strKey == "ReportIndex" )
					{
						this.ReportIndex = Convert.ToInt16(sb.ToString());
					}
					else if( strKey == "AutoExpand" )
					{
						// Any nonzero number is true. For example, "0" gives false, while "1" or
						// "-1" give true.
						this.AutoExpand = (Convert.ToInt16( sb.ToString() ))==0?false:true;
					}
					else if( strKey == "AutoShrink" )
					{
						this.AutoShrink = (Convert.ToInt16( sb.ToString() ))==0?false:true;
					}
					else if( strKey == "Visible" )
					{
						this.Visible = (Convert.ToInt16( sb.ToString() ))==0?false:true;
					}


					// double
					else if( strKey == "Left" )
					{
						// Invariant culture makes "1.5" parse the same under every locale.
						// Assigning through the properties converts the logical value to physical
						// units.
						this.Left = Convert.ToDouble( sb.ToString(), System.Globalization.CultureInfo.InvariantCulture );
					}
					else if( strKey == "Top" )
					{
						this.Top = Convert.ToDouble( sb.ToString(), System.Globalization.CultureInfo.InvariantCulture );
					}
					else if( strKey == "Width" )
					{
						this.Width = Convert.ToDouble( sb.ToString(), System.Globalization.CultureInfo.InvariantCulture );
					}
					else if( strKey == "Height" )
					{
						this.Height = Convert.ToDouble( sb.ToString(), System.Globalization.CultureInfo.InvariantCulture );
					}

				}
				else
				{
					sb.Append( strKeyValue[i] );
					nCharCount ++;
				}
			
			}	// end for
			
			sb = null;

		}

		/// <summary>
		/// The copy must be a ReportMaxSubReport or the cast throws. Dataset, file page and print
		/// page are shared by reference, and the copy is marked non-original so that Release on it
		/// leaves the shared page alone.
		/// </summary>
		public override void Clone( ref ReportMaxControl copy, bool bCopyData )
		{
			ReportMaxSubReport	c = (ReportMaxSubReport) copy;
			base.Clone( ref copy, bCopyData );
	
			c.m_strName = m_strName;
			c.m_strReportFile = m_strReportFile;
			c.m_strBuddy = m_strBuddy;
			c.m_bAutoShrink = m_bAutoShrink;
			c.m_bAutoExpand = m_bAutoExpand;
			c.m_bVisible = m_bVisible;

			c.m_bOriginal = false;

			c.m_Dataset = m_Dataset;
			c.m_FilePage = m_FilePage;
			c.m_PrintPage = m_PrintPage;
		}

		/// <summary>
		/// Builds m_PrintPage for one parent row. It queries the sub report's data with parent
		/// values bound as parameters, lets event handlers replace the dataset, then clones the
		/// template sections with data bound, in report, group and detail order.
		/// </summary>
		public override void SetData( ReportMaxWebViewer viewer, DataRow row )
		{
			// Raised before ConnectionString and SQL are read from m_FilePage, so changes handlers
			// make to that page object are seen below.
			viewer.FireSubReportStartEvent( m_strReportFile, m_FilePage );

			OleDbConnection db = null;

			if( m_FilePage.m_bUseReportConnection )
			{
				if( viewer.m_ds != null )
				{
					db = viewer.m_ds;
				}
				else
				{
					db = null;
				}
			}
			else
			{
				db = null;
			}

			string strConnectionString;
			strConnectionString = m_FilePage.ConnectionString;
			string strSQL = m_FilePage.SQL;

			// format the sql statement
			string s, f;
			int Start, Last, CharCount;
			object			oValue;
			List<object>	aParameters = new List<object>();
			
			if( strSQL != "" )
			{
				f = "";

				// Each "parent.Name" in the SQL becomes a positional "?", and the parent row's
				// value is appended to aParameters in the same order, matching OleDb's positional
				// parameters. For example, "WHERE Region = parent.Region AND Id = parent.Id" with
				// Region "North" and Id 7 becomes "WHERE Region = ? AND Id = ?" with parameters
				// North and 7.
				Start = strSQL.IndexOf( "parent." );
				Last = 0;
				if( Start > -1 )
				{
					while( Start > -1 )
					{
						f += strSQL.Substring( Last, Start-Last );

						Start += "parent.".Length;
				
						s = "";
						CharCount = 0;
						// The name ends at the first character that is not a letter or digit. For
						// example, "parent.Cust_ID" reads the column "Cust" and leaves "_ID" in
						// the SQL.
						for( ; (Start<strSQL.Length) && (Char.IsLetterOrDigit(strSQL[Start])) ; Start++ )
						{
							s += strSQL[Start];
							CharCount ++;
						}
				
						if( s!="" )
						{
							oValue = null;
							try
							{
								if( row.Table.Columns.IndexOf( s ) > -1 )
								{
									oValue = row[s];
								}
							}
							catch
							{
								oValue = null;
							}
							// When the column is absent, neither a "?" nor a parameter is emitted,
							// and the reference text is dropped from the SQL. A DBNull value is
							// not null here, so it is still passed as a parameter.
							if( oValue != null )
							{
								f += "?";
								aParameters.Add( oValue );
							}

						}
						Last = Start;

						Start = strSQL.IndexOf( "parent.", Start );
					}

					if( Last > -1 )
					{
						f += strSQL.Substring( Last );
					}
					strSQL = f;
				}

				// fill the dataset
				f = null;

				// A new DataSet replaces any earlier one on each call. It stays empty when there
				// is no SQL or no usable connection.
				m_Dataset = new DataSet();

				if( (m_FilePage.m_bUseReportConnection) ||
					( !m_FilePage.m_bUseReportConnection && strConnectionString != "")
							)
				{
					if( strSQL != "" )
					{
						// A connection opened here from the page's own string is closed in the
						// finally block. The report's shared viewer connection is reused and left
						// open.
						if( !m_FilePage.m_bUseReportConnection )
						{
							db = new OleDbConnection( strConnectionString );
							db.Open();
						}
						else
						{
							db = viewer.m_ds;
						}

						if( db != null )
						{
							OleDbDataAdapter da;
							da = new OleDbDataAdapter( strSQL
														, db );
																				
							try
							{
							if( da != null )
							{
								foreach( object oParameter in aParameters )
								{
									da.SelectCommand.Parameters.AddWithValue( "?", oParameter );
								}
								da.Fill( m_Dataset );

								da = null;
							}
							}
							finally
							{
							if( !m_FilePage.m_bUseReportConnection )
							{
								db.Close();
							}
							}
						}
					}
				}
			}

			// The dataset is passed by ref, so a handler can substitute or refill it before
			// sections are generated.
			viewer.FireSubReportSetDataSourceEvent( m_strName, row, ref m_Dataset );

			int				i;
			int				nAvailHeight;
			ReportMaxSection		section;
			DataRow			prev_row = null;

			nAvailHeight = viewer.m_nAvailHeight;
			// While sections are generated, the viewer's available height is set to int.MaxValue
			// instead of the parent page's remaining space. The saved value is restored after
			// generation.
			viewer.m_nAvailHeight = int.MaxValue;

			// With no table, no columns or no rows, every report, group and detail section is
			// added once, in file order, with a null row. Section types not named in the switch
			// are skipped.
			if( m_Dataset == null || m_Dataset.Tables.Count == 0 || m_Dataset.Tables[0].Columns.Count == 0 || m_Dataset.Tables[0].Rows.Count == 0 )
			{	// adds subreport to driver region

				// clone the file page structure to print page structure
				m_PrintPage = new ReportMaxPage();
				m_PrintPage.m_Viewer = viewer;
				m_FilePage.Clone( m_PrintPage, false );

				section = null;
				for( i=0; i<m_FilePage.m_aSections.Count; i++ )
				{
					section = m_FilePage.m_aSections[i];
					switch( section.m_nType )
					{
						case rmSectionType.rmReportHeader:
							AddReportHeader( viewer, m_PrintPage, section, null );
							break;
						case rmSectionType.rmGroupHeader:
							string		strGroupName;
							strGroupName = section.Name;
							AddGroupHeader( viewer, m_PrintPage, section, null, strGroupName);
							break;
						case rmSectionType.rmDetail:
							AddDetail( viewer, m_PrintPage, section, null );
							break;
						case rmSectionType.rmGroupFooter:
							strGroupName = section.Name;
							AddGroupFooter( viewer, m_PrintPage, section, null, strGroupName );
							break;
						case rmSectionType.rmReportFooter:
							AddReportFooter( viewer, m_PrintPage, section, null );
							break;
					}	// end switch
				
				}	// end for

			}
			else	// adds subreport to driver dataset
			{
				// clone the file page structure to print page structure
				m_PrintPage = new ReportMaxPage();
				m_PrintPage.m_Viewer = viewer;
				m_FilePage.Clone( m_PrintPage, false );

				int		lCounter = 0;
				int		nGroupHeaderIndex;
				
				ReportMaxSection		groupheader;
				ReportMaxSection		groupfooter;
				object			oNewValue = null;
				string			strGroupName;
				string			strDataField;
	
				int		j;
				int		nGroupHeaderCount = 0;
				// Clearing each group's last-seen value makes the first data row open every group.
				for( j=0; j<m_FilePage.m_aSections.Count; j++ )
				{
					if( m_FilePage.m_aSections[j].m_nType == rmSectionType.rmGroupHeader )
					{
						nGroupHeaderCount ++;
						m_FilePage.m_aSections[j].m_vCurrentDataFieldValue = null;
					}
				}

				// The report header is bound to the first row.
				row = m_Dataset.Tables[0].Rows[lCounter];

				section = Common.LocateSection( m_FilePage, rmSectionType.rmReportHeader );
				if( section != null )
				{
					AddReportHeader( viewer, m_PrintPage, section, row );
				}

				// generates group detail
				if( m_FilePage.m_nMaxRows != 0 )
				{
					// determine the 'MaxRows' and do 'do-while' loop
					long	nRows = 0;
					long	nMaxRows = m_FilePage.m_nMaxRows;
				
					// A MaxRows of -1 means no limit. A value of 0 skips the row loop entirely,
					// leaving only the headers, footers and null prev_row for the closing pass.
					if( nMaxRows == -1 )
					{
						nMaxRows = long.MaxValue;
					}

					do
					{
						row = m_Dataset.Tables[0].Rows[lCounter];

						// find end of each group
						nGroupHeaderIndex = nGroupHeaderCount;
						groupheader = Common.LocateGroupHeader( m_FilePage, nGroupHeaderIndex );
						while( groupheader != null )
						{
							strGroupName = groupheader.Name;
							strDataField = groupheader.DataField;

							if( strDataField != "" )
							{
								try
								{
									if( row.Table.Columns.IndexOf( strDataField ) > -1 )
									{
										oNewValue = row[strDataField];
									}
								}
								catch
								{
									oNewValue = null;
								}
								if( oNewValue!=null && groupheader.m_vCurrentDataFieldValue != null && oNewValue.ToString() != groupheader.m_vCurrentDataFieldValue.ToString() )
								{
									groupfooter = Common.LocateGroupFooter( m_FilePage, nGroupHeaderIndex);
									if( groupfooter != null)
									{
										AddGroupFooter( viewer, m_PrintPage, groupfooter, prev_row, strGroupName );
									}
								}
							}
							nGroupHeaderIndex --;

							groupheader = Common.LocateGroupHeader( m_FilePage, nGroupHeaderIndex );

						}	// end while( group header != null );

						// find start of each group
						nGroupHeaderIndex = 1;
						groupheader = Common.LocateGroupHeader( m_FilePage, nGroupHeaderIndex );
						while( groupheader != null )
						{
							strGroupName = groupheader.Name;
							strDataField = groupheader.DataField;

							if( strDataField != "" )
							{
								oNewValue = null;
								try
								{
									if( row.Table.Columns.IndexOf( strDataField ) > -1 )
									{
										oNewValue = row[strDataField];
									}
								}
								catch
								{
									oNewValue = null;
								}
								if( oNewValue!=null && ( groupheader.m_vCurrentDataFieldValue == null || oNewValue.ToString() != groupheader.m_vCurrentDataFieldValue.ToString() ) )
								{
									AddGroupHeader( viewer, m_PrintPage, groupheader, row, strGroupName );
									groupheader.m_vCurrentDataFieldValue = oNewValue;
									
								}
							}
							
							nGroupHeaderIndex ++;
							
							groupheader = Common.LocateGroupHeader( m_FilePage, nGroupHeaderIndex );
							
						}	// end while( group header != null);

						// detail
						section = Common.LocateSection( m_FilePage, rmSectionType.rmDetail );
						if( section != null )
						{
							AddDetail( viewer, m_PrintPage, section, row );
						}
						lCounter ++;
						nRows ++;
						
						// Kept so the footers of a closing group, and the final footers after the
						// loop, bind to the last row of that group.
						prev_row = row;
					} while( ( lCounter < m_Dataset.Tables[0].Rows.Count ) &&
						( nRows < nMaxRows ) );
				}	// end if( m_FilePage.m_nMaxRows != 0 );

				
				// end pass generate group footers.
				row = prev_row;
				// After the last row, every group footer is added, innermost first, bound to the
				// final row processed.
				nGroupHeaderIndex = nGroupHeaderCount;
				groupfooter = Common.LocateGroupFooter( m_FilePage, nGroupHeaderIndex );
				while( groupfooter != null)
				{
					strGroupName = groupfooter.Name;
					AddGroupFooter( viewer, m_PrintPage, groupfooter, row, strGroupName );
					nGroupHeaderIndex --;
					groupfooter = Common.LocateGroupFooter( m_FilePage, nGroupHeaderIndex );
				}
				
				// end pass generate a report footer 
				row = m_Dataset.Tables[0].Rows[0];
				section = Common.LocateSection( m_FilePage, rmSectionType.rmReportFooter );
				if( section != null )
				{
					AddReportFooter( viewer, m_PrintPage, section, row );
				}
			}	// end if m_Dataset != null

			viewer.m_nAvailHeight = nAvailHeight;

			if( db != null && !m_FilePage.m_bUseReportConnection )
			{
				db.Close();
				db = null;
			}

			viewer.FireSubReportEndEvent( m_strName, m_PrintPage );
		}	// end of	SetData()

		/// <summary>
		/// Returns the bottom y of the control on the current page and records how much of
		/// m_PrintPage fits there. A control that does not fit is cut above the nearest straddling
		/// field and added to viewer.m_aPartialControls, so printing can continue from
		/// m_nPartialBegin.
		/// </summary>
		public override int FormatControl( ReportMaxWebViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut )
		{
			
			if( m_bVisible == false )
			{
				return( 0 );
			}

			int			i, nTotalHeight, nRequiredHeight;
			ReportMaxSection	section;
			nTotalHeight = 0;
			
			for( i=0; i<m_PrintPage.m_aSections.Count; i++ )
			{
				section = m_PrintPage.m_aSections[i];
				nTotalHeight += section.m_nHeight;
			}
			// Example: with m_nHeight 200 and sections totalling 350, AutoExpand raises the height
			// to 350. With sections totalling 120, AutoShrink lowers it to 120.
			nRequiredHeight = m_nHeight;		// the real control height
			if( (m_bAutoExpand==true) && (nTotalHeight > nRequiredHeight) )
			{
				nRequiredHeight = nTotalHeight;
			}
			if( (m_bAutoShrink==true) && (nTotalHeight < nRequiredHeight) )
			{
				nRequiredHeight = nTotalHeight;
			}
			m_nHeight = nRequiredHeight;
			
			// This branch continues a control already split on an earlier page: the remaining
			// height is measured from m_nPartialBegin.
			if( m_bPartial == true )
			{
				m_bPartialBegan = false;
				int		nAvailUnprintedHeight = nRequiredHeight-m_nPartialBegin;
				int		nAvailHeight = viewer.m_nAvailHeight-m_nTop-m_nPartialBegin;

				// whether the number of free rows in this driver region
				// is greater than the number of unprinted rows
				if( nAvailHeight >= nAvailUnprintedHeight )
				{	// when the number of free rows is greater than the number of unprinted rows
					nRequiredHeight = nAvailUnprintedHeight;
					m_nPartialEnd = m_nPartialBegin + nAvailUnprintedHeight;

					m_bPartialFinished = true;
				}
				else
				{	// when the number of free rows is less than the number of unprinted rows

					//find the nearest number of row.
					int		nNearestHeight = FindNearestPoint( m_PrintPage, m_nPartialBegin+nAvailHeight ) - m_nPartialBegin;
					nRequiredHeight = nNearestHeight;

					//assign class members
					m_bPartial = true;
					m_nPartialEnd = m_nPartialBegin + nRequiredHeight;

					m_bPartialFinished = false;

					// record this control instance to the partial control collection
					viewer.m_aPartialControls.Add( this );
				}	// end body if 
			}
			else
			{
				int		nNotPartialHeight = nRequiredHeight;
				// Example: m_nTop 50, required 600 and viewer height 400 leave 350 free. This is
				// less than 600, so the page is cut at FindNearestPoint(350). If a field spans 320
				// to 380, the cut moves to 320, and the method returns 50 + 320 + 0 = 370.
				int		nAvailHeight = viewer.m_nAvailHeight-m_nTop;
				if( nAvailHeight >= nNotPartialHeight )
				{	// when print is available and partition is not required

					nRequiredHeight = nNotPartialHeight;
					m_bPartial = false;
					m_nPartialBegin = 0;
					m_nPartialEnd = 0;
					m_bPartialFinished = true;
					m_bPartialBegan = false;
				}
				else
				{	// when partition required

					int		nNearestHeight = FindNearestPoint( m_PrintPage, nAvailHeight);
					nRequiredHeight = nNearestHeight;

					m_bPartial = true;
					m_nPartialBegin = 0;
					m_nPartialEnd = nRequiredHeight;

					m_bPartialFinished = false;
					m_bPartialBegan = true;
					
					viewer.m_aPartialControls.Add( this );
				}
			}
			
			// m_nPartialBegin is added back so the returned bottom matches the page offset used
			// while continuing a split control.
			return( m_nTop + nRequiredHeight + m_nPartialBegin );
		}

		public override void Paint( ReportMaxWebViewer viewer, HtmlTextWriter writer, Rectangle rcBounds )
		{
			if( m_bVisible == false )
			{
				return;
			}
			// A split slice with no height has nothing to draw on this page.
			if( m_bPartial==true && m_nPartialEnd <= m_nPartialBegin  )
			{
				return;
			}
			Rectangle	rcSubReport;
			if( m_bPartial )
			{
				// A finished split runs from m_nPartialBegin to the bottom of the bounds. An
				// unfinished one stops at m_nPartialEnd, where FormatControl placed the cut.
				if( m_bPartialFinished )
				{
					rcSubReport = new Rectangle( rcBounds.Left, rcBounds.Top+m_nPartialBegin, rcBounds.Width, rcBounds.Height-m_nPartialBegin );
				}
				else
				{
					rcSubReport = new Rectangle( rcBounds.Left, rcBounds.Top+m_nPartialBegin, rcBounds.Width, (m_nPartialEnd)-m_nPartialBegin );
				}
			}
			else
			{
				rcSubReport = new Rectangle( rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height );
			}

			// Growing the slice by one unit at the top and bottom keeps fields that lie exactly on
			// the slice edges inside the containment test below.
			rcSubReport.Inflate( 0, 1 );
			
			ReportMaxSection		section = null;
			ReportMaxControl		control;
			Point[]		ptLTW = new Point[3];
			Rectangle	rcControl;
			int			top = rcBounds.Top;
			// Field positions are not scaled here: each field's rectangle is its section-relative
			// position offset by the running sum of section heights.
			for( int i=0; i<m_PrintPage.m_aSections.Count; i++ )
			{
				section = m_PrintPage.m_aSections[i];

				for( int j=0; j<section.m_aFields.Count; j++ )	// process all the sub report's sections
				{
					control = section.m_aFields[j];
					ptLTW[0].X = control.m_nLeft;
					ptLTW[0].Y = control.m_nTop;
					ptLTW[1].X = control.m_nWidth;
					ptLTW[1].Y = control.m_nHeight;
					ptLTW[2].X = control.m_nLeft + control.m_nWidth;
					ptLTW[2].Y = control.m_nTop + control.m_nHeight;

					// prepare rcBounds
					rcControl = new Rectangle(rcBounds.Left + ptLTW[0].X, top + ptLTW[0].Y, ptLTW[2].X-ptLTW[0].X, ptLTW[2].Y-ptLTW[0].Y);
					// HTML has no clip: only the rows of this page's slice are written.
					if( rcControl.Top < rcSubReport.Top || rcControl.Bottom > rcSubReport.Bottom )
					{
						continue;
					}
					control.Paint( viewer, writer, rcControl );
				}
				// The next section starts immediately below this one.
				top += section.m_nHeight;
			}

			ptLTW = null;
		}

		public override void Print( System.Windows.Forms.UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection )
		{
			if( m_bVisible == false )
			{
				return;
			}
			// Same early exit as Paint: a split slice with no height is skipped.
			if( m_bPartial==true && m_nPartialEnd <= m_nPartialBegin  )
			{
				return;
			}
			Region			rgnSubReport;
			// The slice region is built as in Paint, but offsets are scaled by nScaleY. A slice
			// that is not split is grown by one pixel on every side.
			if( m_bPartial )
			{
				if( m_bPartialFinished )
				{
					RectangleF	rcRegionSubReport = new RectangleF( rcBounds.Left, rcBounds.Top+(float)(m_nPartialBegin*nScaleY), rcBounds.Width, rcBounds.Height-(float)(m_nPartialBegin*nScaleY) );
					rgnSubReport = new Region( rcRegionSubReport );
				}
				else
				{
					RectangleF	rcRegionSubReport = new RectangleF( rcBounds.Left, rcBounds.Top+(float)(m_nPartialBegin*nScaleY), rcBounds.Width, (float)((m_nPartialEnd-m_nPartialBegin)*nScaleY) );
					rgnSubReport = new Region( rcRegionSubReport );
				}
			}
			else
			{
				Rectangle	rcSubReport = new Rectangle( rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height );
				rcSubReport.Inflate( 1, 1 );
				rgnSubReport = new Region( rcSubReport );
			}
			
			ReportMaxSection		section;
			ReportMaxControl		control;
			int			top = rcBounds.Top;
			Region		rgnTemp;

			Point[]		ptLTW = new Point[3];
			Rectangle	rcControl;
			for( int i=0; i<m_PrintPage.m_aSections.Count; i++ )
			{
				section = m_PrintPage.m_aSections[i];
				// adjust the bound to the 'section' clipping region
				Rectangle	rcTemp = new Rectangle( rcBounds.Left, top, rcBounds.Width, (int)(section.m_nHeight*nScaleY) );
				rgnTemp = new Region( rcTemp );
				for( int j=0; j<section.m_aFields.Count; j++ ) //print all the sub report's sections
				{
					control = section.m_aFields[j];
					// The clip for each field is the parent section's region, intersected with the
					// sub-report slice and this section's band, so a field cannot draw outside any
					// of the three.
					g.SetClip( rgnSection, System.Drawing.Drawing2D.CombineMode.Replace );
					
					g.SetClip( rgnSubReport, System.Drawing.Drawing2D.CombineMode.Intersect );
					g.SetClip( rgnTemp, System.Drawing.Drawing2D.CombineMode.Intersect );

					// Field coordinates are scaled individually and truncated to int. For example,
					// with nScaleX 1.5, a field at left 10 with width 21 spans rcBounds.Left+15 to
					// rcBounds.Left+46.
					ptLTW[0].X = rcBounds.Left + (int) (control.m_nLeft*nScaleX);
					ptLTW[0].Y = (int) (control.m_nTop*nScaleY);
					ptLTW[1].X = (int) (control.m_nWidth*nScaleX);
					ptLTW[1].Y = (int) (control.m_nHeight*nScaleY);
					ptLTW[2].X = rcBounds.Left + (int) ((control.m_nLeft + control.m_nWidth)*nScaleX);
					ptLTW[2].Y = (int) ((control.m_nTop + control.m_nHeight)*nScaleY);
					
					// prepare rcBounds
					rcControl = new Rectangle(ptLTW[0].X, top + ptLTW[0].Y, ptLTW[2].X-ptLTW[0].X, ptLTW[2].Y-ptLTW[0].Y);
					// The field receives the combined clip as its section region.
					control.Print( null, g, rcControl, nScaleX, nScaleY, g.Clip );
				}

				// Section offsets are truncated per section, so rounding accumulates down the
				// page. For example, a height of 33 at a scale of 1.5 advances 49.
				top += (int) (section.m_nHeight*nScaleY);
				g.ResetClip();
				rgnTemp.Dispose();
				rgnTemp = null;
			}	// end for

			g.ResetClip();
			rgnSubReport.Dispose();
			rgnSubReport = null;
		}

		private void AddDetail( ReportMaxWebViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row )
		{
			// calculate Sum and Average at Detail Section Only
			ReportMaxControl	control;
			ReportMaxTextbox		textbox;
			ReportMaxSection		section;

			string		strText;
			string		strDataField;
			object		oValue;
			string		strDataValue;

			// Before a detail is added, running totals are kept on the template text fields of
			// page, group and report footers. Fields whose text has [%SUM%] or [%AVERAGE%] add
			// this row's value, and every text field in those footers counts the row.
			for( int i=0; i<m_FilePage.m_aSections.Count; i++ )
			{
				section = m_FilePage.m_aSections[i];
				if( section.m_nType == rmSectionType.rmPageFooter || section.m_nType == rmSectionType.rmGroupFooter || section.m_nType == rmSectionType.rmReportFooter )
				{
					for( int j=0; j<section.m_aFields.Count; j++ )
					{
						control = section.m_aFields[j];
						if( control.m_nType == rmReportFieldType.rmFieldText )
						{
							textbox = (ReportMaxTextbox) control;
							strText = textbox.Text;
							if( strText.IndexOf( "[%SUM%]" ) > -1 || strText.IndexOf( "[%AVERAGE%]" )> -1 )
							{
								strDataField = textbox.DataField;
								if( strDataField != "" )
								{
									oValue = null;
									try
									{
										// With a null row, as in the empty-dataset path, this
										// access throws inside the try and the value is treated as
										// missing.
										if( row.Table.Columns.IndexOf( strDataField ) > -1 )
										{
											oValue = row[strDataField];
										}
									}
									catch
									{
										oValue = null;
									}
									
									if( oValue != null )
									{
										strDataValue = oValue.ToString();
										double	value = 0;
										// A value that does not parse as a double adds 0 to the
										// sum but still counts toward the row count.
										bool tryResult = double.TryParse(strDataValue, out value);
										textbox.m_nTotalSum += ( !tryResult )?0.0f:value;
										strDataValue = null;
									}
								}
							}
							textbox.m_nTotalCount ++;
						}
					}
				}
			}

			ReportMaxSection		section_temp = new ReportMaxSection();
			// The template stays untouched. A clone is appended to the page, bound to the row,
			// exposed to the format event, and then formatted, so handlers see bound but
			// unformatted content.
			Section.Clone( section_temp, true, false );
			Page.m_aSections.Add( section_temp );
			section_temp.SetData( viewer, row );

			//Format event
			string strSubReportName = this.Name;
			viewer.FireSubReportDetailFormatEvent( strSubReportName, section_temp, row );
			
			section_temp.Format( viewer, row, ref Page );
		}

		private void AddReportHeader( ReportMaxWebViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row )
		{
			ReportMaxSection		section_temp = new ReportMaxSection();
			Section.Clone( section_temp, true, false );
			Page.m_aSections.Add( section_temp );
			section_temp.SetData( viewer, row );
			
			string strSubReportName = this.Name;
			// Unlike the detail and group events, this event receives the whole print page rather
			// than the new section.
			viewer.FireSubReportReportHeaderFormat( strSubReportName, Page );
			
			section_temp.Format( viewer, row, ref Page );
		}
	
		private void AddReportFooter( ReportMaxWebViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row )
		{
			ReportMaxSection		section_temp = new ReportMaxSection();
			Section.Clone( section_temp, true, false );
			Page.m_aSections.Add( section_temp );
			section_temp.SetData( viewer, row );

			string strSubReportName = this.Name;
			viewer.FireSubReportReportFooterFormat( strSubReportName, Page );
			
			section_temp.Format( viewer, row, ref Page );

			ReportMaxControl	control;
			ReportMaxTextbox		textbox;

			// reset 'm_nTotalCount' and 'm_nTotalSum'
			for( int i=0; i<Section.m_aFields.Count; i++ )
			{
				control = Section.m_aFields[i];
				if( control.m_nType == rmReportFieldType.rmFieldText )
				{
					textbox = (ReportMaxTextbox) control;
					textbox.m_nTotalCount = 0;
					textbox.m_nTotalSum = 0;
				}
			}
		}

		private void AddGroupHeader( ReportMaxWebViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row, string strGroupName )
		{
			ReportMaxSection		section_temp = new ReportMaxSection();
			Section.Clone( section_temp, true, false );
			Page.m_aSections.Add( section_temp );
			section_temp.SetData( viewer, row );
				
			//Format event
			string strSubReportName = this.Name;
			viewer.FireSubReportGroupHeaderFormat( strSubReportName, section_temp, row, strGroupName);
			
			section_temp.Format( viewer, row, ref Page );
		}
		
		private void AddGroupFooter( ReportMaxWebViewer viewer, ReportMaxPage Page, ReportMaxSection Section, DataRow row, string strGroupName )
		{
			ReportMaxSection		section_temp = new ReportMaxSection();
			Section.Clone( section_temp, true, false );
			Page.m_aSections.Add( section_temp );
			section_temp.SetData( viewer, row );
			
			//Format event
			string strSubReportName = this.Name;
			viewer.FireSubReportGroupFooterFormat( strSubReportName, section_temp, row, strGroupName );
			
			section_temp.Format( viewer, row, ref Page );
			
			ReportMaxControl	control;
			ReportMaxTextbox		textbox;

			// reset 'm_nTotalCount' and 'm_nTotalSum'
			for( int i=0; i<Section.m_aFields.Count; i++ )
			{
				control = Section.m_aFields[i];
				if( control.m_nType == rmReportFieldType.rmFieldText )
				{
					textbox = (ReportMaxTextbox) control;
					textbox.m_nTotalCount = 0;
					textbox.m_nTotalSum = 0;
				}
			}
		}

		/// <summary>
		/// Moves a proposed cut up to the top of any field that straddles it, so no field is split
		/// across pages. The offset of each section is the sum of the heights before it. Example: a
		/// cut at 350, with section 0 of height 300 and a field in section 1 at top 20 and height
		/// 60, spans 320 to 380, so the cut becomes 320. If no field straddles it, the cut is
		/// returned unchanged.
		/// </summary>
		private int	FindNearestPoint(ReportMaxPage Page, int nAvailHeight)
		{	//find the nearest point

			ReportMaxSection		section;
			ReportMaxControl		control;

			int			nCurRow = 0;
			//find the nearest number of row.
			for( int i=0; i<Page.m_aSections.Count; i++ )
			{
				section = Page.m_aSections[i];
				for( int j=0; j<section.m_aFields.Count; j++ )
				{
					control = section.m_aFields[j];
					if( (control.m_nTop + nCurRow <= nAvailHeight) &&
						(control.m_nTop + control.m_nHeight + nCurRow>= nAvailHeight) )
					{
						// The moved cut is used for the remaining fields, so a later field
						// straddling the new cut can move it again.
						nAvailHeight = nCurRow + control.m_nTop;
					}
				}
				nCurRow += section.m_nHeight;
			}
			return nAvailHeight;
		}
	}
}
