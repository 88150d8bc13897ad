/* Stand-in for TwinSWMM.dll, the native stormwater and sewer solver (SWMM-style engine) that
 * CyneTra.Application.Engine.SWMMEngineAPI calls through P/Invoke. The solver is not available:
 * this stand-in reads the objects and the simulation period from the .inp file, steps the
 * simulation clock, answers the object queries from the inputs, and writes a report and a
 * binary output file in the engine's layout whose computed results are zeros. Every entry point
 * that SWMMEngineAPI names is exported. */
#include "twin_common.h"

enum { GAGE, SUBCATCH, NODE, LINK, POLLUT, NTYPES };
#define SYS_RESULTS 15

typedef struct { char id[32]; int type; double v[8]; } Obj; /* v: area, gage, elev, maxdepth, n1, n2, length, fulldepth */
typedef void (*ProgressCallbackCancel)(int value, const char *msg, int *cancel);

static struct
{
    int open, started, saveflag;
    Obj *obj[NTYPES]; int n[NTYPES], cap[NTYPES];
    int flowunits;
    double start, end, rptstart, elapsed; /* dates in days since 12/30/1899, elapsed in days */
    int rptstep, routestep;
    char inpfile[260], rptfile[260], outfile[260];
    ProgressCallbackCancel cb;
} S;

static const char *SWMM_UNITS[] = { "CFS", "GPM", "MGD", "CMS", "LPS", "MLD" };

static int obj_index(int type, const char *id)
{
    for (int i = 0; i < S.n[type]; i++) if (tw_equal(S.obj[type][i].id, id)) return i;
    return -1;
}
static Obj *add_obj(int type, const char *id, int subtype)
{
    S.obj[type] = tw_grow(S.obj[type], &S.cap[type], S.n[type] + 1, sizeof(Obj));
    Obj *o = &S.obj[type][S.n[type]++];
    memset(o, 0, sizeof(*o));
    tw_copyid(o->id, id, sizeof(o->id));
    o->type = subtype;
    return o;
}

/* Days since 12/30/1899 of a date "MM/DD/YYYY". */
static double encode_date(const char *s)
{
    int m = 1, d = 1, y = 2000;
    if (sscanf(s, "%d/%d/%d", &m, &d, &y) != 3) return 0;
    static const int cum[] = { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334 };
    long days = (long)(y - 1) * 365 + (y - 1) / 4 - (y - 1) / 100 + (y - 1) / 400;
    days += cum[(m - 1) % 12] + d;
    int leap = (y % 4 == 0 && y % 100 != 0) || y % 400 == 0;
    if (leap && m > 2) days++;
    return (double)(days - 693594);
}
static double encode_time(const char *s)
{
    int h = 0, m = 0, sec = 0;
    if (strchr(s, ':')) sscanf(s, "%d:%d:%d", &h, &m, &sec);
    else return atof(s) / 24.0;
    return (h * 3600.0 + m * 60.0 + sec) / 86400.0;
}
static int seconds_of(const char *s)
{
    int h = 0, m = 0, sec = 0;
    if (!strchr(s, ':')) return (int)atof(s);
    sscanf(s, "%d:%d:%d", &h, &m, &sec);
    return h * 3600 + m * 60 + sec;
}

static void sw_free(void)
{
    for (int t = 0; t < NTYPES; t++) free(S.obj[t]);
    memset(&S, 0, sizeof(S));
}

static int parse(const char *file)
{
    FILE *f = fopen(file, "r");
    if (!f) return 303;
    char line[TW_MAXLINE], sec[64] = "", secbuf[64];
    char *tok[TW_MAXTOK];
    double sdate = 0, stime = 0, edate = -1, etime = 0, rdate = -1, rtime = 0;
    while (fgets(line, sizeof(line), f))
    {
        if (tw_section(line, secbuf, sizeof(secbuf))) { snprintf(sec, sizeof(sec), "%s", secbuf); continue; }
        int n = tw_tokens(line, tok, TW_MAXTOK, NULL, 0);
        if (n == 0) continue;
        if (strcmp(sec, "OPTIONS") == 0 && n >= 2)
        {
            if (tw_equal(tok[0], "FLOW_UNITS")) { for (int k = 0; k < 6; k++) if (tw_equal(tok[1], SWMM_UNITS[k])) S.flowunits = k; }
            else if (tw_equal(tok[0], "START_DATE")) sdate = encode_date(tok[1]);
            else if (tw_equal(tok[0], "START_TIME")) stime = encode_time(tok[1]);
            else if (tw_equal(tok[0], "END_DATE")) edate = encode_date(tok[1]);
            else if (tw_equal(tok[0], "END_TIME")) etime = encode_time(tok[1]);
            else if (tw_equal(tok[0], "REPORT_START_DATE")) rdate = encode_date(tok[1]);
            else if (tw_equal(tok[0], "REPORT_START_TIME")) rtime = encode_time(tok[1]);
            else if (tw_equal(tok[0], "REPORT_STEP")) S.rptstep = seconds_of(tok[1]);
            else if (tw_equal(tok[0], "ROUTING_STEP")) S.routestep = seconds_of(tok[1]);
        }
        else if (strcmp(sec, "RAINGAGES") == 0) add_obj(GAGE, tok[0], 0);
        else if (strcmp(sec, "SUBCATCHMENTS") == 0 && n >= 4)
        {
            Obj *o = add_obj(SUBCATCH, tok[0], 0);
            o->v[0] = atof(tok[3]);
            o->v[1] = obj_index(GAGE, tok[1]);
        }
        else if ((strcmp(sec, "JUNCTIONS") == 0 || strcmp(sec, "OUTFALLS") == 0 || strcmp(sec, "STORAGE") == 0 || strcmp(sec, "DIVIDERS") == 0) && n >= 2)
        {
            int type = strcmp(sec, "JUNCTIONS") == 0 ? 0 : strcmp(sec, "OUTFALLS") == 0 ? 1 : strcmp(sec, "STORAGE") == 0 ? 2 : 3;
            Obj *o = add_obj(NODE, tok[0], type);
            o->v[2] = atof(tok[1]);
            if ((type == 0 || type == 2) && n > 2) o->v[3] = atof(tok[2]);
        }
        else if ((strcmp(sec, "CONDUITS") == 0 || strcmp(sec, "PUMPS") == 0 || strcmp(sec, "ORIFICES") == 0 || strcmp(sec, "WEIRS") == 0 || strcmp(sec, "OUTLETS") == 0) && n >= 3)
        {
            int type = strcmp(sec, "CONDUITS") == 0 ? 0 : strcmp(sec, "PUMPS") == 0 ? 1 : strcmp(sec, "ORIFICES") == 0 ? 2 : strcmp(sec, "WEIRS") == 0 ? 3 : 4;
            Obj *o = add_obj(LINK, tok[0], type);
            o->v[4] = obj_index(NODE, tok[1]);
            o->v[5] = obj_index(NODE, tok[2]);
            if (type == 0 && n > 3) o->v[6] = atof(tok[3]);
        }
        else if (strcmp(sec, "XSECTIONS") == 0 && n >= 3)
        {
            int i = obj_index(LINK, tok[0]);
            if (i >= 0) S.obj[LINK][i].v[7] = atof(tok[2]);
        }
        else if (strcmp(sec, "POLLUTANTS") == 0 && n >= 2)
        {
            Obj *o = add_obj(POLLUT, tok[0], 0);
            o->type = tw_equal(tok[1], "UG/L") ? 1 : tw_equal(tok[1], "#/L") ? 2 : 0;
        }
    }
    fclose(f);
    S.start = sdate + stime;
    S.end = edate < 0 ? S.start : edate + etime;
    S.rptstart = rdate < 0 ? S.start : rdate + rtime;
    if (S.rptstep <= 0) S.rptstep = 900;
    if (S.routestep <= 0) S.routestep = 20;
    return 0;
}

static void report_line(const char *text)
{
    if (!S.rptfile[0]) return;
    FILE *f = fopen(S.rptfile, "a");
    if (!f) return;
    fprintf(f, "%s\n", text);
    fclose(f);
}

static int periods(void)
{
    double span = (S.end - S.rptstart) * 86400.0;
    return span <= 0 ? 0 : (int)(span / S.rptstep + 1e-6);
}

static void write_id(FILE *f, const char *id)
{
    int len = (int)strlen(id);
    tw_int(f, len);
    fwrite(id, 1, (size_t)len, f);
}

/* The binary output: object names and inputs, then per reporting period the date and zero
 * results for every subcatchment, node, link and the system, then the closing record. */
static int write_output(void)
{
    if (!S.outfile[0]) return 0;
    FILE *f = fopen(S.outfile, "wb");
    if (!f) return 303;
    int np = S.n[POLLUT];
    tw_int(f, 516114522); tw_int(f, 51015); tw_int(f, S.flowunits);
    tw_int(f, S.n[SUBCATCH]); tw_int(f, S.n[NODE]); tw_int(f, S.n[LINK]); tw_int(f, np);
    int idpos = (int)ftell(f);
    for (int t = SUBCATCH; t <= POLLUT; t++) for (int i = 0; i < S.n[t]; i++) write_id(f, S.obj[t][i].id);
    for (int i = 0; i < np; i++) tw_int(f, S.obj[POLLUT][i].type);
    int inputpos = (int)ftell(f);
    tw_int(f, 1); tw_int(f, 1);
    for (int i = 0; i < S.n[SUBCATCH]; i++) tw_float(f, (float)S.obj[SUBCATCH][i].v[0]);
    tw_int(f, 3); tw_int(f, 0); tw_int(f, 2); tw_int(f, 3);
    for (int i = 0; i < S.n[NODE]; i++) { tw_float(f, (float)S.obj[NODE][i].type); tw_float(f, (float)S.obj[NODE][i].v[2]); tw_float(f, (float)S.obj[NODE][i].v[3]); }
    tw_int(f, 5); tw_int(f, 0); tw_int(f, 4); tw_int(f, 4); tw_int(f, 3); tw_int(f, 5);
    for (int i = 0; i < S.n[LINK]; i++) { tw_float(f, (float)S.obj[LINK][i].type); tw_float(f, 0); tw_float(f, 0); tw_float(f, (float)S.obj[LINK][i].v[7]); tw_float(f, (float)S.obj[LINK][i].v[6]); }
    int nvars[4] = { 8 + np, 6 + np, 5 + np, SYS_RESULTS };
    for (int g = 0; g < 4; g++) { tw_int(f, nvars[g]); for (int k = 0; k < nvars[g]; k++) tw_int(f, k); }
    fwrite(&S.rptstart, 8, 1, f);
    tw_int(f, S.rptstep);
    int outpos = (int)ftell(f);
    int nper = periods();
    int nfloats = S.n[SUBCATCH] * nvars[0] + S.n[NODE] * nvars[1] + S.n[LINK] * nvars[2] + SYS_RESULTS;
    for (int p = 0; p < nper; p++)
    {
        double date = S.rptstart + (p + 1) * S.rptstep / 86400.0;
        fwrite(&date, 8, 1, f);
        for (int k = 0; k < nfloats; k++) tw_float(f, 0);
    }
    tw_int(f, idpos); tw_int(f, inputpos); tw_int(f, outpos); tw_int(f, nper); tw_int(f, 0); tw_int(f, 516114522);
    fclose(f);
    return 0;
}

EXPORT int swmm_getVersion(void) { return 0; }

EXPORT int swmm_open(const char *inp, const char *rpt, const char *out, ProgressCallbackCancel cb)
{
    if (S.open) sw_free();
    tw_copyid(S.inpfile, inp, sizeof(S.inpfile));
    tw_copyid(S.rptfile, rpt, sizeof(S.rptfile));
    tw_copyid(S.outfile, out, sizeof(S.outfile));
    S.cb = cb;
    if (S.rptfile[0]) { FILE *f = fopen(S.rptfile, "w"); if (f) fclose(f); }
    int err = parse(inp);
    if (err) { report_line("  ERROR 303: cannot open input file."); return err; }
    S.open = 1;
    return 0;
}
EXPORT int swmm_start(int saveflag) { if (!S.open) return 103; S.started = 1; S.saveflag = saveflag; S.elapsed = 0; return 0; }
static int advance(double seconds, double *elapsed)
{
    if (!S.started) { *elapsed = 0; return 103; }
    double total = S.end - S.start;
    if (S.elapsed >= total) { *elapsed = 0; return 0; }
    S.elapsed += seconds / 86400.0;
    if (S.elapsed > total) S.elapsed = total;
    *elapsed = S.elapsed;
    if (S.cb && total > 0) { int cancel = 0; S.cb((int)(100 * S.elapsed / total), "Routing", &cancel); }
    return 0;
}
EXPORT int swmm_step(double *elapsed) { return advance(S.routestep, elapsed); }
EXPORT int swmm_stride(int stride, double *elapsed) { return advance(stride > 0 ? stride : S.routestep, elapsed); }
EXPORT int swmm_solve(void)
{
    if (!S.started) return 103;
    double e;
    do { int err = advance(S.rptstep, &e); if (err) return err; } while (e > 0 && S.elapsed < S.end - S.start);
    return 0;
}
EXPORT int swmm_end(void)
{
    if (!S.started) return 103;
    S.started = 0;
    return S.saveflag ? write_output() : 0;
}
EXPORT int swmm_report(void)
{
    if (!S.open) return 103;
    char line[400];
    report_line("  Sewer network stand-in engine: no runoff or routing was computed; the results written are zeros.");
    snprintf(line, sizeof(line), "  Input file ............ %s", S.inpfile); report_line(line);
    snprintf(line, sizeof(line), "  Subcatchments ......... %d", S.n[SUBCATCH]); report_line(line);
    snprintf(line, sizeof(line), "  Nodes ................. %d", S.n[NODE]); report_line(line);
    snprintf(line, sizeof(line), "  Links ................. %d", S.n[LINK]); report_line(line);
    snprintf(line, sizeof(line), "  Pollutants ............ %d", S.n[POLLUT]); report_line(line);
    snprintf(line, sizeof(line), "  Flow units ............ %s", SWMM_UNITS[S.flowunits % 6]); report_line(line);
    return 0;
}
EXPORT int swmm_close(void) { sw_free(); return 0; }

static int whole_run(const char *inp, const char *rpt, const char *out, ProgressCallbackCancel cb)
{
    int err = swmm_open(inp, rpt, out, cb);
    if (!err) err = swmm_start(1);
    if (!err) err = swmm_solve();
    if (!err) err = swmm_end();
    swmm_report();
    swmm_close();
    return err;
}
EXPORT int swmm_run(const char *inp, const char *rpt, const char *out, ProgressCallbackCancel cb) { return whole_run(inp, rpt, out, cb); }
EXPORT int swmm_peakrun(const char *inp, const char *rpt, const char *out, ProgressCallbackCancel cb) { return whole_run(inp, rpt, out, cb); }
/* The 1D output is written as for a normal run, and beside it (<out>2D) the 2D results of each
   cell of the mesh (<dir2d>.ele), all zero: per period its date and 9 values a cell, then 4
   maxima a cell. */
EXPORT int swmm_2drun(const char *inp, const char *rpt, const char *out, const char *dir2d, int rainonmesh, ProgressCallbackCancel cb)
{
    (void)rainonmesh;
    char path[1100];
    int ncells = 0;
    snprintf(path, sizeof(path), "%s.ele", dir2d ? dir2d : "");
    FILE *ele = fopen(path, "r");
    if (ele) { if (fscanf(ele, "%d", &ncells) != 1) ncells = 0; fclose(ele); }
    int err = swmm_open(inp, rpt, out, cb);
    int nper = err ? 0 : periods();
    double rptstart = S.rptstart, rptstep = S.rptstep;
    swmm_close();
    if (!err) err = whole_run(inp, rpt, out, cb);
    if (err || ncells < 1) return err;
    snprintf(path, sizeof(path), "%s2D", out);
    FILE *f = fopen(path, "wb");
    if (!f) return 0;
    tw_int(f, nper); tw_int(f, ncells);
    for (int p = 0; p < nper; p++)
    {
        double date = rptstart + (p + 1) * rptstep / 86400.0;
        fwrite(&date, 8, 1, f);
        for (int k = 0; k < 9 * ncells; k++) tw_float(f, 0);
    }
    for (int k = 0; k < 4 * ncells; k++) tw_float(f, 0);
    fclose(f);
    return 0;
}
EXPORT int swmm_rdiidataprocessing(const char *inp, const char *rpt, const char *out)
{
    int err = swmm_open(inp, rpt, out, NULL);
    if (!err) report_line("  RDII data processing: the stand-in engine read the model; no RDII was computed.");
    swmm_close();
    return err;
}

/* Scenario adjustments need the solver; they are accepted and not applied. */
EXPORT int swmm_setSubcatchValue(const double *v) { (void)v; return S.open ? 0 : 103; }
EXPORT int swmm_setRTKValues(const double *v, double area) { (void)v; (void)area; return S.open ? 0 : 103; }

EXPORT int swmm_getMassBalErr(float *runoff, float *flow, float *qual) { *runoff = *flow = *qual = 0; return 0; }
EXPORT int swmm_getWarnings(void) { return 0; }
EXPORT int swmm_getError(char *msg, int len) { if (msg && len > 0) msg[0] = 0; return 0; }

static int type_of(int objtype)
{
    switch (objtype) { case 0: return GAGE; case 1: return SUBCATCH; case 2: return NODE; case 3: return LINK; case 4: return POLLUT; default: return -1; }
}
EXPORT int swmm_getCount(int objtype) { int t = type_of(objtype); return t < 0 || !S.open ? 0 : S.n[t]; }
EXPORT void swmm_getName(int objtype, int index, char *name, int size)
{
    int t = type_of(objtype);
    if (size > 0) name[0] = 0;
    if (t < 0 || !S.open || index < 0 || index >= S.n[t]) return;
    snprintf(name, (size_t)size, "%s", S.obj[t][index].id);
}
EXPORT int swmm_getIndex(int objtype, const char *id) { int t = type_of(objtype); return t < 0 || !S.open ? -1 : obj_index(t, id); }

/* Input properties are echoed; computed ones are zero. */
EXPORT double swmm_getValue(int property, int index)
{
    if (!S.open) return 0;
    switch (property)
    {
    case 0: return S.start;
    case 1: return S.start + S.elapsed;
    case 2: return S.elapsed;
    case 3: case 4: return S.routestep;
    case 5: return S.rptstep;
    case 8: return S.flowunits;
    }
    int group = property / 100, field = property % 100;
    int t = group == 2 ? SUBCATCH : group == 3 ? NODE : group == 4 ? LINK : -1;
    if (t < 0 || index < 0 || index >= S.n[t]) return 0;
    Obj *o = &S.obj[t][index];
    if (t == SUBCATCH) return field == 0 ? o->v[0] : field == 1 ? o->v[1] : 0;
    if (t == NODE) return field == 0 ? o->type : field == 1 ? o->v[2] : field == 2 ? o->v[3] : 0;
    return field == 0 ? o->type : field == 1 ? o->v[4] : field == 2 ? o->v[5] : field == 3 ? o->v[6] : field == 5 ? o->v[7] : 0;
}
EXPORT double swmm_getSavedValue(int property, int index, int period) { (void)property; (void)index; (void)period; return 0; }
EXPORT void swmm_setValue(int property, int index, double value)
{
    int group = property / 100, field = property % 100;
    int t = group == 2 ? SUBCATCH : group == 3 ? NODE : group == 4 ? LINK : -1;
    if (!S.open || t < 0 || index < 0 || index >= S.n[t]) return;
    Obj *o = &S.obj[t][index];
    if (t == SUBCATCH && field == 0) o->v[0] = value;
    else if (t == NODE && field == 1) o->v[2] = value;
    else if (t == NODE && field == 2) o->v[3] = value;
    else if (t == LINK && field == 3) o->v[6] = value;
}
EXPORT void swmm_writeLine(const char *line) { report_line(line); }

/* Calendar date and time of a day count since 12/30/1899. */
EXPORT void swmm_decodeDate(double date, int *year, int *month, int *day, int *hour, int *minute, int *second, int *dayofweek)
{
    long days = (long)date;
    long secs = (long)((date - (double)days) * 86400.0 + 0.5);
    if (secs >= 86400) { days++; secs -= 86400; }
    /* Days since 03/01/0000 in 400-year eras, then year, day of year and month. */
    long z = days - 25569 + 719468;
    long era = (z >= 0 ? z : z - 146096) / 146097;
    long doe = z - era * 146097;
    long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    long doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    long mp = (5 * doy + 2) / 153;
    int d = (int)(doy - (153 * mp + 2) / 5 + 1);
    int m = (int)(mp < 10 ? mp + 3 : mp - 9);
    *year = (int)(yoe + era * 400 + (m <= 2));
    *month = m; *day = d;
    *hour = (int)(secs / 3600); *minute = (int)(secs % 3600 / 60); *second = (int)(secs % 60);
    *dayofweek = (int)((days % 7 + 7 + 6) % 7) + 1;
}

/* Full-flow geometry of a cross-section needs the engine's shape tables: 0 here. */
EXPORT double swmm_getfullarea(int shape, double p0, double p1, double p2, double p3)
{ (void)shape; (void)p0; (void)p1; (void)p2; (void)p3; return 0; }
EXPORT void swmm_getfullvalues(int shape, double p0, double p1, double p2, double p3, double *area, double *hydr)
{ (void)shape; (void)p0; (void)p1; (void)p2; (void)p3; *area = 0; *hydr = 0; }
