/*
 * Stand-in for credui.dll (Windows): CredUIPromptForCredentials, used by
 * CredUiHelper.PromptForCredentials. The prompt is text instead of a dialog: the caption (or
 * "Connect to TARGET"), the message and the prompts go to standard error; the user name, the
 * password (not echoed on a terminal) and, with CREDUI_FLAGS_SHOW_SAVE_CHECK_BOX, the save answer
 * (y or n) are lines read from standard input. An empty line keeps what the buffer held. End of
 * input before an answer is the Cancel button: ERROR_CANCELLED. Strings are UTF-16, the lines
 * UTF-8; buffer sizes count UTF-16 units with the terminating null.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INVALID_FLAGS 1004
#define ERROR_CANCELLED 1223
#define CREDUI_FLAGS_DO_NOT_PERSIST 0x2
#define CREDUI_FLAGS_SHOW_SAVE_CHECK_BOX 0x40
#define CREDUI_FLAGS_PERSIST 0x1000
#define CREDUI_FLAGS_KEEP_USERNAME 0x100000
#define CREDUI_FLAGS_ALL 0x1E5FDF

typedef struct {
	int32_t cbSize;
	void *hwndParent;
	const uint16_t *pszMessageText, *pszCaptionText;
	void *hbmBanner;
} CREDUI_INFOW;

static size_t convert(const char *to, const char *from, const void *in, size_t in_len, void *out, size_t out_len)
{
	iconv_t cd = iconv_open(to, from);
	char *src = (char *)in, *dst = out;

	if (cd == (iconv_t)-1)
		return 0;
	iconv(cd, &src, &in_len, &dst, &out_len); /* stops at a bad sequence or a full buffer */
	iconv_close(cd);
	return dst - (char *)out;
}

static void show(const char *prefix, const uint16_t *text)
{
	size_t len = 0;
	char *utf8;

	while (text && text[len])
		len++;
	if (!(utf8 = malloc(len * 3 + 1)))
		return;
	utf8[convert("UTF-8", "UTF-16LE", text, len * 2, utf8, len * 3)] = 0;
	fprintf(stderr, "%s%s", prefix, utf8);
	free(utf8);
}

/* Reads one line from standard input into line (UTF-8, without the newline); -1 at end of input. */
static int read_line(char *line, size_t size, int hidden)
{
	struct termios saved, quiet;
	int echo_off = hidden && tcgetattr(0, &saved) == 0, any = 0;
	size_t len = 0;
	ssize_t got;
	char c;

	if (echo_off) {
		quiet = saved;
		quiet.c_lflag &= ~ECHO;
		tcsetattr(0, TCSANOW, &quiet);
	}
	while ((got = read(0, &c, 1)) == 1 || (got < 0 && errno == EINTR)) {
		if (got != 1)
			continue;
		any = 1;
		if (c == '\n')
			break;
		if (len + 1 < size)
			line[len++] = c;
	}
	if (echo_off) {
		tcsetattr(0, TCSANOW, &saved);
		fputc('\n', stderr);
	}
	if (len && line[len - 1] == '\r')
		len--;
	line[len] = 0;
	return any ? (int)len : -1;
}

/* Asks for one value; a non-empty answer replaces buffer (max units with the null). */
static int ask(const char *prompt, uint16_t *buffer, uint32_t max, int hidden)
{
	char line[4096];
	int len;

	show(prompt, NULL);
	if (!hidden && *buffer) {
		show(" [", buffer);
		show("]", NULL);
	}
	show(": ", NULL);
	len = read_line(line, sizeof line, hidden);
	if (len > 0)
		buffer[convert("UTF-16LE", "UTF-8", line, len, buffer, (max - 1) * 2) / 2] = 0;
	explicit_bzero(line, sizeof line);
	return len >= 0;
}

uint32_t CredUIPromptForCredentials(const CREDUI_INFOW *info, const uint16_t *target, void *reserved,
	uint32_t auth_error, uint16_t *user, uint32_t user_max, uint16_t *password, uint32_t password_max,
	int32_t *save, uint32_t flags)
{
	(void)reserved;
	(void)auth_error;
	if (!target || !*target || !user || !user_max || !password || !password_max
	    || (info && info->cbSize != sizeof *info))
		return ERROR_INVALID_PARAMETER;
	if ((flags & ~CREDUI_FLAGS_ALL) || ((flags & CREDUI_FLAGS_PERSIST) && (flags & CREDUI_FLAGS_DO_NOT_PERSIST))
	    || ((flags & CREDUI_FLAGS_SHOW_SAVE_CHECK_BOX) && !save))
		return ERROR_INVALID_FLAGS;
	if (info && info->pszCaptionText && *info->pszCaptionText)
		show("", info->pszCaptionText);
	else
		show("Connect to ", target);
	if (info && info->pszMessageText)
		show("\n", info->pszMessageText);
	show("\n", NULL);
	if (flags & CREDUI_FLAGS_KEEP_USERNAME) {
		show("User name: ", user);
		show("\n", NULL);
	} else if (!ask("User name", user, user_max, 0))
		return ERROR_CANCELLED;
	if (!ask("Password", password, password_max, 1))
		return ERROR_CANCELLED;
	if (flags & CREDUI_FLAGS_SHOW_SAVE_CHECK_BOX) {
		uint16_t answer[2] = { *save ? 'y' : 'n', 0 };

		if (!ask("Save these credentials (y/n)", answer, 2, 0))
			return ERROR_CANCELLED;
		*save = answer[0] == 'y' || answer[0] == 'Y';
	}
	return 0;
}
