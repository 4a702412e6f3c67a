/*
 * pcie_dll.c - stand-in for the vendor's pcie_dll.dll: a plain bench of simulated drives, no
 * hardware. Mono maps pcie_dll.dll to libpcie_dll.so (dllmap in App.config); this file is that
 * library. It exports only the entry points that Function_Common.cs, Function_5007.cs,
 * Function_5008.cs and List_Device.cs call, and fills every buffer in the layouts those callers
 * parse (src/Structures.cs, Pack = 1, little-endian unless noted).
 *
 * The bench: FAE_DRIVES is a comma list of kinds (nvme5007, nvme5008, ahci5008, scsi5008, scsi5007),
 * default "nvme5007,nvme5008,ahci5008,scsi5008,scsi5007"; a drive's address is its place in the list.
 * Each drive keeps its state in memory while the process runs: running mode (1 boot, 2 burner,
 * 3 firmware, shown in the firmware revision), a programmed burner, a pending firmware image,
 * a long operation and its progress, an erase-count base, the info block, SRAM and registers.
 * Bad blocks, erase counts, SMART and logs are all derived from one geometry per controller,
 * so totals and lists agree. Calls come from one thread (the UI thread); there is no locking.
 *
 * Return values: bool entry points return int 1/0 (read as a 4-byte BOOL); int entry points
 * return 0 for success and -1 for failure.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_DRIVES 32

enum { K_NONE, K_NVME5007, K_NVME5008, K_AHCI5008, K_SCSI5008, K_SCSI5007 };
enum { IF_NVME = 0, IF_AHCI = 2, IF_SCSI = 3, IF_ANY = -1 };
enum { M_BOOT = 1, M_BURNER = 2, M_FW = 3 };
/* Mode masks for the checks below. */
#define ANY 7
#define BURN 2
#define FWM 4
#define RUN (BURN | FWM)

enum { OP_NONE, OP_FLASH_TEST, OP_PREFORMAT, OP_ERASE_ALL, OP_SCAN_BAD };

/* 5007 geometry: 2 channels x 2 CEs, 1010 blocks of 8 MiB per CE, DBT stride 1024. */
#define G7_CH 2
#define G7_CEPCH 2
#define G7_CE 4
#define G7_BLOCKS 1010
#define G7_STRIDE 1024
#define G7_BLOCK_BYTES (8u << 20)
#define G7_PER_UNIT 4           /* a unit is the same block on every CE */
#define G7_TABLE_UNITS 8        /* units 0..7 hold tables, the rest user data */
#define G7_PAGES 512            /* 16 KiB pages per block */
#define G7_NSZE 62500000ull

/* 5008 geometry: 4 channels x 2 banks, 512 blocks of 16 MB per CE, 2 planes. A virtual block v
 * is blocks 2v and 2v+1 on every CE, so there are 256 of them, 256 MB each. */
#define G8_CH 4
#define G8_BANK 2
#define G8_CE 8
#define G8_BLOCKS 512
#define G8_PLANES 2
#define G8_VB (G8_BLOCKS / G8_PLANES)
#define G8_BLOCK_MB 16
#define G8_VB_BYTES ((uint64_t)G8_CE * G8_PLANES * G8_BLOCK_MB << 20)
#define G8_D1_VB 8              /* SLC/table virtual blocks, outside the VB table */
#define G8_NSZE 115000000ull

#define SRAM_SIZE (0x17BE00 + 512)
#define REG_LO 0x60000000ull
#define REG_HI 0x70000003ull
#define REG_SLOTS 65536
#define WIN_SIGNATURE 0x4A108000ull
#define WIN_RESULT 0x4A107000ull
#define VENDOR_ID 0x1FAE
#define PE_SPEC 3000

static const uint8_t FLASH_ID[8] = { 0x98, 0x3C, 0x98, 0xB3, 0x76, 0x72, 0x08, 0x1C };
static const uint8_t VERIFY_SIG[6] = { 0x50, 0x68, 0x49, 0x73, 0x4F, 0x6E };
static const uint8_t KIND7[4] = { 0x80, 0xA0, 0xC0, 0xE0 }; /* early, RDT, preformat, runtime */
static const uint8_t KIND8[4] = { 240, 241, 242, 243 };     /* early, read, program, erase */
static const char *const REV[2][3] = { { "E7R10A00", "E7B10A00", "E7F10A00" },
                                       { "E8R10B00", "E8B10B00", "E8F10B00" } };

typedef struct {
    int kind, ctrl, iface, addr;    /* ctrl 1 = 5007, 2 = 5008 */
    int mode, burner, fw_pending;
    int op, op_polls;               /* long operation and the status polls seen since it began */
    int dst_code, dst_polls;        /* device self-test in progress */
    uint8_t dst_results[20][28];    /* self-test log entries, newest first */
    uint32_t erase_base, erase_base0, dst_short, dst_ext;
    int cleared, unmapped, flash_tested;
    uint8_t bad[G8_CE][G7_STRIDE];  /* per CE and block: 0 good, else the bad-block kind code */
    uint8_t info[4096];             /* info block (5007 uses the first 1024 bytes) */
    uint8_t *sram;                  /* SRAM window, allocated on first use */
    uint32_t *regs;                 /* register store: REG_SLOTS (address, value) pairs */
} drive_t;

static drive_t g_drive[MAX_DRIVES];
static int g_count;
static pthread_once_t g_once = PTHREAD_ONCE_INIT;

/* ---- byte helpers ---------------------------------------------------------------------- */

static void put16(uint8_t *b, size_t o, uint32_t v) { b[o] = (uint8_t)v; b[o + 1] = (uint8_t)(v >> 8); }
static void put32(uint8_t *b, size_t o, uint32_t v) { put16(b, o, v); put16(b, o + 2, v >> 16); }
static void put64(uint8_t *b, size_t o, uint64_t v) { put32(b, o, (uint32_t)v); put32(b, o + 4, (uint32_t)(v >> 32)); }
static void putbe32(uint8_t *b, size_t o, uint32_t v)
{
    b[o] = (uint8_t)(v >> 24); b[o + 1] = (uint8_t)(v >> 16); b[o + 2] = (uint8_t)(v >> 8); b[o + 3] = (uint8_t)v;
}
static uint32_t get32(const uint8_t *b, size_t o)
{
    return b[o] | (uint32_t)b[o + 1] << 8 | (uint32_t)b[o + 2] << 16 | (uint32_t)b[o + 3] << 24;
}
/* A fixed-width text field, padded with spaces. */
static void putstr(uint8_t *b, size_t o, const char *s, size_t n)
{
    size_t l = strlen(s);
    for (size_t i = 0; i < n; i++)
        b[o + i] = (uint8_t)(i < l ? s[i] : ' ');
}
/* ATA identify text: the two bytes of each 16-bit word are swapped. */
static void putata(uint8_t *b, size_t o, const char *s, size_t n)
{
    putstr(b, o, s, n);
    for (size_t i = 0; i + 1 < n; i += 2) {
        uint8_t t = b[o + i];
        b[o + i] = b[o + i + 1];
        b[o + i + 1] = t;
    }
}

/* ---- the bench --------------------------------------------------------------------------- */

static uint32_t crc32_words(const uint32_t *w, uint32_t count, uint32_t crc);
static void build_drive(drive_t *d);

static void bench_init(void)
{
    static const char *const names[] = { "", "nvme5007", "nvme5008", "ahci5008", "scsi5008", "scsi5007" };
    const char *p = getenv("FAE_DRIVES");
    if (!p || !*p)
        p = "nvme5007,nvme5008,ahci5008,scsi5008,scsi5007";
    while (g_count < MAX_DRIVES) {       /* every entry takes an address, even an empty one */
        size_t n = strcspn(p, ",");
        const char *q = p;
        while (n && (*q == ' ' || *q == '\t')) { q++; n--; }
        while (n && (q[n - 1] == ' ' || q[n - 1] == '\t' || q[n - 1] == '\r' || q[n - 1] == '\n')) n--;
        drive_t *d = &g_drive[g_count];
        d->addr = g_count++;
        for (int k = K_NVME5007; k <= K_SCSI5007; k++)
            if (n == strlen(names[k]) && !strncmp(q, names[k], n)) {
                d->kind = k;
                d->ctrl = k == K_NVME5007 || k == K_SCSI5007 ? 1 : 2;
                d->iface = k == K_AHCI5008 ? IF_AHCI : k >= K_SCSI5008 ? IF_SCSI : IF_NVME;
                build_drive(d);                  /* an unknown kind leaves its address empty */
            }
        p += strcspn(p, ",");
        if (!*p++)
            break;
    }
}

/*
 * The drive at an address, or NULL when there is none or it does not take the call:
 * ctrl 0 = any controller, iface IF_ANY = any interface, modes = mask of allowed running modes.
 */
static drive_t *get(unsigned char addr, int ctrl, int iface, int modes)
{
    pthread_once(&g_once, bench_init);
    if (addr >= g_count || g_drive[addr].kind == K_NONE)
        return NULL;
    drive_t *d = &g_drive[addr];
    if ((ctrl && d->ctrl != ctrl) || (iface != IF_ANY && d->iface != iface) || !(modes & (1 << (d->mode - 1))))
        return NULL;
    return d;
}

static int nce(const drive_t *d) { return d->ctrl == 1 ? G7_CE : G8_CE; }
static int nblocks(const drive_t *d) { return d->ctrl == 1 ? G7_BLOCKS : G8_BLOCKS; }
static uint64_t nsze(const drive_t *d) { return d->ctrl == 1 ? G7_NSZE : G8_NSZE; }
static const char *revision(const drive_t *d) { return REV[d->ctrl - 1][d->mode - 1]; }

/* How many bad blocks of kind k (0 early, 1..3 the later kinds) CE c gets. */
static int bad_quota(const drive_t *d, int c, int k)
{
    if (k == 0)
        return 3 + (c & 1);
    if (d->ctrl == 1)
        return 1 + (c == k);                      /* RDT, preformat, runtime */
    if (k == 1)
        return 1 + (c % 3 == 0);                  /* read */
    if (k == 2)
        return 1 + (c % 4 == 1);                  /* program */
    return 1 + (c == 2 || c == 5);                /* erase */
}

/* 20 characters, no spaces, one per drive: "FAE" + controller + interface + address. */
static void serial(const drive_t *d, char out[21])
{
    snprintf(out, 21, "FAE%s%s%011u", d->ctrl == 1 ? "5007" : "5008",
             d->iface == IF_NVME ? "NV" : d->iface == IF_AHCI ? "SA" : "SC", (unsigned)d->addr % 100000u);
}

static void build_drive(drive_t *d)
{
    const uint8_t *codes = d->ctrl == 1 ? KIND7 : KIND8;
    int span = nblocks(d) - 20;
    d->mode = M_FW;
    d->erase_base = d->erase_base0 = (d->ctrl == 1 ? 60 : d->kind == K_AHCI5008 ? 52 : d->kind == K_SCSI5008 ? 33 : 40) + 3 * d->addr;
    for (int c = 0; c < nce(d); c++)
        for (int k = 0; k < 4; k++)
            for (int j = 0; j < bad_quota(d, c, k); j++) {
                int b = 10 + (c * 131 + k * 257 + j * 389 + d->addr * 17) % span;
                while (d->bad[c][b])
                    b = 10 + (b - 9) % span;
                d->bad[c][b] = codes[k];
            }
    for (int i = 0; i < 20; i++)
        d->dst_results[i][0] = 0x0F;               /* entry not used */
    char sn[21];
    serial(d, sn);
    if (d->ctrl == 1) {
        d->info[0] = 0x02;                         /* sHwSetting.sChgSet.chg_set */
        d->info[1] = 0x01;                         /* ubSet_Clk_FlashCore */
        put32(d->info, 4, 0x50070001);
        putstr(d->info, 16, sn, 20);
    } else {
        const char *mn = d->kind == K_NVME5008 ? "FAE E8 NVMe SSD 64GB" : d->kind == K_AHCI5008 ? "FAE E8 SATA SSD 64GB" : "FAE E8 SCSI SSD 64GB";
        uint32_t w[128], crc = 0;
        d->info[0] = 0x01;                         /* enable1_info.config */
        put32(d->info, 4, 0x50080001);
        putstr(d->info, 16, mn, 40);               /* host_info.model_num */
        putstr(d->info, 56, sn, 20);
        d->info[0xFD8] = 0x17;                     /* good_card_mark */
        for (int s = 0; s < 8; s++) {
            for (int i = 0; i < 128; i++)
                w[i] = get32(d->info, s * 512 + i * 4);
            crc = crc32_words(w, 128, crc);
        }
        put32(d->info, 4092, crc);                 /* rsvd_crc */
    }
}

static void model(const drive_t *d, char out[41])
{
    if (d->ctrl == 1) {
        snprintf(out, 41, "%s", d->iface == IF_SCSI ? "FAE E7 SCSI SSD 32GB" : "FAE E7 NVMe SSD 32GB");
        return;
    }
    for (int i = 0; i < 40; i++)                   /* 5008: the info block's model_num */
        out[i] = d->info[16 + i] >= 0x20 && d->info[16 + i] < 0x7F ? (char)d->info[16 + i] : ' ';
    out[40] = 0;
}

/* ---- derived state: bad blocks, erase counts, SMART figures ------------------------------ */

static int count_bad(const drive_t *d, int c, int k)   /* k = -1 for all kinds */
{
    const uint8_t *codes = d->ctrl == 1 ? KIND7 : KIND8;
    int n = 0;
    for (int b = 0; b < nblocks(d); b++)
        n += d->bad[c][b] && (k < 0 || d->bad[c][b] == codes[k]);
    return n;
}

/* 5007: the erase count of unit u, 0xFFFFFFFF when one of its blocks is bad. */
static uint32_t unit_erase_5007(const drive_t *d, int u)
{
    for (int c = 0; c < G7_CE; c++)
        if (d->bad[c][u])
            return 0xFFFFFFFF;
    return u < G7_TABLE_UNITS ? d->erase_base * 3 + (u * 5) % 7 : d->erase_base + (u * 7) % 11;
}

/* 5008: the erase count of one block, 0xFFFFFFFF for a bad block: the base, a share that
 * follows its virtual block, and a little per-CE spread. */
static uint32_t block_erase_5008(const drive_t *d, int c, int b)
{
    return d->bad[c][b] ? 0xFFFFFFFF : d->erase_base + (b / G8_PLANES * 7) % 13 + (b * 5 + c * 3) % 3;
}

/* 5008: a virtual block is bad when two or more of its 16 blocks are bad; otherwise its count
 * is the average over its good blocks. */
static uint32_t vb_erase_5008(const drive_t *d, int v)
{
    uint32_t sum = 0, n = 0;
    for (int c = 0; c < G8_CE; c++)
        for (int p = 0; p < G8_PLANES; p++) {
            uint32_t e = block_erase_5008(d, c, v * G8_PLANES + p);
            if (e != 0xFFFFFFFF) { sum += e; n++; }
        }
    return n + 1 < G8_CE * G8_PLANES ? 0xFFFFFFFF : sum / n;
}

typedef struct {
    uint32_t bb[4];                              /* bad blocks of each kind, whole drive */
    uint32_t umax, umin, uavg, un;               /* user (D2/D3) erase counts */
    uint64_t utot, utot0;                        /* total now, and at the drive's first base */
    uint32_t tmax, tmin, tavg, tn;               /* table (5007) / D1 (5008) erase counts */
    uint64_t ttot;
    uint64_t alloc, host_wr, host_rd, nand_wr, nand_rd, poh, cycles;
    uint32_t pct_used, bad_vb;
} stats_t;

static void acc(uint32_t e, uint32_t *mx, uint32_t *mn, uint32_t *n, uint64_t *tot)
{
    if (e == 0xFFFFFFFF)
        return;
    if (*n == 0 || e > *mx) *mx = e;
    if (*n == 0 || e < *mn) *mn = e;
    (*n)++;
    *tot += e;
}

static void stats(const drive_t *d, stats_t *s)
{
    uint64_t unit_bytes;
    memset(s, 0, sizeof *s);
    for (int c = 0; c < nce(d); c++)
        for (int k = 0; k < 4; k++)
            s->bb[k] += count_bad(d, c, k);
    if (d->ctrl == 1) {
        for (int u = 0; u < G7_BLOCKS; u++) {
            uint32_t e = unit_erase_5007(d, u);
            if (u < G7_TABLE_UNITS) acc(e, &s->tmax, &s->tmin, &s->tn, &s->ttot);
            else acc(e, &s->umax, &s->umin, &s->un, &s->utot);
        }
        unit_bytes = (uint64_t)G7_PER_UNIT * G7_BLOCK_BYTES;
        s->nand_wr = (s->utot + s->ttot) * (unit_bytes / 512);
    } else {
        for (int v = 0; v < G8_VB; v++) {
            uint32_t e = vb_erase_5008(d, v);
            s->bad_vb += e == 0xFFFFFFFF;
            acc(e, &s->umax, &s->umin, &s->un, &s->utot);
        }
        for (int i = 0; i < G8_D1_VB; i++)
            acc(d->erase_base * 4 + (i * 3) % 5, &s->tmax, &s->tmin, &s->tn, &s->ttot);
        unit_bytes = G8_VB_BYTES;
        s->nand_wr = s->utot * (unit_bytes / 512);
    }
    s->uavg = s->un ? (uint32_t)(s->utot / s->un) : 0;
    s->tavg = s->tn ? (uint32_t)(s->ttot / s->tn) : 0;
    /* Host writes are fixed by the drive's history (a write amplification of 2.5 at the first
     * erase-count base); erase-all raises the NAND side only. */
    s->utot0 = s->utot - (uint64_t)s->un * (d->erase_base - d->erase_base0);
    s->host_wr = s->utot0 * unit_bytes / 512000 * 2 / 5;
    s->host_rd = s->host_wr * 3 / 2;
    s->nand_rd = s->host_rd * 1000 * 11 / 10;
    s->alloc = d->unmapped ? 0 : nsze(d) / 2;
    s->poh = 1500 + 137 * (uint64_t)d->addr + 211 * (uint64_t)d->kind;
    s->cycles = 212 + 9 * (uint64_t)d->addr;
    s->pct_used = s->uavg * 100 / PE_SPEC;
}

/* Vendor error counters: fixed per drive until Clear SMART zeroes them. */
static uint32_t err(const drive_t *d, uint32_t v) { return d->cleared ? 0 : v + (uint32_t)d->addr; }

/* ---- buffers the callers parse ----------------------------------------------------------- */

static void fill_identify(const drive_t *d, uint8_t *b)     /* ADMIN_IDENTIFY_CONTROLLER, 4096 */
{
    char sn[21], mn[41];
    serial(d, sn);
    model(d, mn);
    memset(b, 0, 4096);
    put16(b, 0, VENDOR_ID);                      /* VID */
    put16(b, 2, VENDOR_ID);                      /* SSVID */
    putstr(b, 4, sn, 20);
    putstr(b, 24, mn, 40);
    putstr(b, 64, revision(d), 8);               /* FR */
    b[77] = 5;                                   /* MDTS */
    put32(b, 80, 0x00010300);                    /* VER 1.3 */
    put16(b, 256, 0x0016);                       /* OACS: format, firmware, self-test */
    b[259] = 3;                                  /* AERL */
    b[260] = 0x02;                               /* FRMW */
    b[261] = 0x02;                               /* LPA */
    b[262] = 63;                                 /* ELPE: read as a UInt32, 263..265 stay 0 */
    b[512] = 0x66;                               /* SQES */
    b[513] = 0x44;                               /* CQES */
    put32(b, 516, 1);                            /* NN */
    put16(b, 520, 0x0004);                       /* ONCS: dataset management (TRIM) */
}

static void fill_namespace(const drive_t *d, uint8_t *b)    /* ADMIN_IDENTIFY_NAMESPACE, 4096 */
{
    stats_t s;
    stats(d, &s);
    memset(b, 0, 4096);
    put64(b, 0, nsze(d));                        /* NSZE */
    put64(b, 8, nsze(d));                        /* NCAP */
    put64(b, 16, s.alloc);                       /* NUSE */
    b[26] = 0;                                   /* FLBAS */
    b[130] = 9;                                  /* LBAF[0].LBADS: 512-byte sectors */
}

static void fill_ata_identify(const drive_t *d, uint8_t *b) /* 512 bytes */
{
    char sn[21], mn[41];
    uint64_t n = nsze(d);
    uint8_t sum = 0;
    serial(d, sn);
    model(d, mn);
    memset(b, 0, 512);
    put16(b, 0, 0x0040);                         /* fixed device */
    putata(b, 20, sn, 20);
    putata(b, 46, revision(d), 8);
    putata(b, 54, mn, 40);
    put16(b, 98, 0x0F00);                        /* capabilities: LBA, DMA */
    put32(b, 120, n > 0x0FFFFFFF ? 0x0FFFFFFF : (uint32_t)n);
    put16(b, 166, 0x7400);                       /* 48-bit addressing */
    put64(b, 200, n);
    put16(b, 338, 0x0001);                       /* TRIM */
    put16(b, 434, 0x0001);                       /* non-rotating */
    b[510] = 0xA5;                               /* integrity word */
    for (int i = 0; i < 511; i++)
        sum += b[i];
    b[511] = (uint8_t)-sum;
}

static void fill_smart(const drive_t *d, uint8_t *b)        /* STANDARD_SMART, 512 */
{
    stats_t s;
    stats(d, &s);
    memset(b, 0, 512);
    put16(b, 1, 310 + d->addr % 3);              /* composite temperature, K */
    b[3] = 100;                                  /* available spare */
    b[4] = 10;                                   /* threshold */
    b[5] = (uint8_t)(s.pct_used > 255 ? 255 : s.pct_used);
    put64(b, 32, s.host_rd);
    put64(b, 48, s.host_wr);
    put64(b, 64, s.host_rd * 1000 / 64);         /* host read commands, 32 KiB each */
    put64(b, 80, s.host_wr * 1000 / 128);        /* host write commands, 64 KiB each */
    put64(b, 96, s.poh * 60 / 40);               /* controller busy minutes */
    put64(b, 112, s.cycles);
    put64(b, 128, s.poh);
    put64(b, 144, 7 + d->addr);                  /* unsafe shutdowns */
    put64(b, 176, 3);                            /* error log entries (see Get_Error_Information) */
    put16(b, 200, 312 + d->addr % 3);            /* sensor 1 */
    put16(b, 202, 305 + d->addr % 3);            /* sensor 2 */
}

/* VENDOR_SMART_5007 (80 bytes); the SCSI drive answers the same layout with its own counts. */
static void fill_vendor_smart_5007(const drive_t *d, uint8_t *b, size_t len)
{
    stats_t s;
    stats(d, &s);
    memset(b, 0, len);
    put64(b, 0, s.nand_wr);                      /* FlashWriteSector */
    put32(b, 8, err(d, 2));                      /* UNCError */
    put32(b, 12, err(d, 5));                     /* PhyError */
    put32(b, 16, s.bb[0]);                       /* EarlyBadBlockCnt */
    put32(b, 20, s.bb[1] + s.bb[2] + s.bb[3]);   /* LaterBadBlockCnt */
    put32(b, 24, s.bb[2]);                       /* ProgLaterBBCnt: preformat (5007) / program */
    put32(b, 28, s.bb[3]);                       /* EraseLaterBBCnt: runtime (5007) / erase */
    put32(b, 32, (uint32_t)(s.utot + s.ttot));   /* TotDevEraseCnt */
    put32(b, 36, (uint32_t)s.utot);              /* TotUserEraseCnt */
    put32(b, 40, (uint32_t)s.ttot);              /* TotTableEraseCnt */
    put32(b, 44, s.umax);
    put32(b, 48, s.tmax);
    put32(b, 52, s.uavg);
    put32(b, 56, s.tavg);
    put64(b, 60, s.host_wr * 1000 / 20);         /* FlashTrimSector */
    put64(b, 68, s.alloc);                       /* AllocatedLBA */
    put32(b, 76, err(d, 118));                   /* FgReadRetryCnt */
}

static void fill_vendor_smart_5008(const drive_t *d, uint8_t *b) /* c0 at 0, c1 at 512, c1_ext at 1024 */
{
    stats_t s;
    stats(d, &s);
    memset(b, 0, 4096);
    uint8_t *c0 = b, *c1 = b + 512, *cx = b + 1024;
    put32(c0, 0, err(d, 0));                     /* e2e_err_cnt */
    put32(c0, 4, err(d, 1));                     /* host_apu_reset_cnt */
    put32(c0, 8, err(d, 2));                     /* host_link_down_cnt */
    put32(c0, 12, 14);                           /* host_high_priority_cnt */
    put32(c0, 16, 230);                          /* host_low_priority_cnt */
    put32(c0, 20, err(d, 3));                    /* host_tot_uncor_err_cnt */
    put32(c0, 24, err(d, 1));                    /* host_tot_read_crc_err_cnt */
    put32(c0, 28, err(d, 0));                    /* host_tot_write_crc_err_cnt */
    put32(c0, 32, err(d, 2));                    /* host_write_uncor_sector_cnt */
    c0[48] = (uint8_t)(37 + d->addr % 3);        /* current / min / max temperature, C */
    c0[49] = 21;
    c0[50] = 63;
    put32(c0, 51, err(d, 0));                    /* host_lrw_crc_cnt */
    put32(c0, 55, err(d, 0));                    /* host_pcie_axi_err_cnt */
    put64(c0, 132, s.nand_rd);
    put32(c1, 0, err(d, 4));                     /* copy_ecc_err_cnt */
    put32(c1, 4, err(d, 1));                     /* reallocate_err_cnt */
    put32(c1, 12, err(d, 3));                    /* tot_u_ecc_cnt */
    put32(c1, 16, s.tmax);                       /* d1 max / min / avg */
    put32(c1, 20, s.tmin);
    put32(c1, 24, s.tavg);
    put32(c1, 28, s.umax);                       /* d2_d3 max / min / avg */
    put32(c1, 32, s.umin);
    put32(c1, 36, s.uavg);
    put64(c1, 40, s.utot + s.ttot);              /* tot_dev_erase_cnt */
    put64(c1, 48, s.ttot);                       /* tot_d1_erase_cnt */
    put64(c1, 56, s.utot);                       /* tot_d2_d3_erase_cnt */
    put32(c1, 64, (uint32_t)((s.utot + s.ttot) / (s.un + s.tn)));
    put32(c1, 72, s.bb[1]);                      /* d2_d3_read_later_bb_cnt */
    put32(c1, 80, s.bb[2]);                      /* d2_d3_prog_later_bb_cnt */
    put32(c1, 88, s.bb[3]);                      /* d2_d3_erase_later_bb_cnt */
    put32(c1, 92, s.un);                         /* tot_prog_vb_list_count */
    put32(c1, 96, s.bb[0]);                      /* tot_eraly_bb_cnt */
    put32(c1, 100, s.bb[1] + s.bb[2] + s.bb[3]); /* tot_later_bb_cnt */
    put64(c1, 104, s.nand_wr);
    put64(c1, 112, s.nand_rd);
    put32(c1, 120, err(d, s.bb[3]));             /* erase_fail_cnt */
    put32(c1, 124, err(d, s.bb[2]));             /* prog_fail_cnt */
    put32(c1, 128, err(d, 12));                  /* data_raid_ecc_dec_pass_cnt */
    put32(c1, 136, err(d, 2));                   /* tbl_raid_ecc_dec_pass_cnt */
    put32(c1, 144, err(d, s.bb[1]));             /* read_fail_cnt */
    put32(c1, 148, 64);                          /* tot_allowed_fail_cnt */
    put32(c1, 172, (uint32_t)s.cycles);          /* power_on_off_count_0 / _1 */
    put32(c1, 176, (uint32_t)s.cycles);
    put32(c1, 180, s.bb[1] + s.bb[2] + s.bb[3]); /* bad_mark_count_0 */
    put32(c1, 188, 16);                          /* wp_water_mark */
    put32(c1, 192, 35);                          /* slc_buf_utilization */
    put32(c1, 200, 5008);                        /* controller_model */
    put32(c1, 204, 1);                           /* smart_version */
    put32(c1, 208, 1);                           /* flash_type: BiCS2 */
    put32(c1, 212, 0x0100);                      /* version */
    put32(c1, 216, err(d, 156));                 /* read_retry_cnt */
    put32(c1, 220, 12 + d->erase_base / 8);      /* wear_leveling_cnt */
    put64(c1, 224, s.alloc);
    put32(c1, 232, PE_SPEC);
    put64(c1, 236, (uint64_t)G8_CE * G8_BLOCKS * G8_BLOCK_MB << 20);   /* dev_capacity */
    put64(c1, 244, G8_NSZE * 512);               /* user_capacity */
    put32(c1, 252, 2);                           /* fw_code_copy_cnt */
    put32(c1, 264, 24);                          /* init_spare_unit */
    put32(c1, 268, 24 - s.bad_vb);               /* remain_spare_unit */
    put32(c1, 272, (uint32_t)G8_CE * G8_BLOCKS / 20 - (s.bb[0] + s.bb[1] + s.bb[2] + s.bb[3]));
    put32(c1, 276, (uint32_t)(s.alloc / 8));     /* tot_valid_cnt */
    put32(c1, 280, (uint32_t)(s.alloc / 8));     /* tot_valid_lca_cnt */
    put32(c1, 284, err(d, 140));                 /* hb_retry_cnt */
    put32(c1, 288, err(d, 16));                  /* sb_retry_cnt */
    put32(c1, 292, err(d, 1));                   /* raid_ecc_retry_cnt */
    put32(c1, 296, (G8_BLOCK_MB << 20) / 16384); /* page_per_block */
    put32(c1, 300, 410);                         /* lpm3_enter */
    put32(c1, 308, 96);                          /* lpm52_enter */
    put32(c1, 316, G8_CE * G8_PLANES);           /* d2_user_nodes_per_vb */
    put32(c1, 320, err(d, 9));                   /* tot_z1/z2/z3_ecc_cnt */
    put32(c1, 324, err(d, 4));
    put32(c1, 328, err(d, 1));
    put64(cx, 0, s.utot + s.ttot - (uint64_t)(s.un + s.tn) * (d->erase_base > d->erase_base0));
    put64(cx, 8, s.ttot - (uint64_t)s.tn * (d->erase_base > d->erase_base0));
    put64(cx, 16, s.utot - (uint64_t)s.un * (d->erase_base > d->erase_base0));
    put32(cx, 24, 1);                            /* shutdown_issued */
    put32(cx, 28, err(d, 0));                    /* z1_unecc_cnt .. z3_crc_cnt */
    put32(cx, 32, err(d, 1));
    put32(cx, 36, err(d, 0));
    put32(cx, 40, err(d, 1));
    put32(cx, 44, err(d, 0));
    for (int c = 0; c < G8_CE; c++)              /* ce_read_err[32] */
        put32(cx, 48 + 4 * c, err(d, 3 + (uint32_t)(c * 5) % 7));
    put32(cx, 176, err(d, 2048));                /* bch_cor_suc_cnt */
    put32(cx, 180, d->dst_short);
    put32(cx, 184, d->dst_ext);
    put64(cx, 188, s.ttot * (G8_VB_BYTES / 3 / 512));
}

static void fill_system_info_5007(const drive_t *d, uint8_t *b) /* SYSTEM_INFO_5007 in 8192 */
{
    static const uint32_t retry[G7_CE] = { 23, 41, 17, 36 };
    memset(b, 0, 8192);
    putstr(b, 0, revision(d), 8);                /* sDevInfo.ubFwRevisionAll */
    b[8] = G7_CH;                                /* ubChannelPerDev */
    b[9] = G7_CE;                                /* ubCEPerDev */
    b[10] = G7_CEPCH;                            /* ubCEPerChannel */
    b[11] = 1;                                   /* ubChannelPerIp {1, 1} */
    b[12] = 1;
    memcpy(b + 13, FLASH_ID, 8);
    put32(b, 21, G7_BLOCK_BYTES);
    put16(b, 25, G7_BLOCKS);
    put16(b, 27, G7_PER_UNIT);
    put64(b, 29, 1ull << 1 | 1ull << 47 | 1ull << 49);   /* Toshiba, TLC, 16K */
    for (int ch = 0; ch < G7_CH; ch++)           /* C6 (IP0) and C7 (IP1) tables, channel 0 */
        for (int ce = 0; ce < G7_CEPCH; ce++) {
            uint8_t *e = b + (ch == 0 ? 37 : 389) + 11 * ce;
            e[0] = (uint8_t)ch;                  /* ubPhyCH */
            e[1] = (uint8_t)ce;                  /* ubPhyCE */
            put32(e, 2, 0);                      /* ulTimeoutCount */
            put32(e, 6, d->flash_tested ? retry[ch * G7_CEPCH + ce] : 0);
            e[10] = 0;                           /* ubEarsWriteReadFlashHang */
        }
}

static void fill_system_info_5008(const drive_t *d, uint8_t *b) /* SYSTEM_INFO_5008, 4096 */
{
    stats_t s;
    stats(d, &s);
    memset(b, 0, 4096);
    put32(b, 0, 8);                              /* out_size: info block 8 sectors */
    put32(b, 4, 16);                             /* drive log */
    put32(b, 8, G8_VB * 4 / 512);                /* erase count table */
    put32(b, 12, G8_BLOCKS * 4 / 512);           /* list erase count */
    put16(b, 16, s.bb[0]);
    put16(b, 18, s.bb[1] + s.bb[2] + s.bb[3]);
    b[20] = 0;                                   /* write_protect */
    b[21] = 0;                                   /* sorting_status */
    put64(b, 22, 0x03030303);                    /* ce_bit_map: bit ch * 8 + bank */
    put32(b, 30, G8_CH);
    put32(b, 34, G8_BANK);
    put32(b, 38, G8_CE);
    put32(b, 42, G8_BLOCKS);
    put32(b, 46, G8_BLOCK_MB);
    b[50] = 3;                                   /* bit_per_die: TLC */
    b[51] = 1;                                   /* die_number_per_ce */
    b[52] = 152;                                 /* flash_maker: 0x98 */
    put32(b, 53, 16384);                         /* page_size */
    b[57] = G8_PLANES;
    put32(b, 58, G8_VB);                         /* total_vb */
    putstr(b, 62, "IC5008", 8);
    put32(b, 70, 512);                           /* ddr_total_size, MB */
    putstr(b, 410, revision(d), 8);              /* fw_version: revision, then build "01" */
    putstr(b, 418, "01", 2);
}

/* The 5008 bad-block list: 8-byte records per enabled CE, then 4-byte entries from byte 512. */
static uint32_t bad_list_5008(const drive_t *d, uint8_t *b, uint32_t len)
{
    uint32_t n = 0, need;
    for (int c = 0; c < G8_CE; c++)
        n += count_bad(d, c, -1);
    need = 512 + 4 * n;
    if (len < need)
        return 0;
    memset(b, 0, len);
    memset(b, 0xFF, 512);
    n = 0;
    for (int c = 0; c < G8_CE; c++) {            /* record c = CE bit (c / 2) * 8 + c % 2 */
        for (int k = 0; k < 4; k++)
            put16(b, c * 8 + k * 2, (uint32_t)count_bad(d, c, k));
        for (int b2 = 0; b2 < G8_BLOCKS; b2++)
            if (d->bad[c][b2]) {
                put16(b, 512 + 4 * n, (uint32_t)b2);
                b[512 + 4 * n + 2] = (uint8_t)c;
                b[512 + 4 * n + 3] = d->bad[c][b2];
                n++;
            }
    }
    return need;
}

/* Text lines for the drive and UART logs, zero padded to len. */
static void fill_log(const drive_t *d, char *out, size_t len, const char *eol, unsigned salt)
{
    stats_t s;
    size_t n = 0;
    char line[160];
    int bad_seen = 0;
    stats(d, &s);
    for (unsigned i = 0;; i++) {
        unsigned t = i * 1371 + salt, c = i % nce(d);
        int l;
        switch (i % 8) {
        case 0: l = snprintf(line, sizeof line, "[%07u.%03u] power on #%u, fw %s, mode %d%s", t / 1000, t % 1000,
                             (unsigned)s.cycles + i / 8, revision(d), d->mode, eol); break;
        case 1: l = snprintf(line, sizeof line, "[%07u.%03u] link up: %s%s", t / 1000, t % 1000,
                             d->iface == IF_NVME ? "PCIe gen3 x4" : d->iface == IF_AHCI ? "SATA 6.0 Gb/s" : "SCSI bridge", eol); break;
        case 2: l = snprintf(line, sizeof line, "[%07u.%03u] CE%u flash id %02X %02X %02X %02X %02X %02X%s", t / 1000, t % 1000, c,
                             FLASH_ID[0], FLASH_ID[1], FLASH_ID[2], FLASH_ID[3], FLASH_ID[4], FLASH_ID[5], eol); break;
        case 3: {
            int k = 0, found = 0;                /* the next bad block of the table, in order */
            for (int cc = 0; cc < nce(d) && !found; cc++)
                for (int b = 0; b < nblocks(d) && !found; b++)
                    if (d->bad[cc][b] && k++ == bad_seen) {
                        l = snprintf(line, sizeof line, "[%07u.%03u] bad block CE%d block %d mark 0x%02X%s", t / 1000, t % 1000, cc, b, d->bad[cc][b], eol);
                        found = 1;
                    }
            if (!found) {
                bad_seen = -1;
                l = snprintf(line, sizeof line, "[%07u.%03u] bad block table: %u early, %u later%s", t / 1000, t % 1000,
                             s.bb[0], s.bb[1] + s.bb[2] + s.bb[3], eol);
            }
            bad_seen++;
            break;
        }
        case 4: l = snprintf(line, sizeof line, "[%07u.%03u] erase count avg %u max %u min %u%s", t / 1000, t % 1000, s.uavg, s.umax, s.umin, eol); break;
        case 5: l = snprintf(line, sizeof line, "[%07u.%03u] temperature %u C%s", t / 1000, t % 1000, 36 + (i / 8) % 9, eol); break;
        case 6: l = snprintf(line, sizeof line, "[%07u.%03u] gc done, free blocks %u%s", t / 1000, t % 1000, 40 + (i * 7) % 23, eol); break;
        default: l = snprintf(line, sizeof line, "[%07u.%03u] smart saved, power on hours %u%s", t / 1000, t % 1000, (unsigned)s.poh, eol); break;
        }
        if (l <= 0 || n + (size_t)l >= len)
            break;
        memcpy(out + n, line, (size_t)l);
        n += (size_t)l;
    }
    memset(out + n, 0, len - n);
}

/* 5007 logical-to-physical: 4 KiB clusters striped over the 4 CEs, 4 clusters per 16 KiB page,
 * 512 pages per block, blocks taken in order from the good user blocks of the CE.
 * PCA = block << 13 | page << 4 | (ch * 2 + ce) << 2 | cluster-in-page. */
static uint32_t pca_5007(const drive_t *d, uint64_t lba)
{
    if (d->unmapped || lba >= G7_NSZE / 2)       /* the upper half of the namespace holds no data */
        return 0xFFFFFFFF;
    uint64_t cl = lba / 8, k = cl / G7_CE;
    uint32_t ce = (uint32_t)(cl % G7_CE), slot = (uint32_t)(k % 4), page = (uint32_t)(k / 4 % G7_PAGES);
    uint64_t nth = k / 4 / G7_PAGES;
    for (int b = G7_TABLE_UNITS; b < G7_BLOCKS; b++)
        if (!d->bad[ce][b] && nth-- == 0)
            return (uint32_t)b << 13 | page << 4 | ce << 2 | slot;
    return 0xFFFFFFFF;
}

static void start_op(drive_t *d, int op) { d->op = op; d->op_polls = 0; }

static void reset_to_boot(drive_t *d)
{
    d->mode = M_BOOT;
    d->burner = 0;
    d->fw_pending = 0;
    d->op = OP_NONE;
    d->dst_code = 0;
}

static void leave_boot(drive_t *d, int mode) { d->mode = mode; d->op = OP_NONE; d->dst_code = 0; }

/* ---- checksums and scrambling ------------------------------------------------------------ */

/* Reflected CRC-32 (0xEDB88320) over the words' bytes, little-endian, from seed, no final XOR. */
static uint32_t crc32_words(const uint32_t *w, uint32_t count, uint32_t crc)
{
    for (uint32_t i = 0; i < count; i++)
        for (int j = 0; j < 4; j++) {
            crc ^= (w[i] >> (8 * j)) & 0xFF;
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
        }
    return crc;
}

EXPORT unsigned int Calculate_Crc(unsigned int *DataBuffer, unsigned int DataSizeLong, unsigned int CRCInitialSeed)
{
    return DataBuffer ? crc32_words(DataBuffer, DataSizeLong, CRCInitialSeed) : CRCInitialSeed;
}

/* XOR with an xorshift32 keystream that restarts at a fixed seed: applying it twice is identity. */
EXPORT int Encrypt_Data(unsigned char *src, unsigned char *des, unsigned int length)
{
    uint32_t x = 0x5EED2468u;
    if (!src || !des)
        return 0;
    for (unsigned int i = 0; i < length; i++) {
        x ^= x << 13; x ^= x >> 17; x ^= x << 5;
        des[i] = src[i] ^ (uint8_t)(x >> 11);
    }
    return 1;
}

/* ---- common NVMe / SCSI commands --------------------------------------------------------- */

/* The interface a set_interface value names: 0 NVMe, 3 SCSI. */
static int iface_of(int set_interface) { return set_interface == 3 ? IF_SCSI : set_interface == 0 ? IF_NVME : -2; }

EXPORT int Identify_Controller(unsigned char drive, int set_interface, unsigned char *buffer)
{
    drive_t *d = get(drive, 0, IF_NVME, ANY);
    if (!d || set_interface != 0 || !buffer)
        return -1;
    fill_identify(d, buffer);
    return 0;
}

EXPORT int Identify_Namespace(unsigned char drive, int set_interface, unsigned char *buffer)
{
    drive_t *d = get(drive, 0, IF_NVME, RUN);
    if (!d || set_interface != 0 || !buffer)
        return -1;
    fill_namespace(d, buffer);
    return 0;
}

EXPORT int Get_Standard_Smart(unsigned char drive, int set_interface, unsigned char *data)
{
    drive_t *d = get(drive, 0, IF_NVME, RUN);
    if (!d || set_interface != 0 || !data)
        return -1;
    fill_smart(d, data);
    return 0;
}

/* len / 64 error log entries, the newest three filled. */
EXPORT int Get_Error_Information(unsigned char drive, int set_interface, unsigned char *buffer, unsigned int length)
{
    drive_t *d = get(drive, 0, IF_NVME, RUN);
    if (!d || set_interface != 0 || !buffer || length < 64)
        return -1;
    memset(buffer, 0, length);
    for (unsigned int i = 0; i < 3 && i < length / 64; i++) {
        uint8_t *e = buffer + 64 * i;
        put64(e, 0, 3 - i);                      /* error count */
        put16(e, 8, 1 + i % 2);                  /* submission queue */
        put16(e, 10, 0x40 + 17 * i);             /* command id */
        put16(e, 12, i == 0 ? 0x0281 << 1 : 0x0002 << 1);  /* status: unrecovered read / invalid field */
        put16(e, 14, 0xFFFF);                    /* parameter error location */
        put64(e, 16, 0x100000 + 0x2345 * i);     /* LBA */
        put32(e, 24, 1);                         /* NSID */
    }
    return 0;
}

EXPORT int Read(unsigned char drive, int set_interface, unsigned int nsid, unsigned long long lba, unsigned char *buffer, unsigned int length)
{
    drive_t *d = get(drive, 0, IF_NVME, RUN);
    if (!d || set_interface != 0 || !buffer || nsid != 1 || length == 0 || lba >= nsze(d) || lba + (length - 1) / 512 >= nsze(d))
        return -1;
    for (unsigned int i = 0; i < length; i++) {  /* mapped sectors hold their LBA and a ramp */
        uint64_t sec = lba + i / 512;
        unsigned o = i % 512;
        int mapped = !d->unmapped && sec < nsze(d) / 2;
        buffer[i] = !mapped ? 0 : o < 8 ? (uint8_t)(sec >> (8 * o)) : (uint8_t)(sec + o);
    }
    return 0;
}

static int download(drive_t *d, const unsigned char *buffer, unsigned int length)
{
    if (!d || !buffer || length == 0)
        return -1;
    d->fw_pending = 1;
    return 0;
}

static int commit(drive_t *d)
{
    if (!d || !d->fw_pending)
        return -1;
    d->fw_pending = 0;
    d->burner = 0;
    leave_boot(d, M_FW);
    return 0;
}

EXPORT int Firmware_Download(unsigned char drive, int set_interface, unsigned char *buffer, unsigned int length)
{
    return set_interface == 0 ? download(get(drive, 0, IF_NVME, RUN), buffer, length) : -1;
}

EXPORT int Firmware_Commit(unsigned char drive, int set_interface, unsigned char slot, unsigned char action)
{
    (void)slot;
    (void)action;
    return set_interface == 0 ? commit(get(drive, 0, IF_NVME, RUN)) : -1;
}

EXPORT int Scsi_Firmware_Download(unsigned char drive, unsigned char *buffer, unsigned int length)
{
    return download(get(drive, 0, IF_SCSI, RUN), buffer, length);
}

EXPORT int Scsi_Firmware_Commit(unsigned char drive) { return commit(get(drive, 0, IF_SCSI, RUN)); }

/* Format: firmware mode only; afterwards no LBA holds data. */
EXPORT int Format_Nvm(unsigned char drive, int set_interface, unsigned int nsid)
{
    drive_t *d = get(drive, 0, IF_NVME, FWM);
    if (!d || set_interface != 0 || (nsid != 1 && nsid != 0xFFFFFFFF))
        return -1;
    d->unmapped = 1;
    return 0;
}

EXPORT int Scsi_Format_Nvm(unsigned char drive)
{
    drive_t *d = get(drive, 0, IF_SCSI, FWM);
    if (!d)
        return -1;
    d->unmapped = 1;
    return 0;
}

/* Self-test: code 1 short, 2 extended, 14 vendor. Get_Dst shows it running at 50 %, and on the
 * next read it is done and result[0] holds it. */
EXPORT int Device_Self_Test(unsigned char drive, int set_interface, unsigned char self_test_code)
{
    drive_t *d = get(drive, 0, iface_of(set_interface), RUN);
    if (!d || (self_test_code != 1 && self_test_code != 2 && self_test_code != 14))
        return -1;
    d->dst_code = self_test_code;
    d->dst_polls = 0;
    if (self_test_code == 1) d->dst_short++;
    if (self_test_code == 2) d->dst_ext++;
    return 0;
}

EXPORT int Get_Dst(unsigned char drive, int set_interface, unsigned char *buffer)
{
    drive_t *d = get(drive, 0, iface_of(set_interface), RUN);
    if (!d || !buffer)
        return -1;
    memset(buffer, 0, 564);
    if (d->dst_code && ++d->dst_polls == 1) {
        buffer[0] = (uint8_t)d->dst_code;        /* current_operation */
        buffer[1] = 50;                          /* current_completion */
    } else if (d->dst_code) {
        stats_t s;
        stats(d, &s);
        memmove(d->dst_results[1], d->dst_results[0], sizeof d->dst_results - sizeof d->dst_results[0]);
        memset(d->dst_results[0], 0, 28);
        d->dst_results[0][0] = (uint8_t)(d->dst_code << 4);  /* completed without error */
        d->dst_results[0][2] = 0x01;             /* valid_info: NSID */
        put64(d->dst_results[0], 4, s.poh);
        put32(d->dst_results[0], 12, 1);
        d->dst_code = 0;
    }
    memcpy(buffer + 4, d->dst_results, sizeof d->dst_results);
    return 0;
}

/* ---- SCSI -------------------------------------------------------------------------------- */

EXPORT int Scsi_Identify_Controller(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 0, IF_SCSI, ANY);
    if (!d || !buffer)
        return -1;
    fill_identify(d, buffer);
    return 0;
}

EXPORT int Scsi_Get_Standard_Smart(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 0, IF_SCSI, RUN);
    if (!d || !buffer)
        return -1;
    fill_smart(d, buffer);
    return 0;
}

EXPORT int Scsi_Get_Vendor_Smart(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 0, IF_SCSI, RUN);
    if (!d || !buffer)
        return -1;
    fill_vendor_smart_5007(d, buffer, 512);
    return 0;
}

/* Block count, then block length, both big-endian. */
EXPORT int SCSI_READ_CAPACITY(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 0, IF_SCSI, RUN);
    if (!d || !buffer)
        return -1;
    putbe32(buffer, 0, (uint32_t)nsze(d));
    putbe32(buffer, 4, 512);
    return 0;
}

/* SECURITY PROTOCOL IN, supported protocols: list length at 6..7 (big-endian), then the ids. */
EXPORT int Get_Status_5012(unsigned char drive, int set_interface, unsigned char *data)
{
    drive_t *d = get(drive, 0, IF_SCSI, ANY);
    if (!d || set_interface != 3 || !data)
        return -1;
    memset(data, 0, 512);
    data[7] = 3;
    data[8] = 0x00;
    data[9] = 0x01;
    data[10] = 0xEF;
    return 0;
}

/* ---- ISP: boot, burner and firmware -------------------------------------------------------- */

EXPORT int Nvme_Isp_Jump_Boot_5007(unsigned char drive)
{
    drive_t *d = get(drive, 1, IF_ANY, ANY);
    if (!d)
        return 0;
    reset_to_boot(d);
    return 1;
}

EXPORT int Nvme_Isp_Jump_Boot_5008(unsigned char drive)
{
    drive_t *d = get(drive, 2, IF_ANY, ANY);
    if (!d)
        return 0;
    reset_to_boot(d);
    return 1;
}

EXPORT int Ahci_Isp_Jump_Boot_5008(unsigned char drive) { return Nvme_Isp_Jump_Boot_5008(drive); }

static int program_burner(drive_t *d, unsigned int length, const unsigned char *buffer)
{
    if (!d || length == 0 || !buffer)
        return 0;
    d->burner = 1;
    return 1;
}

/* Both controllers take these two (Function_5008.Nvme_Isp_Burner sends them to 5008 drives). */
EXPORT int Nvme_Isp_Program_Burner_5007(unsigned char drive, unsigned char sramble, unsigned int length, unsigned char *buffer)
{
    (void)sramble;
    return program_burner(get(drive, 0, IF_ANY, 1), length, buffer);
}

EXPORT int Nvme_Isp_Jump_Fw_5007(unsigned char drive)
{
    drive_t *d = get(drive, 0, IF_ANY, ANY);
    if (!d)
        return 0;
    leave_boot(d, d->burner ? M_BURNER : M_FW);
    return 1;
}

EXPORT int Ahci_Isp_Program_Burner_5008(unsigned char drive, unsigned char sramble, unsigned int length, unsigned char *buffer)
{
    (void)sramble;
    return program_burner(get(drive, 2, IF_ANY, 1), length, buffer);
}

EXPORT int Ahci_Isp_Jump_A_Pram_5008(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 2, IF_ANY, ANY);
    if (!d || !buffer || !d->burner)
        return 0;
    leave_boot(d, M_BURNER);
    return 1;
}

/* ---- 5007 vendor commands ------------------------------------------------------------------ */

EXPORT int Nvme_Get_Status_5007(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 1, IF_ANY, ANY);
    if (!d || !buffer)
        return 0;
    memset(buffer, 0, 8);
    buffer[0] = 0;                               /* status */
    buffer[1] = (uint8_t)d->mode;                /* identify: the running mode */
    buffer[2] = 100;                             /* progress: idle */
    if (d->op != OP_NONE) {
        if (++d->op_polls == 1)
            buffer[2] = 50;
        else
            d->op = OP_NONE;
    }
    return 1;
}

EXPORT int Nvme_Dump_System_Info_5007(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 1, IF_ANY, RUN);
    if (!d || !buffer)
        return 0;
    fill_system_info_5007(d, buffer);
    return 1;
}

EXPORT int Nvme_Dump_Vendor_Smart_5007(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 1, IF_ANY, RUN);
    if (!d || !buffer)
        return 0;
    fill_vendor_smart_5007(d, buffer, 512);
    return 1;
}

EXPORT int Nvme_Dump_Variable_Table_5007(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 1, IF_ANY, RUN);
    stats_t s;
    if (!d || !buffer)
        return 0;
    stats(d, &s);
    memset(buffer, 0, 6144);
    put64(buffer, 0, s.utot + s.ttot);           /* ullAccDevTotEraseCnt, in units */
    put32(buffer, 8, s.uavg);                    /* ulAccUsrAvgEraseCnt */
    put32(buffer, 12, s.tavg);                   /* ulAccTblAvgEraseCnt */
    return 1;
}

EXPORT int Nvme_Dump_Infoblock_5007(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 1, IF_ANY, RUN);
    if (!d || !buffer)
        return 0;
    memcpy(buffer, d->info, 1024);
    return 1;
}

EXPORT int Nvme_Write_Info_Block_5007(unsigned char drive, unsigned char *data)
{
    drive_t *d = get(drive, 1, IF_ANY, BURN);
    if (!d || !data)
        return 0;
    memcpy(d->info, data, 1024);
    return 1;
}

/* length bytes of the DBT from (ch, ce, block), zero past its end. */
EXPORT int Nvme_Dump_Dbt_5007(unsigned char drive, unsigned char *buffer, unsigned int length, unsigned int channel, unsigned int ce, unsigned int block)
{
    drive_t *d = get(drive, 1, IF_ANY, RUN);
    if (!d || !buffer || channel >= G7_CH || ce >= G7_CEPCH || block >= G7_STRIDE)
        return 0;
    size_t pos = (channel * G7_CEPCH + ce) * G7_STRIDE + block;
    for (unsigned int i = 0; i < length; i++, pos++)
        buffer[i] = pos < G7_CE * G7_STRIDE ? d->bad[pos / G7_STRIDE][pos % G7_STRIDE] : 0;
    return 1;
}

EXPORT int Nvme_Scan_All_Flash_Id_5007(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 0, IF_ANY, ANY);
    if (!d || !buffer)
        return 0;
    memset(buffer, 0, 1024);
    if (d->ctrl == 2) {                          /* 5008: the raw IDs, populated CEs first */
        for (int c = 0; c < G8_CE; c++)
            memcpy(buffer + 8 * c, FLASH_ID, 8);
        return 1;
    }
    for (int i = 0; i < 64; i++) {
        uint8_t *e = buffer + 16 * i;
        if (i < G7_CE) {
            e[0] = (uint8_t)(i / G7_CEPCH);
            e[1] = (uint8_t)(i % G7_CEPCH);
            memcpy(e + 8, FLASH_ID, 8);
        } else {
            e[0] = e[1] = 0xFF;
        }
    }
    return 1;
}

EXPORT int Nvme_Flash_Self_Test_5007(unsigned char drive, unsigned short start_block, unsigned short end_block)
{
    drive_t *d = get(drive, 1, IF_ANY, BURN);
    if (!d || (start_block != 0xFFFF && (start_block > end_block || end_block >= G7_BLOCKS)))
        return 0;
    d->flash_tested = 1;
    start_op(d, OP_FLASH_TEST);
    return 1;
}

EXPORT int Nvme_Preformat_5007(unsigned char drive)
{
    drive_t *d = get(drive, 1, IF_ANY, BURN);
    if (!d)
        return 0;
    start_op(d, OP_PREFORMAT);
    return 1;
}

EXPORT int Nvme_Erase_All_Block_5007(unsigned char drive)
{
    drive_t *d = get(drive, 1, IF_ANY, BURN);
    if (!d)
        return 0;
    d->erase_base++;
    start_op(d, OP_ERASE_ALL);
    return 1;
}

EXPORT int Nvme_Scan_Bad_Block_5007(unsigned char drive, unsigned char channel, unsigned char ce)
{
    drive_t *d = get(drive, 1, IF_ANY, BURN);
    if (!d || channel >= G7_CH || ce >= G7_CEPCH)
        return 0;
    start_op(d, OP_SCAN_BAD);
    return 1;
}

/* The UInt32 count of bad blocks on one CE: type 0 all, 1 early, 2 later. */
EXPORT int Nvme_Get_Scan_Bad_Count_5007(unsigned char drive, unsigned char type, unsigned char channel, unsigned char ce, unsigned char *buffer)
{
    drive_t *d = get(drive, 1, IF_ANY, RUN);
    if (!d || !buffer || channel >= G7_CH || ce >= G7_CEPCH || type > 2)
        return 0;
    int c = channel * G7_CEPCH + ce, all = count_bad(d, c, -1), early = count_bad(d, c, 0);
    put32(buffer, 0, (uint32_t)(type == 0 ? all : type == 1 ? early : all - early));
    return 1;
}

EXPORT int Nvme_Get_Force_Bad_Block_Info_5007(unsigned char drive, unsigned int lba, unsigned char *buffer)
{
    drive_t *d = get(drive, 1, IF_ANY, RUN);
    if (!d || !buffer || lba >= G7_NSZE)
        return 0;
    put32(buffer, 0, pca_5007(d, lba));          /* FORCE_BAD_BLOCK_IIFO.pca */
    return 1;
}

EXPORT int Nvme_Get_Drive_Log_5007(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 1, IF_ANY, RUN);
    if (!d || !buffer)
        return 0;
    fill_log(d, (char *)buffer, 65536, "\r\n", 5007);
    return 1;
}

EXPORT int Nvme_Clear_Smart_5007(unsigned char drive)
{
    drive_t *d = get(drive, 1, IF_ANY, RUN);
    if (!d)
        return 0;
    d->cleared = 1;
    return 1;
}

/* ---- 5008 vendor commands (NVMe, AHCI and SCSI drives alike) ------------------------------- */

EXPORT int Ahci_Identify_5008(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 2, IF_AHCI, ANY);
    if (!d || !buffer)
        return 0;
    fill_ata_identify(d, buffer);
    return 1;
}

EXPORT int Nvme_Dump_System_Info_5008(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 2, IF_ANY, RUN);
    if (!d || !buffer)
        return 0;
    fill_system_info_5008(d, buffer);
    return 1;
}

EXPORT int Ahci_Dump_System_Info_5008(unsigned char drive, unsigned char *buffer) { return Nvme_Dump_System_Info_5008(drive, buffer); }

EXPORT int Nvme_Dump_Vendor_Smart_5008(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 2, IF_ANY, RUN);
    if (!d || !buffer)
        return 0;
    fill_vendor_smart_5008(d, buffer);
    return 1;
}

EXPORT int Ahci_Dump_Vendor_Smart_5008(unsigned char drive, unsigned char *buffer) { return Nvme_Dump_Vendor_Smart_5008(drive, buffer); }

EXPORT int Nvme_Dump_Infoblock_5008(unsigned char drive, unsigned int length, unsigned char *buffer)
{
    drive_t *d = get(drive, 2, IF_ANY, RUN);
    if (!d || !buffer || length == 0)
        return 0;
    memset(buffer, 0, length);
    memcpy(buffer, d->info, length < 4096 ? length : 4096);
    return 1;
}

EXPORT int Ahci_Dump_Infoblock_5008(unsigned char drive, unsigned int length, unsigned char *buffer)
{
    return Nvme_Dump_Infoblock_5008(drive, length, buffer);
}

/* 4096 bytes whose chained CRC (crc field zero) must match rsvd_crc at 4092. */
EXPORT int Nvme_Write_Info_Block_5008(unsigned char drive, unsigned char *data)
{
    drive_t *d = get(drive, 2, IF_ANY, RUN);
    uint32_t w[128], crc = 0;
    if (!d || !data)
        return 0;
    for (int s = 0; s < 8; s++) {
        for (int i = 0; i < 128; i++)
            w[i] = s * 512 + i * 4 == 4092 ? 0 : get32(data, s * 512 + i * 4);
        crc = crc32_words(w, 128, crc);
    }
    if (crc != get32(data, 4092))
        return 0;
    memcpy(d->info, data, 4096);
    return 1;
}

EXPORT int Nvme_Dump_Drive_Log_5008(unsigned char drive, unsigned int length, unsigned char *buffer)
{
    drive_t *d = get(drive, 2, IF_ANY, RUN);
    if (!d || !buffer || length == 0)
        return 0;
    fill_log(d, (char *)buffer, length, "\r\n", 5008);
    return 1;
}

EXPORT int Ahci_Dump_Drive_Log_5008(unsigned char drive, unsigned int length, unsigned char *buffer)
{
    return Nvme_Dump_Drive_Log_5008(drive, length, buffer);
}

EXPORT int Nvme_Dump_Uart_Log_5008(unsigned char drive, unsigned char *buffer)
{
    drive_t *d = get(drive, 2, IF_ANY, RUN);
    if (!d || !buffer)
        return 0;
    fill_log(d, (char *)buffer, 4096, "\n", 12345);
    return 1;
}

EXPORT int Nvme_Get_All_Flash_Id_5008(unsigned char drive, unsigned char *data)
{
    drive_t *d = get(drive, 2, IF_ANY, ANY);
    if (!d || !data)
        return 0;
    memset(data, 0, 512);
    for (int c = 0; c < G8_CE; c++)
        memcpy(data + 8 * c, FLASH_ID, 8);
    return 1;
}

EXPORT int Nvme_List_Bad_Block_5008(unsigned char drive, unsigned int length, unsigned char *buffer)
{
    drive_t *d = get(drive, 2, IF_ANY, RUN);
    return d && buffer && bad_list_5008(d, buffer, length) != 0;
}

EXPORT int Ahci_List_Bad_Block_5008(unsigned char drive, unsigned int length, unsigned char *buffer)
{
    return Nvme_List_Bad_Block_5008(drive, length, buffer);
}

/* One (channel, bank) table of block_per_ce UInt32 erase counts. */
EXPORT int Nvme_List_Erase_Count_5008(unsigned char drive, unsigned char channel, unsigned char ce, unsigned int length, unsigned char *buffer)
{
    drive_t *d = get(drive, 2, IF_ANY, RUN);
    if (!d || !buffer || channel >= G8_CH || ce >= G8_BANK || length < G8_BLOCKS * 4)
        return 0;
    memset(buffer, 0, length);
    for (int b = 0; b < G8_BLOCKS; b++)
        put32(buffer, 4 * b, block_erase_5008(d, channel * G8_BANK + ce, b));
    return 1;
}

static int vb_table(drive_t *d, unsigned int length, unsigned char *buffer)
{
    if (!d || !buffer || length < G8_VB * 4)
        return 0;
    memset(buffer, 0, length);
    for (int v = 0; v < G8_VB; v++)
        put32(buffer, 4 * v, vb_erase_5008(d, v));
    return 1;
}

EXPORT int Nvme_Dump_Erase_Count_5008(unsigned char drive, unsigned int length, unsigned char *buffer)
{
    return vb_table(get(drive, 2, IF_ANY, RUN), length, buffer);
}

EXPORT int Nvme_Dump_System_Table_Old_5008(unsigned char drive, unsigned char table_type, unsigned int length, unsigned char *buffer)
{
    return table_type == 50 && vb_table(get(drive, 2, IF_ANY, RUN), length, buffer);
}

EXPORT int Ahci_Erase_All_Block_5008(unsigned char drive, unsigned char mode)
{
    drive_t *d = get(drive, 2, IF_ANY, BURN);
    (void)mode;
    if (!d)
        return 0;
    d->erase_base++;
    return 1;
}

EXPORT int Nvme_Clear_Smart_5008(unsigned char drive)
{
    drive_t *d = get(drive, 2, IF_ANY, RUN);
    if (!d)
        return 0;
    d->cleared = 1;
    return 1;
}

/* SRAM offsets 0 .. 0x17BE00 + 511 and registers 0x60000000 .. 0x70000003 keep what is written
 * (burner mode). The two verify windows answer reads in any mode. */
static uint32_t *reg_slot(drive_t *d, uint32_t addr, int create)
{
    if (!d->regs && !(d->regs = calloc(2 * REG_SLOTS, sizeof *d->regs)))
        return NULL;
    for (uint32_t i = 0, h = (addr >> 2) * 2654435761u; i < REG_SLOTS; i++) {
        uint32_t *s = d->regs + 2 * ((h + i) % REG_SLOTS);
        if (s[0] == addr)
            return s;
        if (s[0] == 0)                           /* free slot (0 is no register address) */
            return create ? (s[0] = addr, s) : NULL;
    }
    return NULL;
}

static int sram_io(unsigned char drive, unsigned long long address, unsigned int length, unsigned char *buffer, int write)
{
    drive_t *d = get(drive, 2, IF_ANY, ANY);
    if (!d || !buffer || length == 0)
        return 0;
    if (!write && (address == WIN_SIGNATURE || address == WIN_RESULT)) {
        memset(buffer, 0, length);
        if (address == WIN_SIGNATURE)
            memcpy(buffer, VERIFY_SIG, length < 6 ? length : 6);
        return 1;                                /* result window: byte 4 = 0, pass */
    }
    if (d->mode != M_BURNER || address >= SRAM_SIZE || length > SRAM_SIZE - address)
        return 0;
    if (!d->sram && !(d->sram = calloc(1, SRAM_SIZE)))
        return 0;
    if (write)
        memcpy(d->sram + address, buffer, length);
    else
        memcpy(buffer, d->sram + address, length);
    return 1;
}

static int reg_io(unsigned char drive, unsigned long long address, unsigned int length, unsigned char *buffer, int write)
{
    drive_t *d = get(drive, 2, IF_ANY, BURN);
    if (!d || !buffer || length == 0 || length % 4 || address % 4 || address < REG_LO || address + length - 1 > REG_HI)
        return 0;
    for (unsigned int i = 0; i < length; i += 4) {
        uint32_t *s = reg_slot(d, (uint32_t)(address + i), write);
        if (write && !s)
            return 0;                            /* the store is full */
        if (write)
            s[1] = get32(buffer, i);
        else
            put32(buffer, i, s ? s[1] : 0);
    }
    return 1;
}

EXPORT int Nvme_Direct_Write_Sram_5008(unsigned char drive, unsigned long long address, unsigned int length, unsigned char *buffer)
{
    return sram_io(drive, address, length, buffer, 1);
}

EXPORT int Nvme_Direct_Read_Sram_5008(unsigned char drive, unsigned long long address, unsigned int length, unsigned char *buffer)
{
    return sram_io(drive, address, length, buffer, 0);
}

EXPORT int Nvme_Direct_Write_Register_5008(unsigned char drive, unsigned long long address, unsigned int length, unsigned char *buffer)
{
    return reg_io(drive, address, length, buffer, 1);
}

EXPORT int Nvme_Direct_Read_Register_5008(unsigned char drive, unsigned long long address, unsigned int length, unsigned char *buffer)
{
    return reg_io(drive, address, length, buffer, 0);
}
