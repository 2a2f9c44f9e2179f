/*
 * Models a page-break element of a report that draws nothing and binds no data, so it only has an
 * effect during formatting. SetInfoScript splits a script string into key="value" pairs, and
 * ProcessKeyValueScript applies each pair to Name, Buddy, Enabled or Top. Top is converted through
 * PhysicalToLogicalPoint and LogicalToPhysicalPoint using a desktop Graphics. When the element is
 * enabled, FormatControl marks it partial over the range 0 to int.MaxValue, adds it to the
 * viewer's list of partial controls and returns int.MaxValue; when disabled it returns 0.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Printing;

namespace RalvoBex.ReportMax
{
	// ReportMaxPageBreak
	public class ReportMaxPageBreak:ReportMaxControl
		{
		// Design-time data
		internal string m_strName = "";
		internal bool m_bEnabled = true;
		internal string m_strBuddy = "";
		internal ReportMaxPage m_DatasourcePage;

		// Control properties
		public override string Name { get { return m_strName; } set { m_strName = value; } }
		public bool Enabled { get { return m_bEnabled; } set { m_bEnabled = value; } }

		// Control location and size
		public double Top { get { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);double nValue = PhysicalToLogicalPoint(graphics, m_nTop);graphics.Dispose();return nValue; } set { Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);m_nTop = LogicalToPhysicalPoint(graphics, value);graphics.Dispose(); } }

		// Control behavior
		public override string Buddy { get { return m_strBuddy; } set { m_strBuddy = value; } }

		// SetInfoScript
		public override void SetInfoScript(string strScript)
			{
			// Split script into key/value pairs
			int nLength = strScript.Length;
			StringBuilder stb = new StringBuilder();
			bool bProcess = true;
			int nKeyLen = 0;

			// Skips the first 11 characters, then collects each key="value" pair up to its closing
			// quote. Spaces are dropped only before a key starts, and any text after the last
			// closing quote is discarded.
			for(int i=11; i < nLength; i++)
				{
				if(!bProcess && strScript[ i ] == '"')
					{
					stb.Append(strScript[ i ]);
					
					ProcessKeyValueScript(stb.ToString());
					
					stb = null;
					stb = new StringBuilder();
					bProcess = true;
					nKeyLen = 0;
					}
				else if(bProcess && strScript[ i ] == '"')
					{
					stb.Append(strScript[ i ]);
					bProcess = false;
					++nKeyLen;
					}
				else if(nKeyLen != 0 || strScript[ i ] != ' ')
					{
					stb.Append(strScript[ i ]);
					++nKeyLen;
					}
				}

			stb = null;
			}

		/// <summary>
		/// Receives one pair such as Top="1.5". Characters up to '=' become the key, the opening
		/// quote is skipped, the characters up to the next quote form the value, and that quote
		/// triggers the assignment.
		/// </summary>
		void ProcessKeyValueScript(string strKeyValue)
			{
			// Parse key and value
			int nLength = strKeyValue.Length;
			StringBuilder stb = new StringBuilder();
			int nKeyLen = 0;
			bool bParseKey = true;
			string strKey = "";

			for(int i=0; i < nLength; i++)
				{
				if(bParseKey && strKeyValue[ i ] == '=')
					{
					strKey = stb.ToString();
					bParseKey = false;
					if(strKeyValue[ i + 1 ] == '"')
						++i;
					nKeyLen = 0;
					
					stb = null;
					stb = new StringBuilder();
					}
				else if(!bParseKey && strKeyValue[ i ] == '"')
					{
					// Section is read and ignored, and keys not listed here are ignored too.
					// Enabled treats any nonzero integer as true and throws FormatException on
					// non-numeric text. Top uses the invariant culture, so "1.5" parses the same
					// under every locale.
					if(strKey == "Section")			// Skip Section
						stb.ToString();	
					else if(strKey == "Name")
						m_strName = stb.ToString();	
					else if(strKey == "Buddy")
						Buddy = stb.ToString();	
					else if(strKey == "Enabled")
						Enabled = (Convert.ToInt16(stb.ToString()) == 0)? false:true;	
					else if(strKey == "Top")
						Top = Convert.ToDouble(stb.ToString(), System.Globalization.CultureInfo.InvariantCulture);	
					}
				else
					{
					stb.Append(strKeyValue[ i ]);
					++nKeyLen;
					}
				}
			
			stb = null;
			}

		// Clone method
		public override void Clone(ref ReportMaxControl copy, bool bCopyData)
			{
			// base.Clone runs first. copy must then be a ReportMaxPageBreak, or the cast throws
			// InvalidCastException.
			base.Clone(ref copy, bCopyData);

			ReportMaxPageBreak newReportMaxControl = (ReportMaxPageBreak)copy;

			// Copy control specific data
			newReportMaxControl.Name = Name;
			newReportMaxControl.Buddy = Buddy;
			newReportMaxControl.Enabled = Enabled;
			newReportMaxControl.Top = Top;
			}

		// SetData
		public override void SetData(ReportMaxViewer viewer, DataRow row)
			{
			}

		// FormatControl method
		public override int FormatControl(ReportMaxViewer viewer, ReportMaxPage PageIn, ref ReportMaxPage PageOut)
			{
			// Return value 
			PageOut = PageIn;
			// A disabled break returns 0 and leaves the viewer's partial list untouched. An
			// enabled one spans begin 0 to int.MaxValue and registers itself with the viewer on
			// every call.
			if(m_bEnabled)
				{
				m_bPartial = true;
				m_nPartialEnd = int.MaxValue;
				m_nPartialBegin = 0;

				viewer.m_aPartialControls.Add(this);
				return int.MaxValue;
				}
			else
				return 0;
			}

		// Paint method
		public override void Paint(Graphics g, Rectangle rcBounds, float nPercentage, Region rgnSection)
			{		
			}

		// Print method
		public override void Print(UserControl uc, Graphics g, Rectangle rcBounds, double nScaleX, double nScaleY, Region rgnSection)
			{
			}
		}

}
