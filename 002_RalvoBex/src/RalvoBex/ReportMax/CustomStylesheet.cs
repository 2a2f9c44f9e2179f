/*
 * Builds one fixed SpreadsheetML stylesheet whose indexes the cell classes rely on. A cell's
 * StyleIndex selects an entry in the cell formats, and each entry points by ID into the fonts,
 * fills, borders and cell style formats built before it. The constructor takes no arguments, so
 * every instance describes the same styles.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Linq;
using System.Drawing;
using Color = System.Drawing.Color;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// An extension of Stylesheet.  Rather than require that a new stylesheet be generated for each excel
    /// file, this one can be reused.
    /// </summary>
    public class CustomStylesheet : Stylesheet
    {
        public CustomStylesheet()
        {
            Fonts fonts0 = new Fonts();

            Font font0 = new Font();
            FontName fontName1 = new FontName();
            fontName1.Val = StringValue.FromString("Arial");
            FontSize fontSize1 = new FontSize();
            fontSize1.Val = DoubleValue.FromDouble(11);

            font0.FontName = fontName1;
            font0.FontSize = fontSize1;

            fonts0.Append(font0);
            // Second font, index 1; cell format 11 points to it for bold headers.
            fonts0.Append(new Font() { Bold = new Bold(), FontSize = new FontSize() { Val = 11 }, FontName = new FontName() { Val = "Arial" } });
            // Count must equal the number of children, here 2; deriving it after appending keeps
            // it right if fonts are added.
            fonts0.Count = UInt32Value.FromUInt32((uint)fonts0.ChildElements.Count);

            Fills fills0 = new Fills();

            Fill fill0 = new Fill();
            // A pattern of None paints no background, so fill 0 leaves cells unfilled.
            PatternFill patternFill0 = new PatternFill() { PatternType = PatternValues.None };

            fill0.PatternFill = patternFill0;
            
            fills0.Append(fill0);
            fills0.Count = UInt32Value.FromUInt32((uint)fills0.ChildElements.Count);

            Borders borders0 = new Borders();

            // Every side is present but has no style, so border 0 draws no lines.
            Border border0 = new Border();
            border0.LeftBorder = new LeftBorder();
            border0.RightBorder = new RightBorder();
            border0.TopBorder = new TopBorder();
            border0.BottomBorder = new BottomBorder();
            border0.DiagonalBorder = new DiagonalBorder();

            borders0.Append(border0);
            borders0.Count = UInt32Value.FromUInt32((uint)borders0.ChildElements.Count);

            // CellStyleFormats

            CellStyleFormats cellStyleFormats0 = new CellStyleFormats();
            CellFormat cellFormat0 = new CellFormat() { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 };

            cellStyleFormats0.Append(cellFormat0);
            cellStyleFormats0.Count = UInt32Value.FromUInt32((uint)cellStyleFormats0.ChildElements.Count);

            // Children go in the order the SpreadsheetML schema requires: fonts, fills, borders,
            // cell style formats, then cell formats and cell styles.
            this.Append(fonts0);
            this.Append(fills0);
            this.Append(borders0);
            this.Append(cellStyleFormats0);

            // CellFormats: the cells name 1 (DateCell: short date), 2 (FormatedNumberCell and
            // FomulaCell: #,##0.00) and 11 (HeaderCell: bold); the others are plain.
            CellFormats cellFormats0 = new CellFormats();
            for (int i = 0; i < 12; i++)
            {
                // FormatId 0 links each format to the only cell style format, and the zero IDs
                // select font 0, fill 0 and border 0.
                CellFormat cellFormat = new CellFormat() { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 };
                if (i == 1 || i == 2)
                {
                    cellFormat.NumberFormatId = (i == 1) ? 14U : 4U;
                    cellFormat.ApplyNumberFormat = true;
                }
                else if (i == 11)
                {
                    cellFormat.FontId = 1;
                    cellFormat.ApplyFont = true;
                }
                cellFormats0.Append(cellFormat);
            }
            cellFormats0.Count = UInt32Value.FromUInt32((uint)cellFormats0.ChildElements.Count);
            this.Append(cellFormats0);

            CellStyles cellStyles0 = new CellStyles();
            // BuiltinId 0 marks the built-in Normal style, and FormatId 0 ties it to the single
            // cell style format.
            CellStyle cellStyle0 = new CellStyle() { Name = StringValue.FromString("Normal"), FormatId = 0, BuiltinId = 0 };

            cellStyles0.Append(cellStyle0);
            cellStyles0.Count = UInt32Value.FromUInt32((uint)cellStyles0.ChildElements.Count);

            this.Append(cellStyles0);
        }

        // translate a fill color into an appropriate Open XML Foreground color
        private static ForegroundColor TranslateForeground(Color fillColor)
        {
            // Rebuilding the colour with FromArgb gives an unnamed Color, so ToHtml returns
            // "#RRGGBB" rather than a name; stripping "#" leaves six hex digits, e.g. red 255,
            // green 128, blue 0 gives FF8000.
            ForegroundColor fgColor = new ForegroundColor();
            fgColor.Rgb = new HexBinaryValue()
            {
                Value =
                    System.Drawing.ColorTranslator.ToHtml(
                        System.Drawing.Color.FromArgb(fillColor.A, fillColor.R, fillColor.G, fillColor.B)).Replace("#", "")
            };
            return fgColor;
        }
}
}
