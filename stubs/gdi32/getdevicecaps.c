/* Stand-in for Win32 gdi32's GetDeviceCaps, which Mono lacks: Mono maps gdi32 to libgdiplus,
 * which has no GetDeviceCaps. ReportMax.dll.config maps ReportMax's gdi32 calls here.
 * Under Mono, Graphics.GetHdc() hands out libgdiplus's own Graphics, whose second member is
 * the cairo context it draws with; HORZRES and VERTRES are the size of that context's target
 * in device pixels: pixels for a bitmap or window, points turned into dots at the target's
 * resolution for a printer page (a PostScript surface). Other indexes answer 0. */
typedef struct { int backend; void *ct; } GdipGraphicsHead;

void *cairo_get_target(void *cr);
int cairo_surface_get_type(void *surface);
void cairo_surface_get_fallback_resolution(void *surface, double *x, double *y);
void cairo_save(void *cr);
void cairo_restore(void *cr);
void cairo_identity_matrix(void *cr);
void cairo_reset_clip(void *cr);
void cairo_clip_extents(void *cr, double *x1, double *y1, double *x2, double *y2);

#define HORZRES 8
#define VERTRES 10
#define CAIRO_SURFACE_TYPE_PDF 1
#define CAIRO_SURFACE_TYPE_PS 2
#define CAIRO_SURFACE_TYPE_SVG 10

int GetDeviceCaps(void *hdc, int index)
{
	void *cr, *surface;
	double x1 = 0, y1 = 0, x2 = 0, y2 = 0, dpix = 72, dpiy = 72;
	int type;

	if (!hdc || (index != HORZRES && index != VERTRES))
		return 0;
	cr = ((GdipGraphicsHead *)hdc)->ct;
	if (!cr)
		return 0;
	cairo_save(cr);
	cairo_identity_matrix(cr);
	cairo_reset_clip(cr);
	cairo_clip_extents(cr, &x1, &y1, &x2, &y2);
	cairo_restore(cr);
	surface = cairo_get_target(cr);
	type = cairo_surface_get_type(surface);
	if (type == CAIRO_SURFACE_TYPE_PS || type == CAIRO_SURFACE_TYPE_PDF || type == CAIRO_SURFACE_TYPE_SVG)
		cairo_surface_get_fallback_resolution(surface, &dpix, &dpiy);
	if (index == HORZRES)
		return (int)((x2 - x1) * dpix / 72 + 0.5);
	return (int)((y2 - y1) * dpiy / 72 + 0.5);
}
