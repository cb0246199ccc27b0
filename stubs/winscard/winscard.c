/*
 * Stand-in for the PC/SC card reader library (winscard.dll) and for the health device held
 * over the reader. These machines have neither, so this small library answers the calls that
 * src/SCard.cs makes: the reader's escape commands (FFC2 session, switch protocol and
 * transparent exchange with the FeliCa tag 95), FeliCa polling, Write and Read Without
 * Encryption, and the device's TransVi packets (registration, release, read and write of DNs).
 *
 * The device comes from the file named by HRJ_STANDIN_DEVICE, read at each connect:
 * unset, no reader is listed; a path that does not exist, the reader answers but no device
 * does; otherwise the device that the file describes (see stubs/devices/).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define S_SUCCESS 0x00000000u
#define E_INSUFFICIENT_BUFFER 0x80100008u
#define E_UNKNOWN_READER 0x80100009u
#define E_NO_READERS_AVAILABLE 0x8010002Eu

#define TOP 0x80
#define END 0x40
#define DATA 0x20
#define PACKET_MAX (12 * 16)            /* one Read Without Encryption of 12 blocks */
#define MSG_MAX 4096

static const char READER_NAME[] = "HRJ Stand-in Reader 0";

/* the device read from its file */
static int present;                     /* a device answers polling */
static uint8_t idm[8];
static uint8_t regist[512];             /* registration DV entries: size(2) DN data */
static int regist_len, regist_count;
static uint8_t reads[256][MSG_MAX];     /* message body after the header, per DN */
static int reads_len[256];
static char faults[256];                /* 'c' wrong CRC, 'n' NAK, 's' packet out of sequence */

/* the device clock, kept while the same file is used */
static char clock_path[1024];
static long clock_offset;               /* device clock = PC clock + clock_offset seconds */

/* the answer waiting for the host's next Read Without Encryption */
static uint8_t msg[MSG_MAX];
static int msg_len, msg_pos, pkt_no, pkt_handle, pkt_seq, pkt_fault;
static uint8_t out_pkt[PACKET_MAX];
static int out_len;

static int hex_bytes(const char *s, uint8_t *out, int max)
{
    int n = 0;
    unsigned v;
    while (*s && n < max) {
        while (*s == ' ' || *s == '\t') s++;
        if (!s[0] || !s[1] || sscanf(s, "%2x", &v) != 1) break;
        out[n++] = (uint8_t)v;
        s += 2;
    }
    return n;
}

static void load_device(const char *path)
{
    char line[2048], key[16];
    unsigned dn;
    int pos;
    FILE *f = fopen(path, "r");

    present = 0;
    regist_len = regist_count = 0;
    memset(reads_len, 0, sizeof reads_len);
    memset(faults, 0, sizeof faults);
    msg_len = out_len = 0;
    int same = strcmp(clock_path, path) == 0;
    if (!same) {
        snprintf(clock_path, sizeof clock_path, "%s", path);
        clock_offset = 0;
    }
    if (!f) return;
    present = 1;
    while (fgets(line, sizeof line, f)) {
        char *hash = strchr(line, '#');
        if (hash) *hash = 0;
        if (sscanf(line, "%15s%n", key, &pos) != 1) continue;
        char *rest = line + pos;
        if (!strcmp(key, "idm")) {
            hex_bytes(rest, idm, 8);
        } else if (!strcmp(key, "clock")) {
            if (!same) clock_offset = strtol(rest, NULL, 10);
        } else if (sscanf(rest, " %2x%n", &dn, &pos) == 1) {
            rest += pos;
            if (!strcmp(key, "dv")) {
                int n = hex_bytes(rest, regist + regist_len + 3, (int)sizeof regist - regist_len - 3);
                regist[regist_len] = (uint8_t)(n >> 8);
                regist[regist_len + 1] = (uint8_t)n;
                regist[regist_len + 2] = (uint8_t)dn;
                regist_len += 3 + n;
                regist_count++;
            } else if (!strcmp(key, "read")) {
                reads_len[dn] += hex_bytes(rest, reads[dn] + reads_len[dn], MSG_MAX - 1 - reads_len[dn]);
            } else if (!strcmp(key, "fault")) {
                while (*rest == ' ' || *rest == '\t') rest++;
                faults[dn] = *rest;
            }
        }
    }
    fclose(f);
}

/* CRC-16, polynomial 0x1021, MSB first, starting from 0 */
static unsigned crc16(const uint8_t *p, int n)
{
    unsigned crc = 0;
    for (int i = 0; i < n; i++) {
        crc ^= (unsigned)p[i] << 8;
        for (int b = 0; b < 8; b++)
            crc = (crc & 0x8000) ? ((crc << 1) ^ 0x1021) & 0xffff : (crc << 1) & 0xffff;
    }
    return crc;
}

static void put_packet(int head2, const uint8_t *payload, int len, int fault)
{
    out_pkt[0] = (uint8_t)pkt_handle;
    out_pkt[1] = (uint8_t)head2;
    out_pkt[2] = (uint8_t)((pkt_seq << 5) | (len >> 8));
    out_pkt[3] = (uint8_t)len;
    memcpy(out_pkt + 4, payload, len);
    unsigned crc = crc16(out_pkt, 4 + len);
    if (fault == 'c') crc ^= 0xffff;
    out_pkt[4 + len] = (uint8_t)(crc >> 8);
    out_pkt[5 + len] = (uint8_t)crc;
    out_len = 6 + len;
}

static void put_control(int nak)
{
    uint8_t body[2] = { (uint8_t)nak, 0 };
    put_packet(TOP | END, body, 2, 0);
}

/* the next packet of the waiting message: TOP on the first, END on the last */
static void next_packet(void)
{
    int len = msg_len - msg_pos;
    if (len > PACKET_MAX - 6) len = PACKET_MAX - 6;
    int last = msg_pos + len >= msg_len;
    int seq = pkt_no + (pkt_fault == 's' && !last ? 1 : 0);
    int head2 = DATA | (pkt_no == 0 ? TOP : 0) | (last ? END : 0) | (seq & 0x1f);
    put_packet(head2, msg + msg_pos, len, pkt_fault);
    msg_pos += len;
    pkt_no++;
}

static void start_message(int fault)
{
    msg_pos = pkt_no = 0;
    pkt_fault = fault;
    next_packet();
}

/* the device clock in the encoding of TransVi.EncodeTime (every month 31 days) */
static struct tm device_tm(void)
{
    time_t t = time(NULL) + clock_offset;
    struct tm tm;
    localtime_r(&t, &tm);
    return tm;
}

static void set_device_clock(struct tm *tm)
{
    tm->tm_isdst = -1;
    clock_offset = (long)(mktime(tm) - time(NULL));
}

static int bcd(int v) { return ((v / 10) << 4) | (v % 10); }
static int unbcd(int v) { return (v >> 4) * 10 + (v & 15); }

static void read_dn(int dn)
{
    struct tm tm = device_tm();
    msg[0] = 0x81;
    if (dn == 0x75) {
        uint8_t body[] = { 1, 0, 6, 0x75, (uint8_t)bcd(tm.tm_year % 100), (uint8_t)bcd(tm.tm_mon + 1),
                           (uint8_t)bcd(tm.tm_mday), (uint8_t)bcd(tm.tm_hour), (uint8_t)bcd(tm.tm_min),
                           (uint8_t)bcd(tm.tm_sec) };
        memcpy(msg + 1, body, sizeof body);
        msg_len = 1 + sizeof body;
    } else if (dn == 0x9D) {
        uint32_t enc = (uint32_t)(((((tm.tm_year % 100) * 12 + tm.tm_mon) * 31 + tm.tm_mday - 1) * 24
                        + tm.tm_hour) * 3600 + tm.tm_min * 60 + tm.tm_sec + 1);
        uint8_t body[] = { 1, 0, 4, 0x9D, (uint8_t)(enc >> 24), (uint8_t)(enc >> 16), (uint8_t)(enc >> 8), (uint8_t)enc };
        memcpy(msg + 1, body, sizeof body);
        msg_len = 1 + sizeof body;
    } else {
        memcpy(msg + 1, reads[dn], reads_len[dn]);
        msg_len = 1 + reads_len[dn];
    }
    start_message(faults[dn]);
}

static void write_dn(int dn, const uint8_t *d)
{
    struct tm tm;
    memset(&tm, 0, sizeof tm);
    if (dn == 0x74) {
        tm.tm_year = unbcd(d[0]) + 100;
        tm.tm_mon = unbcd(d[1]) - 1;
        tm.tm_mday = unbcd(d[2]);
        tm.tm_hour = unbcd(d[3]);
        tm.tm_min = unbcd(d[4]);
        tm.tm_sec = unbcd(d[5]);
        set_device_clock(&tm);
    } else if (dn == 0x8D) {
        long enc = ((long)d[0] << 24 | d[1] << 16 | d[2] << 8 | d[3]) - 1;
        tm.tm_sec = enc % 60;
        tm.tm_min = enc / 60 % 60;
        tm.tm_hour = enc / 3600 % 24;
        tm.tm_mday = enc / 86400 % 31 + 1;
        tm.tm_mon = enc / (86400L * 31) % 12;
        tm.tm_year = enc / (86400L * 31 * 12) + 100;
        set_device_clock(&tm);
    }
    put_control(0);
}

/* one TransVi packet written by the host */
static void transvi(const uint8_t *p)
{
    pkt_handle = p[0];
    pkt_seq = p[2] >> 5;
    if (!(p[1] & DATA)) {                           /* the host's ACK: the next packet */
        if (msg_pos < msg_len) next_packet();
        return;
    }
    msg_len = msg_pos = 0;
    switch (p[4]) {
    case 0x84:                                      /* registration: the DV entries */
        msg[0] = 0x04;
        msg[1] = (uint8_t)regist_count;
        memcpy(msg + 2, regist, regist_len);
        msg_len = 2 + regist_len;
        start_message(0);
        break;
    case 0x81:                                      /* read request of one DN */
        if (faults[p[8]] == 'n') put_control(1);
        else read_dn(p[8]);
        break;
    case 0x82:                                      /* write request of one DN */
        write_dn(p[8], p + 9);
        break;
    default:                                        /* release and anything else */
        put_control(0);
        break;
    }
}

/* one FeliCa command; returns the answer's length, or 0 when nothing answers */
static int felica(const uint8_t *c, int n, uint8_t *r)
{
    if (!present || n < 2) return 0;
    if (c[1] == 0x00) {                             /* polling */
        r[0] = 20;
        r[1] = 0x01;
        memcpy(r + 2, idm, 8);
        memset(r + 10, 0, 8);
        r[18] = c[2];
        r[19] = c[3];
        return 20;
    }
    if (n < 14 || memcmp(c + 2, idm, 8) != 0) return 0;
    int nblk = c[13];
    memcpy(r + 2, idm, 8);
    r[10] = r[11] = 0;
    if (c[1] == 0x08) {                             /* Write Without Encryption: a TransVi packet */
        if (n >= 14 + 2 * nblk + 9) transvi(c + 14 + 2 * nblk);
        r[0] = 12;
        r[1] = 0x09;
        return 12;
    }
    if (c[1] == 0x06) {                             /* Read Without Encryption: the waiting packet */
        r[0] = (uint8_t)(13 + 16 * nblk);
        r[1] = 0x07;
        r[12] = (uint8_t)nblk;
        memset(r + 13, 0, 16 * nblk);
        memcpy(r + 13, out_pkt, out_len < 16 * nblk ? out_len : 16 * nblk);
        return 13 + 16 * nblk;
    }
    return 0;
}

uint32_t SCardEstablishContext(uint32_t scope, void *r1, void *r2, intptr_t *ctx)
{
    *ctx = 1;
    return S_SUCCESS;
}

uint32_t SCardReleaseContext(intptr_t ctx)
{
    return S_SUCCESS;
}

uint32_t SCardListReaders(intptr_t ctx, const uint8_t *groups, uint8_t *readers, uint32_t *pcch)
{
    uint32_t n = sizeof READER_NAME + 1;           /* the name, its null and the closing null */
    if (!getenv("HRJ_STANDIN_DEVICE")) return E_NO_READERS_AVAILABLE;
    if (readers) {
        if (*pcch < n) return E_INSUFFICIENT_BUFFER;
        memset(readers, 0, n * 2);
        for (uint32_t i = 0; i < sizeof READER_NAME - 1; i++) readers[i * 2] = (uint8_t)READER_NAME[i];
    }
    *pcch = n;
    return S_SUCCESS;
}

uint32_t SCardConnect(intptr_t ctx, const uint16_t *reader, uint32_t share, uint32_t protocols,
                      intptr_t *card, uint32_t *active)
{
    const char *path = getenv("HRJ_STANDIN_DEVICE");
    if (!path) return E_UNKNOWN_READER;
    load_device(path);
    *card = 1;
    *active = 0;
    return S_SUCCESS;
}

uint32_t SCardDisconnect(intptr_t card, int32_t disposition)
{
    return S_SUCCESS;
}

uint32_t SCardControl(intptr_t card, int32_t code, const uint8_t *in, int32_t inlen,
                      uint8_t *out, int32_t outlen, int32_t *returned)
{
    static const uint8_t ok[] = { 0xC0, 0x03, 0x00, 0x90, 0x00 };
    static const uint8_t none[] = { 0xC0, 0x03, 0x01, 0x64, 0x01 };
    uint8_t resp[256];
    int n = 0, len = 0;

    if (inlen >= 5 && in[0] == 0xFF && in[1] == 0xC2 && in[3] == 0x01) {
        /* transparent exchange: skip the timer tag 5F46, take the FeliCa command tag 95 */
        int i = 5;
        while (i + 1 < inlen && !(in[i] == 0x95)) i += (in[i] == 0x5F ? 3 + in[i + 2] : 2 + in[i + 1]);
        if (i + 1 < inlen) len = felica(in + i + 2, in[i + 1], resp);
        memcpy(out, len ? ok : none, 5);
        n = 5;
        if (len) {
            out[n++] = 0x97;
            if (len > 127) out[n++] = 0x81;
            out[n++] = (uint8_t)len;
            memcpy(out + n, resp, len);
            n += len;
        }
    } else {
        memcpy(out, ok, 5);                         /* session and switch protocol commands */
        n = 5;
    }
    out[n++] = 0x90;
    out[n++] = 0x00;
    *returned = n;
    return S_SUCCESS;
}
