/* Stand-in for the native engines TwinWater.dll, TwinSWMM.dll and TwinMSX.dll (hydraulic and
 * water-quality solvers): shared helpers for reading input files. No solver is here: the
 * stand-ins read the networks, answer the toolkit calls from the inputs, and write reports and
 * binary result files whose computed values are zeros. */
#ifndef TWIN_COMMON_H
#define TWIN_COMMON_H

#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define TW_MAXLINE 1024
#define TW_MAXTOK 64

/* Splits a line into tokens (whitespace separated, ';' starts a comment). Returns the count;
 * the comment, if any, is copied to comment. */
__attribute__((unused)) static int tw_tokens(char *line, char **tok, int maxtok, char *comment, size_t commentlen)
{
    int n = 0;
    char *semi = strchr(line, ';');
    if (comment) comment[0] = 0;
    if (semi)
    {
        *semi = 0;
        if (comment)
        {
            char *c = semi + 1;
            while (*c == ' ' || *c == '\t') c++;
            snprintf(comment, commentlen, "%s", c);
            size_t l = strlen(comment);
            while (l > 0 && (comment[l - 1] == '\r' || comment[l - 1] == '\n' || comment[l - 1] == ' ')) comment[--l] = 0;
        }
    }
    char *p = line;
    while (*p && n < maxtok)
    {
        while (*p && isspace((unsigned char)*p)) p++;
        if (!*p) break;
        if (*p == '"')
        {
            tok[n++] = ++p;
            while (*p && *p != '"') p++;
        }
        else
        {
            tok[n++] = p;
            while (*p && !isspace((unsigned char)*p)) p++;
        }
        if (*p) *p++ = 0;
    }
    return n;
}

/* Case-insensitive comparison of a token with a keyword prefix (as the input formats allow
 * keywords to be abbreviated, e.g. "DURA" for DURATION). */
__attribute__((unused)) static int tw_match(const char *tok, const char *keyword)
{
    size_t n = strlen(keyword);
    for (size_t i = 0; i < n; i++)
    {
        if (!tok[i]) return 0;
        if (toupper((unsigned char)tok[i]) != toupper((unsigned char)keyword[i])) return 0;
    }
    return 1;
}

__attribute__((unused)) static int tw_equal(const char *a, const char *b)
{
    for (; *a && *b; a++, b++)
        if (toupper((unsigned char)*a) != toupper((unsigned char)*b)) return 0;
    return *a == *b;
}

/* Section name of a "[NAME]" line, or NULL. */
__attribute__((unused)) static const char *tw_section(const char *line, char *buf, size_t buflen)
{
    while (*line == ' ' || *line == '\t') line++;
    if (*line != '[') return NULL;
    const char *end = strchr(line, ']');
    if (!end) return NULL;
    size_t l = (size_t)(end - line - 1);
    if (l >= buflen) l = buflen - 1;
    memcpy(buf, line + 1, l);
    buf[l] = 0;
    for (size_t i = 0; i < l; i++) buf[i] = (char)toupper((unsigned char)buf[i]);
    return buf;
}

__attribute__((unused)) static void *tw_grow(void *p, int *cap, int need, size_t size)
{
    if (need <= *cap) return p;
    int c = *cap ? *cap : 16;
    while (c < need) c *= 2;
    p = realloc(p, (size_t)c * size);
    memset((char *)p + (size_t)(*cap) * size, 0, (size_t)(c - *cap) * size);
    *cap = c;
    return p;
}

__attribute__((unused)) static void tw_copyid(char *dst, const char *src, int size)
{
    snprintf(dst, (size_t)size, "%s", src ? src : "");
}

/* Writes a fixed-width, zero-padded text field. */
__attribute__((unused)) static void tw_fixed(FILE *f, const char *s, int width)
{
    char buf[512];
    memset(buf, 0, sizeof(buf));
    if (s) strncpy(buf, s, (size_t)width);
    fwrite(buf, 1, (size_t)width, f);
}

/* The engines take Windows paths, as the real ones do: a backslash in a path they are given is
 * read as a folder separator. Every file the stand-ins open goes through here. */
__attribute__((unused)) static FILE *tw_fopen(const char *path, const char *mode)
{
    char buf[1024];
    snprintf(buf, sizeof(buf), "%s", path);
    for (char *p = buf; *p; p++) if (*p == '\\') *p = '/';
    return fopen(buf, mode);
}
#define fopen tw_fopen

__attribute__((unused)) static void tw_int(FILE *f, int v) { fwrite(&v, 4, 1, f); }
__attribute__((unused)) static void tw_float(FILE *f, float v) { fwrite(&v, 4, 1, f); }

#endif
