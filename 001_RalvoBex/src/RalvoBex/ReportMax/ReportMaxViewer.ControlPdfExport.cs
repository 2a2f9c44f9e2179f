/*
 * Renders individual report controls onto an iTextSharp PDF page, and declares the viewer's report
 * event delegates and some Win32 interop types. Each Export*ToPDF method receives a control, its
 * pixel rectangle on the page, and the shared Document, PdfWriter and PdfContentByte. It converts
 * that rectangle to PDF points, flipping Y because PDF measures from the bottom edge, and most
 * methods bracket their drawing with SaveState/RestoreState around a clip. The painting itself is
 * done by the Common.ExportDraw* helpers. Charts and barcodes are first painted into a temporary
 * bitmap with GDI+ and then placed as an image. Subreports walk their own sections and pass each
 * field back through ExportToPDF, and every method shown returns 0.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace RalvoBex.ReportMax
{
    public partial class ReportMaxViewer : System.Windows.Forms.UserControl
    {
        //////////////////////////////////////////////////////////////////////////
        //
        // To PDF
        //

        private int ExportImageToPDF(  System.Drawing.Graphics g, 
                                       ReportMaxImage Image, 
                                       ReportMaxPage page, 
                                       System.Drawing.Rectangle rcBounds, 
                                       Document pdf, 
                                       PdfWriter writer, 
                                       PdfContentByte cb)
        {
            // Saves the graphics state so that RestoreState undoes the clip set below, along with
            // any colour or line settings the helpers change, and the next control starts
            // unclipped.
            cb.SaveState();

            // The frame and background are drawn first so that the image is painted over them.
            Common.ExportDrawShape(pdf, writer, cb, rmShapeType.rmShapeTypeRectangle, rcBounds, Image.BorderWidth, Image.BorderColor, Image.BackColor, Image.Transparent, 0, Image.BorderStyle);
            // PDF space has its origin at the lower-left corner, so the rectangle's pixel bottom
            // is converted to points and subtracted from the page height to get the y that
            // cb.Rectangle expects. For example, a page height of 842 pt and a bottom of 300 pt
            // give y = 542.
            float left = Common.PixelToPoint(g, rcBounds.Left);
            float page_height = pdf.PageSize.Height;
            float bottom = Common.PixelToPoint(g, rcBounds.Bottom);
            bottom = page_height - bottom;
            cb.Rectangle(
                    left,
                    bottom, 
                    Common.PixelToPoint(g, rcBounds.Width), 
                    Common.PixelToPoint(g, rcBounds.Height)
                    );
            // Clip only marks the current path, and PDF needs a path-ending operator after it.
            // NewPath ends the path without stroking or filling, so the clip takes effect without
            // drawing an outline.
            cb.Clip();
            cb.NewPath();

            System.Drawing.Rectangle rc;
            if (Image.SizeMode == rmImageSizeMode.rmImageSizeModeNormal)
                rc = new System.Drawing.Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);
            else
                rc = rcBounds;
            // The image control's transparency and translucency settings are passed through
            // unchanged, and ExportDrawImage places the picture within rc.
            Common.ExportDrawImage(pdf, writer, cb, Image.Image, rc, Image.Transparent, Image.TransparentColor, Image.Translucent, Image.TranslucencyLevel);


            cb.RestoreState();
            // Always 0, so callers get no error signal from this method.
            return 0;
        }

        private int ExportChartToPDF(   System.Drawing.Graphics g, 
                                        ReportMaxChart Chart,
                                        ReportMaxPage page, 
                                        System.Drawing.Rectangle rcBounds,
                                        Document pdf,
                                        PdfWriter writer,
                                        PdfContentByte cb)
        {
            cb.SaveState();

            // Uses the same lower-left conversion as the image export and clips to the chart's
            // bounds.
            float left = Common.PixelToPoint(g, rcBounds.Left);
            float page_height = pdf.PageSize.Height;
            float bottom = Common.PixelToPoint(g, rcBounds.Bottom);
            bottom = page_height - bottom;
            cb.Rectangle(
                    left,
                    bottom, 
                    Common.PixelToPoint(g, rcBounds.Width), 
                    Common.PixelToPoint(g, rcBounds.Height)
                    );
            cb.Clip();
            cb.NewPath();

            // The chart is rasterised at the size of rcBounds into a bitmap that takes its
            // resolution from g. DrawToBitmap paints the chart into the bitmap's top-left area,
            // and the bitmap is then embedded as an image.
            System.Windows.Forms.DataVisualization.Charting.Chart chart = Chart.GetChart();
            Bitmap image = new System.Drawing.Bitmap(rcBounds.Width, rcBounds.Height, g);
            System.Drawing.Rectangle rcPrintBounds = new System.Drawing.Rectangle(0, 0, rcBounds.Width, rcBounds.Height);
            chart.DrawToBitmap(image, rcPrintBounds);
            // Passing false and 0 turns off transparency and translucency, so the rendered bitmap
            // is placed as an opaque image.
            Common.ExportDrawImage(pdf, writer, cb, image, rcBounds, false, System.Drawing.Color.Black, false, 0);
            cb.RestoreState();
            // The bitmap is disposed only after ExportDrawImage has returned and the state has
            // been restored.
            image.Dispose(); image = null;
            return 0;
        }

        private int ExportLabelToPDF(   System.Drawing.Graphics g, 
                                        ReportMaxLabel Label,
                                        ReportMaxPage page, 
                                        System.Drawing.Rectangle rcBounds,
                                        Document pdf,
                                        PdfWriter writer,
                                        PdfContentByte cb)
        {
            cb.SaveState();

            // The frame and background are drawn over the full bounds before any clipping.
            Common.ExportDrawShape(pdf, writer, cb, rmShapeType.rmShapeTypeRectangle, rcBounds, Label.BorderWidth, Label.BorderColor, Label.BackColor, Label.Transparent, 0, Label.BorderStyle);
            // The clip is inset on each side by the larger of the border width and that side's
            // margin, so text never paints over the border. For example, border 2 with left margin
            // 5 gives an inset of 5, and border 3 with margin 1 gives an inset of 3.
            float left = Common.PixelToPoint(g, rcBounds.Left + Math.Max(Label.m_nBorderWidth, Label.m_nLeftMargin));
            float page_height = pdf.PageSize.Height;
            float bottom = Common.PixelToPoint(g, rcBounds.Bottom - Math.Max(Label.m_nBorderWidth, Label.m_nBottomMargin));
            bottom = page_height - bottom;
            cb.Rectangle(
                      left,
                      bottom, 
                      Common.PixelToPoint(g, rcBounds.Width - Math.Max(Label.m_nBorderWidth, Label.m_nLeftMargin) - Math.Max(Label.m_nBorderWidth, Label.m_nRightMargin)), 
                      Common.PixelToPoint(g, rcBounds.Height - Math.Max(Label.m_nBorderWidth, Label.m_nTopMargin) - Math.Max(Label.m_nBorderWidth, Label.m_nBottomMargin))
                      );
            cb.Clip();
            cb.NewPath();

            // Text layout uses the margins alone, without comparing them to the border. When the
            // border is wider than a margin, this rectangle is larger than the clip, and the clip
            // trims the overflow.
            System.Drawing.Rectangle rc = new System.Drawing.Rectangle(rcBounds.Left + Label.LeftMargin, rcBounds.Top + Label.TopMargin, rcBounds.Width - Label.LeftMargin - Label.RightMargin, rcBounds.Height - Label.TopMargin - Label.BottomMargin);

            // A clone of the font is measured and disposed straight away; Label.Font itself is
            // what gets drawn.
            System.Drawing.Font font = (System.Drawing.Font)Label.Font.Clone();
            System.Drawing.Rectangle r = new System.Drawing.Rectangle(rc.Left, rc.Top, rc.Width, rc.Height);
            SizeF layoutSize = new SizeF(r.Width, r.Height);
            // With a layout size, MeasureString wraps the text at rc's width and reports the
            // wrapped height. Both caption_height and the stored m_nTextWidth are truncated to
            // whole pixels.
            SizeF stringSize = g.MeasureString(Label.Text, font, layoutSize);
            font.Dispose();
            int caption_height = (int)stringSize.Height;
            // Storing the measured width on the label is a side effect of exporting.
            Label.m_nTextWidth = (int)stringSize.Width;

            if (Label.Wrap)
            {
                // Builds a rectangle exactly one caption high at the requested vertical position.
                // For centre, an rc height of 100 and a caption of 30 place it 35 pixels below
                // rc.Top. Any other alignment value leaves r equal to rc.
                switch (Label.VerticalAlignment)
                {
                    case rmCaptionVerticalAlignment.rmVAlignTop:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Top, rc.Width, caption_height);
                        break;
                    case rmCaptionVerticalAlignment.rmVAlignBottom:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Bottom - caption_height, rc.Width, caption_height);
                        break;
                    case rmCaptionVerticalAlignment.rmVAlignCenter:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Top + (rc.Height - caption_height) / 2, rc.Width, caption_height);
                        break;
                }
                // Because r is already placed vertically, the text is always centred inside it.
                Common.ExportDrawText(pdf, writer, cb, Label.Text, Label.Font, r, Label.ForeColor, false, Label.Alignment, rmCaptionVerticalAlignment.rmVAlignCenter);
            }
            else
            {
                switch (Label.VerticalAlignment)
                {
                    case rmCaptionVerticalAlignment.rmVAlignTop:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Top, rc.Width, caption_height);
                        break;
                    case rmCaptionVerticalAlignment.rmVAlignBottom:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Bottom - caption_height, rc.Width, caption_height);
                        break;
                    case rmCaptionVerticalAlignment.rmVAlignCenter:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Top + (rc.Height - caption_height) / 2, rc.Width, caption_height);
                        break;
                }
                Common.ExportDrawText(pdf, writer, cb, Label.Text, Label.Font, r, Label.ForeColor, false, Label.Alignment, rmCaptionVerticalAlignment.rmVAlignCenter);
            }
            cb.RestoreState();
            return 0;
        }

        private int ExportLineToPDF(    System.Drawing.Graphics g, 
                                        ReportMaxLine Line,
                                        ReportMaxPage page, 
                                        System.Drawing.Rectangle rcBounds,
                                        Document pdf,
                                        PdfWriter writer,
                                        PdfContentByte cb)
        {
            // Keeps whatever pen state ExportDrawLine sets from carrying over into later controls.
            cb.SaveState();

            // Draws one segment from the top-left to the bottom-right corner of rcBounds. A
            // zero-height rectangle gives a horizontal line, and a zero-width one gives a vertical
            // line.
            Common.ExportDrawLine(pdf,  writer, cb, rcBounds.Left, rcBounds.Top, rcBounds.Right, rcBounds.Bottom, Line.LineWidth, Line.LineColor, Line.LineStyle, Line.LineEndCapStyle);

            cb.RestoreState();
            return 0;        
        }

        private int ExportShapeToPDF(    System.Drawing.Graphics g, 
                                         ReportMaxShape Shape,
                                         ReportMaxPage page, 
                                         System.Drawing.Rectangle rcBounds,
                                         Document pdf,
                                         PdfWriter writer,
                                         PdfContentByte cb)
        {
            // Hidden shapes produce nothing in the PDF.
            if (!Shape.Visible)
                return 0;

            // The helper takes a single corner value, so the curve height and width are averaged;
            // 10 and 20 give 15.
            float w = (Shape.RoundRectCurveHeight + Shape.RoundRectCurveWidth) / 2;

            // There is no clip or saved state around this call; ShapeType selects the outline
            // drawn within rcBounds.
            Common.ExportDrawShape(pdf,  writer, cb, Shape.ShapeType, rcBounds, Shape.BorderWidth, Shape.BorderColor, Shape.BackColor, Shape.Transparent, w, Shape.BorderStyle);

            return 0;        
        }

        private int ExportTableToPDF(   System.Drawing.Graphics g, 
                                        ReportMaxTable Table,
                                        ReportMaxPage page, 
                                        System.Drawing.Rectangle rcBounds,
                                        Document pdf,
                                        PdfWriter writer,
                                        PdfContentByte cb)
        {
            if (!Table.Visible)
                return 0;

            // The background is filled only for opaque tables, with no border, so the edge lines
            // below are drawn separately.
            if (!Table.Transparent)
                Common.ExportDrawShape(pdf, writer, cb, rmShapeType.rmShapeTypeRectangle, rcBounds, 0, System.Drawing.Color.White, Table.BackColor, Table.Transparent, 0, rmBorderStyle.rmBorderStyleNone);

            // Each outer edge is optional, and each is drawn as a solid, square-capped line in the
            // table's border width and colour.
            if(Table.ShowLeftLine)
                Common.ExportDrawLine(pdf, writer, cb, rcBounds.Left, rcBounds.Top, rcBounds.Left, rcBounds.Bottom, Table.BorderWidth, Table.BorderColor, rmLineStyle.rmLineStyleSolid, rmLineEndCapStyle.rmLineEndCapStyleSquare);
            if(Table.ShowTopLine)
                Common.ExportDrawLine(pdf, writer, cb, rcBounds.Left, rcBounds.Top, rcBounds.Right, rcBounds.Top, Table.BorderWidth, Table.BorderColor, rmLineStyle.rmLineStyleSolid, rmLineEndCapStyle.rmLineEndCapStyleSquare);
            if(Table.ShowRightLine)
                Common.ExportDrawLine(pdf, writer, cb, rcBounds.Right, rcBounds.Top, rcBounds.Right, rcBounds.Bottom, Table.BorderWidth, Table.BorderColor, rmLineStyle.rmLineStyleSolid, rmLineEndCapStyle.rmLineEndCapStyleSquare);
            if(Table.ShowBottomLine)
                Common.ExportDrawLine(pdf, writer, cb, rcBounds.Left, rcBounds.Bottom, rcBounds.Right, rcBounds.Bottom, Table.BorderWidth, Table.BorderColor, rmLineStyle.rmLineStyleSolid, rmLineEndCapStyle.rmLineEndCapStyleSquare);

            // Separators are drawn only when there are at least two columns, with at most ColCount
            // - 1 lines between them.
            if(Table.ColCount > 1 && Table.ShowColSeparator)
            {
                // ColWidth is a list of pixel widths separated by ';' or ','. Here k is the read
                // position in that string, and width is the running x offset of the next separator
                // from rcBounds.Left.
                string strWidth = "";
                int k = 0;
                int width = 0;
                int len;
                for (short j = 0; j < Table.ColCount - 1; j++)
                {
                    // Once the list is used up, the remaining space is shared evenly among the
                    // columns still to place. For width 400, ColCount 4 and ColWidth "50;80",
                    // separators fall at 50, 130 and then 130 + (400 - 130) / 2 = 265. An empty
                    // list splits the whole width evenly.
                    if (k >= (short)Table.ColWidth.Length)
                    {
                        len = (rcBounds.Width - width) / (Table.ColCount - j);
                        width += len;
                    }
                    else
                    {
                        int m = 0;
                        strWidth = "";
                        // Reads characters up to the next separator and also consumes the
                        // separator, so the next pass starts on the following token.
                        while (k < Table.ColWidth.Length)
                        {
                            if (Table.ColWidth[k] == ';' || Table.ColWidth[k] == ',')
                            {
                                k++;
                                break;
                            }
                            strWidth += Table.ColWidth[k];
                            k++;
                            m++;
                        }
                        // Convert.ToInt16 throws on a token that is not an integer or is above
                        // 32767, and nothing here catches it. An empty or zero token becomes 100
                        // pixels.
                        len = strWidth.Length == 0 ? 0 : Convert.ToInt16(strWidth);
                        if (len == 0)
                            len = 100;
                        width += len;
                    }
                    // The loop stops at the first separator that would fall past the right edge,
                    // and no further separators are drawn.
                    if (rcBounds.Left + width > rcBounds.Right)
                        break;
                    Common.ExportDrawLine(pdf, writer, cb, rcBounds.Left + width, rcBounds.Top, rcBounds.Left + width, rcBounds.Bottom, Table.BorderWidth, Table.BorderColor, rmLineStyle.rmLineStyleSolid, rmLineEndCapStyle.rmLineEndCapStyleSquare);
                }
            }

            // Rows follow the same scheme, with RowWidth read as a list of heights. For example,
            // height 300, RowCount 3 and an empty RowWidth place lines at 300 / 3 = 100 and 100 +
            // 200 / 2 = 200.
            if(Table.RowCount > 1 && Table.ShowRowSeparator)
            {
                string strWidth = "";
                int k = 0;
                int height = 0;
                int len;
                for (short j = 0; j < Table.RowCount - 1; j++)
                {
                    if (k >= (short)Table.RowWidth.Length)
                    {
                        len = (rcBounds.Height - height) / (Table.RowCount - j);
                        height += len;
                    }
                    else
                    {
                        int m = 0;
                        strWidth = "";
                        while (k < Table.RowWidth.Length)
                        {
                            if (Table.RowWidth[k] == ';' || Table.RowWidth[k] == ',')
                            {
                                k++;
                                break;
                            }
                            strWidth += Table.RowWidth[k];
                            k++;
                            m++;
                        }
                        len = strWidth.Length == 0 ? 0 : Convert.ToInt16(strWidth);
                        if (len == 0)
                            len = 100;
                        height += len;
                    }
                    // A row line that would fall below the bottom edge ends the loop.
                    if (rcBounds.Top + height > rcBounds.Bottom)
                        break;
                    Common.ExportDrawLine(pdf, writer, cb, rcBounds.Left, rcBounds.Top + height, rcBounds.Right, rcBounds.Top + height, Table.BorderWidth, Table.BorderColor, rmLineStyle.rmLineStyleSolid, rmLineEndCapStyle.rmLineEndCapStyleSquare);
                }
            }
            return 0;
        }

        private int ExportSubReportToPDF(   System.Drawing.Graphics g, 
                                            ReportMaxSubReport Report,
                                            ReportMaxPage page, 
                                            System.Drawing.Rectangle rcBounds,
                                            Document pdf,
                                            PdfWriter writer,
                                            PdfContentByte cb)
        {
            cb.SaveState();

            System.Drawing.Rectangle rc;
            // A subreport split across pages shows only a vertical slice starting m_nPartialBegin
            // below rcBounds.Top. The finished slice runs to the bottom of rcBounds, while others
            // end at m_nPartialEnd. With Top 200, Height 500, begin 120 and end 380, the slice
            // starts at y 320 with height 260, or height 380 once finished.
            if (Report.m_bPartial)
            {
                if (Report.m_bPartialFinished)
                    rc = new System.Drawing.Rectangle(rcBounds.Left, rcBounds.Top + Report.m_nPartialBegin, rcBounds.Width, rcBounds.Height - Report.m_nPartialBegin);
                else
                    rc = new System.Drawing.Rectangle(rcBounds.Left, rcBounds.Top + Report.m_nPartialBegin, rcBounds.Width, Report.m_nPartialEnd - Report.m_nPartialBegin);
            }
            else
                rc = new System.Drawing.Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width, rcBounds.Height);

            // The slice is converted inline with the same lower-left flip used elsewhere, and it
            // becomes the clip.
            cb.Rectangle(Common.PixelToPoint(g, rc.Left), pdf.PageSize.Height - Common.PixelToPoint(g, rc.Bottom), Common.PixelToPoint(g, rc.Width), Common.PixelToPoint(g, rc.Height));
            cb.Clip();
            cb.NewPath();
 
            ReportMaxSection Section;
            ReportMaxControl Field;
            // Fields are laid out from rcBounds.Top even for a partial slice; the clip alone hides
            // whatever lies outside the slice.
            int top = rcBounds.Top;
            // Section tops are summed in a double and rounded to the nearest pixel at each step,
            // so fractional section heights do not drift. Starting from 200, heights 20.4 and 20.4
            // give tops 220 and 241, where truncating each height would give 240.
            double tmp_top = rcBounds.Top;
            //
            // First print sections
            for (int i = 0; i < Report.m_PrintPage.m_aSections.Count; i++)
            {
                Section = Report.m_PrintPage.m_aSections[i];
                tmp_top += Section.m_nHeight;                                
                for (int j = 0; j < Section.m_aFields.Count; j++)
                {
                    Field = Section.m_aFields[j];
                    System.Drawing.Point[] Points = new System.Drawing.Point[3];
                    Points[0].X = Field.m_nLeft;
                    Points[0].Y = Field.m_nTop;
                    Points[1].X = Field.m_nWidth;
                    Points[1].Y = Field.m_nHeight;
                    Points[2].X = Field.m_nLeft + Field.m_nWidth;
                    Points[2].Y = Field.m_nTop + Field.m_nHeight;

                    // Field coordinates are relative to their section, so they are offset by
                    // rcBounds.Left and the current section top. The rectangle's size equals the
                    // field's width and height.
                    System.Drawing.Rectangle rcField = new System.Drawing.Rectangle(Points[0].X + rcBounds.Left, top + Points[0].Y, Points[2].X - Points[0].X, Points[2].Y - Points[0].Y);
                    // Dispatches back through ExportToPDF, passing the subreport's print page as
                    // the page, so nested fields go through the same export path.
                    ExportToPDF(g, Field, Report.m_PrintPage, rcField, pdf, writer, cb);
                }
                // Moves to the next section's top only after all fields of this section have been
                // drawn.
                top = (int)(tmp_top + 0.5);
            }
            cb.RestoreState();
            return 0;
        }

        private int ExportTextboxToPDF( System.Drawing.Graphics g, 
                                        ReportMaxTextbox Text,
                                        ReportMaxPage page, 
                                        System.Drawing.Rectangle rcBounds,
                                        Document pdf,
                                        PdfWriter writer,
                                        PdfContentByte cb)
        {
            cb.SaveState();

            Common.ExportDrawShape(pdf, writer, cb, rmShapeType.rmShapeTypeRectangle, rcBounds, Text.BorderWidth, Text.BorderColor, Text.BackColor, Text.Transparent, 0, Text.BorderStyle);
            // As for labels, the clip is inset by the larger of the border width and the margin on
            // each side, but here it reads the margin properties.
            float left = Common.PixelToPoint(g, rcBounds.Left + Math.Max(Text.m_nBorderWidth, Text.LeftMargin));
            float page_height = pdf.PageSize.Height;
            float bottom = Common.PixelToPoint(g, rcBounds.Bottom - Math.Max(Text.m_nBorderWidth, Text.BottomMargin));
            bottom = page_height - bottom;
            cb.Rectangle(
                      left,
                      bottom, 
                      Common.PixelToPoint(g, rcBounds.Width - Math.Max(Text.m_nBorderWidth, Text.LeftMargin) - Math.Max(Text.m_nBorderWidth, Text.RightMargin)), 
                      Common.PixelToPoint(g, rcBounds.Height - Math.Max(Text.m_nBorderWidth, Text.TopMargin) - Math.Max(Text.m_nBorderWidth, Text.BottomMargin))
                      );
            cb.Clip();
            cb.NewPath();

            System.Drawing.Rectangle rc = new System.Drawing.Rectangle(rcBounds.Left + Text.LeftMargin, rcBounds.Top + Text.TopMargin, rcBounds.Width - Text.LeftMargin - Text.RightMargin, rcBounds.Height - Text.TopMargin - Text.BottomMargin);

            System.Drawing.Font font = (System.Drawing.Font)Text.Font.Clone();
            System.Drawing.Rectangle r = new System.Drawing.Rectangle(rc.Left, rc.Top, rc.Width, rc.Height);
            SizeF layoutSize = new SizeF(r.Width, r.Height);
            SizeF stringSize;
            // Wrapped or multiline text is measured within rc's width. Single-line text is
            // measured unconstrained, so its reported width can exceed the box, and the clip cuts
            // off the excess.
            if (Text.Wrap || Text.Multiline)
                stringSize = g.MeasureString(Text.Text, font, layoutSize);
            else
                stringSize = g.MeasureString(Text.Text, font);
            font.Dispose();
            int caption_height = (int)stringSize.Height;
            // The measured width is stored back on the textbox.
            Text.m_nTextWidth = (int)stringSize.Width;

            // Both branches place a caption-high rectangle at the top, bottom or centre of rc; any
            // other alignment leaves r as the full rc.
            if (Text.Wrap || Text.Multiline)
            {
                switch (Text.VerticalAlignment)
                {
                    case rmCaptionVerticalAlignment.rmVAlignTop:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Top, rc.Width, caption_height);
                        break;
                    case rmCaptionVerticalAlignment.rmVAlignBottom:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Bottom - caption_height, rc.Width, caption_height);
                        break;
                    case rmCaptionVerticalAlignment.rmVAlignCenter:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Top + (rc.Height - caption_height) / 2, rc.Width, caption_height);
                        break;
                }
                Common.ExportDrawText(pdf, writer, cb, Text.Text, Text.Font, r, Text.ForeColor, false, Text.Alignment, rmCaptionVerticalAlignment.rmVAlignCenter);
            }
            else
            {
                switch (Text.VerticalAlignment)
                {
                    case rmCaptionVerticalAlignment.rmVAlignTop:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Top, rc.Width, caption_height);
                        break;
                    case rmCaptionVerticalAlignment.rmVAlignBottom:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Bottom - caption_height, rc.Width, caption_height);
                        break;
                    case rmCaptionVerticalAlignment.rmVAlignCenter:
                        r = new System.Drawing.Rectangle(rc.Left, rc.Top + (rc.Height - caption_height) / 2, rc.Width, caption_height);
                        break;
                }
                Common.ExportDrawText(pdf, writer, cb, Text.Text, Text.Font, r, Text.ForeColor, false, Text.Alignment, rmCaptionVerticalAlignment.rmVAlignCenter);
            }
            cb.RestoreState();
            return 0;        
        }

        private int ExportBarcodeToPDF( System.Drawing.Graphics g, 
                                        ReportMaxBarcode Barcode,
                                        ReportMaxPage page, 
                                        System.Drawing.Rectangle rcBounds,
                                        Document pdf,
                                        PdfWriter writer,
                                        PdfContentByte cb)
        {
            // Hidden barcodes are skipped.
            if (!Barcode.Visible)
                return 0;

            // The barcode is drawn with GDI+ into a bitmap the size of rcBounds, so the
            // coordinates below are relative to the bitmap's origin, not the page.
            Bitmap bitmap = new Bitmap(rcBounds.Width, rcBounds.Height);
            Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
            //
            // Background
            System.Drawing.Rectangle rcBitmap = new System.Drawing.Rectangle(0, 0, rcBounds.Width, rcBounds.Height);
            // rcWork is the area inside the margins. A 200 x 80 bitmap with all margins 10 gives
            // (10, 10, 180, 60), and its size and top-left corner are handed to the generator.
            System.Drawing.Rectangle rcWork = new System.Drawing.Rectangle(Barcode.LeftMargin, Barcode.TopMargin, rcBounds.Width - Barcode.RightMargin - Barcode.LeftMargin, rcBounds.Height - Barcode.BottomMargin - Barcode.TopMargin);
            Brush cbrush;
            // Transparent barcodes leave the bitmap unfilled instead of painting the back colour.
            if (!Barcode.Transparent)
            {
                cbrush = new SolidBrush(Barcode.BackColor);
                graphics.FillRectangle(cbrush, rcBitmap);
                cbrush.Dispose(); cbrush = null;
            }
            //
            // Border
            Pen pen = Pens.Transparent;
            // Pens.Transparent stands for no border and also remains for unlisted styles. It is a
            // shared stock pen, which is why only pens created in this switch are disposed after
            // drawing.
            switch (Barcode.BorderStyle)
            {
                case rmBorderStyle.rmBorderStyleNone:
                    break;
                case rmBorderStyle.rmBorderStyleSolid:
                    pen = new Pen(Barcode.BorderColor, Barcode.BorderWidth);
                    break;
                case rmBorderStyle.rmBorderStyleDot:
                    pen = new Pen(Barcode.BorderColor, Barcode.m_nBorderWidth);
                    pen.DashStyle = DashStyle.Dot;
                    break;
                case rmBorderStyle.rmBorderStyleDash:
                    pen = new Pen(Barcode.BorderColor, Barcode.BorderWidth);
                    pen.DashStyle = DashStyle.Dash;
                    break;
            }
            // The border is drawn on the full bitmap rectangle, so it sits at the bitmap's edges,
            // outside rcWork.
            graphics.DrawRectangle(pen, rcBitmap);
            if (pen != Pens.Transparent) { pen.Dispose(); pen = null; }
            //
            // Draw barcode
            System.Drawing.Font font = new System.Drawing.Font(Barcode.Font.FontFamily, Barcode.Font.Size, Barcode.Font.Style);
            // The generator gets its own Font, built from family, size and style and disposed
            // after drawing. Any exception from the generator is swallowed, so bad barcode text
            // still yields an image with only the background and border.
            try
            {
                BarcodeGenerator bg = new BarcodeGenerator();
                bg.m_font = font;
                bg.m_bHumanReadable = Barcode.ShowText;
                // Alignment is converted to the generator's enum by its numeric value.
                bg.m_nAlignment = (BarcodeGenerator.barAlignment)Barcode.Alignment;
                bg.m_nHeight = rcWork.Height;
                bg.m_nWidth = rcWork.Width;
                bg.m_bTransparent = Barcode.Transparent;
                bg.m_crBackColor = Barcode.BackColor;
                bg.m_crForeColor = Barcode.ForeColor;
                bg.m_nPDF417ColCount = Barcode.PDF417ColCount;
                bg.m_nPDF417RowCount = Barcode.PDF417RowCount;
                bg.m_nPDF417ErrorLevel = Barcode.PDF417ErrorLevel;
                bg.m_nBarWidth = Barcode.BarWidth;
                // Barcode types without a case here draw nothing.
                switch (Barcode.BarcodeType)
                {
                    case rmBarcodeType.rmBarcodeTypeUPCA:
                        bg.DrawUPCA(graphics, Barcode.Text, rcWork.Left, rcWork.Top);
                        break;
                    case rmBarcodeType.rmBarcodeTypeUPCE:
                        bg.DrawUPCE(graphics, Barcode.Text, rcWork.Left, rcWork.Top);
                        break;
                    case rmBarcodeType.rmBarcodeTypeCode39:
                        bg.DrawCode39(graphics, Barcode.Text, rcWork.Left, rcWork.Top);
                        break;
                    case rmBarcodeType.rmBarcodeTypeCode93:
                        bg.DrawCode93(graphics, Barcode.Text, rcWork.Left, rcWork.Top);
                        break;
                    case rmBarcodeType.rmBarcodeTypeCode128:
                        bg.DrawCode128(graphics, Barcode.Text, rcWork.Left, rcWork.Top);
                        break;
                    case rmBarcodeType.rmBarcodeTypeInterleaved2of5:
                        bg.DrawInterleaved2of5(graphics, Barcode.Text, rcWork.Left, rcWork.Top);
                        break;
                    case rmBarcodeType.rmBarcodeTypePDF417:
                        bg.DrawPDF417(graphics, Barcode.Text, rcWork.Left, rcWork.Top);
                        break;
                    case rmBarcodeType.rmBarcodeTypeEAN13:
                        bg.DrawEAN13(graphics, Barcode.Text, rcWork.Left, rcWork.Top);
                        break;
                    case rmBarcodeType.rmBarcodeTypeCodabar:
                        bg.DrawCodabar(graphics, Barcode.Text, rcWork.Left, rcWork.Top);
                        break;
                }
            }
            catch(Exception)
            {
            }
            font.Dispose(); font = null;

            // BackColor goes in the position where the image export passes its transparent colour,
            // together with the Transparent flag, and translucency is off.
            Common.ExportDrawImage(pdf, writer, cb, bitmap, rcBounds, Barcode.Transparent, Barcode.BackColor, false, 0f);
            
            // The bitmap and its Graphics are released after the image has been handed to the PDF.
            bitmap.Dispose();
            graphics.Dispose();
            return 0;
        }

        /// <summary>
        /// Handler signatures for report events. Parameters passed by ref let a handler write back,
        /// either by setting bCancel or by replacing the DataSet in the data-source handler.
        /// </summary>
        public delegate void ReportNewPageFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
        public delegate void ReportEndHandler(List<ReportMaxPage> aPrintPages);
        public delegate void ReportStartHandler(ReportMaxPage FilePage, ref bool bCancel);
        public delegate void ReportGroupHeaderFormatHandler(ReportMaxSection Section1, string strGroupName, ref bool bCancel);
        public delegate void ReportDetailFormatHandler(ReportMaxSection Detail, DataRow row, ref bool bCancel);
        public delegate void ReportPageFooterFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
        public delegate void ReportPageHeaderFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
        public delegate void ReportReportFooterFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
        public delegate void ReportReportHeaderFormatHandler(ReportMaxPage FilePage, ref bool bCancel);
        public delegate void ReportSetDataSourceHandler(ref DataSet dataset, ref bool bCancel);
        /// <summary>
        /// Subreport handlers receive the subreport's name as strReport and carry no cancel flag.
        /// </summary>
        public delegate void SubReportDetailFormatHandler(string strReport, ReportMaxSection Section, DataRow row);
        public delegate void SubReportEndHandler(string strReport, ReportMaxPage PrintPage);
        public delegate void SubReportGroupFooterFormatHandler(string strReport, ReportMaxSection Detail, DataRow row, string strGroupName);
        public delegate void SubReportGroupHeaderFormatHandler(string strReport, ReportMaxSection Detail, DataRow row, string strGroupName);
        public delegate void SubReportReportFooterFormatHandler(string strReport, ReportMaxPage FilePage);
        public delegate void SubReportReportHeaderFormatHandler(string strReport, ReportMaxPage FilePage);
        public delegate void SubReportSetDataSourceHandler(string strReport, DataRow row, ref DataSet DataSet);
        public delegate void SubReportStartHandler(string strReport, ReportMaxPage FilePage);
        public delegate void SubReportLoadHandler(string strReport);

        /// <summary>
        /// The numbers BarcodeBase compares with (centre 2, right 1); BarcodeGenerator passes them.
        /// </summary>
        public enum ddControlAlignType { ddCAlignLeft, ddCAlignRight, ddCAlignCenter }

        /// <summary>
        /// The GetDeviceCaps index for the device's vertical resolution in pixels, that is, its
        /// number of raster lines.
        /// </summary>
        private const int VERTRES = 10;

        /// <summary>
        /// A Win32 call that returns a capability value, such as VERTRES, for a device context
        /// handle.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Win32 non-client window message identifiers, using their standard numeric values.
        /// </summary>
        private enum WM_MESSAGE
        {
            WM_NCCALCSIZE = 0x0083, WM_NCPAINT = 0x0085, WM_NCHITTEST = 0x0084, WM_NCLBUTTONDOWN = 0x00A1
        }

        /// <summary>
        /// Sequential layout matches the field order of the Win32 NCCALCSIZE_PARAMS struct received
        /// with WM_NCCALCSIZE; lppos points to a WINDOWPOS.
        /// </summary>
        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct NCCALCSIZE_PARAMS
        {
            public RECT rgrc0;
            public RECT rgrc1;
            public RECT rgrc2;
            public IntPtr lppos;

        }

        /// <summary>
        /// A Win32 RECT stores edge coordinates rather than width and height, unlike
        /// System.Drawing.Rectangle.
        /// </summary>
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Mirrors the Win32 WINDOWPOS struct: cx and cy are the width and height, and flags holds
        /// SWP_ bits.
        /// </summary>
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }
    }
}
