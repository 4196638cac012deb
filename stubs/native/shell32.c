/*
 * Stand-in for shell32.dll (Windows): CommandLineToArgvW, used by
 * CommandLineHelpers.CommandLineToArgs. Splits a UTF-16 command line by Windows' rules: the
 * program name ends at the next quote if it starts with one, else at white space (backslashes are
 * literal in it); after it, space and tab separate arguments outside quotes; 2n backslashes and a
 * quote give n backslashes and open or close quoting; 2n+1 backslashes and a quote give n
 * backslashes and a literal quote; other backslashes are literal; a quote that closes quoting and
 * is followed by another quote gives a literal quote. An empty or null command line gives the
 * path of the running program. The result is one malloc'd block (the pointer array, a null
 * pointer, then the strings), which Marshal.FreeHGlobal (free on Mono) releases.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define BLANK(c) ((c) == ' ' || (c) == '\t')

/* Parses into out (when not null); returns the argument count, and the code units used in *units. */
static int split(const uint16_t *s, uint16_t *out, uint16_t **argv, size_t *units)
{
	uint16_t *d = out;
	size_t n = 0;
	int argc = 0, quoted = 0;

#define PUT(c) do { uint16_t c_ = (c); if (out) d[n] = c_; n++; } while (0)
	if (argv)
		argv[argc] = d;
	argc++;
	if (*s == '"') {
		for (s++; *s && *s != '"'; s++)
			PUT(*s);
		if (*s)
			s++;
	} else {
		for (; *s && !BLANK(*s); s++)
			PUT(*s);
	}
	PUT(0);
	for (;;) {
		while (BLANK(*s))
			s++;
		if (!*s)
			break;
		if (argv)
			argv[argc] = d + n;
		argc++;
		while (*s && (quoted || !BLANK(*s))) {
			size_t slashes = 0;

			while (*s == '\\') {
				slashes++;
				s++;
			}
			if (*s != '"') {
				for (; slashes; slashes--)
					PUT('\\');
				if (*s && (quoted || !BLANK(*s)))
					PUT(*s++);
				continue;
			}
			for (; slashes > 1; slashes -= 2)
				PUT('\\');
			s++;
			if (slashes) {
				PUT('"');
			} else if (!quoted) {
				quoted = 1;
			} else {
				quoted = 0;
				if (*s == '"') {
					PUT('"');
					s++;
				}
			}
		}
		PUT(0);
		quoted = 0;
	}
#undef PUT
	*units = n;
	return argc;
}

static uint16_t *utf8_to_utf16(const char *text)
{
	size_t in_left = strlen(text), out_left = (in_left + 1) * 2;
	uint16_t *result = calloc(in_left + 1, 2);
	char *in = (char *)text, *out = (char *)result;
	iconv_t cd = iconv_open("UTF-16LE", "UTF-8");

	if (cd == (iconv_t)-1 || !result || iconv(cd, &in, &in_left, &out, &out_left) == (size_t)-1) {
		free(result);
		result = NULL;
	}
	if (cd != (iconv_t)-1)
		iconv_close(cd);
	return result;
}

uint16_t **CommandLineToArgvW(const uint16_t *cmdline, int *argc_out)
{
	uint16_t *program = NULL, **argv;
	size_t units;
	int argc = 1;

	if (!argc_out)
		return NULL;
	if (!cmdline || !*cmdline) {
		char path[4096];
		ssize_t len = readlink("/proc/self/exe", path, sizeof path - 1);

		if (len < 0)
			return NULL;
		path[len] = 0;
		if (!(program = utf8_to_utf16(path)))
			return NULL;
		for (units = 1; program[units - 1]; units++)
			;
	} else {
		argc = split(cmdline, NULL, NULL, &units);
	}
	argv = malloc((argc + 1) * sizeof *argv + units * sizeof **argv);
	if (argv) {
		if (program)
			memcpy(argv[0] = (uint16_t *)(argv + 2), program, units * 2);
		else
			split(cmdline, (uint16_t *)(argv + argc + 1), argv, &units);
		argv[argc] = NULL;
		*argc_out = argc;
	}
	free(program);
	return argv;
}
