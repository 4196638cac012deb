/*
 * Stand-in for user32.dll (Windows): DestroyIcon, used by BitmapTools.DestroyIcon. On Mono the
 * icon handle that Bitmap.GetHicon makes is a libgdiplus image of its own (Icon.FromHandle copies
 * it), so destroying the icon disposes of that image through the libgdiplus that System.Drawing
 * has loaded. Like the real
 * function it returns TRUE when the handle was a valid icon and FALSE otherwise (e.g. null).
 */
#include <dlfcn.h>

typedef int (*dispose_image_fn)(void *image);

int DestroyIcon(void *icon)
{
	static dispose_image_fn dispose_image;

	if (!dispose_image) {
		void *gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY);

		if (!gdiplus)
			return 0;
		dispose_image = (dispose_image_fn)dlsym(gdiplus, "GdipDisposeImage");
		if (!dispose_image)
			return 0;
	}
	return dispose_image(icon) == 0;
}
