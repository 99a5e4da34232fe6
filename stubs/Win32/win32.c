/* Stand-in for the Win32 functions of kernel32.dll and advapi32.dll that the library imports (IniFile,
 * TimeCounter, ThreadTimes, WindowsApiException, SafeNativeMethods, UnsafeNativeMethods, NativeMethods).
 * Built into libquareviawin32.so by Win32.targets; QUAREVIA.Trader.Api.dll.config maps the two DLL names to it.
 * Strings of the W functions are UTF-16 (2-byte units, as Mono marshals CharSet.Unicode); BOOL is an int.
 * Mono reads errno as the last error of a SetLastError import, so failures set errno to a Win32 error code. */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <locale.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/resource.h>
#include <time.h>
#include <unistd.h>
#include <wctype.h>

typedef uint16_t WCHAR;
typedef int BOOL;
typedef void *HANDLE;
typedef struct { uint32_t low, high; } FILETIME;

#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MR_MID_NOT_FOUND 317
#define ERROR_LOGON_FAILURE 1326
#define FORMAT_MESSAGE_FROM_SYSTEM 0x1000
#define CURRENT_THREAD ((HANDLE)(intptr_t)-2)
#define UNITS_PER_SECOND 10000000LL  /* FILETIME counts 100 ns from 1601-01-01 */
#define SECONDS_1601_TO_1970 11644473600LL

/* ---- UTF-16 <-> UTF-8 ---- */

/* The caller's UTF-16 string as a new UTF-8 string (NULL stays NULL). */
static char *utf8(const WCHAR *s)
{
	if (!s)
		return NULL;
	size_t n = 0;
	while (s[n])
		n++;
	char *out = malloc(3 * n + 1), *p = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		int extra = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
		*p++ = (extra ? 0xFF << (7 - extra) & 0xFF : 0) | c >> 6 * extra;
		while (extra--)
			*p++ = 0x80 | (c >> 6 * extra & 0x3F);
	}
	*p = 0;
	return out;
}

/* Decodes the code point at *s and moves past it. */
static uint32_t next_cp(const char **s)
{
	const unsigned char *p = (const unsigned char *)*s;
	uint32_t c = *p++;
	int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
	if (extra)
		c &= 0x7F >> (extra + 1);
	while (extra-- && (*p & 0xC0) == 0x80)
		c = c << 6 | (*p++ & 0x3F);
	*s = (const char *)p;
	return c;
}

/* A growing UTF-16 text. */
typedef struct { WCHAR *p; size_t n, cap; } wtext;

static void put(wtext *t, uint32_t c)
{
	if (t->n + 2 > t->cap)
		t->p = realloc(t->p, (t->cap = 2 * t->cap + 64) * sizeof(WCHAR));
	if (c >= 0x10000) {
		t->p[t->n++] = 0xD800 + ((c - 0x10000) >> 10);
		c = 0xDC00 + (c & 0x3FF);
	}
	t->p[t->n++] = c;
}

/* Appends len bytes of UTF-8, then a NUL when terminate is set. */
static void put_utf8(wtext *t, const char *s, size_t len, int terminate)
{
	const char *end = s + len;
	while (s < end)
		put(t, next_cp(&s));
	if (terminate)
		put(t, 0);
}

/* Copies a string (list = 0) or a list of NUL-terminated strings (list = 1) into the caller's buffer as
   Windows does: a string that does not fit is cut and NUL-terminated (size - 1 returned), a list that does
   not fit is cut and ends with two NULs (size - 2 returned). Returns the count of units copied. */
static int give(wtext *t, WCHAR *buf, int size, int list)
{
	int n = (int)t->n, cut = n + 1 > size;
	if (cut)
		n = size - 1 - list;
	if (n < 0)
		n = 0;
	if (size > 0) {
		memcpy(buf, t->p, n * sizeof(WCHAR));
		buf[n] = 0;
		if (list && (cut || n == 0) && n + 1 < size)
			buf[n + 1] = 0;
	}
	free(t->p);
	return size > 0 ? n : 0;
}

/* ---- INI files (private profiles) ---- */

/* The lines of an INI file, as read (without the line feed). */
typedef struct { char **line; size_t n; } ini_t;

/* A section header or a key=value line: name and value, trimmed. */
typedef struct { const char *name, *val; size_t nlen, vlen; } entry_t;

enum { OTHER, SECTION, KEY };

static pthread_mutex_t profile_lock = PTHREAD_MUTEX_INITIALIZER;
static locale_t fold_locale;

/* Removes count lines at index at, then inserts line there when not NULL. */
static void splice(ini_t *ini, size_t at, size_t count, char *line)
{
	for (size_t i = at; i < at + count; i++)
		free(ini->line[i]);
	ini->n -= count;
	memmove(ini->line + at, ini->line + at + count, (ini->n - at) * sizeof(char *));
	if (line) {
		ini->line = realloc(ini->line, (ini->n + 1) * sizeof(char *));
		memmove(ini->line + at + 1, ini->line + at, (ini->n - at) * sizeof(char *));
		ini->line[at] = line;
		ini->n++;
	}
}

/* Locks the profiles and reads the file (a missing file has no lines). */
static void load(const char *path, ini_t *ini)
{
	pthread_mutex_lock(&profile_lock);
	if (!fold_locale)
		fold_locale = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
	if (!fold_locale)
		fold_locale = newlocale(LC_CTYPE_MASK, "C", (locale_t)0);
	ini->line = NULL;
	ini->n = 0;
	FILE *f = path ? fopen(path, "rb") : NULL;
	char *l = NULL;
	size_t cap = 0;
	ssize_t len;
	while (f && (len = getline(&l, &cap, f)) >= 0) {
		if (len && l[len - 1] == '\n')
			l[len - 1] = 0;
		splice(ini, ini->n, 0, strdup(l));
	}
	free(l);
	if (f)
		fclose(f);
}

/* Writes the lines back when save is set, frees them and unlocks the profiles. */
static BOOL unload(const char *path, ini_t *ini, int save)
{
	FILE *f = save ? fopen(path, "wb") : NULL;
	for (size_t i = 0; i < ini->n; i++) {
		if (f)
			fprintf(f, "%s\n", ini->line[i]);
		free(ini->line[i]);
	}
	free(ini->line);
	BOOL ok = f && fclose(f) == 0;
	pthread_mutex_unlock(&profile_lock);
	return ok;
}

static size_t trim(const char **s, const char *end)
{
	while (*s < end && isspace((unsigned char)**s))
		(*s)++;
	while (end > *s && isspace((unsigned char)end[-1]))
		end--;
	return end - *s;
}

/* The kind of a line: "[name]", "name=value", or anything else (blank, ";" comment, no "="). */
static int parse(const char *s, entry_t *e)
{
	if (!strncmp(s, "\xEF\xBB\xBF", 3))
		s += 3;
	while (isspace((unsigned char)*s))
		s++;
	const char *end = s + strlen(s);
	if (*s == '[') {
		e->name = s + 1;
		const char *close = strchr(e->name, ']');
		e->nlen = trim(&e->name, close ? close : end);
		return SECTION;
	}
	const char *eq = strchr(s, '=');
	if (*s == ';' || !eq)
		return OTHER;
	e->name = s;
	e->nlen = trim(&e->name, eq);
	e->val = eq + 1;
	e->vlen = trim(&e->val, end);
	return KEY;
}

/* Whether the name matches the NUL-terminated text, ignoring case as Windows does. */
static int same(const char *name, size_t len, const char *text)
{
	const char *end = name + len;
	while (name < end && *text)
		if (towlower_l(next_cp(&name), fold_locale) != towlower_l(next_cp(&text), fold_locale))
			return 0;
	return name == end && !*text;
}

/* The index of the header of the first section named sec, or ini->n. */
static size_t find_section(const ini_t *ini, const char *sec)
{
	entry_t e;
	size_t i = 0;
	while (i < ini->n && !(parse(ini->line[i], &e) == SECTION && same(e.name, e.nlen, sec)))
		i++;
	return i;
}

/* Section names (section NULL), key names of the section (key NULL) or the value of the key, without the
   quotes around it, else the default without trailing blanks. */
int GetPrivateProfileStringW(const WCHAR *section, const WCHAR *key, const WCHAR *def, WCHAR *buf, int size,
                             const WCHAR *file)
{
	char *sec = utf8(section), *k = utf8(key), *path = utf8(file);
	ini_t ini;
	entry_t e;
	wtext out = { 0 };
	int kind, found = 0;
	load(path, &ini);
	for (size_t i = sec ? find_section(&ini, sec) + 1 : 0; i < ini.n && !found; i++) {
		kind = parse(ini.line[i], &e);
		if (sec && kind == SECTION)
			break;
		if (kind == (sec ? KEY : SECTION) && (!sec || !k))
			put_utf8(&out, e.name, e.nlen, 1);
		else if (sec && kind == KEY && same(e.name, e.nlen, k)) {
			if (e.vlen >= 2 && (e.val[0] == '"' || e.val[0] == '\'') && e.val[e.vlen - 1] == e.val[0])
				e.val++, e.vlen -= 2;
			put_utf8(&out, e.val, e.vlen, 0);
			found = 1;
		}
	}
	unload(path, &ini, 0);
	if (sec && k && !found && def) {
		size_t n = 0;
		while (def[n])
			n++;
		while (n && def[n - 1] == ' ')
			n--;
		for (size_t i = 0; i < n; i++)
			put(&out, def[i]);
	}
	free(sec), free(k), free(path);
	return give(&out, buf, size, !sec || !k);
}

/* Sets the key (creating the section and the file as needed), deletes it (value NULL) or deletes the whole
   section (key NULL). */
int64_t WritePrivateProfileStringW(const WCHAR *section, const WCHAR *key, const WCHAR *value, const WCHAR *file)
{
	char *sec = utf8(section), *k = utf8(key), *v = utf8(value), *path = utf8(file), *line = NULL;
	ini_t ini;
	entry_t e;
	BOOL ok = 0;
	if (sec && path) {
		load(path, &ini);
		size_t head = find_section(&ini, sec), end = head + (head < ini.n), last = end, at = ini.n;
		int kind;
		for (; end < ini.n && (kind = parse(ini.line[end], &e)) != SECTION; end++) {
			const char *s = ini.line[end];
			if (trim(&s, s + strlen(s)))
				last = end + 1;
			if (kind == KEY && k && at == ini.n && same(e.name, e.nlen, k))
				at = end;
		}
		if (!k && head < ini.n)
			splice(&ini, head, end - head, NULL);
		else if (k && !v && at < ini.n)
			splice(&ini, at, 1, NULL);
		else if (k && v && at < ini.n) {
			parse(ini.line[at], &e);
			asprintf(&line, "%.*s=%s", (int)e.nlen, e.name, v);
			splice(&ini, at, 1, line);
		} else if (k && v) {
			if (head == ini.n) {
				const char *s = ini.n ? ini.line[ini.n - 1] : "";
				if (trim(&s, s + strlen(s)))
					splice(&ini, ini.n, 0, strdup(""));
				asprintf(&line, "[%s]", sec);
				splice(&ini, ini.n, 0, line);
				last = ini.n;
			}
			asprintf(&line, "%s=%s", k, v);
			splice(&ini, last, 0, line);
		}
		ok = unload(path, &ini, 1);
	}
	free(sec), free(k), free(v), free(path);
	return ok;
}

/* The key=value lines of the section, as a list. */
int GetPrivateProfileSectionW(const WCHAR *section, WCHAR *buf, int size, const WCHAR *file)
{
	char *sec = utf8(section), *path = utf8(file);
	ini_t ini;
	entry_t e;
	wtext out = { 0 };
	int kind;
	load(path, &ini);
	for (size_t i = sec ? find_section(&ini, sec) + 1 : ini.n; i < ini.n && (kind = parse(ini.line[i], &e)) != SECTION; i++)
		if (kind == KEY) {
			put_utf8(&out, e.name, e.nlen, 0);
			put(&out, '=');
			put_utf8(&out, e.val, e.vlen, 1);
		}
	unload(path, &ini, 0);
	free(sec), free(path);
	return give(&out, buf, size, 1);
}

int GetPrivateProfileSectionNamesW(WCHAR *buf, int size, const WCHAR *file)
{
	return GetPrivateProfileStringW(NULL, NULL, NULL, buf, size, file);
}

/* ---- Time ---- */

BOOL QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

BOOL QueryPerformanceCounter(int64_t *count)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	*count = t.tv_sec * 1000000000LL + t.tv_nsec;
	return 1;
}

/* The pseudo-handle of the calling thread, as on Windows. */
HANDLE GetCurrentThread(void)
{
	return CURRENT_THREAD;
}

static void set_filetime(FILETIME *ft, int64_t units)
{
	ft->low = (uint32_t)units;
	ft->high = (uint32_t)(units >> 32);
}

/* Creation time (from the thread's start in /proc), no exit time (it runs), kernel and user CPU times of the
   calling thread; the only handle a caller can hold is the pseudo-handle of GetCurrentThread. */
BOOL GetThreadTimes(HANDLE thread, FILETIME *creation, FILETIME *exit, FILETIME *kernel, FILETIME *user)
{
	struct rusage ru;
	struct timespec now, boot;
	unsigned long long start;
	char stat[1024], *fields = NULL;
	FILE *f = thread == CURRENT_THREAD ? fopen("/proc/thread-self/stat", "r") : NULL;
	if (f) {
		fields = fgets(stat, sizeof stat, f) ? strrchr(stat, ')') : NULL;
		fclose(f);
	}
	/* field 22 of the stat line: the start in clock ticks after boot */
	if (!fields || getrusage(RUSAGE_THREAD, &ru)
	    || sscanf(fields + 1, "%*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %llu", &start) != 1) {
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	clock_gettime(CLOCK_REALTIME, &now);
	clock_gettime(CLOCK_BOOTTIME, &boot);
	int64_t age = boot.tv_sec * UNITS_PER_SECOND + boot.tv_nsec / 100 - (int64_t)start * UNITS_PER_SECOND / sysconf(_SC_CLK_TCK);
	set_filetime(creation, (now.tv_sec + SECONDS_1601_TO_1970) * UNITS_PER_SECOND + now.tv_nsec / 100 - age);
	set_filetime(exit, 0);
	set_filetime(kernel, ru.ru_stime.tv_sec * UNITS_PER_SECOND + ru.ru_stime.tv_usec * 10);
	set_filetime(user, ru.ru_utime.tv_sec * UNITS_PER_SECOND + ru.ru_utime.tv_usec * 10);
	return 1;
}

/* ---- Errors, handles, sign-in, environment ---- */

/* The text of a system error code: the Win32 codes these functions set, else the errno that Mono reports as
   the last error of a failed call. Only FORMAT_MESSAGE_FROM_SYSTEM is served (inserts are never expanded). */
int FormatMessageW(uint32_t flags, const void *source, uint32_t id, uint32_t language, WCHAR *buf, int size, int arguments)
{
	static const struct { uint32_t id; const char *text; } texts[] = {
		{ 0, "The operation completed successfully." },
		{ ERROR_INVALID_HANDLE, "The handle is invalid." },
		{ ERROR_NOT_SUPPORTED, "The request is not supported." },
		{ ERROR_INVALID_PARAMETER, "The parameter is incorrect." },
		{ ERROR_INSUFFICIENT_BUFFER, "The data area passed to a system call is too small." },
		{ ERROR_MR_MID_NOT_FOUND, "The system cannot find message text for message number 0x%1 in the message file for %2." },
		{ ERROR_LOGON_FAILURE, "The user name or password is incorrect." },
	};
	const char *text = NULL;
	for (size_t i = 0; i < sizeof texts / sizeof texts[0] && !text; i++)
		if (texts[i].id == id)
			text = texts[i].text;
	if (!text)
		text = strerrordesc_np((int)id);
	if (!(flags & FORMAT_MESSAGE_FROM_SYSTEM) || !text) {
		errno = flags & FORMAT_MESSAGE_FROM_SYSTEM ? ERROR_MR_MID_NOT_FOUND : ERROR_INVALID_PARAMETER;
		return 0;
	}
	wtext out = { 0 };
	put_utf8(&out, text, strlen(text), 0);
	if ((int)out.n + 1 > size) {
		free(out.p);
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	return give(&out, buf, size, 0);
}

/* Handles here are pseudo-handles that need no closing. */
BOOL CloseHandle(intptr_t handle)
{
	return 1;
}

/* A Windows sign-in: there is no Windows account to sign in to, so it always refuses. */
int LogonUserW(const WCHAR *user, const WCHAR *domain, const WCHAR *password, int type, int provider, HANDLE *token)
{
	errno = ERROR_LOGON_FAILURE;
	return 0;
}

/* The process error mode: kept and returned, as there are no error dialogs to suppress on Linux. */
uint32_t SetErrorMode(uint32_t mode)
{
	static uint32_t error_mode;
	return __atomic_exchange_n(&error_mode, mode, __ATOMIC_SEQ_CST);
}

/* The user's locale (LC_ALL, else LANG) as a Windows locale id; the C/POSIX locale is the invariant one. */
int GetUserDefaultLCID(void)
{
	static const struct { const char *name; int lcid; } lcids[] = {
		{ "en_US", 0x0409 }, { "en_GB", 0x0809 }, { "de_DE", 0x0407 }, { "fr_FR", 0x040C }, { "es_ES", 0x0C0A },
		{ "it_IT", 0x0410 }, { "nl_NL", 0x0413 }, { "pt_BR", 0x0416 }, { "pl_PL", 0x0415 }, { "ru_RU", 0x0419 },
		{ "ja_JP", 0x0411 }, { "ko_KR", 0x0412 }, { "zh_CN", 0x0804 },
	};
	const char *name = getenv("LC_ALL");
	if (!name || !*name)
		name = getenv("LANG");
	int lcid = 0x007F;
	for (size_t i = 0; name && i < sizeof lcids / sizeof lcids[0]; i++)
		if (!strncmp(name, lcids[i].name, 2) && (lcid == 0x007F || !strncmp(name, lcids[i].name, 5)))
			lcid = lcids[i].lcid;
	return lcid;
}

/* There is no event log on Linux: opening one fails, so no event log handle exists. */
HANDLE OpenEventLogW(const WCHAR *server, const WCHAR *source)
{
	errno = ERROR_NOT_SUPPORTED;
	return NULL;
}

BOOL BackupEventLogW(HANDLE log, const WCHAR *file)
{
	errno = ERROR_INVALID_HANDLE;
	return 0;
}

BOOL CloseEventLog(HANDLE log)
{
	errno = ERROR_INVALID_HANDLE;
	return 0;
}
