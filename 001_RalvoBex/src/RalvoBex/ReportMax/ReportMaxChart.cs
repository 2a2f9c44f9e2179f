// TEMPORARY placeholder, replaced on merge
using System;
using System.Windows.Forms.DataVisualization.Charting;

namespace RalvoBex.ReportMax
{
    public class ReportMaxChart : ReportMaxControl
    {
        public double Top { get { return 0; } set {} }
        public Chart GetChart() { return null; }
    }
}
