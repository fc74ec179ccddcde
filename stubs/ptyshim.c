/* Stand-in for a real serial port's modem lines: an LD_PRELOAD shim. Mono's SerialPort.Open sets
 * DTR/RTS through TIOCMGET/TIOCMSET, which a pseudo-terminal refuses with ENOTTY, so Open fails on
 * the stand-in device (stubs/devsim.py). Where the real ioctl fails so, this answers those requests
 * from a kept line state. Build: gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, request, arg);
    if (r != -1 || errno != ENOTTY)
        return r;
    int *bits = arg;
    switch (request) {
    case TIOCMGET: *bits = lines; return 0;
    case TIOCMSET: lines = *bits; return 0;
    case TIOCMBIS: lines |= *bits; return 0;
    case TIOCMBIC: lines &= ~*bits; return 0;
    }
    return r;
}
