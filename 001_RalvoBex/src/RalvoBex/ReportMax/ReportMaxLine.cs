// TEMPORARY placeholder, replaced on merge
using System;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    public class ReportMaxLine : ReportMaxControl
    {
        public Int16 LineWidth { get { return 0; } }
        public Color LineColor { get { return Color.Black; } }
        public rmLineStyle LineStyle { get { return default(rmLineStyle); } }
        public rmLineEndCapStyle LineEndCapStyle { get { return default(rmLineEndCapStyle); } }
    }
}
