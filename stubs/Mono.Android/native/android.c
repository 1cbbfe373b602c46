/* Steht für libandroid von Android: die fünf ANativeWindow-Funktionen, die der Host ruft, über dem Speicher der
 * stellvertretenden Surface (Android.Views.Surface), deren Handle auf eine Flaeche zeigt. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int32_t width, height, stride, format; void* bits; uint32_t reserved[6]; } ANativeWindow_Buffer;
typedef struct { int32_t left, top, right, bottom; } ARect;

/* Angelegt, wie Surface in Views.cs sie liest. */
typedef struct {
    int32_t width, height, format, posts;
    uint32_t* bits;
    uint32_t* shown;
    int32_t shownWidth, shownHeight;
} Flaeche;

void* ANativeWindow_fromSurface(void* env, void* surface) { (void)env; return surface; }

void ANativeWindow_release(void* window) { (void)window; }

int32_t ANativeWindow_setBuffersGeometry(Flaeche* w, int32_t width, int32_t height, int32_t format) {
    if (width <= 0 || height <= 0 || (format != 1 && format != 2)) return -22;
    uint32_t* bits = realloc(w->bits, (size_t)width * height * 4);
    if (!bits) return -12;
    w->bits = bits;
    w->width = width; w->height = height; w->format = format;
    return 0;
}

int32_t ANativeWindow_lock(Flaeche* w, ANativeWindow_Buffer* out, ARect* dirty) {
    (void)dirty;
    if (!w->bits) return -22;
    out->width = w->width; out->height = w->height; out->stride = w->width; out->format = w->format;
    out->bits = w->bits;
    return 0;
}

int32_t ANativeWindow_unlockAndPost(Flaeche* w) {
    size_t n = (size_t)w->width * w->height * 4;
    uint32_t* shown = realloc(w->shown, n);
    if (!shown) return -12;
    memcpy(shown, w->bits, n);
    w->shown = shown;
    w->shownWidth = w->width; w->shownHeight = w->height;
    w->posts++;
    return 0;
}
