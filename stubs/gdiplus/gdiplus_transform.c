/* Stand-in for GdipTransformPoints / GdipTransformPointsI, which libgdiplus leaves
 * unimplemented (it prints "NOT IMPLEMENTED YET" and returns the points unchanged, so
 * Graphics.TransformPoints turns inches into inches instead of pixels under Mono).
 * Built as a small library that links libgdiplus, so every other Gdip* call resolves to
 * libgdiplus itself; Mono is pointed at it through a dllmap (see build.sh). */
typedef int GpStatus;
typedef struct { float X, Y; } GpPointF;
typedef struct { int X, Y; } GpPoint;

GpStatus GdipGetPageUnit(void *graphics, int *unit);
GpStatus GdipGetPageScale(void *graphics, float *scale);
GpStatus GdipGetDpiX(void *graphics, float *dpi);
GpStatus GdipGetDpiY(void *graphics, float *dpi);
GpStatus GdipCreateMatrix(void **matrix);
GpStatus GdipGetWorldTransform(void *graphics, void *matrix);
GpStatus GdipInvertMatrix(void *matrix);
GpStatus GdipTransformMatrixPoints(void *matrix, GpPointF *pts, int count);
GpStatus GdipDeleteMatrix(void *matrix);

/* device pixels per page unit: 3 Point, 4 Inch, 5 Document, 6 Millimeter; Display and Pixel are 1 */
static float unit_pixels(int unit, float dpi)
{
	switch (unit) {
	case 3: return dpi / 72.0f;
	case 4: return dpi;
	case 5: return dpi / 300.0f;
	case 6: return dpi / 25.4f;
	default: return 1.0f;
	}
}

/* coordinate spaces: 0 World, 1 Page, 2 Device */
GpStatus GdipTransformPoints(void *graphics, int destSpace, int srcSpace, GpPointF *pts, int count)
{
	int unit = 2, i;
	float scale = 1.0f, dpix = 96.0f, dpiy = 96.0f, fx, fy;
	void *matrix = 0;

	if (!graphics || !pts || count <= 0)
		return 2;
	if (destSpace == srcSpace)
		return 0;
	GdipGetPageUnit(graphics, &unit);
	GdipGetPageScale(graphics, &scale);
	GdipGetDpiX(graphics, &dpix);
	GdipGetDpiY(graphics, &dpiy);
	fx = unit_pixels(unit, dpix) * scale;
	fy = unit_pixels(unit, dpiy) * scale;
	GdipCreateMatrix(&matrix);
	GdipGetWorldTransform(graphics, matrix);
	if (srcSpace < destSpace) {
		if (srcSpace == 0)
			GdipTransformMatrixPoints(matrix, pts, count);
		if (destSpace == 2)
			for (i = 0; i < count; i++) { pts[i].X *= fx; pts[i].Y *= fy; }
	} else {
		if (srcSpace == 2)
			for (i = 0; i < count; i++) { pts[i].X /= fx; pts[i].Y /= fy; }
		if (destSpace == 0 && GdipInvertMatrix(matrix) == 0)
			GdipTransformMatrixPoints(matrix, pts, count);
	}
	GdipDeleteMatrix(matrix);
	return 0;
}

GpStatus GdipTransformPointsI(void *graphics, int destSpace, int srcSpace, GpPoint *pts, int count)
{
	GpPointF f[64];
	GpStatus s;
	int i, n;

	if (!pts || count <= 0 || count > 64)
		return 2;
	for (i = 0; i < count; i++) { f[i].X = (float)pts[i].X; f[i].Y = (float)pts[i].Y; }
	s = GdipTransformPoints(graphics, destSpace, srcSpace, f, count);
	for (i = 0; i < count; i++) {
		n = (int)(f[i].X < 0 ? f[i].X - 0.5f : f[i].X + 0.5f); pts[i].X = n;
		n = (int)(f[i].Y < 0 ? f[i].Y - 0.5f : f[i].Y + 0.5f); pts[i].Y = n;
	}
	return s;
}
