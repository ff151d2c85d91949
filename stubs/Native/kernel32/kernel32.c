/* Stand-in for the Windows kernel32 ini-file calls the suite imports with DllImport("kernel32")
   (008 PubElecApi.SIIniFile, 009 Gfunc.SIIniFile): GetPrivateProfileString and WritePrivateProfileString,
   ANSI strings (UTF-8 under Mono). Built into libkernel32.so next to the exe by stubs/Native/Native.targets.
   As on Windows: section and key names match without case, values are trimmed and lose enclosing quotes,
   a missing file or key gives the default, '\' is a path separator and the file name matches without case. */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Windows path -> this machine's: '\' becomes '/', and an existing file that differs only in case is used. */
static void local_path(const char *file, char *out, size_t size)
{
    char dir[4096], *slash;
    DIR *d;
    struct dirent *e;
    snprintf(out, size, "%s", file);
    for (char *p = out; *p; p++)
        if (*p == '\\') *p = '/';
    FILE *f = fopen(out, "rb");
    if (f) { fclose(f); return; }
    snprintf(dir, sizeof dir, "%s", out);
    slash = strrchr(dir, '/');
    if (slash) *slash = 0; else strcpy(dir, ".");
    const char *name = slash ? slash + 1 : out;
    if (!(d = opendir(dir))) return;
    while ((e = readdir(d)) != NULL)
        if (strcasecmp(e->d_name, name) == 0) {
            snprintf(out, size, "%s/%s", dir, e->d_name);
            break;
        }
    closedir(d);
}

static char *read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n;
    char *buf;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(n + 1);
    n = (long)fread(buf, 1, n, f);
    buf[n] = 0;
    fclose(f);
    if ((unsigned char)buf[0] == 0xEF && (unsigned char)buf[1] == 0xBB && (unsigned char)buf[2] == 0xBF)
        memmove(buf, buf + 3, n - 2);
    return buf;
}

/* Trims spaces/tabs/CR at both ends in place; returns the start. */
static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t') s++;
    end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r')) end--;
    *end = 0;
    return s;
}

/* For a "[name]" line returns name (trimmed), else NULL. */
static char *section_name(char *line)
{
    char *close;
    if (*line != '[' || !(close = strchr(line, ']'))) return NULL;
    *close = 0;
    return trim(line + 1);
}

/* Copies s into buf of size chars as the Windows call does; returns the count copied. */
static int copy_out(char *buf, int size, const char *s)
{
    int n = (int)strlen(s);
    if (size <= 0) return 0;
    if (n > size - 1) n = size - 1;
    memcpy(buf, s, n);
    buf[n] = 0;
    return n;
}

/* Appends a name to a double-NUL-terminated list (section or key enumeration). */
static void list_add(char *buf, int size, int *used, const char *name)
{
    int n = (int)strlen(name);
    if (*used + n + 2 > size) n = size - *used - 2;
    if (n < 0) return;
    memcpy(buf + *used, name, n);
    *used += n;
    buf[(*used)++] = 0;
    buf[*used] = 0;
}

int GetPrivateProfileString(const char *app, const char *key, const char *def, char *ret, int size, const char *file)
{
    char path[4096], *text, *line, *next, *sect = NULL, *found = NULL;
    int used = 0, in_section = 0, n;
    if (size <= 0) return 0;
    ret[0] = 0;
    if (size > 1) ret[1] = 0;
    local_path(file, path, sizeof path);
    text = read_all(path);
    for (line = text; line && *line && !found; line = next) {
        next = strchr(line, '\n');
        if (next) *next++ = 0; else next = line + strlen(line);
        line = trim(line);
        if ((sect = section_name(line)) != NULL) {
            in_section = app && strcasecmp(sect, app) == 0;
            if (!app) list_add(ret, size, &used, sect);
            continue;
        }
        if (!in_section || *line == 0 || *line == ';') continue;
        char *eq = strchr(line, '=');
        if (eq) *eq = 0;
        char *name = trim(line);
        if (!key) { list_add(ret, size, &used, name); continue; }
        if (eq && strcasecmp(name, key) == 0) found = trim(eq + 1);
    }
    if (!app || !key) {
        free(text);
        return used;
    }
    if (found) {
        n = (int)strlen(found);
        if (n >= 2 && (found[0] == '"' || found[0] == '\'') && found[n - 1] == found[0]) {
            found[n - 1] = 0;
            found++;
        }
        n = copy_out(ret, size, found);
    } else {
        char *d = strdup(def ? def : "");
        char *end = d + strlen(d);
        while (end > d && end[-1] == ' ') *--end = 0;
        n = copy_out(ret, size, d);
        free(d);
    }
    free(text);
    return n;
}

/* Sets key=value in [app] (adding the section/key when missing); a NULL value removes the key,
   a NULL key removes the section. Returns nonzero on success. */
int64_t WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file)
{
    char path[4096], *text, *line, *next, *sect;
    int in_section = 0, seen_section = 0, done = 0;
    size_t cap, len = 0;
    char *out;
    FILE *f;
    if (!app) return 0;
    local_path(file, path, sizeof path);
    text = read_all(path);
    cap = 2 * (text ? strlen(text) : 0) + strlen(app) + (key ? strlen(key) : 0) + (value ? strlen(value) : 0) + 64;
    out = malloc(cap);
    out[0] = 0;
#define EMIT(...) (len += sprintf(out + len, __VA_ARGS__))
    for (line = text; line && *line; line = next) {
        next = strchr(line, '\n');
        if (next) *next++ = 0; else next = line + strlen(line);
        size_t raw_len = strlen(line);
        if (raw_len && line[raw_len - 1] == '\r') line[--raw_len] = 0;
        char *copy = strdup(line), *t = trim(copy);
        if ((sect = section_name(t)) != NULL) {
            if (in_section && !done && key && value) {
                /* key not found in its section: add it before the blank lines that close the section */
                size_t keep = len;
                while (keep >= 2 && out[keep - 1] == '\n' && out[keep - 2] == '\r' && (keep == 2 || out[keep - 3] == '\n')) keep -= 2;
                char *tail = strdup(out + keep);
                len = keep;
                EMIT("%s=%s\r\n%s", key, value, tail);
                free(tail);
                done = 1;
            }
            in_section = strcasecmp(sect, app) == 0;
            if (in_section) seen_section = 1;
            free(copy);
            if (in_section && !key) continue;
        } else if (in_section) {
            free(copy);
            if (!key) continue;
            char *eq = strchr(line, '=');
            if (eq && !done) {
                char *name = strndup(line, eq - line);
                int match = strcasecmp(trim(name), key) == 0;
                free(name);
                if (match) {
                    if (value) EMIT("%s=%s\r\n", key, value);
                    done = 1;
                    continue;
                }
            }
        } else {
            free(copy);
        }
        EMIT("%s\r\n", line);
    }
    if (!done && key && value) {
        if (in_section) {
            EMIT("%s=%s\r\n", key, value);
        } else if (!seen_section) {
            EMIT("[%s]\r\n%s=%s\r\n", app, key, value);
        }
    }
#undef EMIT
    free(text);
    f = fopen(path, "wb");
    if (!f) { free(out); return 0; }
    fwrite(out, 1, len, f);
    fclose(f);
    free(out);
    return 1;
}
