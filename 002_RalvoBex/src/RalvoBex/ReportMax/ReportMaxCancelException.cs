using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Drawing;

using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using X = DocumentFormat.OpenXml.Drawing.Charts;

using System.Windows.Forms;
using System.Web;
using System.Web.SessionState;
using System.Windows.Forms.DataVisualization;
using System.Windows.Forms.DataVisualization.Charting;
using A = DocumentFormat.OpenXml.Drawing;

namespace RalvoBex.ReportMax
{
    public class ReportMaxCancelException : Exception
    {
    }
}
