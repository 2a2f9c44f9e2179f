/*
 * Static helpers shared by a report engine that draws to the screen, a printer and PDF.
 * ParseNumberFormat and ParseCurrencyFormat turn a format index plus a custom pattern into
 * decimal, leading-zero, parenthesis and grouping flags, and GetNumericFormat turns those flags
 * back into a .NET composite format string. The page-size tables, held in twips, feed
 * GetPageSizeDims for screen pixels, while PageSizeIndexToEnum gives the PDF page rectangle for
 * the same index. GDI+ helpers composite bitmaps with colour-key transparency or alpha and build
 * rounded-rectangle paths. The Export methods draw the same primitives through iTextSharp,
 * converting pixels to points and flipping y because PDF measures from the bottom-left corner.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using iTextSharp.text;
using iTextSharp.text.pdf;

using Color = System.Drawing.Color;

namespace RalvoBex.ReportMax
{
	/// <summary>
	/// Stateless apart from the static font list; every member is static, so no instance is ever
	/// needed.
	/// </summary>
	internal class Common
	{
		/// <summary>
		/// Process-wide cache of fonts, shared by every caller. Nothing locks it, and nothing
		/// removes or disposes its entries.
		/// </summary>
		internal static List<System.Drawing.Font> m_aFontResources = new List<System.Drawing.Font>();
		/// <summary>
		/// Scans the cache in insertion order and returns the first entry that Font.Equals the
		/// argument, or null when none matches. Equality covers the font's family, size, style and
		/// unit, so a font that differs only in size is not a hit.
		/// </summary>
		public static System.Drawing.Font ReportMaxGetFontResource(System.Drawing.Font font)
		{
			int i;
			for (i = 0; i < m_aFontResources.Count; i++)
			{
				System.Drawing.Font fm = m_aFontResources[i];
				if (fm.Equals(font))
				{
					return fm;
				}
			}

			return null;
		}
		/// <summary>
		/// Stores a new Font built from the argument rather than the argument itself, so the caller
		/// may dispose its own font afterwards. Nothing checks for duplicates; if the same font is
		/// added twice, lookup still returns the earlier copy.
		/// </summary>
		public static void ReportMaxAddFontResource(System.Drawing.Font font)
		{
			System.Drawing.Font fmNew = new System.Drawing.Font(font, font.Style);
			m_aFontResources.Add(fmNew);
		}
		/// <summary>
		/// Fills the four ref flags from a format index; 0 or less, or an index above 5, leaves
		/// them all untouched. Index 1 derives the flags from strCustomFormat, and 2–5 are fixed
		/// presets. Trace for "#,##0.00": the first character is '#', so leading zero is 0; there
		/// are no parentheses, so 0; the comma gives grouping 1. Scanning back from the end counts
		/// '0','0' and stops at '.', so decimals is 2.
		/// </summary>
		public static void ParseNumberFormat(int nFormatIndex, string strCustomFormat, ref int nNumberOfDecimals, ref int nLeadingZero, ref int nUseParanthesis, ref int nGroupThousands)
		{
			int i;

			if (nFormatIndex > 0)
			{
				switch (nFormatIndex)
				{
					case 1:
						// Only the very first character decides the leading-zero flag, so "0.00"
						// gives 1 and "#0.00" gives 0.
						if (strCustomFormat.Length > 0 && strCustomFormat[0] == '0')
						{
							nLeadingZero = 1;
						}
						else
						{
							nLeadingZero = 0;
						}
						// Both brackets must appear somewhere; their order and position are not
						// checked.
						if (strCustomFormat.IndexOf("(") > -1 && strCustomFormat.IndexOf(")") > -1)
						{
							nUseParanthesis = 1;
						}
						else
						{
							nUseParanthesis = 0;
						}
						if (strCustomFormat.IndexOf(",") > -1)
						{
							nGroupThousands = 1;
						}
						else
						{
							nGroupThousands = 0;
						}
						nNumberOfDecimals = 0;
						// Counts digits and '#' placeholders to the right of the last '.'; other
						// characters there, such as a trailing symbol, are skipped. "0.###" yields
						// 3.
						if (strCustomFormat.IndexOf(".") > -1)
						{
							for (i = strCustomFormat.Length - 1; i >= 0; i--)
							{
								if (strCustomFormat[i] == '.')
								{
									break;
								}
								if (char.IsDigit(strCustomFormat[i]) || strCustomFormat[i] == '#')
								{
									nNumberOfDecimals++;
								}
							}
						}
						break;
					case 2:
						nNumberOfDecimals = 0;
						nLeadingZero = 0;
						nUseParanthesis = 0;
						nGroupThousands = 0;
						break;
					case 3:
						nNumberOfDecimals = 0;
						nLeadingZero = 0;
						nUseParanthesis = 0;
						nGroupThousands = 1;
						break;
					case 4:
						nNumberOfDecimals = 1;
						nLeadingZero = 0;
						nUseParanthesis = 0;
						nGroupThousands = 0;
						break;
					case 5:
						nNumberOfDecimals = 1;
						nLeadingZero = 0;
						nUseParanthesis = 0;
						nGroupThousands = 1;
						break;
					default:
						break;
				}
			}
		}
		/// <summary>
		/// Works like ParseNumberFormat with currency presets, and also reports the currency symbol
		/// and whether it leads the number. Index 1 parses strCustomFormat; 2 and 3 are one-decimal
		/// presets. Every positive index other than 1 ends with the symbol forced to "$", and an
		/// index of 0 or less changes nothing.
		/// </summary>
		public static void ParseCurrencyFormat(int nFormatIndex, string strCustomFormat, ref int nNumberOfDecimals,
			ref int nLeadingZero, ref int nUseParanthesis, ref int nGroupThousands, ref string strSymbol, ref bool bSymbolBefore)
		{
			int i;

			if (nFormatIndex > 0)
			{
				switch (nFormatIndex)
				{
					case 1:
						// Unlike the number parser, this tests the last character, so "$0.00"
						// gives 1 and "0.00 EUR" gives 0.
						if (strCustomFormat.Length > 0 && strCustomFormat[strCustomFormat.Length - 1] == '0')
						{
							nLeadingZero = 1;
						}
						else
						{
							nLeadingZero = 0;
						}
						if (strCustomFormat.IndexOf("(") > -1 && strCustomFormat.IndexOf(")") > -1)
						{
							nUseParanthesis = 1;
						}
						else
						{
							nUseParanthesis = 0;
						}
						if (strCustomFormat.IndexOf(",") > -1)
						{
							nGroupThousands = 1;
						}
						else
						{
							nGroupThousands = 0;
						}
						nNumberOfDecimals = 0;
						if (strCustomFormat.IndexOf(".") > -1)
						{
							for (i = strCustomFormat.Length - 1; i >= 0; i--)
							{
								if (strCustomFormat[i] == '.')
								{
									break;
								}
								if (char.IsDigit(strCustomFormat[i]) || strCustomFormat[i] == '#')
								{
									nNumberOfDecimals++;
								}
							}
						}

						// Finds the first run of characters that are not digits, '#', '.', ',',
						// '(' or ')' and treats it as the symbol. bSymbolBefore starts true and
						// turns false once a number character is seen before the symbol.
						bool bFoundSymbol;
						string strFoundSymbol;

						bFoundSymbol = false;
						strFoundSymbol = "";
						bSymbolBefore = true;

						for (i = 0; i < strCustomFormat.Length; i++)
						{
							// Brackets are skipped outright, so a negative pattern like "($#,##0)"
							// still yields "$" with the symbol before the number.
							if (strCustomFormat[i] == '(' || strCustomFormat[i] == ')')
							{
								continue;
							}
							if (strCustomFormat[i] >= '0' && strCustomFormat[i] <= '9' ||
								strCustomFormat[i] == '#' ||
								strCustomFormat[i] == '.' ||
								strCustomFormat[i] == ',' )
							{
								// A number character after the symbol ends the scan. Trace
								// "$#,##0.00": '$' starts the symbol, then '#' breaks the loop,
								// giving symbol "$" before the number.
								if (bFoundSymbol)
								{
									break;
								}
								bSymbolBefore = false;
								continue;
							}

							// Everything after the first symbol character up to the next number
							// character joins the symbol. "#,##0.00 EUR" clears bSymbolBefore at
							// '#', starts the symbol at the space and returns " EUR", space
							// included.
							if (bFoundSymbol)
							{
								strFoundSymbol += strCustomFormat[i];
								continue;
							}

							strFoundSymbol += strCustomFormat[i];
							bFoundSymbol = true;
						}
						strSymbol = strFoundSymbol;
						strFoundSymbol = null;
						break;
					case 2:
						nNumberOfDecimals = 1;
						nLeadingZero = 0;
						nUseParanthesis = 0;
						nGroupThousands = 0;
						break;
					case 3:
						nNumberOfDecimals = 1;
						nLeadingZero = 0;
						nUseParanthesis = 0;
						nGroupThousands = 1;
						break;
					default:
						break;
				}

				if (nFormatIndex != 1)
				{
					strSymbol = "$";
				}
			}
		}
		/// <summary>
		/// With format 1 the custom pattern is spliced into "{0:...}" and applied to vIn directly.
		/// Formats 2–6 choose fixed patterns, and any other value falls back to day/month/year.
		/// strOutputData is cleared first, so it is "" only if String.Format throws before
		/// assignment.
		/// </summary>
		public static void FormatDateOutput(object vIn, short nFormat, string strCustomFormat, ref string strOutputData)
		{
			strOutputData = "";

			string strFormat;
			string strDateStr = String.Empty;

			switch (nFormat)
			{
				case 1:
					// A custom pattern such as "yyyy.MM" becomes "{0:yyyy.MM}". Month names and
					// the '/' separator in the fixed patterns follow the current culture.
					strDateStr = String.Format("{0:" + strCustomFormat + "}", vIn);
					strOutputData = strDateStr;
					strDateStr = String.Empty;
					return;
				case 2:
					strFormat = "{0:dd/MM/yyyy}";
					break;
				case 3:
					strFormat = "{0:dd/MM/yy}";
					break;
				case 4:
					strFormat = "{0:yyyy-MM-dd}";   // ISO 8601 date format
					break;
				case 5:
					strFormat = "{0:dd MMMM, yyyy}";
					break;
				case 6:
					strFormat = "{0:dddd, dd MMMM, yyyy}";
					break;
				default:
					strFormat = "{0:dd/MM/yyyy}";
					break;
			}

			strDateStr = String.Format(strFormat, vIn);
			strOutputData = strDateStr;
			strDateStr = String.Empty;
		}
		/// <summary>
		/// Same shape as FormatDateOutput for times: 1 is custom, 2 gives a 12-hour clock with
		/// AM/PM designator, 3 and 4 give 24-hour clocks, and anything else uses the 12-hour
		/// pattern.
		/// </summary>
		public static void FormatTimeOutput(object vIn, short nFormat, string strCustomFormat, ref string strOutputData)
		{
			strOutputData = "";

			string strFormat;
			string strTimeStr = "";

			switch (nFormat)
			{
				case 1:
					strTimeStr = String.Format("{0:" + strCustomFormat + "}", vIn);
					strOutputData = strTimeStr;
					strTimeStr = String.Empty;
					return;
				case 2:
					strFormat = "{0:hh:mm:ss tt}"; // 12 hour format
					break;
				case 3:
					strFormat = "{0:HH:mm:ss}"; // 24 hour format - starting with 0
					break;
				case 4:
					strFormat = "{0:H:mm:ss}"; // 24 hour format - not starting with 0
					break;
				default:
					strFormat = "{0:hh:mm:ss tt}";
					break;
			}

			strTimeStr = String.Format(strFormat, vIn);
			strOutputData = strTimeStr;
			strTimeStr = String.Empty;
		}
		/// <summary>
		/// Same shape again for date-and-time values. Only formats 1–3 are distinct; any other
		/// value repeats format 2's pattern.
		/// </summary>
		public static void FormatDateTimeOutput(object vIn, short nFormat, string strCustomFormat, ref string strOutputData)
		{
			strOutputData = "";

            string strFormat;
            string strTimeStr = "";

			switch (nFormat)
			{
				case 1:
					strTimeStr = String.Format("{0:" + strCustomFormat + "}", vIn);
					strOutputData = strTimeStr;
					strTimeStr = String.Empty;
					return;
				case 2:
					strFormat = "{0:dd/MM/yyyy H:mm:ss}";
					break;
				case 3:
					strFormat = "{0:dd/MM/yy HH:mm:ss}";
					break;
				default:
					strFormat = "{0:dd/MM/yyyy H:mm:ss}";
					break;
			}

            strTimeStr = String.Format(strFormat, vIn);
            strOutputData = strTimeStr;
            strTimeStr = String.Empty;
		}

		/// <summary>
		/// Builds a composite format string with positive, negative and zero sections from the
		/// flags produced by the Parse methods. Trace with decimals 2, leading zero 1, paren 1,
		/// grouping 1: the base is "0" + "#,#" + "." + "00" = "0#,#.00", and the result is
		/// "{0:0#,#.00;(0#,#.00);0#,#.00}".
		/// </summary>
		public static string GetNumericFormat(int nNumberOfDecimals, int nLeadingZero, 
			int nUseParanthesis, int nGroupThousands)
		{
			int i;
			string strFormat = "";

			if (nLeadingZero == 1)
			{
				strFormat += "0";
			}
			if (nGroupThousands == 1)
			{
				strFormat += "#,#";
			}
			// The '.' is appended even when nNumberOfDecimals is 0, which leaves a bare trailing
			// point such as "#,#." in the pattern.
			strFormat += ".";
			for (i = 0; i < nNumberOfDecimals; i++)
			{
				strFormat += "0";
			}
			
			string strFormatN = strFormat;

			if (nUseParanthesis == 1)
			{
				strFormatN = "(" + strFormatN + ")";
			}

			// Once a ';' section separator is present, .NET supplies no minus sign for the
			// negative section. A negative value therefore shows only what the middle section
			// draws: brackets when nUseParanthesis is 1, otherwise bare digits.
			strFormatN = strFormat + ";" + strFormatN + ";" + strFormat;
			strFormat = "{0:" + strFormatN + "}";

			strFormatN = null;
			return strFormat;
		}
		
		/// <summary>
		/// Returns the page size in screen pixels. Indices below 20 read the twip tables, one twip
		/// being 1/1440 inch, and convert through a desktop Graphics set to inch units. Index 20
		/// and above take the page's own width and the sum of its section heights. Any orientation
		/// other than portrait uses the landscape tables.
		/// </summary>
		public static void GetPageSizeDims(ReportMaxPage Page, ref int nPageWidth, ref int nPageHeight)
		{
			int	nWidth;
			int	nHeight;
			int	i;

			if (Page.Orientation == rmPrintOrientation.rmPortrait)
			{
				if (Page.m_nPageSizeIndex < 20)
				{
					nWidth = m_anPageSizesWidthsPortrait[Page.m_nPageSizeIndex];
					nHeight = m_anPageSizesHeightsPortrait[Page.m_nPageSizeIndex];
					float dWidth, dHeight;

					// Twips to inches; 14400 twips becomes 10.0 inches.
					dWidth = (float)(nWidth / 1440.0);
					dHeight = (float)(nHeight / 1440.0);
					System.Drawing.PointF[] aPoints = new System.Drawing.PointF[] { new System.Drawing.PointF(dWidth, dHeight) };
					// A Graphics for window handle zero serves only to map inches to device pixels
					// at the screen's DPI; 10 inches at 96 DPI gives 960 pixels. The result is
					// truncated to int.
					System.Drawing.Graphics gScreen = System.Drawing.Graphics.FromHwnd(new IntPtr(0));
					gScreen.PageUnit = GraphicsUnit.Inch;
					gScreen.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Device, System.Drawing.Drawing2D.CoordinateSpace.Page, aPoints);
					gScreen.Dispose();
					gScreen = null;
					nPageWidth = (int)aPoints[0].X;
					nPageHeight = (int)aPoints[0].Y;
					aPoints = null;
				}
				else
				{
					// Here the height is the running total of all sections, so the page grows with
					// its content instead of using a table entry.
					nPageWidth = Page.m_nWidth;
					nPageHeight = 0;
					for (i = 0; i < Page.m_aSections.Count; i++)
					{
						nPageHeight += Page.m_aSections[i].m_nHeight;
					}
				}
			}
			else
			{
				if (Page.m_nPageSizeIndex < 20)
				{
					nWidth = m_anPageSizesWidthsLandscape[Page.m_nPageSizeIndex];
					nHeight = m_anPageSizesHeightsLandscape[Page.m_nPageSizeIndex];
					float dWidth, dHeight;
					dWidth = (float)(nWidth / 1440.0);
					dHeight = (float)(nHeight / 1440.0);
					System.Drawing.PointF[] aPoints = new System.Drawing.PointF[] { new System.Drawing.PointF(dWidth, dHeight) };
					System.Drawing.Graphics gScreen = System.Drawing.Graphics.FromHwnd(new IntPtr(0));
					gScreen.PageUnit = GraphicsUnit.Inch;
					gScreen.TransformPoints(System.Drawing.Drawing2D.CoordinateSpace.Device, System.Drawing.Drawing2D.CoordinateSpace.Page, aPoints);
					gScreen.Dispose();
					gScreen = null;
					nPageWidth = (int)aPoints[0].X;
					nPageHeight = (int)aPoints[0].Y;
					aPoints = null;
				}
				else
				{
					nPageWidth = Page.m_nWidth;
					nPageHeight = 0;
					for (i = 0; i < Page.m_aSections.Count; i++)
					{					
						nPageHeight += Page.m_aSections[i].m_nHeight;
					}
				}
			}
		}

		/// <summary>
		/// Draws bmp scaled into rcBounds with uniform opacity. The default ColorMatrix is the
		/// identity, and setting Matrix33 multiplies each pixel's alpha by level/255. A level of
		/// 255 leaves the image unchanged, 128 gives about 50% opacity, and 0 makes it invisible.
		/// </summary>
		public static void StretchTranslucentImage(Graphics g, Bitmap bmp, System.Drawing.Rectangle rcBounds, short nTranslucencyLevel)
		{
			System.Drawing.Imaging.ColorMatrix clrMatrix = new System.Drawing.Imaging.ColorMatrix();

			float dLevel = nTranslucencyLevel / 255.0F;
			clrMatrix.Matrix33 = dLevel;
			System.Drawing.Imaging.ImageAttributes imgAttributes = new System.Drawing.Imaging.ImageAttributes();
			imgAttributes.SetColorMatrix(clrMatrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
			g.DrawImage(bmp, rcBounds, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, imgAttributes);
		}
		/// <summary>
		/// Bitmap.MakeTransparent edits the caller's bitmap in place, so the colour key stays
		/// transparent for every later use of bmp.
		/// </summary>
		public static void StretchImage(Graphics g, Bitmap bmp, System.Drawing.Rectangle rcBounds, Color crTransparentColor)
		{
			bmp.MakeTransparent(crTransparentColor);
			g.DrawImage(bmp, rcBounds, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel);
		}
		/// <summary>
		/// Does the same as StretchTranslucentImage: the source bitmap is scaled to fill rcBounds
		/// with alpha multiplied by level/255.
		/// </summary>
		public static void DrawTranslucentImage(Graphics g, Bitmap bmp, System.Drawing.Rectangle rcBounds, short nTranslucencyLevel)
		{
			System.Drawing.Imaging.ColorMatrix clrMatrix = new System.Drawing.Imaging.ColorMatrix();

			float dLevel = nTranslucencyLevel / 255.0F;
			clrMatrix.Matrix33 = dLevel;
			System.Drawing.Imaging.ImageAttributes imgAttributes = new System.Drawing.Imaging.ImageAttributes();
			imgAttributes.SetColorMatrix(clrMatrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
			g.DrawImage(bmp, rcBounds, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, imgAttributes);
		}
		/// <summary>
		/// Does the same as StretchImage, including the in-place change to the caller's bitmap.
		/// </summary>
		public static void DrawImage(Graphics g, Bitmap bmp, System.Drawing.Rectangle rcBounds, Color crTransparentColor)
		{
			bmp.MakeTransparent(crTransparentColor);
			g.DrawImage(bmp, rcBounds, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel);
		}
		/// <summary>
		/// Composes the image on an off-screen bitmap the size of rcOriginal, then draws that
		/// bitmap onto g at rcOriginal. When stretched, the image fills the whole area. Otherwise
		/// it is sized to rcBounds times dScale percent and centred. Trace: rcOriginal 200x100,
		/// rcBounds 200x100, dScale 50 gives 100x50 placed at (50,25). Translucency applies the
		/// same alpha matrix as DrawTranslucentImage.
		/// </summary>
		public static void DrawImageEx(Graphics g, Bitmap bmp, System.Drawing.Rectangle rcBounds, System.Drawing.Rectangle rcOriginal, Color crTransparentColor, bool bTranslucent, short nTranslucencyLevel, double dScale, bool bStretched)
		{
			if (bStretched)
			{
				// Stretching ignores the requested scale so that the sizes computed below equal
				// rcBounds.
				dScale = 100.0;
			}
			
			int nWidth = (int)((rcBounds.Width * dScale) / 100.0);
			int nHeight = (int)((rcBounds.Height * dScale) / 100.0);

			Bitmap bmpMask = new Bitmap(rcOriginal.Width, rcOriginal.Height);
			Graphics gMask = Graphics.FromImage(bmpMask);
			// This intermediate bitmap is sized from the source image, while the drawing below
			// uses the rcBounds-based size. Any part beyond its edge is cut off.
			Bitmap bmpScaled = new Bitmap((int)(bmp.Width * dScale / 100.0), (int)(bmp.Height * dScale / 100.0));
			Graphics gScaled = Graphics.FromImage(bmpScaled);

			if (bStretched)
			{
				bmp.MakeTransparent(crTransparentColor);
				gMask.DrawImage(bmp, 0, 0, rcOriginal.Width, rcOriginal.Height);
			}
			else
			{
				System.Drawing.Rectangle rc = new System.Drawing.Rectangle(0, 0, nWidth, nHeight);
				gScaled.DrawImage(bmp, rc);

				// The colour key is applied to the scaled copy, not the caller's bitmap, in this
				// branch only; the stretched branch above changes bmp itself.
				bmpScaled.MakeTransparent(crTransparentColor);

				// Centring offset; when the scaled image is larger than rcOriginal the offset goes
				// negative and the edges are clipped.
				rc = new System.Drawing.Rectangle((rcOriginal.Width - nWidth) / 2,
					(rcOriginal.Height - nHeight) / 2,
					nWidth, nHeight);

				gMask.DrawImageUnscaled(bmpScaled, rc);
			}

			bmpScaled.Dispose();
			bmpScaled = null;
			gScaled.Dispose();
			gScaled = null;

			if (bTranslucent)
			{
				System.Drawing.Imaging.ColorMatrix clrMatrix = new System.Drawing.Imaging.ColorMatrix();

				float dLevel = nTranslucencyLevel / 255.0F;
				clrMatrix.Matrix33 = dLevel;
				System.Drawing.Imaging.ImageAttributes imgAttributes = new System.Drawing.Imaging.ImageAttributes();
				imgAttributes.SetColorMatrix(clrMatrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
				g.DrawImage(bmpMask, rcOriginal, 0, 0, rcOriginal.Width, rcOriginal.Height, GraphicsUnit.Pixel, imgAttributes);
			}
			else
			{
				g.DrawImageUnscaled(bmpMask, rcOriginal);
			}

			bmpMask.Dispose();
			bmpMask = null;
			gMask.Dispose();
			gMask = null;
		}
		/// <summary>
		/// Builds a closed path clockwise from the top-left corner. Each corner flagged in corners
		/// becomes a 90-degree arc whose bounding square has side 2·radius. An unflagged corner is
		/// drawn as two straight segments meeting at the true corner point. Straight edges join the
		/// arc ends, so the figure stays continuous whichever corners are rounded.
		/// </summary>
		public static System.Drawing.Drawing2D.GraphicsPath CreateRoundRect(int x, int y, int width, int height, int radius, RectangleCorners corners)
		{
			int right = x + width;
			int bottom = y + height;

			int xRightArc = right - radius;
			int yBottomArc = bottom - radius;

			int xLeftArc = x + radius;
			int yTopArc = y + radius;

			// Arcs need a bounding square twice the radius; xLeftPos and yBottomPos are the
			// top-left of that square for the right-hand and bottom corners.
			int xRightOffset = radius * 2;
			int yBottomOffset = radius * 2;

			int xLeftPos = right - xRightOffset;
			int yBottomPos = bottom - yBottomOffset;

			System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
			path.StartFigure();

			// Top left corner:
			if ((RectangleCorners.TopLeft & corners) == RectangleCorners.TopLeft)
			{
				// GDI+ angles run clockwise from the positive x axis. The start angles 180, 270, 0
				// and 90 sweep 90 degrees each through the top-left, top-right, bottom-right and
				// bottom-left corners.
				path.AddArc(x, y, radius * 2, radius * 2, 180f, 90f);
			}
			else
			{
				path.AddLine(x, yTopArc, x, y);
				path.AddLine(x, y,  xLeftArc, y);
			}

			// Top Line:
			path.AddLine(xLeftArc, y, xRightArc, y);

			// Top right corner:
			if ((RectangleCorners.TopRight & corners) == RectangleCorners.TopRight)
			{
				path.AddArc(xLeftPos, y, radius * 2, radius * 2, 270f, 90f);
			}
			else
			{
				path.AddLine(xRightArc, y, right, y);
				path.AddLine(right, y,  right, yTopArc);
			}

			// Right Line:
			path.AddLine(right, yTopArc, right, yBottomArc);

			// Bottom Right corner:
			if ((RectangleCorners.BottomRight & corners) == RectangleCorners.BottomRight)
			{
				path.AddArc(xLeftPos, yBottomPos, radius * 2, radius * 2, 0f, 90f);
			}
			else
			{
				path.AddLine(right, yBottomArc, right, bottom);
				path.AddLine(right, bottom,  xRightArc, bottom);
			}

			// Bottom Line:
			path.AddLine(xRightArc, bottom, xLeftArc, bottom);

			// Bottom Left Corner:
			if ((RectangleCorners.BottomLeft & corners) == RectangleCorners.BottomLeft)
			{
				path.AddArc(x, yBottomPos, radius * 2, radius * 2, 90f, 90f);
			}
			else
			{
				path.AddLine(xLeftArc, bottom, x, bottom);
				path.AddLine(x, bottom,  x, yBottomArc);
			}

			// Left Line: 
			path.AddLine(x, yBottomArc, x, yTopArc);

			// End of shape:
			path.CloseFigure();

			return path;
		}
		/// <summary>
		/// Overload that unpacks a Rectangle; the same overloads follow with all corners rounded
		/// and then with the default radius of 5.
		/// </summary>
		public static System.Drawing.Drawing2D.GraphicsPath CreateRoundRect(System.Drawing.Rectangle rect, int radius, RectangleCorners c)
		{
			return CreateRoundRect(rect.X, rect.Y, rect.Width, rect.Height, radius, c);
		}
		public static System.Drawing.Drawing2D.GraphicsPath CreateRoundRect(int x, int y, int width, int height, int radius)
		{
			return CreateRoundRect(x, y, width, height, radius, RectangleCorners.All);
		}
		public static System.Drawing.Drawing2D.GraphicsPath CreateRoundRect(System.Drawing.Rectangle rect, int radius)
		{
			return CreateRoundRect(rect.X, rect.Y, rect.Width, rect.Height, radius);
		}
		public static System.Drawing.Drawing2D.GraphicsPath CreateRoundRect(int x, int y, int width, int height)
		{
			return CreateRoundRect(x, y, width, height, 5);
		}
		public static System.Drawing.Drawing2D.GraphicsPath CreateRoundRect(System.Drawing.Rectangle rect)
		{
			return CreateRoundRect(rect.X, rect.Y, rect.Width, rect.Height);
		}
		/// <summary>
		/// Returns the first section of the given type in the page's section order, or null if
		/// there is none.
		/// </summary>
		public static ReportMaxSection LocateSection(ReportMaxPage Page, rmSectionType nType)
		{
			ReportMaxSection Section;
			rmSectionType nSectionType;

			for (int i = 0; i < Page.m_aSections.Count; i++)
			{
				Section = Page.m_aSections[i];
				nSectionType = Section.SectionType;
				if (nSectionType == nType)
				{
					return Section;
				}
			}
			return null;
		}
		/// <summary>
		/// Finds the group header whose m_nIndex equals nGroupIndex; the first match wins and null
		/// means no such header exists.
		/// </summary>
		public static ReportMaxSection LocateGroupHeader(ReportMaxPage Page, Int32 nGroupIndex)
		{
			ReportMaxSection Section;
			rmSectionType nSectionType;

			for (int i = 0; i < Page.m_aSections.Count; i++)
			{
				Section = Page.m_aSections[i];
				nSectionType = Section.SectionType;
				if (nSectionType == rmSectionType.rmGroupHeader)
				{
					if (Section.m_nIndex == nGroupIndex)
					{
						return Section;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Mirror of LocateGroupHeader for group footers.
		/// </summary>
		public static ReportMaxSection LocateGroupFooter(ReportMaxPage Page, Int32 nGroupIndex)
		{
			ReportMaxSection Section;
			rmSectionType nSectionType;

			for (int i = 0; i < Page.m_aSections.Count; i++)
			{
				Section = Page.m_aSections[i];
				nSectionType = Section.SectionType;
				if (nSectionType == rmSectionType.rmGroupFooter)
				{
					if (Section.m_nIndex == nGroupIndex)
					{
						return Section;
					}
				}
			}
			return null;
		}
		//-------------------------------------------------------------------
		public static unsafe void GetPrinterMeasurements(System.Drawing.Graphics gPrinter, ref double nScaleX, ref double nScaleY, ref int nWidthPix, ref int nHeightPix)
		{
			// The scale on each axis is the larger DPI divided by the smaller, so it is always at
			// least 1 and does not tell which device is finer. A 96-DPI screen against a 600-DPI
			// printer gives 6.25 either way. The width and height come from the printer's visible
			// clip bounds, in that Graphics' current page unit, truncated to int.
			System.Drawing.Graphics gScreen = System.Drawing.Graphics.FromHwnd(new IntPtr(0));

			double fScreenDpiX = gScreen.DpiX;
			double fScreenDpiY = gScreen.DpiY;
			double fPrinterDpiX = gPrinter.DpiX;
			double fPrinterDpiY = gPrinter.DpiY;

			if (fScreenDpiX > fPrinterDpiX)
			{
				nScaleX = fScreenDpiX / fPrinterDpiX;
			}
			else
			{
				nScaleX = fPrinterDpiX / fScreenDpiX;
			}
			if (fScreenDpiY > fPrinterDpiY)
			{
				nScaleY = fScreenDpiY / fPrinterDpiY;
			}
			else
			{
				nScaleY = fPrinterDpiY / fScreenDpiY;
			}
			nWidthPix = (int)(gPrinter.VisibleClipBounds.Width);
			nHeightPix = (int)(gPrinter.VisibleClipBounds.Height);

			gScreen.Dispose();
			gScreen = null;
		}
		/// <summary>
		/// Places a PNG copy of bmp on the PDF page at rcImage, converted from pixels to points.
		/// PDF y runs upward from the bottom, so the image's bottom edge is page height minus (top
		/// + height). AddImage's matrix scales the image to the point width and height and moves it
		/// to that corner.
		/// </summary>
		public static unsafe void ExportDrawImage(Document pdf, PdfWriter writer, PdfContentByte cb, Bitmap bmp, System.Drawing.Rectangle rcImage)
		{
			iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(PngBytes(bmp));
			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(new IntPtr(0));
			iTextSharp.text.Rectangle r = pdf.PageSize;

			double nLeft = PixelToPoint(g, rcImage.Left);
			double nTop = r.Height - (PixelToPoint(g, rcImage.Top) + PixelToPoint(g, rcImage.Height));

			img.SetAbsolutePosition((float)nLeft, (float)nTop);
			cb.AddImage(img, PixelToPoint(g, rcImage.Width), 0, 0, PixelToPoint(g, rcImage.Height), (float)nLeft, (float)nTop);

			g.Dispose();
			g = null;
		}
		/// <summary>
		/// Formats the RGB channels as a "#rrggbb" string in lowercase hex, ignoring alpha. R=255,
		/// G=8, B=0 gives "#ff0800"; single-digit values are padded with a leading zero.
		/// </summary>
		public static string ColorToJavascript(Color clr)
		{
			byte red = clr.R;
			byte green = clr.G;
			byte blue = clr.B;
			string strRed = Convert.ToString(red, 16);
			if (strRed.Length == 1)
			{
				strRed = "0" + strRed;
			}
			string strGreen = Convert.ToString(green, 16);
			if (strGreen.Length == 1)
			{
				strGreen = "0" + strGreen;
			}
			string strBlue = Convert.ToString(blue, 16);
			if (strBlue.Length == 1)
			{
				strBlue = "0" + strBlue;
			}
			string strColor = "#" + strRed + strGreen + strBlue;

			return strColor;
		}

		#region Page Sizes
		//-------------------------------------------------------------------
		// Page Sizes - 21 Standard page sizes 
		public static int[] m_anPageSizesWidthsPortrait = new int[] {
							15840, 11054, 7920, 11520,
							11880, 15134, 16837, 11905, 8390, 5953, 14570, 10318,
							9184, 6463, 5940, 6236, 10440, 12240, 12240, 5580, 0
							};
		/// <summary>
		/// Twip values read by GetPageSizeDims. Each landscape table holds the same numbers as the
		/// opposite portrait table, so landscape swaps width and height. The final entry at index
		/// 20 is 0 and is never read, since GetPageSizeDims only indexes these tables below 20.
		/// </summary>
		public static int[] m_anPageSizesWidthsLandscape = new int[] {
							24480, 15134, 12240, 18720,
							18720, 22108, 23811, 16837, 11905, 8390, 20636, 14570,
							12982, 9184, 13680, 12472, 15120, 20160, 15840, 10800, 0
							};
		public static int[] m_anPageSizesHeightsPortrait = new int[] {
							24480, 15134, 12240, 18720,
							18720, 22108, 23811, 16837, 11905, 8390, 20636, 14570,
							12982, 9184, 13680, 12472, 15120, 20160, 15840, 10800, 0
							};
        public static int[] m_anPageSizesHeightsLandscape = new int[] {
							15840, 11054, 7920, 11520,
							11880, 15134, 16837, 11905, 8390, 5953, 14570, 10318,
							9184, 6463, 5940, 6236, 10440, 12240, 12240, 5580, 0
							};

        /// <summary>
        /// Bit flags for CreateRoundRect; combine them with '|'. All equals 15, so every corner
        /// test passes.
        /// </summary>
        public enum RectangleCorners
        {
            None = 0,
            TopLeft = 1,
            TopRight = 2,
            BottomLeft = 4,
            BottomRight = 8,
            All = TopLeft | TopRight | BottomLeft | BottomRight
        }

		/// <summary>
		/// Matches the 21 entries in each page-size table, indices 0–20.
		/// </summary>
		public const int PAGE_SIZE_COUNT = 21;
		#endregion
		//-------------------------------------------------------------------

		public static iTextSharp.text.RectangleReadOnly PageSizeIndexToEnum(ReportMaxPage page, int nPageSizeIndex, rmPrintOrientation orientation)
		{
			// Maps a page-size index to a fixed width/height pair, swapping the two for any
			// orientation other than portrait. Index 20 takes the page's own m_nWidth and
			// m_nHeight, the only case that reads page. Any index outside 0–20 falls to the
			// default, which returns the same size as index 7.
			switch (nPageSizeIndex)
			{
				case 0:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(11, 17);
					}
					else
					{
						return PageSize.InInches(17, 11);
					}

				case 1:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(7.67639, 10.5097);
					}
					else
					{
						return PageSize.InInches(10.5097, 7.67639);
					}

				case 2:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(5.5, 8.5);
					}
					else
					{
						return PageSize.InInches(8.5, 5.5);
					}

				case 3:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(8.0, 13);
					}
					else
					{
						return PageSize.InInches(13, 8.0);
					}

				case 4:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(8.25, 13);
					}
					else
					{
						return PageSize.InInches(13, 8.25);
					}

				case 5:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(10.5097, 15.3528);
					}
					else
					{
						return PageSize.InInches(15.3528, 10.5097);
					}

				// PgSize_A3
				case 6:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(29.7, 42);
					}
					else
					{
						return PageSize.InCentimeters(42, 29.7);
					}

				//  PgSize_A4
				case 7:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(21, 29.7);
					}
					else
					{
						return PageSize.InCentimeters(29.7, 21);
					}

				case 8:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(14.8, 21);
					}
					else
					{
						return PageSize.InCentimeters(21, 14.8);
					}

				case 9:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(10.5, 14.8);
					}
					else
					{
						return PageSize.InCentimeters(14.8, 10.5);
					}

				// PgSize_B4
				case 10:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(25.7, 36.4);
					}
					else
					{
						return PageSize.InCentimeters(36.4, 25.7);
					}

				// PgSize_B5
				case 11:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(18.2, 25.7);
					}
					else
					{
						return PageSize.InCentimeters(25.7, 18.2);
					}

				case 12:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(16.2, 22.9);
					}
					else
					{
						return PageSize.InCentimeters(22.9, 16.2);
					}

				case 13:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(11.4, 16.2);
					}
					else
					{
						return PageSize.InCentimeters(16.2, 11.4);
					}

				case 14:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(4.125, 9.5);
					}
					else
					{
						return PageSize.InInches(9.5, 4.125);
					}

				case 15:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(11, 22);
					}
					else
					{
						return PageSize.InCentimeters(22, 11);
					}

				case 16:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(7.25, 10.5);
					}
					else
					{
						return PageSize.InInches(10.5, 7.25);
					}

				case 17:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(8.5, 14);
					}
					else
					{
						return PageSize.InInches(14, 8.5);
					}

				// Letter
				case 18:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(8.5, 11);
					}
					else
					{
						return PageSize.InInches(11, 8.5);
					}

				case 19:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InInches(3.875, 7.5);
					}
					else
					{
						return PageSize.InInches(7.5, 3.875);
					}

				// Custom Page Size
				case 20:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InPixels(new SizeF(page.m_nWidth, page.m_nHeight));
					}
					else
					{
						return PageSize.InPixels(new SizeF(page.m_nHeight, page.m_nWidth));
					}

				// A4 Size
				default:
					if (orientation == rmPrintOrientation.rmPortrait)
					{
						return PageSize.InCentimeters(21, 29.7);
					}
					else
					{
						return PageSize.InCentimeters(29.7, 21);
					}
			}
		}

		#region Export Methods

		/// <summary>
		/// Like the shorter overload, but first attaches a colour-key soft mask and, for
		/// translucency, sets fill opacity to fTranslucent/255 (128 gives about 0.5). SaveState and
		/// RestoreState bracket the image so the opacity does not carry over to later drawing on
		/// cb. The graphics state must be set before AddImage to affect it.
		/// </summary>
		public static unsafe void ExportDrawImage(Document pdf, PdfWriter writer, PdfContentByte cb, Bitmap bmp, System.Drawing.Rectangle rcImage,
			bool bTransparent, Color crTransparentColor, bool bTranslucent, float fTranslucent)
		{
			iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(PngBytes(bmp));
			if (bTransparent)
			{
				MakeImageTransparent(bmp, img, crTransparentColor);
			}

			if (bTranslucent)
			{
				PdfGState gstate = new PdfGState();

				gstate.FillOpacity = (fTranslucent / 255.0f);
				cb.SaveState();
				cb.SetGState(gstate);
			}

			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(new IntPtr(0));

			double nLeft = PixelToPoint(g, rcImage.Left);
			double nTop = pdf.PageSize.Height - PixelToPoint(g, rcImage.Top) - PixelToPoint(g, rcImage.Height);

			img.SetAbsolutePosition((float)nLeft, (float)nTop);
			cb.AddImage(img, PixelToPoint(g, rcImage.Width), 0, 0, PixelToPoint(g, rcImage.Height), (float)nLeft, (float)nTop);
			if (bTranslucent)
			{
				cb.RestoreState();
			}

			g.Dispose();
			g = null;
		}
		/// <summary>
		/// Builds one mask byte per pixel in row-major order: 0 where the pixel's full ARGB value
		/// equals clr, 255 elsewhere. The mask must therefore match the bitmap's size exactly.
		/// Alpha is part of the comparison, so a pixel with the same RGB but different alpha stays
		/// opaque. GetPixel is called once per pixel.
		/// </summary>
		public static void MakeImageTransparent(Bitmap bmp, iTextSharp.text.Image image, Color clr)
		{
			int nWidth = bmp.Width;
			int nHeight = bmp.Height;
			Color clrPixel;
			int nIndex = 0;

			byte[] data = new byte[nWidth * nHeight];

			for (int h = 0; h < nHeight; ++h)
			{
				for (int w = 0; w < nWidth; ++w)
				{
					// Get the RGB value of the current pixel
					clrPixel = bmp.GetPixel(w, h);

					// Set the 1 element of the mask array if this pixel is the color we are trying to mask out

					if (clrPixel.ToArgb() == clr.ToArgb())
					{
						data[nIndex++] = 0;
					}
					else
					{
						data[nIndex++] = 255;
					}
				}
			}

			// Now that we have the data array for the mask created, 
			// get the iTextSharp.text.Image created from it

			iTextSharp.text.Image imgMask = iTextSharp.text.Image.GetInstance(nWidth, nHeight, 1, 8, data);

			if (imgMask != null)
			{
				// Then make the masked off image background color clear
				imgMask.MakeMask();

				// and associate the image with our bmp image
				image.ImageMask = imgMask;

				imgMask = null;
			}

			data = null;
		}
		/// <summary>
		/// Draws sText inside rcText on the PDF page using the installed TrueType file for the
		/// font. The file name is read from the Windows font registry, first as "Name Bold Italic
		/// (TrueType)" and then as the plain "Name (TrueType)". If neither entry exists the method
		/// returns without drawing. Text in an Arabic or Hebrew range switches the column to
		/// right-to-left.
		/// </summary>
		public static unsafe void ExportDrawText(Document pdf, PdfWriter writer, PdfContentByte cb, string sText,
			System.Drawing.Font font, System.Drawing.Rectangle rcText, Color crForeColor, bool bRightToLeft, rmCaptionHorizontalAlignment halign, rmCaptionVerticalAlignment valign)
		{
			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(new IntPtr(0));

			float llx = PixelToPoint(g, rcText.Left);
			float ury = pdf.PageSize.Height - PixelToPoint(g, rcText.Top);
			float urx = PixelToPoint(g, rcText.Right);
			float lly = pdf.PageSize.Height - PixelToPoint(g, rcText.Bottom);

				// Let's find the path to windows fonts:

				string strPath;
				string strFont;

				strFont = font.Name;
				if (font.Bold)
				{
					strFont += " Bold";
				}
				if (font.Italic)
				{
					strFont += " Italic";
				}
				strFont += " (TrueType)";

				strPath = "";

				ReadRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts", strFont, ref strPath);

				// ReadRegistry leaves strPath untouched on any failure, so still being "" is what
				// signals that the styled name was not found.
				if (strPath == "")
				{
					strFont = font.Name + " (TrueType)";

					ReadRegistry(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts", strFont, ref strPath);
				}
				if (strPath == "")
				{
					return;
				}

				string sWindowsDir = System.Environment.GetEnvironmentVariable("windir");

				strPath = sWindowsDir + "\\fonts\\" + strPath;

				string sEncoding;
				sEncoding = GetEncodingFromText(sText);

				// Only text whose scan returns "winansi" keeps the single-byte encoding; every
				// other result, "latin1" included, uses Identity-H so characters beyond that code
				// page can be shown.
				string sDefaultEncoding = "winansi";
				if (sEncoding != "winansi")
				{
					sDefaultEncoding = "Identity-H";
				}

				BaseFont bf = null;
				
				// If the font cannot be built with Identity-H, a second attempt uses winansi. That
				// attempt sits outside the try, so an exception it throws reaches the caller.
				try
                {
					bf = BaseFont.CreateFont(strPath, sDefaultEncoding, true);
				}
				catch
				{
					bf = null;
				}

				if (bf == null)
				{
					bf = BaseFont.CreateFont(strPath, "winansi", true);
				}

				iTextSharp.text.BaseColor clr = new iTextSharp.text.BaseColor(crForeColor);
				cb.SetColorFill(clr);

				iTextSharp.text.pdf.ColumnText ct = new iTextSharp.text.pdf.ColumnText(cb);
				if (sEncoding == "arabic" || sEncoding == "hebrew")
                {
					ct.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
				}

				switch (halign)
				{
					case rmCaptionHorizontalAlignment.rmHAlignLeft:
						// Under right-to-left runs the alignment constants are swapped, so
						// requesting left alignment passes ALIGN_RIGHT and requesting right passes
						// ALIGN_LEFT.
						if (ct.RunDirection == PdfWriter.RUN_DIRECTION_RTL)
						{
							ct.SetSimpleColumn(llx, ury, urx, lly, 0, Element.ALIGN_RIGHT);
						}
						else
                        {
							ct.SetSimpleColumn(llx, ury, urx, lly, 0, Element.ALIGN_LEFT);
						}
						break;
					case rmCaptionHorizontalAlignment.rmHAlignRight:
						if (ct.RunDirection == PdfWriter.RUN_DIRECTION_RTL)
						{
							ct.SetSimpleColumn(llx, ury, urx, lly, 0, Element.ALIGN_LEFT);
						}
						else
						{
							ct.SetSimpleColumn(llx, ury, urx, lly, 0, Element.ALIGN_RIGHT);
						}
						break;
					case rmCaptionHorizontalAlignment.rmHAlignCenter:
						ct.SetSimpleColumn(llx, ury, urx, lly, 0, Element.ALIGN_CENTER);
						break;
				}
				// A very large space-to-character ratio puts any justification spacing on spaces
				// instead of between letters. SetLeading(0, 1.0f) sets line spacing to exactly one
				// font size.
				ct.SpaceCharRatio = 10000000;
				ct.SetLeading(0, 1.0f);
				ct.AddText(new Chunk(sText, new iTextSharp.text.Font(bf, font.Size)));
				ct.Go();
			g.Dispose();
			g = null;
		}
		/// <summary>
		/// Strokes a single line from (x1,y1) to (x2,y2) in pixels. Coordinates and width are
		/// truncated to int before conversion to points, and y is flipped for PDF. The square cap
		/// maps to a butt cap, and a cap style that matches neither branch leaves cb's current cap
		/// unchanged.
		/// </summary>
		public static unsafe void ExportDrawLine(Document pdf, PdfWriter writer, PdfContentByte cb,
			float x1, float y1, float x2, float y2, float fWidth, Color crColor, rmLineStyle Style, rmLineEndCapStyle LineCap)
		{
			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(new IntPtr(0));

			float fmX1 = PixelToPoint(g, (int)x1);
			float fmX2 = PixelToPoint(g, (int)x2);
			float fmY1 = pdf.PageSize.Height - PixelToPoint(g, (int)y1);
			float fmY2 = pdf.PageSize.Height - PixelToPoint(g, (int)y2);

			cb.SetRgbColorStroke(crColor.R, crColor.G, crColor.B);
			cb.SetLineWidth(PixelToPoint(g, (int)fWidth));

			if (rmLineEndCapStyle.rmLineEndCapStyleSquare == LineCap)
			{
				cb.SetLineCap(PdfContentByte.LINE_CAP_BUTT);
			}
			else if (rmLineEndCapStyle.rmLineEndCapStyleRound == LineCap)
			{
				cb.SetLineCap(PdfContentByte.LINE_CAP_ROUND);
			}
			if (rmLineStyle.rmLineStyleSolid == Style)
			{
				cb.SetLineDash(0);
			}
			else if (rmLineStyle.rmLineStyleDash == Style)
			{
				// SetLineDash(on, off, phase): dashes 5 units on and 5 off, starting 5 units into
				// the pattern. The dot style below is 1 on, 3 off, with phase 3.
				cb.SetLineDash(5, 5, 5);
			}
			else if (rmLineStyle.rmLineStyleDot == Style)
			{
				cb.SetLineDash(1, 3, 3);
			}

			cb.MoveTo(fmX1, fmY1);
			cb.LineTo(fmX2, fmY2);
			cb.Stroke();

			g.Dispose();
			g = null;
		}

		/// <summary>
		/// Classifies text by the first character that falls in a recognised range, testing Arabic,
		/// Hebrew, Cyrillic, Latin and then anything above 255, in that order. Text whose
		/// characters match none of these tests returns "winansi", as does an empty string.
		/// </summary>
		private static string GetEncodingFromText(string sText)
        {
			// Go through all characters in the text string and see if any of the
			// charcaters fall into Arabic, Hebrew, Cyrillic or LATIN-1 ranges
			for (int i = 0; i < sText.Length; i++)
            {
				if (IsWithinArabicRange(sText[i]))
				{
					return "arabic";
				}
				else if (IsWithinHebrewRange(sText[i]))
				{
					return "hebrew";
				}
				else if (IsWithinCyrialicRange(sText[i]))
                {
					return "CYRILLIC";
				}
				else if (IsWithinLatinRange(sText[i]))
                {
					return "latin1";
				}
				else if (sText[i] > 255)
                {
					return "IDENTITY_H";
				}
			}

			return "winansi";
        }
		private static bool IsWithinArabicRange(char nChar)
        {
			// Check if the char'acter is within the Arabic char ranges
			// CHAR_RANGE_ARABIC[0] contains the number of ranges
			// so we start at index +1 and have to inrease the loop by twos
			for (int i = 2; i < BaseFont.CharRangeArabic.Length; i += 2)
			{			
				// Each pair from index 2 onward is read as an inclusive low/high bound; the pair
				// at indices 0 and 1 is never tested.
				if (nChar >= BaseFont.CharRangeArabic[i] && nChar <= BaseFont.CharRangeArabic[i + 1])
				{
					return true;
				}
			}
			return false;
		}
		private static bool IsWithinHebrewRange(char nChar)
		{
			// Check if the char'acter is within the Hebrew char ranges
			// CHAR_RANGE_HEBREW[0] contains the number of ranges
			// so we start at index +1 and have to inrease the loop by twos
			for (int i = 2; i < BaseFont.CharRangeHebrew.Length; i += 2)
			{
				// Same pair test against the Hebrew table.
				if (nChar >= BaseFont.CharRangeHebrew[i] && nChar <= BaseFont.CharRangeHebrew[i + 1])
				{
					return true;
				}
			}
			return false;
		}
		private static bool IsWithinCyrialicRange(char nChar)
		{
			// Check if the char'acter is within the Cyrialic char ranges
			// CHAR_RANGE_CYRILLIC[0] contains the number of ranges
			// so we start at index +1 and have to inrease the loop by twos
			for (int i = 2; i < BaseFont.CharRangeCyrillic.Length; i += 2)
			{
				// Same pair test against the Cyrillic table.
				if (nChar >= BaseFont.CharRangeCyrillic[i] && nChar <= BaseFont.CharRangeCyrillic[i + 1])
				{
					return true;
				}
			}
			return false;
		}
		private static bool IsWithinLatinRange(char nChar)
		{
			// Check if the char'acter is within the LATIN char ranges
			// CHAR_RANGE_LATIN[0] contains the number of ranges
			// so we start at index +1 and have to inrease the loop by twos
			for (int i = 2; i < BaseFont.CharRangeLatin.Length; i += 2)
			{
				// Same pair test against the Latin table.
				if (nChar >= BaseFont.CharRangeLatin[i] && nChar <= BaseFont.CharRangeLatin[i + 1])
				{
					return true;
				}
			}
			return false;
		}
		
		//-------------------------------------------------------------------
		public static unsafe void ExportDrawFrame(Document pdf, PdfWriter writer, PdfContentByte cb, rmShapeType ShapeType, System.Drawing.Rectangle rcRect,
			float fBorderWidth, Color crBorderColor, bool bTransparent, float fCurve, rmBorderStyle BorderStyle)
		{
			// Outlines a rectangle, rounded rectangle or ellipse with no fill. The border width is
			// passed in unchanged, not converted from pixels to points the way ExportDrawShape
			// converts it. With no border style the path is discarded with NewPath, so nothing is
			// drawn and no colour was set.
			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(new IntPtr(0));

			float llx = PixelToPoint(g, rcRect.Left);
			float urx = PixelToPoint(g, rcRect.Right);
			float ury = pdf.PageSize.Height - PixelToPoint(g, rcRect.Top);
			float lly = pdf.PageSize.Height - PixelToPoint(g, rcRect.Bottom);

			if (rmBorderStyle.rmBorderStyleNone != BorderStyle)
			{
				cb.SetRgbColorStrokeF(crBorderColor.R / 255f, crBorderColor.G / 255f, crBorderColor.B / 255f);
			}

			cb.SetLineWidth(fBorderWidth);

			if (rmBorderStyle.rmBorderStyleDash == BorderStyle)
			{
				cb.SetLineDash(5, 5, 5);
			}
			else if (rmBorderStyle.rmBorderStyleDot == BorderStyle)
			{
				cb.SetLineDash(1, 3, 3);
			}
			else if (rmBorderStyle.rmBorderStyleSolid == BorderStyle)
			{
				cb.SetLineDash(0);
			}

			if (rmShapeType.rmShapeTypeRectangle == ShapeType)
			{
				cb.Rectangle(llx, lly, PixelToPoint(g, rcRect.Width), PixelToPoint(g, rcRect.Height));
			}
			else if (rmShapeType.rmShapeTypeRoundRect == ShapeType)
			{
				cb.RoundRectangle(llx, lly, PixelToPoint(g, rcRect.Width), PixelToPoint(g, rcRect.Height), PixelToPoint(g, (int)fCurve));
			}
			else if (rmShapeType.rmShapeTypeCircle == ShapeType)
			{
				// Ellipse takes two opposite corners of its bounding box, here the top-left and
				// bottom-right in PDF coordinates.
				cb.Ellipse(llx, ury, urx, lly);
			}
			if (rmBorderStyle.rmBorderStyleNone != BorderStyle)
			{
				cb.Stroke();
				// Resets the stroke colour afterwards so later content on cb does not inherit the
				// border colour.
				cb.ResetRgbColorStroke();
			}
			else
			{
				cb.NewPath();
			}
			g.Dispose();
			g = null;
		}
		/// <summary>
		/// Draws the same shapes as ExportDrawFrame but can fill them. Opaque with no border fills
		/// only; opaque with a border fills and strokes; transparent with a border strokes only;
		/// transparent with no border discards the path. Colours set here are reset at the end so
		/// later content does not inherit them.
		/// </summary>
		public static unsafe void ExportDrawShape(Document pdf, PdfWriter writer, PdfContentByte cb, rmShapeType ShapeType, System.Drawing.Rectangle rcRect,
			float fBorderWidth, Color crBorderColor, Color crBGColor, bool bTransparent, float fCurve, rmBorderStyle BorderStyle)
		{
			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(new IntPtr(0));

			float llx = PixelToPoint(g, rcRect.Left);
			float urx = PixelToPoint(g, rcRect.Right);
			float ury = pdf.PageSize.Height - PixelToPoint(g, rcRect.Top);
			float lly = pdf.PageSize.Height - PixelToPoint(g, rcRect.Bottom);

			if (rmBorderStyle.rmBorderStyleNone != BorderStyle)
			{
				cb.SetRgbColorStrokeF(crBorderColor.R / 255f, crBorderColor.G / 255f, crBorderColor.B / 255f);
			}
			if (!bTransparent)
			{
				cb.SetRgbColorFillF(crBGColor.R / 255f, crBGColor.G / 255f, crBGColor.B / 255f);
			}
			// Here the border width is converted from pixels to points after truncation to int; 2
			// px at 96 DPI gives 1 point.
			cb.SetLineWidth(PixelToPoint(g, (int)fBorderWidth));

			if (rmBorderStyle.rmBorderStyleDash == BorderStyle)
			{
				cb.SetLineDash(5, 5, 5);
			}
			else if (rmBorderStyle.rmBorderStyleDot == BorderStyle)
			{
				cb.SetLineDash(1, 3, 3);
			}
			else if (rmBorderStyle.rmBorderStyleSolid == BorderStyle)
			{
				cb.SetLineDash(0);
			}

			if (rmShapeType.rmShapeTypeRectangle == ShapeType)
			{
				cb.Rectangle(llx, lly, PixelToPoint(g, rcRect.Width), PixelToPoint(g, rcRect.Height));
			}
			else if (rmShapeType.rmShapeTypeRoundRect == ShapeType)
			{
				// The corner radius is converted to points in the same way as the other lengths.
				cb.RoundRectangle(llx, lly, PixelToPoint(g, rcRect.Width), PixelToPoint(g, rcRect.Height), PixelToPoint(g, (int)fCurve));
			}
			else if (rmShapeType.rmShapeTypeCircle == ShapeType)
			{
				cb.Ellipse(llx, ury, urx, lly);
			}

			if (!bTransparent)
			{
				if (rmBorderStyle.rmBorderStyleNone == BorderStyle)
				{
					cb.Fill();
				}
				else
				{
					cb.FillStroke();
				}
			}
			else if (rmBorderStyle.rmBorderStyleNone != BorderStyle)
			{
				cb.Stroke();
			}
			else
			{
				cb.NewPath();
			}
			if (rmBorderStyle.rmBorderStyleNone != BorderStyle)
			{
				cb.ResetRgbColorStroke();
			}
			if (!bTransparent)
			{
				cb.ResetRgbColorFill();
			}
			g.Dispose();
			g = null;
		}
		#endregion

		// The PDF library and the web page take images as encoded bytes.
		internal static byte[] PngBytes(Bitmap bmp)
		{
			// PNG keeps the alpha channel, so pixels already made transparent with MakeTransparent
			// stay transparent in the bytes passed to the PDF library.
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				return ms.ToArray();
			}
		}
		/// <summary>
		/// Converts using 72 points per inch and the device's vertical DPI for both axes,
		/// truncating to an int. At 96 DPI, 100 px becomes 75 points and 1 px becomes 0.
		/// </summary>
		public static int PixelToPoint(System.Drawing.Graphics g, int nPixel)
		{
			return (int)((nPixel * 72.0) / g.DpiY);
		}
		/// <summary>
		/// Opens the key read-only and writes the named value into value as a string. A missing key
		/// returns early, and a missing value makes GetValue return null so ToString throws. The
		/// empty catch absorbs that and any other error, so in every failure case value keeps what
		/// the caller passed in.
		/// </summary>
		private static void ReadRegistry(Microsoft.Win32.RegistryKey parentKey, String subKey, String valueName, ref string value)
		{
			try
			{
				Microsoft.Win32.RegistryKey key = parentKey.OpenSubKey(subKey,
					false);

				if (key == null)
				{
					//if this key is null then return
					return;
				}

				value = key.GetValue(valueName).ToString();
			}
			catch (Exception)
			{
			}
		}
	}
}
