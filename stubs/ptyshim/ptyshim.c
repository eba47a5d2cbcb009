/*
 * Part of the serial-line stand-in: a pseudo-terminal stands in for a serial cable, and this
 * LD_PRELOAD library lets Mono's SerialPort open one. A pty refuses the modem-control ioctls
 * (DTR, RTS) that SerialPort.Open sends; where the real ioctl fails with ENOTTY, these answer
 * success, and every other call goes to the real ioctl unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);
    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    int result = real_ioctl(fd, request, argument);
    if (result < 0 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
        {
            *(int *)argument = 0;
        }
        return 0;
    }
    return result;
}
