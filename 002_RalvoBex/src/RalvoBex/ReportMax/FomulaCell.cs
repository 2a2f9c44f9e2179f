using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Note that because we don't provide a pre-calculated value, some applications
    /// may require a recalculation pass (e.g. Open Office Calc).
    /// </summary>
    public class FomulaCell : Cell
    {
        public FomulaCell(string header, string text, int index)
        {
            CellFormula cellFormula = new CellFormula();
            cellFormula.CalculateCell = true;
            cellFormula.Text = text;

            CellFormula = cellFormula;

            DataType = CellValues.Number;
            CellReference = header + index;
            StyleIndex = 2;
        }
    }
}
