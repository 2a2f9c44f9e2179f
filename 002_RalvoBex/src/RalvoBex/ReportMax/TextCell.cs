/*
 * Text cell that holds its string inline, not in a shared string table; header plus index forms
 * its reference.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace RalvoBex.ReportMax
{
    public class TextCell : Cell
    {
        public TextCell(string header, string text, int index)
        {
            DataType = CellValues.InlineString;
            CellReference = header + index;
            InlineString = new InlineString() { Text = new Text(text) };
        }
    }
}
