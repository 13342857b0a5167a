/* Stand-in for the Windows system libraries (kernel32, shell32, shlwapi, user32, gdi32, netapi32, mpr) that
 * Galvilix.Utility and Galvilix.Interop call on their job paths; Mono maps them here with <dllmap> in
 * Galvilix.Utility.dll.config and Galvilix.Interop.dll.config. Only the functions those assemblies
 * declare. Volumes, free space and the trash do the real work on Linux (mounts, statvfs, the
 * freedesktop trash), window messages go to Mono's Windows Forms windows on the X display, where
 * text is measured too;
 * application restart gives a plain answer.
 * Mono passes CharSet.Unicode strings as UTF-16 to the ...W name and Ansi/Auto strings as UTF-8. */
#define _GNU_SOURCE
#include <errno.h>
#include <limits.h>
#include <mntent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <time.h>
#include <unistd.h>
#include "xwindow.h"

typedef uint16_t wchar16;

#define DRIVE_UNKNOWN 0
#define DRIVE_NO_ROOT_DIR 1
#define DRIVE_REMOVABLE 2
#define DRIVE_FIXED 3
#define DRIVE_REMOTE 4
#define DRIVE_CDROM 5
#define FILE_READ_ONLY_VOLUME 0x00080000
#define ERROR_BAD_NETPATH 53

/* UTF-16 (BMP) to UTF-8 and back. */
static char *from_w(const wchar16 *w)
{
    size_t n = 0;
    while (w && w[n]) n++;
    char *s = malloc(n * 3 + 1), *p = s;
    for (size_t i = 0; i < n; i++) {
        unsigned c = w[i];
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return s;
}

static wchar16 *to_w(const char *s, wchar16 *out, size_t size)
{
    size_t o = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p && o + 1 < size) {
        unsigned c = *p++;
        if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p++; }
        out[o++] = (wchar16)c;
    }
    out[o] = 0;
    return out;
}

/* A Windows-style path as a Linux path: backslashes become slashes; a trailing "X:" drive colon goes. */
static void unix_path(const char *in, char *out)
{
    size_t n = 0;
    for (; in[n] && n < PATH_MAX - 1; n++) out[n] = in[n] == '\\' ? '/' : in[n];
    out[n] = 0;
    if (n > 0 && out[n - 1] == ':') out[n - 1] = 0;
    if (!out[0]) strcpy(out, "/");
}

/* The mount that holds the path (longest mount point that is a prefix of its real path). */
static int find_mount(const char *path, struct mntent *found, char *buf, size_t bufsize)
{
    char real[PATH_MAX], fixed[PATH_MAX];
    unix_path(path, fixed);
    if (!realpath(fixed, real)) return 0;
    FILE *f = setmntent("/proc/mounts", "r");
    if (!f) return 0;
    size_t best = 0;
    int ok = 0;
    struct mntent m, *e;
    char line[4096];
    while ((e = getmntent_r(f, &m, line, sizeof line))) {
        size_t l = strlen(e->mnt_dir);
        int prefix = strncmp(real, e->mnt_dir, l) == 0 && (real[l] == 0 || real[l] == '/' || l == 1);
        if (prefix && l >= best) {
            best = l;
            snprintf(buf, bufsize, "%s%c%s%c%s%c%s", e->mnt_fsname, 0, e->mnt_dir, 0, e->mnt_type, 0, e->mnt_opts);
            found->mnt_fsname = buf;
            found->mnt_dir = buf + strlen(buf) + 1;
            found->mnt_type = found->mnt_dir + strlen(found->mnt_dir) + 1;
            found->mnt_opts = found->mnt_type + strlen(found->mnt_type) + 1;
            ok = 1;
        }
    }
    endmntent(f);
    return ok;
}

static int removable_device(const char *dev)
{
    char name[256], path[512];
    if (strncmp(dev, "/dev/", 5) != 0) return 0;
    snprintf(name, sizeof name, "%s", dev + 5);
    for (;;) {
        snprintf(path, sizeof path, "/sys/block/%s/removable", name);
        FILE *f = fopen(path, "r");
        if (f) { int c = fgetc(f); fclose(f); return c == '1'; }
        size_t l = strlen(name);
        if (l == 0 || !(name[l - 1] >= '0' && name[l - 1] <= '9')) return 0;
        name[l - 1] = 0; /* sdb1 -> sdb */
    }
}

/* kernel32 GetDriveType: the kind of the volume that holds the path. */
int GetDriveType(const char *root)
{
    struct mntent m;
    char buf[8192];
    if (!root || !find_mount(root, &m, buf, sizeof buf)) return DRIVE_NO_ROOT_DIR;
    if (!strncmp(m.mnt_type, "nfs", 3) || !strcmp(m.mnt_type, "cifs") || !strncmp(m.mnt_type, "smb", 3) || !strcmp(m.mnt_type, "sshfs") || !strcmp(m.mnt_type, "fuse.sshfs"))
        return DRIVE_REMOTE;
    if (!strcmp(m.mnt_type, "iso9660") || !strcmp(m.mnt_type, "udf")) return DRIVE_CDROM;
    if (removable_device(m.mnt_fsname) || !strncmp(m.mnt_dir, "/media/", 7) || !strncmp(m.mnt_dir, "/run/media/", 11))
        return DRIVE_REMOVABLE;
    return DRIVE_FIXED;
}

/* kernel32 GetVolumeInformation: label (the mount folder's name), serial (device number), flags, file system. */
int GetVolumeInformation(const char *root, char *volumeName, int volumeNameSize, int *serial, int *maxComponent,
                         int *flags, char *fsName, int fsNameSize)
{
    struct mntent m;
    char buf[8192];
    struct stat st;
    if (!root || !find_mount(root, &m, buf, sizeof buf) || stat(m.mnt_dir, &st) != 0) return 0;
    const char *label = strrchr(m.mnt_dir, '/');
    label = label && label[1] ? label + 1 : "";
    if (volumeName && volumeNameSize > 0) snprintf(volumeName, volumeNameSize, "%s", label);
    if (fsName && fsNameSize > 0) snprintf(fsName, fsNameSize, "%s", m.mnt_type);
    if (serial) *serial = (int)st.st_dev;
    if (maxComponent) *maxComponent = 255;
    if (flags) *flags = hasmntopt(&m, "ro") ? FILE_READ_ONLY_VOLUME : 0;
    return 1;
}

/* kernel32 GetDiskFreeSpaceEx: free to the caller, total, free in all. */
int GetDiskFreeSpaceEx(const char *path, int64_t *freeAvailable, int64_t *total, int64_t *totalFree)
{
    char p[PATH_MAX];
    struct statvfs s;
    if (!path) return 0;
    unix_path(path, p);
    if (statvfs(p, &s) != 0) return 0;
    if (freeAvailable) *freeAvailable = (int64_t)s.f_bavail * s.f_frsize;
    if (total) *total = (int64_t)s.f_blocks * s.f_frsize;
    if (totalFree) *totalFree = (int64_t)s.f_bfree * s.f_frsize;
    return 1;
}

typedef struct {
    uint16_t wProcessorArchitecture, wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
    uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

/* kernel32 GetSystemInfo: 9 (AMD64) on a 64-bit build, 0 (x86) otherwise. */
void GetSystemInfo(SYSTEM_INFO *info)
{
    memset(info, 0, sizeof *info);
    info->wProcessorArchitecture = sizeof(void *) == 8 ? 9 : 0;
    info->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->dwNumberOfProcessors = (uint32_t)sysconf(_SC_NPROCESSORS_ONLN);
    info->dwAllocationGranularity = 65536;
}

/* kernel32 GetLongPathNameW: the real path. */
int GetLongPathNameW(const wchar16 *shortPath, wchar16 *longPath, int size)
{
    char *s = from_w(shortPath), p[PATH_MAX], real[PATH_MAX];
    unix_path(s, p);
    free(s);
    if (!realpath(p, real)) { errno = ENOENT; return 0; }
    if ((int)strlen(real) >= size) return (int)strlen(real) + 1;
    to_w(real, longPath, size);
    return (int)strlen(real);
}

/* kernel32 RegisterApplicationRestart: there is no restart manager here; S_OK. */
int RegisterApplicationRestartW(const wchar16 *args, int flags) { return 0; }

/* kernel32 SetProcessWorkingSetSize: the kernel manages the working set; success. */
int SetProcessWorkingSetSize(void *process, intptr_t minimum, intptr_t maximum) { return 1; }

/* shlwapi PathIsNetworkPathW: a UNC path, or a path on a network mount. */
int PathIsNetworkPathW(const wchar16 *path)
{
    char *s = from_w(path);
    int net = (s[0] == '\\' && s[1] == '\\') || (s[0] == '/' && s[1] == '/') || GetDriveType(s) == DRIVE_REMOTE;
    free(s);
    return net;
}

/* shell32 SHGetFolderPathW: the program files folders are /usr/local. */
int SHGetFolderPathW(void *hwnd, int csidl, void *token, int flags, wchar16 *path)
{
    to_w("/usr/local", path, 260);
    return 0;
}

typedef struct {
    void *hwnd;
    uint32_t wFunc;
    const wchar16 *pFrom, *pTo;
    uint16_t fFlags;
    int fAnyOperationsAborted;
    void *hNameMappings;
    const wchar16 *lpszProgressTitle;
} SHFILEOPSTRUCTW;

#define FO_DELETE 3
#define FOF_ALLOWUNDO 0x40

/* Moves a file or folder into the user's trash (freedesktop.org trash: files/ and info/). */
static int trash(const char *path)
{
    char real[PATH_MAX], dir[PATH_MAX], files[PATH_MAX], info[PATH_MAX], name[PATH_MAX], target[PATH_MAX * 2];
    if (!realpath(path, real)) return 2;
    const char *data = getenv("XDG_DATA_HOME"), *home = getenv("HOME");
    if (data && *data) snprintf(dir, sizeof dir, "%s/Trash", data);
    else snprintf(dir, sizeof dir, "%s/.local/share/Trash", home ? home : "/tmp");
    snprintf(files, sizeof files, "%s/files", dir);
    snprintf(info, sizeof info, "%s/info", dir);
    char cmd[PATH_MAX * 3];
    snprintf(cmd, sizeof cmd, "mkdir -p '%s' '%s'", files, info);
    if (system(cmd) != 0) return 5;
    const char *base = strrchr(real, '/') + 1;
    for (int i = 0;; i++) {
        if (i == 0) snprintf(name, sizeof name, "%s", base);
        else snprintf(name, sizeof name, "%s.%d", base, i);
        snprintf(target, sizeof target, "%s/%s", files, name);
        if (access(target, F_OK) != 0) break;
    }
    if (rename(real, target) != 0) return 5;
    char infoPath[PATH_MAX * 2], when[32];
    snprintf(infoPath, sizeof infoPath, "%s/%s.trashinfo", info, name);
    time_t now = time(NULL);
    strftime(when, sizeof when, "%Y-%m-%dT%H:%M:%S", localtime(&now));
    FILE *f = fopen(infoPath, "w");
    if (f) { fprintf(f, "[Trash Info]\nPath=%s\nDeletionDate=%s\n", real, when); fclose(f); }
    return 0;
}

/* shell32 SHFileOperationW: deletes each path of the double-null list, into the trash with FOF_ALLOWUNDO. */
int SHFileOperationW(SHFILEOPSTRUCTW *op)
{
    if (op->wFunc != FO_DELETE) return 0x78; /* only deletes are asked for */
    for (const wchar16 *w = op->pFrom; w && *w;) {
        char *s = from_w(w), p[PATH_MAX];
        unix_path(s, p);
        free(s);
        int rc = (op->fFlags & FOF_ALLOWUNDO) ? trash(p) : (remove(p) == 0 ? 0 : 2);
        if (rc) return rc;
        while (*w) w++;
        w++;
    }
    return 0;
}

/* user32 on the X display (xwindow.h): FindWindow finds a Windows Forms window of a program running
 * under Mono by its title and gives its Handle; SendMessage posts the message to it and does not
 * wait for the answer (0). RegisterWindowMessage gives each name its own number in 0xC000-0xFFFF. */
int FindWindow(const char *className, const char *windowName) { return (int)x_find_window(windowName, 1); }
int SendMessage(int hWnd, int msg, int wParam, int lParam) { x_post_message((XID)(unsigned)hWnd, msg, wParam, lParam); return 0; }
int RegisterWindowMessage(const char *message)
{
    unsigned h = 5381;
    for (const char *p = message; p && *p; p++) h = h * 33 + (unsigned char)*p;
    return 0xC000 + (int)(h % 0x4000);
}
/* SetForegroundWindow: the Windows Forms window raised itself (Activate) before it asks; success. */
int SetForegroundWindow(void *hWnd) { return 1; }

/* user32 GetDC/ReleaseDC and gdi32 GetTextExtentPoint32 on the X display: a device context is a
 * graphics context of the window (of the screen for none) on a display connection of its own, with
 * the server's default font, as a Windows one starts with the system font; a text's extent is its
 * width and the font's height in that font. */
typedef struct { short lbearing, rbearing, width, ascent, descent; unsigned short attributes; } XCharStruct;
typedef struct { void *dpy; void *gc; void *font; } DC;

DC *GetDC(XID window)
{
    void *dpy = x_open();
    if (!dpy) return NULL;
    void *(*createGC)(void *, XID, unsigned long, void *) = dlsym(x11, "XCreateGC");
    XID (*gcontext)(void *) = dlsym(x11, "XGContextFromGC");
    void *(*queryFont)(void *, XID) = dlsym(x11, "XQueryFont");
    DC *dc = malloc(sizeof *dc);
    dc->dpy = dpy;
    dc->gc = createGC(dpy, window ? window : pXDefaultRootWindow(dpy), 0, NULL);
    dc->font = queryFont(dpy, gcontext(dc->gc));
    return dc;
}

int ReleaseDC(XID window, DC *dc)
{
    if (!dc) return 0;
    int (*freeFontInfo)(char **, void *, int) = dlsym(x11, "XFreeFontInfo");
    int (*freeGC)(void *, void *) = dlsym(x11, "XFreeGC");
    if (dc->font) freeFontInfo(NULL, dc->font, 1);
    freeGC(dc->dpy, dc->gc);
    pXCloseDisplay(dc->dpy);
    free(dc);
    return 1;
}

int GetTextExtentPoint32(DC *dc, const char *text, int len, int size[2])
{
    if (!dc || !dc->font) return 0;
    int (*extents16)(void *, const unsigned char *, int, int *, int *, int *, XCharStruct *) = dlsym(x11, "XTextExtents16");
    wchar16 w[1024];
    unsigned char chars[2048];
    int n, direction, ascent, descent;
    XCharStruct overall;
    to_w(text, w, 1024);
    for (n = 0; n < len && w[n]; n++) { chars[2 * n] = w[n] >> 8; chars[2 * n + 1] = w[n] & 0xFF; }
    extents16(dc->font, chars, n, &direction, &ascent, &descent, &overall);
    size[0] = overall.width;
    size[1] = ascent + descent;
    return 1;
}

typedef struct { wchar16 *netname; int type; wchar16 *remark; } SHARE_INFO_1;

/* netapi32 NetShareEnum (level 1): the disk shares smbclient lists for the server; 53 (network
 * path not found) when the server cannot be asked. */
int NetShareEnum(const wchar16 *server, int level, void **bufptr, int prefmaxlen, int *entriesread, int *totalentries, int *resume)
{
    char *host = from_w(server), cmd[1024], line[1024];
    *bufptr = NULL;
    *entriesread = *totalentries = 0;
    const char *h = host;
    while (*h == '\\' || *h == '/') h++;
    if (!*h || strchr(h, '\'')) { free(host); return ERROR_BAD_NETPATH; }
    snprintf(cmd, sizeof cmd, "smbclient -g -N -L '%s' 2>/dev/null", h);
    free(host);
    FILE *f = popen(cmd, "r");
    if (!f) return ERROR_BAD_NETPATH;
    int count = 0, cap = 16;
    SHARE_INFO_1 *shares = calloc(cap, sizeof *shares);
    while (fgets(line, sizeof line, f)) {
        if (strncmp(line, "Disk|", 5) != 0) continue;
        char *name = line + 5, *bar = strchr(name, '|');
        if (bar) *bar = 0;
        if (count == cap) shares = realloc(shares, (cap *= 2) * sizeof *shares);
        shares[count].netname = to_w(name, malloc(512 * sizeof(wchar16)), 512);
        shares[count].remark = to_w("", malloc(sizeof(wchar16)), 1);
        shares[count].type = 0;
        count++;
    }
    int status = pclose(f);
    if (status != 0 && count == 0) { free(shares); return ERROR_BAD_NETPATH; }
    *bufptr = shares;
    *entriesread = *totalentries = count;
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}

/* mpr WNetOpenEnumA / WNetEnumResourceA / WNetCloseEnum, for ServerEnum: the computers of the SMB
 * browse list (smbtree -S), one NETRESOURCEA per call, display type server; no computers when the
 * network cannot be browsed. */
typedef struct { int scope, type, displayType, usage; char *localName, *remoteName, *comment, *provider; } NETRESOURCEA;
typedef struct { int count, next; char names[64][256]; } NETENUM;
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_MORE_DATA 234

int WNetOpenEnumA(int scope, int type, int usage, NETRESOURCEA *container, void **handle)
{
    NETENUM *e = calloc(1, sizeof *e);
    *handle = e;
    if (container && container->remoteName) return 0;
    FILE *f = popen("smbtree -N -S 2>/dev/null", "r");
    char line[512];
    while (f && e->count < 64 && fgets(line, sizeof line, f)) {
        char *p = line;
        while (*p == '\t' || *p == ' ') p++;
        if (p == line || strncmp(p, "\\\\", 2) != 0) continue;
        char *end = p + strcspn(p, " \t\r\n");
        *end = 0;
        snprintf(e->names[e->count++], 256, "%s", p);
    }
    if (f) pclose(f);
    return 0;
}

int WNetEnumResourceA(void *handle, unsigned *count, void *buffer, unsigned *bufferSize)
{
    NETENUM *e = handle;
    if (e->next >= e->count) { *count = 0; return ERROR_NO_MORE_ITEMS; }
    const char *name = e->names[e->next];
    if (*bufferSize < sizeof(NETRESOURCEA) + strlen(name) + 1) return ERROR_MORE_DATA;
    NETRESOURCEA *r = buffer;
    memset(r, 0, sizeof *r);
    r->scope = 2; /* RESOURCE_GLOBALNET */
    r->type = 1; /* RESOURCETYPE_DISK */
    r->displayType = 2; /* RESOURCEDISPLAYTYPE_SERVER */
    r->usage = 1; /* RESOURCEUSAGE_CONNECTABLE: not entered as a container */
    r->remoteName = (char *)(r + 1);
    strcpy(r->remoteName, name);
    e->next++;
    *count = 1;
    return 0;
}

int WNetCloseEnum(void *handle)
{
    free(handle);
    return 0;
}
