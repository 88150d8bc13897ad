/* Stand-in for TwinMSX.dll, the native multi-species water-quality solver (EPANET-MSX-style)
 * that CyneTra.Application.Engine.MSXEngineAPI calls through P/Invoke. It works on the network
 * that the TwinWater.dll stand-in has open (it links against it, as the real extension works on
 * the open network). The reaction solver is not available: this stand-in reads the species,
 * coefficients and patterns of the .msx file, steps the clock, and writes a report and a binary
 * output file in the extension's layout whose concentrations are zeros. Every entry point that
 * MSXEngineAPI names is exported. */
#include "twin_common.h"

typedef void (*ProgressCallbackCancel)(int value, const char *msg, int *cancel);
enum { SPECIES, CONSTANT, PARAMETER, PATTERN, NTYPES };

/* From the TwinWater.dll stand-in. */
int ENgetcount(int code, int *count);
int ENgettimeparam(int code, int *value);

typedef struct { char id[32]; char units[16]; } Item;

static struct
{
    int open, saveflag;
    Item *items[NTYPES]; int n[NTYPES], cap[NTYPES];
    int timestep;
    double elapsed;
    char msxfile[260], rptfile[260];
} M;

static void add_item(int type, const char *id, const char *units)
{
    for (int i = 0; i < M.n[type]; i++) if (tw_equal(M.items[type][i].id, id)) return;
    M.items[type] = tw_grow(M.items[type], &M.cap[type], M.n[type] + 1, sizeof(Item));
    Item *it = &M.items[type][M.n[type]++];
    tw_copyid(it->id, id, sizeof(it->id));
    tw_copyid(it->units, units, sizeof(it->units));
}

static void msx_free(void)
{
    for (int t = 0; t < NTYPES; t++) free(M.items[t]);
    memset(&M, 0, sizeof(M));
}

static int duration(void) { int v = 0; ENgettimeparam(0, &v); return v; }

EXPORT int MSXopen(const char *file, ProgressCallbackCancel cb)
{
    if (M.open) return 520;
    int nodes = 0;
    if (ENgetcount(0, &nodes) != 0) return 502;
    FILE *f = fopen(file, "r");
    if (!f) return 503;
    memset(&M, 0, sizeof(M));
    tw_copyid(M.msxfile, file, sizeof(M.msxfile));
    M.timestep = 300;
    char line[TW_MAXLINE], sec[64] = "", secbuf[64];
    char *tok[TW_MAXTOK];
    while (fgets(line, sizeof(line), f))
    {
        if (tw_section(line, secbuf, sizeof(secbuf))) { snprintf(sec, sizeof(sec), "%s", secbuf); continue; }
        int n = tw_tokens(line, tok, TW_MAXTOK, NULL, 0);
        if (n == 0) continue;
        if (strcmp(sec, "SPECIES") == 0 && n >= 3) add_item(SPECIES, tok[1], tok[2]);
        else if (strcmp(sec, "COEFFICIENTS") == 0 && n >= 2) add_item(tw_match(tok[0], "CONST") ? CONSTANT : PARAMETER, tok[1], "");
        else if (strcmp(sec, "PATTERNS") == 0) add_item(PATTERN, tok[0], "");
        else if (strcmp(sec, "OPTIONS") == 0 && n >= 2 && tw_match(tok[0], "TIMESTEP")) M.timestep = atoi(tok[1]) > 0 ? atoi(tok[1]) : 300;
    }
    fclose(f);
    M.open = 1;
    if (cb) { int cancel = 0; cb(100, "MSX input read", &cancel); }
    return 0;
}
EXPORT int MSXclose(void) { msx_free(); return 0; }
EXPORT int MSXsolveH(void) { return M.open ? 0 : 519; }
EXPORT int MSXusehydfile(const char *file) { if (!M.open) return 519; FILE *f = fopen(file, "rb"); if (!f) return 504; fclose(f); return 0; }
EXPORT int MSXinit(int saveflag) { if (!M.open) return 519; M.saveflag = saveflag; M.elapsed = 0; return 0; }
EXPORT int MSXstep(double *elapsed, double *left)
{
    if (!M.open) { *elapsed = *left = 0; return 519; }
    int dur = duration();
    M.elapsed = M.elapsed + M.timestep > dur ? dur : M.elapsed + M.timestep;
    *elapsed = M.elapsed;
    *left = dur - M.elapsed;
    return 0;
}
EXPORT int MSXsolveQ(void) { if (!M.open) return 519; M.elapsed = duration(); return 0; }

/* Binary output: counts, species names and units, zero concentrations at every node and link for
 * each reporting period, closing record. */
EXPORT int MSXsaveoutfile(const char *file)
{
    if (!M.open) return 519;
    FILE *f = fopen(file, "wb");
    if (!f) return 511;
    int nodes = 0, links = 0, dur = 0, step = 3600, start = 0;
    ENgetcount(0, &nodes); ENgetcount(2, &links);
    ENgettimeparam(0, &dur); ENgettimeparam(5, &step); ENgettimeparam(6, &start);
    int ns = M.n[SPECIES];
    tw_int(f, 516114521); tw_int(f, 200000); tw_int(f, nodes); tw_int(f, links); tw_int(f, ns); tw_int(f, step);
    for (int i = 0; i < ns; i++) { int len = (int)strlen(M.items[SPECIES][i].id); tw_int(f, len); fwrite(M.items[SPECIES][i].id, 1, (size_t)len, f); }
    for (int i = 0; i < ns; i++) tw_fixed(f, M.items[SPECIES][i].units, 16);
    int resultpos = (int)ftell(f);
    int periods = step > 0 && dur >= start ? (dur - start) / step + 1 : 1;
    for (int p = 0; p < periods; p++) for (long k = 0; k < (long)ns * (nodes + links); k++) tw_float(f, 0);
    tw_int(f, resultpos); tw_int(f, periods); tw_int(f, 0); tw_int(f, 516114521);
    fclose(f);
    return 0;
}

/* Writes the species, coefficients and patterns read, in the input format. */
EXPORT int MSXsavemsxfile(const char *file)
{
    if (!M.open) return 519;
    FILE *f = fopen(file, "w");
    if (!f) return 503;
    fprintf(f, "[OPTIONS]\n TIMESTEP %d\n\n[SPECIES]\n", M.timestep);
    for (int i = 0; i < M.n[SPECIES]; i++) fprintf(f, " BULK %s %s\n", M.items[SPECIES][i].id, M.items[SPECIES][i].units);
    fprintf(f, "\n[COEFFICIENTS]\n");
    for (int i = 0; i < M.n[CONSTANT]; i++) fprintf(f, " CONSTANT %s 0\n", M.items[CONSTANT][i].id);
    for (int i = 0; i < M.n[PARAMETER]; i++) fprintf(f, " PARAMETER %s 0\n", M.items[PARAMETER][i].id);
    fprintf(f, "\n[PATTERNS]\n");
    for (int i = 0; i < M.n[PATTERN]; i++) fprintf(f, " %s 1.0\n", M.items[PATTERN][i].id);
    fclose(f);
    return 0;
}

EXPORT int MSXreport(void)
{
    if (!M.open) return 519;
    char rpt[260];
    snprintf(rpt, sizeof(rpt), "%s", M.msxfile);
    char *dot = strrchr(rpt, '.');
    if (dot) strcpy(dot, ".msxrpt2");
    FILE *f = fopen(rpt, "w");
    if (!f) return 521;
    fprintf(f, "  Multi-species stand-in engine: no reactions were computed; concentrations are zeros.\n");
    fprintf(f, "  Species: %d  Constants: %d  Parameters: %d  Patterns: %d\n", M.n[SPECIES], M.n[CONSTANT], M.n[PARAMETER], M.n[PATTERN]);
    fclose(f);
    return 0;
}

EXPORT int MSXgetcount(int type, int *count) { if (!M.open) { *count = 0; return 519; } if (type < 0 || type >= NTYPES) return 515; *count = M.n[type]; return 0; }
/* The index is an input of the managed declaration, so this only checks that the ID exists. */
EXPORT int MSXgetindex(int type, const char *name, int index)
{
    (void)index;
    if (!M.open) return 519;
    if (type < 0 || type >= NTYPES) return 515;
    for (int i = 0; i < M.n[type]; i++) if (tw_equal(M.items[type][i].id, name)) return 0;
    return 517;
}
EXPORT int MSXgetIDlen(int type, int index, int *len)
{
    if (!M.open) return 519;
    if (type < 0 || type >= NTYPES) return 515;
    if (index < 1 || index > M.n[type]) return 516;
    *len = (int)strlen(M.items[type][index - 1].id);
    return 0;
}
EXPORT int MSXgetID(int type, int index, char *name, int *len)
{
    if (!M.open) return 519;
    if (type < 0 || type >= NTYPES) return 515;
    if (index < 1 || index > M.n[type]) return 516;
    *len = (int)strlen(M.items[type][index - 1].id);
    if (name) snprintf(name, (size_t)*len + 1, "%s", M.items[type][index - 1].id);
    return 0;
}
EXPORT int MSXgeterror(int code, char *msg, int len)
{
    const char *text = code == 0 ? "" : code == 502 ? "Error 502 - no network data file supplied."
        : code == 503 ? "Error 503 - could not open MSX input file." : code == 511 ? "Error 511 - could not open binary results file."
        : code == 516 ? "Error 516 - reference made to an illegal object index." : code == 517 ? "Error 517 - reference made to an undefined object ID."
        : code == 519 ? "Error 519 - an MSX project was not opened." : code == 520 ? "Error 520 - an MSX project is already opened."
        : "Error - multi-species stand-in engine error.";
    if (msg && len > 0) snprintf(msg, (size_t)len, "%s", text);
    return 0;
}
