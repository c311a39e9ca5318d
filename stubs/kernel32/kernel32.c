/* Stand-in for the two ini-file calls of Windows' KERNEL32.DLL that 008 RegisterClients makes
 * (WritePrivateProfileStringW and GetPrivateProfileStringW), which Linux does not have. Mono
 * reaches it through RegisterClients.dll.config. Strings arrive as UTF-16; the ini file is read
 * and written as UTF-8. Section and key names match without regard to case. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

typedef struct {
    int section_found;
    long key_start, key_end;   /* the key's whole line, or -1 */
    long value_start, value_len;
    long insert_at;            /* just after the last entry of the section */
} ini_hit;

static char *to_utf8(const wchar16 *s)
{
    size_t n = 0, i = 0, k;
    char *out;
    if (!s) return NULL;
    while (s[n]) n++;
    out = malloc(n * 3 + 1);
    for (k = 0; k < n; k++) {
        uint32_t c = s[k];
        if (c >= 0xD800 && c < 0xDC00 && k + 1 < n && s[k + 1] >= 0xDC00 && s[k + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++k] - 0xDC00);
        if (c < 0x80) {
            out[i++] = (char)c;
        } else if (c < 0x800) {
            out[i++] = (char)(0xC0 | c >> 6);
            out[i++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[i++] = (char)(0xE0 | c >> 12);
            out[i++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[i++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[i++] = (char)(0xF0 | c >> 18);
            out[i++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[i++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[i++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[i] = 0;
    return out;
}

/* Copies UTF-8 text into a UTF-16 buffer of size units, cut to size-1 and ended with a null. */
static int to_utf16(const unsigned char *s, size_t len, wchar16 *buf, uint32_t size)
{
    size_t i = 0;
    uint32_t n = 0;
    if (size == 0) return 0;
    while (i < len) {
        uint32_t c = s[i++];
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- > 0 && i < len) c = (c << 6) | (s[i++] & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 > size - 1) break;
            c -= 0x10000;
            buf[n++] = (wchar16)(0xD800 + (c >> 10));
            buf[n++] = (wchar16)(0xDC00 + (c & 0x3FF));
        } else {
            if (n + 1 > size - 1) break;
            buf[n++] = (wchar16)c;
        }
    }
    buf[n] = 0;
    return (int)n;
}

static char *read_file(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    char *data;
    *len = 0;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(*len + 1);
    *len = (long)fread(data, 1, *len, f);
    fclose(f);
    return data;
}

static int same_name(const char *s, long len, const char *name)
{
    return name && (long)strlen(name) == len && strncasecmp(s, name, len) == 0;
}

static int is_blank(char c)
{
    return c == ' ' || c == '\t' || c == '\r';
}

static void find_entry(const char *d, long len, const char *section, const char *key, ini_hit *hit)
{
    long pos = 0;
    int in_section = 0;
    hit->section_found = 0;
    hit->key_start = hit->key_end = -1;
    hit->insert_at = len;
    while (pos < len) {
        long end = pos, next, a = pos, b;
        while (end < len && d[end] != '\n') end++;
        next = end < len ? end + 1 : end;
        b = end;
        while (a < b && is_blank(d[a])) a++;
        while (b > a && is_blank(d[b - 1])) b--;
        if (a < b && d[a] == '[') {
            const char *close = memchr(d + a, ']', b - a);
            in_section = close && same_name(d + a + 1, close - d - a - 1, section);
            if (in_section) {
                hit->section_found = 1;
                hit->insert_at = next;
            }
        } else if (in_section && a < b) {
            const char *eq = memchr(d + a, '=', b - a);
            hit->insert_at = next;
            if (eq && hit->key_start < 0) {
                long key_end = eq - d, value = eq - d + 1;
                while (key_end > a && is_blank(d[key_end - 1])) key_end--;
                while (value < b && is_blank(d[value])) value++;
                if (same_name(d + a, key_end - a, key)) {
                    hit->key_start = pos;
                    hit->key_end = next;
                    hit->value_start = value;
                    hit->value_len = b - value;
                }
            }
        }
        pos = next;
    }
}

int WritePrivateProfileStringW(const wchar16 *lpAppName, const wchar16 *lpKeyName,
                               const wchar16 *lpString, const wchar16 *lpFileName)
{
    char *section = to_utf8(lpAppName), *key = to_utf8(lpKeyName);
    char *value = to_utf8(lpString), *path = to_utf8(lpFileName);
    long len;
    char *d = read_file(path, &len);
    const char *nl = d && memmem(d, len, "\r\n", 2) ? "\r\n" : "\n";
    int ok = 1;
    ini_hit hit;
    FILE *f;

    find_entry(d, len, section, key, &hit);
    if (value || hit.key_start >= 0) {
        f = fopen(path, "wb");
        if (!f) {
            ok = 0;
        } else if (hit.key_start >= 0 && value) {
            fwrite(d, 1, hit.value_start, f);
            fputs(value, f);
            fwrite(d + hit.value_start + hit.value_len, 1, len - hit.value_start - hit.value_len, f);
        } else if (hit.key_start >= 0) {
            fwrite(d, 1, hit.key_start, f);
            fwrite(d + hit.key_end, 1, len - hit.key_end, f);
        } else {
            fwrite(d, 1, hit.insert_at, f);
            if (hit.insert_at > 0 && d[hit.insert_at - 1] != '\n') fputs(nl, f);
            if (!hit.section_found) fprintf(f, "[%s]%s", section, nl);
            fprintf(f, "%s=%s%s", key, value, nl);
            fwrite(d + hit.insert_at, 1, len - hit.insert_at, f);
        }
        if (f && fclose(f) != 0) ok = 0;
    }
    free(section); free(key); free(value); free(path); free(d);
    return ok;
}

int GetPrivateProfileStringW(const wchar16 *lpAppName, const wchar16 *lpKeyName,
                             const wchar16 *lpDefault, wchar16 *lpReturnedString,
                             uint32_t nSize, const wchar16 *lpFileName)
{
    char *section = to_utf8(lpAppName), *key = to_utf8(lpKeyName);
    char *def = to_utf8(lpDefault), *path = to_utf8(lpFileName);
    long len;
    char *d = read_file(path, &len);
    ini_hit hit;
    int n;

    find_entry(d, len, section, key, &hit);
    if (hit.key_start >= 0)
        n = to_utf16((const unsigned char *)d + hit.value_start, hit.value_len, lpReturnedString, nSize);
    else
        n = to_utf16((const unsigned char *)(def ? def : ""), def ? strlen(def) : 0, lpReturnedString, nSize);
    free(section); free(key); free(def); free(path); free(d);
    return n;
}
