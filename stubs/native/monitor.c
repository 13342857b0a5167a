/* Native stand-in for the Windows functions the tray monitor (GartelixBackup.exe) calls itself:
 * user32 GetLastInputInfo and TrackPopupMenuEx, shell32 ShellExecute. Mono maps them here with
 * <dllmap> in GartelixBackup.exe.config. GetLastInputInfo asks the X server how long the user has
 * been idle (MIT-SCREEN-SAVER through libXss, opened at run time); ShellExecute opens the file or
 * folder with xdg-open; TrackPopupMenuEx cannot show a Windows Forms menu from here and shows none. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <time.h>

extern char **environ;

typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;
typedef struct { unsigned long window; int state; int kind; unsigned long til_or_since; unsigned long idle; unsigned long eventMask; } XScreenSaverInfo;

/* The tick Mono's Environment.TickCount counts: milliseconds of the boot-time clock. */
static uint32_t tick_count(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_BOOTTIME, &ts);
    return (uint32_t)(ts.tv_sec * 1000ULL + ts.tv_nsec / 1000000);
}

/* The tick of the user's last input: now less the X server's idle time. FALSE without a display. */
int GetLastInputInfo(LASTINPUTINFO *info)
{
    static void *x11, *xss;
    if (!x11) x11 = dlopen("libX11.so.6", RTLD_NOW);
    if (!xss) xss = dlopen("libXss.so.1", RTLD_NOW);
    if (!x11 || !xss || !info) return 0;
    void *(*openDisplay)(const char *) = dlsym(x11, "XOpenDisplay");
    int (*closeDisplay)(void *) = dlsym(x11, "XCloseDisplay");
    unsigned long (*rootWindow)(void *) = dlsym(x11, "XDefaultRootWindow");
    int (*free_)(void *) = dlsym(x11, "XFree");
    XScreenSaverInfo *(*allocInfo)(void) = dlsym(xss, "XScreenSaverAllocInfo");
    int (*queryInfo)(void *, unsigned long, XScreenSaverInfo *) = dlsym(xss, "XScreenSaverQueryInfo");
    void *dpy = openDisplay(NULL);
    if (!dpy) return 0;
    XScreenSaverInfo *ssi = allocInfo();
    int ok = ssi && queryInfo(dpy, rootWindow(dpy), ssi);
    if (ok) info->dwTime = tick_count() - (uint32_t)ssi->idle;
    if (ssi) free_(ssi);
    closeDisplay(dpy);
    return ok;
}

int TrackPopupMenuEx(void *menu, unsigned flags, int x, int y, void *window, void *params)
{
    return 0;
}

/* Opens the file or folder ("open", "explore") with the desktop's handler; above 32 is success. */
int ShellExecute(int hwnd, const char *operation, const char *file, const char *parameters, const char *directory, int show)
{
    if (!file || !*file) return 2; /* ERROR_FILE_NOT_FOUND */
    char *argv[] = { "xdg-open", (char *)file, NULL };
    pid_t pid;
    if (posix_spawnp(&pid, "xdg-open", NULL, NULL, argv, environ) != 0) return 31; /* SE_ERR_NOASSOC */
    return 42;
}
