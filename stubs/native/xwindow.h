/* Part of the native stand-ins (shellmenu.c, galvilix.c): top-level windows of the X display found
 * by title, and window messages posted to a Windows Forms program running under Mono. libX11 is
 * opened at run time, so the libraries build and load where it is missing. */
#include <dlfcn.h>
#include <string.h>

typedef unsigned long XID;
typedef struct {
    int type; unsigned long serial; int send_event; void *display; XID window;
    XID message_type; int format; long l[5];
} XClientMessage;

static void *x11;
static void *(*pXOpenDisplay)(const char *);
static int (*pXCloseDisplay)(void *);
static XID (*pXDefaultRootWindow)(void *);
static int (*pXQueryTree)(void *, XID, XID *, XID *, XID **, unsigned int *);
static int (*pXFetchName)(void *, XID, char **);
static int (*pXFree)(void *);
static XID (*pXInternAtom)(void *, const char *, int);
static int (*pXSendEvent)(void *, XID, int, long, void *);
static int (*pXFlush)(void *);

/* The display, or NULL when there is none (or no libX11). */
static void *x_open(void)
{
    if (!x11) {
        x11 = dlopen("libX11.so.6", RTLD_NOW);
        if (!x11) return NULL;
        pXOpenDisplay = dlsym(x11, "XOpenDisplay");
        pXCloseDisplay = dlsym(x11, "XCloseDisplay");
        pXDefaultRootWindow = dlsym(x11, "XDefaultRootWindow");
        pXQueryTree = dlsym(x11, "XQueryTree");
        pXFetchName = dlsym(x11, "XFetchName");
        pXFree = dlsym(x11, "XFree");
        pXInternAtom = dlsym(x11, "XInternAtom");
        pXSendEvent = dlsym(x11, "XSendEvent");
        pXFlush = dlsym(x11, "XFlush");
    }
    return pXOpenDisplay(NULL);
}

static XID x_find_title(void *dpy, XID w, const char *title, int depth)
{
    char *name = NULL;
    XID found = 0;
    if (pXFetchName(dpy, w, &name) && name) {
        if (strcmp(name, title) == 0) found = w;
        pXFree(name);
    }
    if (found || depth == 0) return found;
    XID root, parent, *kids = NULL;
    unsigned int nkids = 0;
    if (pXQueryTree(dpy, w, &root, &parent, &kids, &nkids)) {
        for (unsigned int i = 0; i < nkids && !found; i++)
            found = x_find_title(dpy, kids[i], title, depth - 1);
        if (kids) pXFree(kids);
    }
    return found;
}

/* The top-level window with this title (the class name has no X counterpart); with client set,
 * the window inside it that Mono's Windows Forms knows as the form's Handle. 0 when none. */
static XID x_find_window(const char *title, int client)
{
    void *dpy = title ? x_open() : NULL;
    if (!dpy) return 0;
    XID found = x_find_title(dpy, pXDefaultRootWindow(dpy), title, 2);
    XID root, parent, *kids = NULL;
    unsigned int nkids = 0;
    if (found && client && pXQueryTree(dpy, found, &root, &parent, &kids, &nkids)) {
        if (nkids) found = kids[0];
        if (kids) pXFree(kids);
    }
    pXCloseDisplay(dpy);
    return found;
}

/* Posts a message to a window of a Mono Windows Forms program: Mono reads a client message of type
 * _SWF_PostMessageAtom as (handle, message, wParam, lParam) and hands it to the window's WndProc. */
static int x_post_message(XID window, long msg, long wParam, long lParam)
{
    void *dpy = window ? x_open() : NULL;
    if (!dpy) return 0;
    XClientMessage e = {0};
    e.type = 33; /* ClientMessage */
    e.window = window;
    e.message_type = pXInternAtom(dpy, "_SWF_PostMessageAtom", 0);
    e.format = 32;
    e.l[0] = (long)window; e.l[1] = msg; e.l[2] = wParam; e.l[3] = lParam;
    long pad[24] = {0}; /* XEvent is 24 longs; XSendEvent copies a whole one */
    memcpy(pad, &e, sizeof e);
    int sent = pXSendEvent(dpy, window, 0, 0, pad);
    pXFlush(dpy);
    pXCloseDisplay(dpy);
    return sent;
}
