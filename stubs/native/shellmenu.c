/*
 * Stand-in for the parts of user32.dll and shell32.dll that the Explorer shell extension (Obveto)
 * and its example host call. Windows and Explorer do not exist here; this library keeps real
 * popup menus in memory (items inserted, read back by id) so a host can list and invoke them,
 * reads the HDROP blocks and item id lists a host builds the Windows way, and finds top-level
 * windows by title on the X display. Mapped by <dllmap> in Obveto.dll.config and ObvetoHost.exe.config.
 * Built by gcc from Obveto/Obveto.csproj into bin/libshellmenu.so.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "xwindow.h"

typedef uint32_t UINT;
typedef int BOOL;

/* MENUITEMINFO as Windows lays it out (and as the callers marshal it). */
typedef struct {
    UINT cbSize, fMask, fType, fState, wID;
    void *hSubMenu, *hbmpChecked, *hbmpUnchecked, *dwItemData;
    char *dwTypeData;
    UINT cch;
    void *hbmpItem;
} MENUITEMINFO;

typedef struct {
    UINT cbSize, fMask, dwStyle, cyMax;
    void *hbrBack;
    UINT dwContextHelpID;
    void *dwMenuData;
} MENUINFO;

#define MIIM_STATE 0x1
#define MIIM_ID 0x2
#define MIIM_SUBMENU 0x4
#define MIIM_TYPE 0x10
#define MIIM_DATA 0x20
#define MIIM_STRING 0x40
#define MIIM_BITMAP 0x80
#define MIIM_FTYPE 0x100
#define MF_BITMAP 0x4
#define MF_POPUP 0x10
#define MF_BYPOSITION 0x400
#define MF_SEPARATOR 0x800
#define MIM_STYLE 0x10

typedef struct {
    UINT fType, fState, wID;
    void *hSubMenu, *dwItemData, *hbmpItem;
    char *text;
} Item;

typedef struct {
    UINT style;
    int count, size;
    Item *items;
} Menu;

void *CreatePopupMenu(void)
{
    return calloc(1, sizeof(Menu));
}

BOOL SetMenuInfo(Menu *menu, const MENUINFO *mi)
{
    if (!menu || !mi) return 0;
    if (mi->fMask & MIM_STYLE) menu->style = mi->dwStyle;
    return 1;
}

static Item *insert_at(Menu *menu, int pos)
{
    if (menu->count == menu->size) {
        menu->size = menu->size ? menu->size * 2 : 8;
        menu->items = realloc(menu->items, menu->size * sizeof(Item));
    }
    if (pos < 0 || pos > menu->count) pos = menu->count;
    memmove(menu->items + pos + 1, menu->items + pos, (menu->count - pos) * sizeof(Item));
    menu->count++;
    memset(menu->items + pos, 0, sizeof(Item));
    return menu->items + pos;
}

static int find_by_command(Menu *menu, UINT id)
{
    for (int i = 0; i < menu->count; i++)
        if (menu->items[i].wID == id) return i;
    return -1;
}

/* As Windows does: a string item with no text and no bitmap is shown as a separator. */
static void settle_type(Item *it)
{
    if (!(it->fType & (MF_BITMAP | MF_SEPARATOR)) && !it->text && !it->hbmpItem)
        it->fType |= MF_SEPARATOR;
}

BOOL InsertMenuItem(Menu *menu, UINT item, BOOL byPosition, const MENUITEMINFO *mii)
{
    if (!menu || !mii) return 0;
    int pos = byPosition ? (int)item : find_by_command(menu, item);
    Item *it = insert_at(menu, pos);
    if (mii->fMask & (MIIM_FTYPE | MIIM_TYPE)) it->fType = mii->fType;
    if (mii->fMask & MIIM_STATE) it->fState = mii->fState;
    if (mii->fMask & MIIM_ID) it->wID = mii->wID;
    if (mii->fMask & MIIM_SUBMENU) it->hSubMenu = mii->hSubMenu;
    if (mii->fMask & MIIM_DATA) it->dwItemData = mii->dwItemData;
    if (mii->fMask & MIIM_BITMAP) it->hbmpItem = mii->hbmpItem;
    if ((mii->fMask & (MIIM_STRING | MIIM_TYPE)) && mii->dwTypeData && !(it->fType & (MF_BITMAP | MF_SEPARATOR)))
        it->text = strdup(mii->dwTypeData);
    settle_type(it);
    return 1;
}

int InsertMenu(Menu *menu, int position, UINT flags, uintptr_t idNewItem, void *newItem)
{
    if (!menu) return 0;
    Item *it = insert_at(menu, (flags & MF_BYPOSITION) ? position : find_by_command(menu, (UINT)position));
    it->fType = flags & (MF_BITMAP | MF_SEPARATOR);
    if (flags & MF_POPUP) it->hSubMenu = (void *)idNewItem;
    else it->wID = (UINT)idNewItem;
    if (flags & MF_BITMAP) it->hbmpItem = newItem;
    else if (!(flags & MF_SEPARATOR) && newItem) it->text = strdup((const char *)newItem);
    settle_type(it);
    return 1;
}

int GetMenuItemCount(Menu *menu)
{
    return menu ? menu->count : -1;
}

BOOL GetMenuItemInfo(Menu *menu, UINT item, BOOL byPosition, MENUITEMINFO *mii)
{
    int pos = !menu ? -1 : byPosition ? (int)item : find_by_command(menu, item);
    if (pos < 0 || pos >= menu->count || !mii) return 0;
    Item *it = menu->items + pos;
    if (mii->fMask & (MIIM_FTYPE | MIIM_TYPE)) mii->fType = it->fType;
    if (mii->fMask & MIIM_STATE) mii->fState = it->fState;
    if (mii->fMask & MIIM_ID) mii->wID = it->wID;
    if (mii->fMask & MIIM_SUBMENU) mii->hSubMenu = it->hSubMenu;
    if (mii->fMask & MIIM_DATA) mii->dwItemData = it->dwItemData;
    if (mii->fMask & MIIM_BITMAP) mii->hbmpItem = it->hbmpItem;
    if (mii->fMask & (MIIM_STRING | MIIM_TYPE)) {
        UINT len = it->text ? (UINT)strlen(it->text) : 0;
        if (mii->dwTypeData && mii->cch > 0) {
            UINT n = len < mii->cch - 1 ? len : mii->cch - 1;
            if (n) memcpy(mii->dwTypeData, it->text, n);
            mii->dwTypeData[n] = 0;
            mii->cch = n;
        } else {
            mii->cch = len;
        }
    }
    return 1;
}

/* DROPFILES header of an HDROP block; the file list starts pFiles bytes in, each name ends
 * with a NUL and the list with an empty name. fWide marks UTF-16 names. */
typedef struct {
    UINT pFiles;
    int32_t x, y;
    BOOL fNC, fWide;
} DROPFILES;

static int utf16_to_utf8(const uint16_t *s, char *out)
{
    int n = 0;
    for (; *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        if (c < 0x80) { if (out) out[n] = (char)c; n += 1; }
        else if (c < 0x800) { if (out) { out[n] = 0xC0 | (c >> 6); out[n + 1] = 0x80 | (c & 0x3F); } n += 2; }
        else if (c < 0x10000) { if (out) { out[n] = 0xE0 | (c >> 12); out[n + 1] = 0x80 | ((c >> 6) & 0x3F); out[n + 2] = 0x80 | (c & 0x3F); } n += 3; }
        else { if (out) { out[n] = 0xF0 | (c >> 18); out[n + 1] = 0x80 | ((c >> 12) & 0x3F); out[n + 2] = 0x80 | ((c >> 6) & 0x3F); out[n + 3] = 0x80 | (c & 0x3F); } n += 4; }
    }
    return n;
}

UINT DragQueryFile(const DROPFILES *hDrop, UINT iFile, char *buffer, int cch)
{
    if (!hDrop) return 0;
    const char *p = (const char *)hDrop + hDrop->pFiles;
    UINT i = 0;
    char *name = NULL;
    int len = 0;
    for (;; i++) {
        if (hDrop->fWide) {
            const uint16_t *w = (const uint16_t *)p;
            if (!*w) break;
            int wl = 0;
            while (w[wl]) wl++;
            if (i == iFile) {
                len = utf16_to_utf8(w, NULL);
                name = malloc(len + 1);
                utf16_to_utf8(w, name);
                name[len] = 0;
                break;
            }
            p += (wl + 1) * 2;
        } else {
            if (!*p) break;
            if (i == iFile) { len = (int)strlen(p); name = strdup(p); break; }
            p += strlen(p) + 1;
        }
    }
    if (iFile == 0xFFFFFFFFu) return i;
    if (!name) return 0;
    if (buffer && cch > 0) {
        if (len > cch - 1) len = cch - 1;
        memcpy(buffer, name, len);
        buffer[len] = 0;
    }
    free(name);
    return (UINT)len;
}

/* Item id list: SHITEMID entries (USHORT cb, then cb - 2 bytes) ended by cb = 0. The host's
 * file-system ids each hold one path name (UTF-8, NUL-ended); the path is the names joined by
 * backslashes, as Explorer shows it. An empty list (no file-system folder) gives FALSE. */
BOOL SHGetPathFromIDList(const uint8_t *pidl, char *path)
{
    if (!path) return 0;
    path[0] = 0;
    if (!pidl) return 0;
    int n = 0, items = 0;
    for (uint16_t cb; (cb = (uint16_t)(pidl[0] | (pidl[1] << 8))) != 0; pidl += cb, items++) {
        int l = (int)strnlen((const char *)pidl + 2, cb - 2);
        if (n + l + 2 > 260) return 0;
        if (items) path[n++] = '\\';
        memcpy(path + n, pidl + 2, l);
        n += l;
    }
    path[n] = 0;
    return items > 0;
}

/* Finds a top-level window by title on the X display (xwindow.h). Returns the X window id, or 0
 * when there is no display or no such window. */
intptr_t FindWindow(const char *className, const char *title)
{
    (void)className;
    return (intptr_t)x_find_window(title, 0);
}
