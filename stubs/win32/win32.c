/*
 * Stand-in for the Windows API functions (user32.dll, gdi32.dll) that PimsDoctor.dll imports.
 * They do not exist under Mono on Linux; PimsDoctor.dll.config maps both DLLs to this library.
 * A plain stand-in: window style, position and parent calls succeed and change nothing,
 * messages return 0, and the memory device context of DoubleBuffer is a GDI+ graphics object
 * made through libgdiplus, which is what Graphics.FromHdc takes under Mono. EndPaint hands the
 * window back to Mono's own paint (PaintDone.cs), since nothing here reaches the screen.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>

typedef void (*PaintDoneFn)(void *window);

#define PIXEL_FORMAT_32BPP_ARGB 0x26200A
#define MAX_OBJECTS 64

static PaintDoneFn paintDone;
/* What this library made, so that DeleteDC and DeleteObject free only those. */
static void *graphics[MAX_OBJECTS], *graphicsBitmap[MAX_OBJECTS], *bitmaps[MAX_OBJECTS];

static void *gdiplus(const char *name)
{
	void *library = dlopen("libgdiplus.so.0", RTLD_LAZY);
	return library ? dlsym(library, name) : NULL;
}

static void *create_bitmap(int width, int height)
{
	int (*create)(int, int, int, int, void *, void **) = gdiplus("GdipCreateBitmapFromScan0");
	void *bitmap = NULL;
	if (create)
		create(width > 0 ? width : 1, height > 0 ? height : 1, 0, PIXEL_FORMAT_32BPP_ARGB, NULL, &bitmap);
	return bitmap;
}

static int find(void **table, void *object)
{
	for (int i = 0; i < MAX_OBJECTS; i++)
		if (table[i] == object)
			return i;
	return -1;
}

/* Called once by PaintDone.cs with the function that paints a window the way Mono does. */
void SetPaintDone(PaintDoneFn done) { paintDone = done; }

/* user32 */
intptr_t SendMessage(void *window, int message, void *wParam, void *lParam) { return 0; }
int PostMessageA(void *window, unsigned message, void *wParam, void *lParam) { return 1; }
int GetWindowLong(void *window, int index) { return 0; }
int SetWindowLong(void *window, int index, int value) { return 0; }
int SetWindowPos(void *window, void *after, int x, int y, int cx, int cy, unsigned flags) { return 1; }
int SetParent(void *child, void *parent) { return 0; }
int GetParent(void *window) { return 0; }
int GetWindowRect(void *window, int *rect) { memset(rect, 0, 4 * sizeof(int)); return 1; }
int FillRect(void *dc, void *rect, void *brush) { return 1; }

void *BeginPaint(void *window, void *paint)
{
	/* The paint structure: a device context, then fifteen ints. */
	memset(paint, 0, sizeof(void *) + 15 * sizeof(int));
	return NULL;
}

int EndPaint(void *window, void *paint)
{
	if (paintDone)
		paintDone(window);
	return 1;
}

/* gdi32 */
void *CreateCompatibleDC(void *dc)
{
	int (*context)(void *, void **) = gdiplus("GdipGetImageGraphicsContext");
	void *bitmap = create_bitmap(1, 1), *result = NULL;
	int slot = find(graphics, NULL);
	if (!bitmap || !context || context(bitmap, &result) != 0)
		return NULL;
	if (slot >= 0)
	{
		graphics[slot] = result;
		graphicsBitmap[slot] = bitmap;
	}
	return result;
}

/* Nothing is ever drawn into it (the memory context has its own bitmap), so it stays 1 by 1
   instead of taking the window's size on every paint. */
void *CreateCompatibleBitmap(void *dc, int width, int height)
{
	void *bitmap = create_bitmap(1, 1);
	int slot = find(bitmaps, NULL);
	if (slot >= 0)
		bitmaps[slot] = bitmap;
	return bitmap;
}

void *CreateSolidBrush(int color) { return NULL; }
void *SelectObject(void *dc, void *object) { return NULL; }
int BitBlt(void *dest, int x, int y, int width, int height, void *source, int sx, int sy, int rop) { return 1; }

int DeleteDC(void *dc)
{
	int slot = dc ? find(graphics, dc) : -1;
	if (slot >= 0)
	{
		((int (*)(void *))gdiplus("GdipDeleteGraphics"))(dc);
		((int (*)(void *))gdiplus("GdipDisposeImage"))(graphicsBitmap[slot]);
		graphics[slot] = graphicsBitmap[slot] = NULL;
	}
	return 1;
}

int DeleteObject(void *object)
{
	int slot = object ? find(bitmaps, object) : -1;
	if (slot >= 0)
	{
		((int (*)(void *))gdiplus("GdipDisposeImage"))(object);
		bitmaps[slot] = NULL;
	}
	return 1;
}
