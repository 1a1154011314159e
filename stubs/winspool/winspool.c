/*
 * STAND-IN for the Windows print spooler (winspool.drv), for running the tests on Linux.
 * It is not the real spooler and drives no device. Built as libwinspool.drv.so beside the
 * test assembly, where .NET's DllImport("winspool.drv") finds it.
 *
 * Its printers are the files of the folder "printers" beside this library: EnumPrintersW lists
 * them, GetDefaultPrinterW names the first in byte order, OpenPrinterW fails for a name with no
 * file, and WritePrinter appends the bytes to that printer's file. Strings are UTF-16, as on
 * Windows (wchar_t is 4 bytes here, so they are read as 16-bit units).
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef uint32_t DWORD;
typedef int BOOL;

typedef struct { WCHAR *pPrinterName; WCHAR *pServerName; DWORD Attributes; } PRINTER_INFO_4W;

#define MAX_PRINTERS 64
#define NAME_LEN 256

static void printers_dir(char *out, size_t n)
{
    Dl_info info;
    dladdr((void *)printers_dir, &info);
    snprintf(out, n, "%s", info.dli_fname);
    char *slash = strrchr(out, '/');
    size_t at = slash ? (size_t)(slash + 1 - out) : 0;
    snprintf(out + at, n - at, "printers");
}

static size_t convert(const char *to, const char *from, const char *in, size_t in_len, char *out, size_t out_len)
{
    iconv_t cd = iconv_open(to, from);
    char *i = (char *)in, *o = out;
    size_t il = in_len, ol = out_len;
    iconv(cd, &i, &il, &o, &ol);
    iconv_close(cd);
    return out_len - ol;
}

static size_t wide_len(const WCHAR *w)
{
    size_t n = 0;
    while (w[n]) n++;
    return n;
}

/* UTF-16 units of name, its NUL included, written to out when out is not NULL. */
static size_t to_wide(const char *name, WCHAR *out)
{
    WCHAR buf[NAME_LEN];
    size_t units = convert("UTF-16LE", "UTF-8", name, strlen(name), (char *)buf, sizeof buf - 2) / 2;
    buf[units] = 0;
    if (out) memcpy(out, buf, (units + 1) * 2);
    return units + 1;
}

static int cmp_names(const void *a, const void *b) { return strcmp(a, b); }

static int list_printers(char names[][NAME_LEN])
{
    char dir[4096];
    printers_dir(dir, sizeof dir);
    DIR *d = opendir(dir);
    int count = 0;
    if (!d) return 0;
    for (struct dirent *e; count < MAX_PRINTERS && (e = readdir(d));)
        if (e->d_name[0] != '.') snprintf(names[count++], NAME_LEN, "%s", e->d_name);
    closedir(d);
    qsort(names, count, NAME_LEN, cmp_names);
    return count;
}

BOOL EnumPrintersW(DWORD flags, WCHAR *name, DWORD level, uint8_t *buf, DWORD cb_buf, DWORD *needed, DWORD *returned)
{
    char names[MAX_PRINTERS][NAME_LEN];
    int count = list_printers(names);
    size_t size = count * sizeof(PRINTER_INFO_4W);
    for (int i = 0; i < count; i++) size += to_wide(names[i], NULL) * 2;
    *needed = size;
    *returned = 0;
    if (cb_buf < size) return 0;

    PRINTER_INFO_4W *info = (PRINTER_INFO_4W *)buf;
    WCHAR *text = (WCHAR *)(info + count);
    for (int i = 0; i < count; i++) {
        info[i] = (PRINTER_INFO_4W){ text, NULL, 0 };
        text += to_wide(names[i], text);
    }
    *returned = count;
    return 1;
}

BOOL GetDefaultPrinterW(WCHAR *buf, DWORD *size)
{
    char names[MAX_PRINTERS][NAME_LEN];
    if (list_printers(names) == 0) return 0;
    DWORD units = to_wide(names[0], NULL);
    if (!buf || *size < units) {
        *size = units;
        return 0;
    }
    *size = units;
    to_wide(names[0], buf);
    return 1;
}

BOOL OpenPrinterW(WCHAR *name, void **printer, void *defaults)
{
    char utf8[NAME_LEN * 3] = "", path[4096];
    if (name) utf8[convert("UTF-8", "UTF-16LE", (char *)name, wide_len(name) * 2, utf8, sizeof utf8 - 1)] = 0;
    printers_dir(path, sizeof path);
    size_t at = strlen(path);
    snprintf(path + at, sizeof path - at, "/%s", utf8);
    if (!utf8[0] || strchr(utf8, '/') || access(path, F_OK) != 0) return 0;
    *printer = strdup(path);
    return 1;
}

DWORD StartDocPrinterW(void *printer, DWORD level, void *doc_info) { return 1; }
BOOL StartPagePrinter(void *printer) { return 1; }
BOOL EndPagePrinter(void *printer) { return 1; }
BOOL EndDocPrinter(void *printer) { return 1; }

BOOL WritePrinter(void *printer, const void *bytes, DWORD count, DWORD *written)
{
    FILE *f = fopen(printer, "ab");
    *written = 0;
    if (!f) return 0;
    *written = fwrite(bytes, 1, count, f);
    fclose(f);
    return *written == count;
}

BOOL ClosePrinter(void *printer)
{
    free(printer);
    return 1;
}
