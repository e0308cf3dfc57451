/*
 * Stand-in for a serial port's modem lines on a pty, loaded with LD_PRELOAD. Mono's
 * SerialPort.Open() sets DTR and RTS, and a pty refuses those ioctls with ENOTTY: here
 * TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC succeed on a terminal that refuses them, with every
 * line reported clear. Every other call goes to libc unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*libc_ioctl)(int, unsigned long, void *);
    va_list arguments;
    void *argument;
    int result;

    va_start(arguments, request);
    argument = va_arg(arguments, void *);
    va_end(arguments);
    if (!libc_ioctl)
        libc_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = libc_ioctl(fd, request, argument);
    if (result < 0 && errno == ENOTTY && isatty(fd) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
