/* Stand-in for the ElraTra program, built as the native program file ElraTra.exe: prints its
   arguments on one line and shows one X window titled with them until it is closed. */
#include <stdio.h>
#include <string.h>
#include <X11/Xlib.h>

int main(int argc, char **argv)
{
    char title[4096] = "";
    for (int i = 1; i < argc; i++)
    {
        if (i > 1)
            strncat(title, " ", sizeof title - strlen(title) - 1);
        strncat(title, argv[i], sizeof title - strlen(title) - 1);
    }
    printf("%s\n", title);
    fflush(stdout);

    Display *display = XOpenDisplay(NULL);
    if (!display)
        return 1;
    Window window = XCreateSimpleWindow(display, DefaultRootWindow(display), 0, 0, 320, 120, 1,
        BlackPixel(display, 0), WhitePixel(display, 0));
    Atom deleteWindow = XInternAtom(display, "WM_DELETE_WINDOW", False);
    XSetWMProtocols(display, window, &deleteWindow, 1);
    XStoreName(display, window, title);
    XMapWindow(display, window);
    for (XEvent event;;)
    {
        XNextEvent(display, &event);
        if (event.type == ClientMessage && (Atom)event.xclient.data.l[0] == deleteWindow)
            break;
    }
    XCloseDisplay(display);
    return 0;
}
