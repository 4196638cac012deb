/*
 * Stand-in for shlwapi.dll (Windows): StrCmpLogicalW, used by NaturalStringComparer through
 * SafeNativeMethods. Strings come as UTF-16 code units. Runs of digits compare by their numeric
 * value (of any length) and sort before other characters; everything else compares code unit by
 * code unit without regard to case.
 */
#include <locale.h>
#include <stdint.h>
#include <wctype.h>

static int is_digit(uint16_t c)
{
	return c >= '0' && c <= '9';
}

static wint_t fold(uint16_t c)
{
	static locale_t utf8;

	if (!utf8)
		utf8 = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
	return utf8 ? towlower_l(c, utf8) : towlower(c);
}

int StrCmpLogicalW(const uint16_t *a, const uint16_t *b)
{
	while (*a && *b) {
		if (is_digit(*a) && is_digit(*b)) {
			const uint16_t *ea, *eb;
			long la, lb;

			while (*a == '0')
				a++;
			while (*b == '0')
				b++;
			for (ea = a; is_digit(*ea); ea++)
				;
			for (eb = b; is_digit(*eb); eb++)
				;
			la = ea - a;
			lb = eb - b;
			if (la != lb)
				return la < lb ? -1 : 1;
			for (; a < ea; a++, b++)
				if (*a != *b)
					return *a < *b ? -1 : 1;
			continue;
		}
		if (is_digit(*a) != is_digit(*b))
			return is_digit(*a) ? -1 : 1;
		if (fold(*a) != fold(*b))
			return fold(*a) < fold(*b) ? -1 : 1;
		a++;
		b++;
	}
	return *a ? 1 : *b ? -1 : 0;
}
