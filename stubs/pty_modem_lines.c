/*
 * Stand-in for a USB serial device's modem lines, loaded with LD_PRELOAD under Mono. Mono's
 * SerialPort sets and reads the RTS, DTR and CTS lines through TIOCMGET, TIOCMSET, TIOCMBIS and
 * TIOCMBIC, which a pseudo-terminal refuses with "Inappropriate ioctl for device". For
 * pseudo-terminals only, this keeps those lines in one word here instead; every other ioctl goes
 * to the C library.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int modem_lines;

static int is_pseudo_terminal(int fd)
{
    struct stat st;

    /* Unix98 pseudo-terminal slaves have the major numbers 136 to 143. */
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) &&
           major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*libc_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) &&
        is_pseudo_terminal(fd))
    {
        switch (request)
        {
            case TIOCMGET: *(int *)arg = modem_lines; break;
            case TIOCMSET: modem_lines = *(int *)arg; break;
            case TIOCMBIS: modem_lines |= *(int *)arg; break;
            case TIOCMBIC: modem_lines &= ~*(int *)arg; break;
        }
        return 0;
    }

    if (libc_ioctl == 0)
        libc_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return libc_ioctl(fd, request, arg);
}
