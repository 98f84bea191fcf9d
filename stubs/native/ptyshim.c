/* Stand-in for the modem lines of a serial port, preloaded with LD_PRELOAD: a pseudo-terminal refuses
 * TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC, which Mono's SerialPort.Open needs. When the real call
 * fails, these answer from modem-line bits kept here; every other call passes through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

static int modem_bits;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    int *bits = va_arg(args, int *);
    va_end(args);
    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, bits);
    if (result == -1)
    {
        switch (request)
        {
        case TIOCMGET: *bits = modem_bits; return 0;
        case TIOCMSET: modem_bits = *bits; return 0;
        case TIOCMBIS: modem_bits |= *bits; return 0;
        case TIOCMBIC: modem_bits &= ~*bits; return 0;
        }
    }
    return result;
}
