/*
 * Stand-in for kernel32.dll (Windows): the console functions that ConsoleHelper calls
 * (AttachConsole, AllocConsole, FreeConsole, SetConsoleTitle, GetStdHandle, SetStdHandle). A
 * terminal stands for the console, and the process starts without one, like a Windows program:
 * AttachConsole(pid) attaches to the controlling terminal that process pid (-1: the parent) shares
 * with this one; AllocConsole opens this process's controlling terminal or, without one, a new
 * pseudo-terminal; FreeConsole closes it; SetConsoleTitle sends the title escape sequence to it.
 * Standard handles are slots as on Windows: the console's handles are 3, 7 and 11 (input, output,
 * error); a standard stream that is no terminal starts with the handle (fd + 1) * 4 of its file
 * descriptor, the others with none; a new console fills the slots that have none.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define STD_INPUT_HANDLE 0xFFFFFFF6u
#define INVALID_HANDLE_VALUE ((intptr_t)-1)

static int console = -1, pty_master = -1, slots_ready;
static intptr_t slots[3];

static void init_slots(void)
{
	int fd;

	if (slots_ready)
		return;
	slots_ready = 1;
	for (fd = 0; fd < 3; fd++)
		slots[fd] = fcntl(fd, F_GETFD) != -1 && !isatty(fd) ? (fd + 1) * 4 : 0;
}

static int take_console(int fd)
{
	int i;

	init_slots();
	console = fd;
	for (i = 0; i < 3; i++)
		if (!slots[i])
			slots[i] = 3 + 4 * i;
	return 1;
}

/* The controlling terminal of process pid (0: none), as tty_nr in /proc/PID/stat. */
static unsigned terminal_of(int pid)
{
	char path[64], text[1024], *end;
	unsigned tty_nr = 0;
	ssize_t len;
	int fd;

	snprintf(path, sizeof path, "/proc/%d/stat", pid);
	if ((fd = open(path, O_RDONLY)) < 0)
		return 0;
	len = read(fd, text, sizeof text - 1);
	close(fd);
	text[len > 0 ? len : 0] = 0;
	/* after "pid (comm)": state, ppid, pgrp, session, tty_nr */
	if (!(end = strrchr(text, ')')) || sscanf(end + 1, " %*c %*d %*d %*d %u", &tty_nr) != 1)
		return 0;
	return tty_nr;
}

int AttachConsole(uint32_t process_id)
{
	unsigned terminal = terminal_of(process_id == (uint32_t)-1 ? (int)getppid() : (int)process_id);
	int fd;

	if (console != -1 || !terminal || terminal != terminal_of(getpid()))
		return 0;
	if ((fd = open("/dev/tty", O_RDWR | O_NOCTTY)) < 0)
		return 0;
	return take_console(fd);
}

int AllocConsole(void)
{
	int fd;

	if (console != -1)
		return 0;
	if ((fd = open("/dev/tty", O_RDWR | O_NOCTTY)) >= 0)
		return take_console(fd);
	if ((pty_master = posix_openpt(O_RDWR | O_NOCTTY)) < 0)
		return 0;
	if (grantpt(pty_master) != 0 || unlockpt(pty_master) != 0
	    || (fd = open(ptsname(pty_master), O_RDWR | O_NOCTTY | O_NONBLOCK)) < 0) {
		close(pty_master);
		pty_master = -1;
		return 0;
	}
	return take_console(fd);
}

int FreeConsole(void)
{
	if (console == -1)
		return 0;
	close(console);
	console = -1;
	if (pty_master != -1)
		close(pty_master);
	pty_master = -1;
	return 1;
}

int SetConsoleTitle(const char *title)
{
	char buffer[1024];
	int len;

	if (console == -1 || !title)
		return 0;
	len = snprintf(buffer, sizeof buffer, "\033]0;%s\007", title);
	return len > 0 && len < (int)sizeof buffer && write(console, buffer, len) == len;
}

intptr_t GetStdHandle(uint32_t which)
{
	uint32_t i = STD_INPUT_HANDLE - which;

	if (i > 2)
		return INVALID_HANDLE_VALUE;
	init_slots();
	return slots[i];
}

int SetStdHandle(uint32_t which, intptr_t handle)
{
	uint32_t i = STD_INPUT_HANDLE - which;

	if (i > 2)
		return 0;
	init_slots();
	slots[i] = handle;
	return 1;
}
