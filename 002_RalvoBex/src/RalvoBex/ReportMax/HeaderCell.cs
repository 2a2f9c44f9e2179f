/*
 * Inline-text cell drawn in bold by using cell format 11 from the custom stylesheet.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace RalvoBex.ReportMax
{
    public class HeaderCell : TextCell
    {
        public HeaderCell(string header, string text, int index)
            : base(header, text, index)
        {
            StyleIndex = 11;
        }
    }
}
