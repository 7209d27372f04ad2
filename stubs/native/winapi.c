/* Stand-in for the Windows calls that the scripts import from shell32.dll and user32.dll, which
 * don't exist here. The build compiles this file once and copies it under each of those names.
 * Shell: a drive is a mount point; its label is the last part of its path ("" for "/"), and a path
 * that does not exist fails. Windows: there is one window, whose styles are kept. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define E_FILE_NOT_FOUND 0x80070002u
#define WINDOW ((void *)1)

/* UTF-16 text as the marshaller passes it, to UTF-8 for the file system. */
static char *to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text[length]) length++;
    char *out = malloc(length * 3 + 1), *p = out;
    for (size_t i = 0; i < length; i++) {
        uint16_t c = text[i];
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* The item list is the drive's path, as UTF-16, allocated with malloc, which Marshal.FreeCoTaskMem
 * frees. */
uint32_t SHParseDisplayName(const uint16_t *name, void *bindContext, void **idList, uint32_t attributesIn, uint32_t *attributesOut)
{
    char *path = to_utf8(name);
    struct stat info;
    int found = stat(path, &info) == 0;
    free(path);
    *attributesOut = 0;
    if (!found) {
        *idList = NULL;
        return E_FILE_NOT_FOUND;
    }
    size_t length = 0;
    while (name[length]) length++;
    uint16_t *copy = malloc((length + 1) * sizeof(uint16_t));
    memcpy(copy, name, (length + 1) * sizeof(uint16_t));
    *idList = copy;
    return 0;
}

/* The returned string is allocated with malloc, which the marshaller frees. */
uint32_t SHGetNameFromIDList(const uint16_t *idList, uint32_t nameType, uint16_t **name)
{
    if (idList == NULL) {
        *name = NULL;
        return E_FILE_NOT_FOUND;
    }
    size_t end = 0;
    while (idList[end]) end++;
    while (end > 0 && (idList[end - 1] == '/' || idList[end - 1] == '\\')) end--;
    size_t start = end;
    while (start > 0 && idList[start - 1] != '/' && idList[start - 1] != '\\') start--;
    *name = malloc((end - start + 1) * sizeof(uint16_t));
    memcpy(*name, idList + start, (end - start) * sizeof(uint16_t));
    (*name)[end - start] = 0;
    return 0;
}

static struct { int32_t index, value; } styles[8];
static int styleCount;

void *GetActiveWindow(void)
{
    return WINDOW;
}

int32_t GetWindowLong(void *window, int32_t index)
{
    for (int i = 0; window == WINDOW && i < styleCount; i++)
        if (styles[i].index == index) return styles[i].value;
    return 0;
}

/* Returns the style's previous value. */
int32_t SetWindowLong(void *window, int32_t index, int32_t value)
{
    if (window != WINDOW) return 0;
    int32_t previous = GetWindowLong(window, index);
    int i = 0;
    while (i < styleCount && styles[i].index != index) i++;
    if (i == styleCount) {
        if (styleCount == 8) return 0;
        styleCount++;
    }
    styles[i].index = index;
    styles[i].value = value;
    return previous;
}
