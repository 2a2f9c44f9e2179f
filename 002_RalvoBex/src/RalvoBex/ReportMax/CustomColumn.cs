using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// An extension of Column. Allows for a column of arbitrary width.
    /// </summary>
    public class CustomColumn : Column
    {
        public CustomColumn(uint startColumnIndex, uint endColumnIndex, double columnWidth)
        {
            this.Min = startColumnIndex;
            this.Max = endColumnIndex;
            this.Width = columnWidth;
            this.CustomWidth = true;
        }
    }
}
