/* Stand-in for Windows' user32.dll, built as libuser32.so: EnumWindows over the top-level
   windows of the X display (the root window's children). */
#include <X11/Xlib.h>

typedef int (*WndEnumProc)(void *hWnd, void *lParam);

int EnumWindows(WndEnumProc callback, void *lParam)
{
    Display *display = XOpenDisplay(NULL);
    Window root, parent, *children = NULL;
    unsigned int count = 0;
    if (!display)
        return 0;
    XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count);
    for (unsigned int i = 0; i < count && callback((void *)children[i], lParam); i++)
        ;
    if (children)
        XFree(children);
    XCloseDisplay(display);
    return 1;
}
