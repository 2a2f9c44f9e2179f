/*
 * Numeric cell that stores its text unparsed; its reference joins column and row, e.g. "B" and 7
 * give B7.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace RalvoBex.ReportMax
{
    public class NumberCell : Cell
    {
        public NumberCell(string header, string text, int index)
        {
            DataType = CellValues.Number;
            CellReference = header + index;
            CellValue = new CellValue(text);
        }
    }
}
