/*
 * Stand-in for the parts of Windows' kernel32 that Libs imports (IniFile, NativeMethods), for
 * running under Mono on Linux, where DllImport("kernel32") resolves to libkernel32.so beside the
 * calling assembly. Strings arrive as UTF-8.
 *
 * Profile (INI) functions work on the file itself with the documented Windows behaviour: section
 * and key names match case-blind, a missing key gives the default, lists come back NUL-separated
 * ending in a double NUL, a NULL key deletes a section and a NULL value deletes a key, and the
 * file is created on the first write. LoadLibrary, GetProcAddress and FreeLibrary hand on to
 * dlopen, dlsym and dlclose; the handle is dlopen's own, a full 64-bit address as a module's
 * is on 64-bit Windows, and only handles still open are accepted.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <pthread.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127
#define ERROR_INVALID_HANDLE 6

static __thread int last_error;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

int GetLastError(void) { return last_error; }

/* ---- the INI file as lines ---- */

typedef struct { char **line; int count; } lines_t;

static void trim(char *s)
{
    char *b = s, *e;
    while (*b && isspace((unsigned char)*b)) b++;
    memmove(s, b, strlen(b) + 1);
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
}

static int read_lines(const char *path, lines_t *l)
{
    FILE *f = fopen(path, "rb");
    char buf[65536];
    l->line = NULL;
    l->count = 0;
    if (!f) return 0;
    while (fgets(buf, sizeof buf, f)) {
        size_t n = strlen(buf);
        while (n && (buf[n - 1] == '\n' || buf[n - 1] == '\r')) buf[--n] = 0;
        l->line = realloc(l->line, sizeof(char *) * (l->count + 1));
        l->line[l->count++] = strdup(buf);
    }
    fclose(f);
    return 1;
}

static int write_lines(const char *path, lines_t *l)
{
    FILE *f = fopen(path, "wb");
    int i;
    if (!f) { last_error = ERROR_FILE_NOT_FOUND; return 0; }
    for (i = 0; i < l->count; i++) fprintf(f, "%s\r\n", l->line[i]);
    fclose(f);
    return 1;
}

static void free_lines(lines_t *l)
{
    int i;
    for (i = 0; i < l->count; i++) free(l->line[i]);
    free(l->line);
}

static void remove_lines(lines_t *l, int from, int n)
{
    int i;
    for (i = from; i < from + n; i++) free(l->line[i]);
    memmove(l->line + from, l->line + from + n, sizeof(char *) * (l->count - from - n));
    l->count -= n;
}

static void insert_line(lines_t *l, int at, const char *text)
{
    l->line = realloc(l->line, sizeof(char *) * (l->count + 1));
    memmove(l->line + at + 1, l->line + at, sizeof(char *) * (l->count - at));
    l->line[at] = strdup(text);
    l->count++;
}

/* Section name of a header line "[name]" into out; 0 when the line is no header. */
static int header(const char *line, char *out, size_t size)
{
    char tmp[4096];
    char *close;
    snprintf(tmp, sizeof tmp, "%s", line);
    trim(tmp);
    if (tmp[0] != '[' || !(close = strchr(tmp, ']'))) return 0;
    *close = 0;
    snprintf(out, size, "%s", tmp + 1);
    trim(out);
    return 1;
}

/* Index of the section's header line, -1 when absent; *end gets the line after its last line. */
static int find_section(lines_t *l, const char *section, int *end)
{
    char name[4096];
    int i, start = -1;
    for (i = 0; i < l->count; i++) {
        if (!header(l->line[i], name, sizeof name)) continue;
        if (start >= 0) break;
        if (strcasecmp(name, section) == 0) start = i;
    }
    *end = i;
    return start;
}

static int is_entry(const char *line)
{
    const char *p = line;
    while (*p && isspace((unsigned char)*p)) p++;
    return *p && *p != ';' && *p != '#';
}

/* Key of an entry line into out (trimmed). */
static void entry_key(const char *line, char *out, size_t size)
{
    const char *eq = strchr(line, '=');
    size_t n = eq ? (size_t)(eq - line) : strlen(line);
    if (n >= size) n = size - 1;
    memcpy(out, line, n);
    out[n] = 0;
    trim(out);
}

static int find_key(lines_t *l, int start, int end, const char *key)
{
    char k[4096];
    int i;
    for (i = start + 1; i < end; i++) {
        if (!is_entry(l->line[i])) continue;
        entry_key(l->line[i], k, sizeof k);
        if (strcasecmp(k, key) == 0) return i;
    }
    return -1;
}

/* Copies src into dst of size chars, truncating; returns the chars copied without the NUL. */
static int copy_out(char *dst, int size, const char *src)
{
    int n = (int)strlen(src);
    if (size <= 0) return 0;
    if (n > size - 1) n = size - 1;
    memcpy(dst, src, n);
    dst[n] = 0;
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    lines_t l;
    int start, end, at, n;
    char value[65536];
    snprintf(value, sizeof value, "%s", def ? def : "");
    trim(value);
    pthread_mutex_lock(&lock);
    if (!read_lines(path, &l)) last_error = ERROR_FILE_NOT_FOUND;
    start = find_section(&l, section, &end);
    if (start >= 0 && (at = find_key(&l, start, end, key)) >= 0) {
        snprintf(value, sizeof value, "%s", strchr(l.line[at], '=') ? strchr(l.line[at], '=') + 1 : "");
        trim(value);
        n = (int)strlen(value);
        if (n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0]) {
            value[n - 1] = 0;
            memmove(value, value + 1, n - 1);
        }
    }
    free_lines(&l);
    pthread_mutex_unlock(&lock);
    return copy_out(ret, size, value);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    lines_t l;
    int start, end, at, ok;
    char entry[65536];
    if (!section) return 0;
    pthread_mutex_lock(&lock);
    read_lines(path, &l);
    start = find_section(&l, section, &end);
    if (!key) {
        if (start >= 0) remove_lines(&l, start, end - start);
    } else if (!val) {
        if (start >= 0 && (at = find_key(&l, start, end, key)) >= 0) remove_lines(&l, at, 1);
    } else {
        snprintf(entry, sizeof entry, "%s=%s", key, val);
        if (start < 0) {
            snprintf(entry, sizeof entry, "[%s]", section);
            insert_line(&l, l.count, entry);
            snprintf(entry, sizeof entry, "%s=%s", key, val);
            insert_line(&l, l.count, entry);
        } else if ((at = find_key(&l, start, end, key)) >= 0) {
            free(l.line[at]);
            l.line[at] = strdup(entry);
        } else {
            /* after the section's last non-blank line */
            at = end;
            while (at > start + 1 && l.line[at - 1][strspn(l.line[at - 1], " \t")] == 0) at--;
            insert_line(&l, at, entry);
        }
    }
    ok = write_lines(path, &l);
    free_lines(&l);
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Appends s and its NUL to a double-NUL list in buf of len chars; returns 0 when it is full. */
static int list_add(char *buf, unsigned len, unsigned *used, const char *s)
{
    unsigned n = (unsigned)strlen(s) + 1;
    if (*used + n + 1 > len) return 0;
    memcpy(buf + *used, s, n);
    *used += n;
    return 1;
}

/* Ends a list and returns the count Windows gives: the chars copied without the final NUL. */
static int list_end(char *buf, unsigned len, unsigned used, int full)
{
    if (len < 2) { if (len) buf[0] = 0; return 0; }
    buf[used] = 0;
    if (used == 0) buf[1] = 0;
    return full ? (int)len - 2 : (int)used;
}

int GetPrivateProfileSectionNames(char *buf, unsigned len, const char *path)
{
    lines_t l;
    char name[4096];
    unsigned used = 0;
    int i, full = 0;
    pthread_mutex_lock(&lock);
    read_lines(path, &l);
    for (i = 0; i < l.count && !full; i++)
        if (header(l.line[i], name, sizeof name)) full = !list_add(buf, len, &used, name);
    free_lines(&l);
    pthread_mutex_unlock(&lock);
    return list_end(buf, len, used, full);
}

int GetPrivateProfileSection(const char *section, char *buf, unsigned len, const char *path)
{
    lines_t l;
    char entry[65536];
    unsigned used = 0;
    int i, start, end, full = 0;
    pthread_mutex_lock(&lock);
    read_lines(path, &l);
    start = find_section(&l, section, &end);
    for (i = start + 1; start >= 0 && i < end && !full; i++) {
        if (!is_entry(l.line[i])) continue;
        snprintf(entry, sizeof entry, "%s", l.line[i]);
        trim(entry);
        full = !list_add(buf, len, &used, entry);
    }
    free_lines(&l);
    pthread_mutex_unlock(&lock);
    return list_end(buf, len, used, full);
}

/*
 * content: the section's new lines; NULL deletes the section. Windows takes several "key=value"
 * entries separated by NULs, but Mono's string marshalling ends the string at its first NUL, so
 * only the first entry arrives and only that one is read.
 */
int WritePrivateProfileSection(const char *section, const char *content, const char *path)
{
    lines_t l;
    char head[4096];
    int start, end, ok;
    pthread_mutex_lock(&lock);
    read_lines(path, &l);
    start = find_section(&l, section, &end);
    if (start >= 0) remove_lines(&l, start + 1, end - start - 1);
    if (!content) {
        if (start >= 0) remove_lines(&l, start, 1);
    } else {
        if (start < 0) {
            snprintf(head, sizeof head, "[%s]", section);
            start = l.count;
            insert_line(&l, start, head);
        }
        if (*content) insert_line(&l, start + 1, content);
    }
    ok = write_lines(path, &l);
    free_lines(&l);
    pthread_mutex_unlock(&lock);
    return ok;
}

/* ---- modules ---- */

#define MAX_MODULES 256
static void *modules[MAX_MODULES];

void *LoadLibrary(const char *name)
{
    char path[4096];
    void *h = NULL;
    Dl_info self;
    long i;
    if (!name) { last_error = ERROR_MOD_NOT_FOUND; return NULL; }
    /* A bare file name is looked for beside the program, here the folder holding this library. */
    if (!strchr(name, '/') && dladdr((void *)LoadLibrary, &self) && self.dli_fname) {
        snprintf(path, sizeof path, "%s", self.dli_fname);
        if (strrchr(path, '/')) {
            snprintf(strrchr(path, '/') + 1, sizeof path - (strrchr(path, '/') + 1 - path), "%s", name);
            h = dlopen(path, RTLD_NOW);
        }
    }
    if (!h) h = dlopen(name, RTLD_NOW);
    if (!h) { last_error = ERROR_MOD_NOT_FOUND; return NULL; }
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_MODULES && modules[i]; i++)
        ;
    if (i < MAX_MODULES) modules[i] = h;
    pthread_mutex_unlock(&lock);
    if (i == MAX_MODULES) { dlclose(h); last_error = ERROR_MOD_NOT_FOUND; return NULL; }
    return h;
}

/* The slot of an open handle, or -1. */
static long slot(void *handle)
{
    long i;
    for (i = 0; handle && i < MAX_MODULES; i++)
        if (modules[i] == handle) return i;
    return -1;
}

static void *module(void *handle)
{
    return slot(handle) >= 0 ? handle : NULL;
}

void *GetProcAddress(void *handle, const char *name)
{
    void *h = module(handle), *proc;
    if (!h) { last_error = ERROR_INVALID_HANDLE; return NULL; }
    proc = dlsym(h, name);
    if (!proc) last_error = ERROR_PROC_NOT_FOUND;
    return proc;
}

int FreeLibrary(void *handle)
{
    long i;
    pthread_mutex_lock(&lock);
    i = slot(handle);
    if (i >= 0) modules[i] = NULL;
    pthread_mutex_unlock(&lock);
    if (i < 0) { last_error = ERROR_INVALID_HANDLE; return 0; }
    return dlclose(handle) == 0;
}
