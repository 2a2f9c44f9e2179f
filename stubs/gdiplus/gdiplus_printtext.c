/* Stand-in for GdipDrawString on a printer page. On a PostScript surface (what Mono prints
 * through) libgdiplus turns page units into points for shapes and clip regions, but lays
 * a string's box out in page units untouched, so with the printer's Display unit (1/100
 * inch) text lands 100/72 too far out and is clipped away by the region it belongs to, and
 * its own clip to the box lands elsewhere again. This turns the box into points the same
 * way and calls libgdiplus's own GdipDrawString with StringFormatFlagsNoClip, so the text is
 * clipped by the caller's clip region alone; on any other surface it passes the call on
 * unchanged. Built into the same library as gdiplus_transform.c (see build.sh). */
#define _GNU_SOURCE
#include <dlfcn.h>

typedef int GpStatus;
typedef struct { float X, Y, Width, Height; } GpRectF;
typedef struct { int backend; void *ct; } GdipGraphicsHead;
typedef GpStatus (*DrawStringFn)(void *, const void *, int, const void *, const GpRectF *, const void *, const void *);

GpStatus GdipGetPageUnit(void *graphics, int *unit);
GpStatus GdipGetPageScale(void *graphics, float *scale);
GpStatus GdipCreateStringFormat(int flags, int language, void **format);
GpStatus GdipDeleteStringFormat(void *format);
GpStatus GdipGetStringFormatFlags(const void *format, int *flags);
GpStatus GdipSetStringFormatFlags(void *format, int flags);
void *cairo_get_target(void *cr);
int cairo_surface_get_type(void *surface);

#define CAIRO_SURFACE_TYPE_PS 2
#define StringFormatFlagsNoClip 0x4000

/* points per page unit: 1 Display, 3 Point, 4 Inch, 5 Document, 6 Millimeter; World and Pixel stay as they are */
static float unit_points(int unit)
{
	switch (unit) {
	case 1: return 0.72f;
	case 4: return 72.0f;
	case 5: return 0.24f;
	case 6: return 72.0f / 25.4f;
	default: return 1.0f;
	}
}

GpStatus GdipDrawString(void *graphics, const void *string, int length, const void *font, const GpRectF *rc, const void *format, const void *brush)
{
	static DrawStringFn real;
	GpRectF box;
	GpStatus status;
	void *noclip = 0;
	int unit = 2, flags = 0;
	float scale = 1.0f, f;
	void *cr;

	if (!real)
		real = (DrawStringFn)dlsym(RTLD_NEXT, "GdipDrawString");
	cr = graphics ? ((GdipGraphicsHead *)graphics)->ct : 0;
	if (!cr || !rc || cairo_surface_get_type(cairo_get_target(cr)) != CAIRO_SURFACE_TYPE_PS)
		return real(graphics, string, length, font, rc, format, brush);
	GdipGetPageUnit(graphics, &unit);
	GdipGetPageScale(graphics, &scale);
	f = unit_points(unit) * (unit == 2 || unit == 0 ? 1.0f : scale);
	box.X = rc->X * f;
	box.Y = rc->Y * f;
	box.Width = rc->Width * f;
	box.Height = rc->Height * f;
	if (format) {
		GdipGetStringFormatFlags(format, &flags);
		GdipSetStringFormatFlags((void *)format, flags | StringFormatFlagsNoClip);
	} else {
		GdipCreateStringFormat(StringFormatFlagsNoClip, 0, &noclip);
	}
	status = real(graphics, string, length, font, &box, format ? format : noclip, brush);
	if (format)
		GdipSetStringFormatFlags((void *)format, flags);
	else
		GdipDeleteStringFormat(noclip);
	return status;
}
