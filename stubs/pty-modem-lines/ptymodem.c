/*
 * Stand-in for a serial device's modem lines, for tests and the example only: preloaded
 * (LD_PRELOAD) into Mono so that System.IO.Ports.SerialPort can open a socat pty.
 * A pty has no modem lines: TIOCMGET and TIOCMSET on it fail with ENOTTY, which Mono 6.8 reports
 * as an error when it opens the port. Here they succeed, all lines reading as off; every other
 * ioctl is passed on unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *argument;
	int result;

	va_start(args, request);
	argument = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, argument);
	if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
		if (request == TIOCMGET)
			*(int *)argument = 0;
		return 0;
	}
	return result;
}
