using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Globalization;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// WARNING:  This cell is wonky, and provides unexpected output.  It does not seem to contain
    /// any precision or to do any sort of rounding.  The cell type is "Number", but with formatting
    /// it appears to behave like a date + time value
    /// </summary>
    public class DateCell : Cell
    {
       public DateCell(string header, DateTime dateTime, int index)
       {
           this.CellReference = header + index;

           // "1" is the index into the Cell Formats array in the Stylesheet
           // represents a Short Date style
           StyleIndex = 1;

           CellValue cellValue = new CellValue();

           cellValue.Text = dateTime.ToOADate().ToString(CultureInfo.InvariantCulture);

           CellValue = cellValue;
       }
    }
}
