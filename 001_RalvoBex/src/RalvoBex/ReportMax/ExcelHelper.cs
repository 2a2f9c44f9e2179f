// TEMPORARY placeholder, replaced on merge
using System;

namespace RalvoBex.ReportMax
{
    public class ExcelHelper
    {
        public void Create(string strFileName, ReportMaxViewer viewer) {}
    }
}
