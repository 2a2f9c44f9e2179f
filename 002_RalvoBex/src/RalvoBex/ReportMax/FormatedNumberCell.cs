/*
 * Numeric cell shown through cell format 2, the #,##0.00 pattern, of the custom stylesheet.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace RalvoBex.ReportMax
{
    public class FormatedNumberCell : NumberCell
    {
        public FormatedNumberCell(string header, string text, int index) : base(header, text, index)
        {
            StyleIndex = 2;
        }
    }
}
