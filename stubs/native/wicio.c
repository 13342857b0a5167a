/* Stand-in for the native WicIO.dll / Gartelix.ShellExtension.WicIO.dll (photo metadata through Windows Imaging
 * Component), written from its callers' DllImports (030 TagEmbedder.cs, 015 ImageTagger.cs). WIC does not exist
 * here; this reads and writes the IPTC fields of a JPEG file (APP13 "Photoshop 3.0" segment, 8BIM resource 0x0404)
 * for the query paths "/app13/irb/8bimiptc/iptc/<keywords|object name|caption>". Other paths (XMP, TIFF) are
 * refused with a false result, as WIC refuses a path it cannot write.
 *   BOOL WriteKeyword(LPWSTR in, LPWSTR out, LPWSTR filter, LPSTR info, LPSTR fileType[, BOOL overWrite])
 *     copies `in` to `out` with the value set: a keyword is added unless present, other fields are replaced.
 *   BOOL ReadTag(LPWSTR in, LPWSTR filter, LPSTR* buf)  -> the value(s), keywords joined with "; ".
 * Mono hands LPWSTR over as UTF-16 and reads a ref StringBuilder back through the char* left in *buf. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { unsigned char *p; size_t n, cap; } buf_t;

static void put(buf_t *b, const void *d, size_t n)
{
    if (b->n + n > b->cap) {
        b->cap = (b->n + n) * 2 + 64;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->n, d, n);
    b->n += n;
}
static void put16(buf_t *b, unsigned v) { unsigned char c[2] = { v >> 8, v & 255 }; put(b, c, 2); }
static void put32(buf_t *b, unsigned long v) { unsigned char c[4] = { v >> 24, (v >> 16) & 255, (v >> 8) & 255, v & 255 }; put(b, c, 4); }
static unsigned get16(const unsigned char *p) { return (p[0] << 8) | p[1]; }
static unsigned long get32(const unsigned char *p) { return ((unsigned long)p[0] << 24) | (p[1] << 16) | (p[2] << 8) | p[3]; }

/* UTF-16 path to UTF-8, backslashes turned into slashes. */
static char *utf8(const uint16_t *w)
{
    buf_t b = { 0 };
    for (; w && *w; w++) {
        unsigned long c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
        unsigned char o[4];
        size_t n;
        if (c == '\\') c = '/';
        if (c < 0x80) { o[0] = c; n = 1; }
        else if (c < 0x800) { o[0] = 0xC0 | c >> 6; o[1] = 0x80 | (c & 63); n = 2; }
        else if (c < 0x10000) { o[0] = 0xE0 | c >> 12; o[1] = 0x80 | ((c >> 6) & 63); o[2] = 0x80 | (c & 63); n = 3; }
        else { o[0] = 0xF0 | c >> 18; o[1] = 0x80 | ((c >> 12) & 63); o[2] = 0x80 | ((c >> 6) & 63); o[3] = 0x80 | (c & 63); n = 4; }
        put(&b, o, n);
    }
    put(&b, "", 1);
    return (char *)b.p;
}

/* The IPTC dataset (record 2) that a query path names, or -1. */
static int dataset(const uint16_t *filter)
{
    static const char prefix[] = "/app13/irb/8bimiptc/iptc/";
    char *f = utf8(filter);
    int id = -1;
    if (strncasecmp(f, prefix, sizeof prefix - 1) == 0) {
        const char *name = f + sizeof prefix - 1;
        if (strcasecmp(name, "keywords") == 0) id = 25;
        else if (strcasecmp(name, "object name") == 0) id = 5;
        else if (strcasecmp(name, "caption") == 0) id = 120;
    }
    free(f);
    return id;
}

static unsigned char *load(const uint16_t *path, size_t *len)
{
    char *name = utf8(path);
    FILE *f = fopen(name, "rb");
    free(name);
    if (!f) return NULL;
    buf_t b = { 0 };
    unsigned char chunk[65536];
    size_t n;
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0) put(&b, chunk, n);
    fclose(f);
    *len = b.n;
    if (b.n < 4 || b.p[0] != 0xFF || b.p[1] != 0xD8) { free(b.p); return NULL; }
    return b.p;
}

/* Finds the segment of the APP13 Photoshop block (offset of its FF marker) and the end of the markers
 * before the image data; -1 when absent. `insert` gets the place for a new APP13 (after leading APP0/APP1). */
static long find_app13(const unsigned char *j, size_t len, size_t *insert)
{
    size_t i = 2;
    long found = -1;
    *insert = 2;
    while (i + 4 <= len && j[i] == 0xFF) {
        unsigned m = j[i + 1];
        if (m == 0xDA || m == 0xD9) break;
        size_t seg = get16(j + i + 2);
        if (i + 2 + seg > len) break;
        if (m == 0xED && seg >= 16 && memcmp(j + i + 4, "Photoshop 3.0", 14) == 0 && found < 0) found = (long)i;
        if ((m == 0xE0 || m == 0xE1) && *insert == i) *insert = i + 2 + seg;
        i += 2 + seg;
    }
    return found;
}

/* The IPTC bytes inside an APP13 block, or NULL. */
static const unsigned char *iptc_of(const unsigned char *seg, size_t seglen, size_t *n)
{
    size_t i = 14;
    while (i + 12 <= seglen && memcmp(seg + i, "8BIM", 4) == 0) {
        unsigned id = get16(seg + i + 4);
        size_t name = seg[i + 6] + 1;
        name += name & 1;
        if (i + 6 + name + 4 > seglen) break;
        size_t size = get32(seg + i + 6 + name);
        const unsigned char *data = seg + i + 10 + name;
        if (data + size > seg + seglen) break;
        if (id == 0x0404) { *n = size; return data; }
        i += 10 + name + size + (size & 1);
    }
    return NULL;
}

int WriteKeyword(const uint16_t *in, const uint16_t *out, const uint16_t *filter, const char *info, const char *fileType)
{
    int id = dataset(filter);
    size_t len, insert, vlen = info ? strlen(info) : 0;
    if (id < 0 || vlen == 0 || vlen > 32000) return 0;
    unsigned char *j = load(in, &len);
    if (!j) return 0;
    long at = find_app13(j, len, &insert);
    const unsigned char *seg = at >= 0 ? j + at + 4 : NULL;
    size_t seglen = at >= 0 ? get16(j + at + 2) - 2 : 0;
    size_t ilen = 0;
    const unsigned char *iptc = seg ? iptc_of(seg, seglen, &ilen) : NULL;

    /* New IPTC: the old datasets, the named one dropped unless it is a keyword, then the new value. */
    buf_t nb = { 0 };
    int have = 0, version = 0;
    for (size_t i = 0; iptc && i + 5 <= ilen && iptc[i] == 0x1C; ) {
        size_t n = get16(iptc + i + 3);
        if (n & 0x8000 || i + 5 + n > ilen) break;
        int rec = iptc[i + 1], ds = iptc[i + 2];
        if (rec == 2 && ds == 0) version = 1;
        if (rec == 2 && ds == 25 && id == 25 && n == vlen && memcmp(iptc + i + 5, info, n) == 0) have = 1;
        if (!(rec == 2 && ds == id && id != 25)) put(&nb, iptc + i, 5 + n);
        i += 5 + n;
    }
    buf_t iv = { 0 };
    if (!version) { unsigned char v[7] = { 0x1C, 2, 0, 0, 2, 0, 4 }; put(&iv, v, 7); }
    if (nb.n) put(&iv, nb.p, nb.n);
    if (!have) { unsigned char h[3] = { 0x1C, 2, (unsigned char)id }; put(&iv, h, 3); put16(&iv, vlen); put(&iv, info, vlen); }

    /* New APP13: the other 8BIM resources as they were, the IPTC resource replaced or added. */
    buf_t ps = { 0 };
    put(&ps, "Photoshop 3.0", 14);
    size_t i = 14;
    while (seg && i + 12 <= seglen && memcmp(seg + i, "8BIM", 4) == 0) {
        size_t name = seg[i + 6] + 1;
        name += name & 1;
        if (i + 6 + name + 4 > seglen) break;
        size_t size = get32(seg + i + 6 + name), whole = 10 + name + size + (size & 1);
        if (i + whole > seglen) break;
        if (get16(seg + i + 4) != 0x0404) put(&ps, seg + i, whole);
        i += whole;
    }
    put(&ps, "8BIM", 4);
    put16(&ps, 0x0404);
    put16(&ps, 0);
    put32(&ps, iv.n);
    put(&ps, iv.p, iv.n);
    if (iv.n & 1) put(&ps, "", 1);

    int ok = 0;
    if (ps.n + 2 <= 65535) {
        char *name = utf8(out);
        FILE *f = fopen(name, "wb");
        free(name);
        if (f) {
            size_t cut = at >= 0 ? (size_t)at : insert, skip = at >= 0 ? 2 + get16(j + at + 2) : 0;
            unsigned char m[4] = { 0xFF, 0xED, (ps.n + 2) >> 8, (ps.n + 2) & 255 };
            ok = fwrite(j, 1, cut, f) == cut && fwrite(m, 1, 4, f) == 4 && fwrite(ps.p, 1, ps.n, f) == ps.n &&
                 fwrite(j + cut + skip, 1, len - cut - skip, f) == len - cut - skip;
            ok = fclose(f) == 0 && ok;
        }
    }
    free(j); free(nb.p); free(iv.p); free(ps.p);
    return ok;
}

int ReadTag(const uint16_t *in, const uint16_t *filter, char **buf)
{
    int id = dataset(filter);
    size_t len, insert, ilen = 0;
    if (id < 0 || !buf) return 0;
    unsigned char *j = load(in, &len);
    if (!j) return 0;
    long at = find_app13(j, len, &insert);
    const unsigned char *iptc = at >= 0 ? iptc_of(j + at + 4, get16(j + at + 2) - 2, &ilen) : NULL;
    buf_t v = { 0 };
    for (size_t i = 0; iptc && i + 5 <= ilen && iptc[i] == 0x1C; ) {
        size_t n = get16(iptc + i + 3);
        if (n & 0x8000 || i + 5 + n > ilen) break;
        if (iptc[i + 1] == 2 && iptc[i + 2] == id) {
            if (v.n) put(&v, "; ", 2);
            put(&v, iptc + i + 5, n);
        }
        i += 5 + n;
    }
    put(&v, "", 1);
    free(j);
    *buf = (char *)v.p;
    return v.n > 1;
}
