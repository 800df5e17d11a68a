/* A plain stand-in for Windows CE's coredll.dll, built as libcoredll.so for Mono. It answers the six
 * calls that ShellIconCache and BMPtoIcon make. Icons and bitmaps are libgdiplus images (GpBitmap
 * pointers), as System.Drawing's handles are under Mono. A system image list handle is its icon size. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

struct GdiplusStartupInput { uint32_t version; void *callback; int suppress_thread, suppress_codecs; };
int GdiplusStartup(uintptr_t *token, const struct GdiplusStartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipCloneImage(void *image, void **clone);
int GdipDisposeImage(void *image);

/* Layouts as Mono marshals the C# declarations: SHFILEINFO's leading fields, and ICONINFO. */
typedef struct { void *hIcon; int iIcon; unsigned dwAttributes; } SHFILEINFO;
typedef struct { int fIcon; unsigned xHotspot, yHotspot; void *hbmMask, *hbmColor; } ICONINFO;

static char **types; /* "/" for folders, else an extension ("" for none); its position is its icon index */
static int type_count;

__attribute__((constructor)) static void start_gdiplus(void)
{
    uintptr_t token;
    struct GdiplusStartupInput input = { 1, NULL, 0, 0 };
    GdiplusStartup(&token, &input, NULL);
}

int GetSystemMetrics(int index)
{
    return index == 11 || index == 12 ? 32 : index == 49 || index == 50 ? 16 : 0;
}

void *SHGetFileInfo(const char *path, unsigned attributes, SHFILEINFO *info, unsigned size, unsigned flags)
{
    struct stat st;
    const char *name = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    const char *ext = stat(path, &st) == 0 && S_ISDIR(st.st_mode) ? "/" : strrchr(name, '.') ? strrchr(name, '.') : "";
    int i = 0;
    while (i < type_count && strcasecmp(types[i], ext) != 0)
        i++;
    if (i == type_count)
    {
        types = realloc(types, (type_count + 1) * sizeof *types);
        types[type_count++] = strdup(ext);
    }
    info->iIcon = i;
    return (void *)(intptr_t)(flags & 1 ? 16 : 32);
}

void *ImageList_GetIcon(void *list, int index, unsigned flags)
{
    void *icon = NULL;
    int size = (int)(intptr_t)list;
    GdipCreateBitmapFromScan0(size, size, 0, 0x26200A, NULL, &icon);
    return icon;
}

void *CreateIconIndirect(ICONINFO *info)
{
    void *icon = NULL;
    GdipCloneImage(info->hbmColor, &icon);
    return icon;
}

int DestroyIcon(void *icon)
{
    return GdipDisposeImage(icon) == 0;
}

int DeleteObject(void *object)
{
    return GdipDisposeImage(object) == 0;
}
