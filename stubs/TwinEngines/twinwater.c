/* Stand-in for TwinWater.dll, the native hydraulic and water-quality solver (EPANET-style
 * toolkit) that CyneTra.Application.Engine.WaterEngineAPI calls through P/Invoke. The solver is
 * not available: this stand-in reads the network from the .inp file, answers the toolkit's get
 * and set calls from those inputs, steps through the simulation clock, and writes a report and a
 * binary output file in the toolkit's layout whose computed results (demands, heads, pressures,
 * qualities, flows, velocities, head losses) are zeros. Special runs (fire flow, outage, surge,
 * calibration, live) read the network, write a report and the result files the program reads
 * after them, their computed values zero too. Every entry point that
 * WaterEngineAPI names is exported. */
#include "twin_common.h"
#include <math.h>

#define NPROP 40
#define MAXID 31

typedef struct { double base; int pat; char patname[32]; char name[32]; } Demand;
typedef struct
{
    char id[32]; int type; double v[NPROP]; double x, y; char comment[80];
    Demand *dem; int ndem, demcap, demreplaced; char patname[32]; char curvename[32];
} Node;
typedef struct
{
    char id[32]; int type, n1, n2, pumptype, hcurve; double v[NPROP]; char comment[80]; char curvename[32];
} Link;
typedef struct { char id[32]; double *f; int len, cap; char comment[80]; } Pattern;
typedef struct { char id[32]; double *x, *y; int len, cap, type; char comment[80]; } Curve;
typedef struct { int type, link, node; double setting, level; } Control;

typedef void (*ProgressCallback)(int value, const char *msg);
typedef void (*ProgressCallbackCancel)(int value, const char *msg, int *cancel);
typedef void (*ProgressCallbackAutoCal)(int pct, int gen, double value, const char *msg, int *cancel);
typedef void (*ViewProgCallback)(const char *msg);

static struct
{
    int open;
    Node *nodes; int nnodes, nodecap;
    Link *links; int nlinks, linkcap;
    Pattern *pats; int npats, patcap;
    Curve *curves; int ncurves, curvecap;
    Control *controls; int ncontrols, controlcap;
    char title[3][80];
    long t[16];
    double opt[40];
    int flowunits, headloss, qualtype, tracenode, statuslevel;
    char chemname[32], chemunits[32];
    int demandmodel; double pmin, preq, pexp;
    char inpfile[260], rptfile[260], outfile[260];
    char **raw; int nraw, rawcap;
    int hopen, qopen, hsaved, qsave;
    long htime, qtime;
} P;

/* ---------- project ---------- */

static void tw_free(void)
{
    for (int i = 0; i < P.nnodes; i++) free(P.nodes[i].dem);
    for (int i = 0; i < P.npats; i++) free(P.pats[i].f);
    for (int i = 0; i < P.ncurves; i++) { free(P.curves[i].x); free(P.curves[i].y); }
    for (int i = 0; i < P.nraw; i++) free(P.raw[i]);
    free(P.nodes); free(P.links); free(P.pats); free(P.curves); free(P.controls); free(P.raw);
    memset(&P, 0, sizeof(P));
}

static void tw_defaults(void)
{
    P.t[1] = 3600; P.t[2] = 360; P.t[3] = 3600; P.t[5] = 3600; P.t[7] = 360;
    P.opt[0] = 200; P.opt[1] = 0.001; P.opt[2] = 0.01; P.opt[3] = 0.5; P.opt[4] = 1.0;
    P.opt[12] = 1.0; P.opt[13] = 1.0; P.opt[15] = 2; P.opt[16] = 10; P.opt[18] = 1.0;
    P.opt[19] = 1; P.opt[20] = 1; P.opt[21] = 1;
    P.flowunits = 1; P.preq = 0.1; P.pexp = 0.5;
    P.open = 1;
}

static int node_index(const char *id)
{
    for (int i = 0; i < P.nnodes; i++) if (strcmp(P.nodes[i].id, id) == 0) return i + 1;
    return 0;
}
static int link_index(const char *id)
{
    for (int i = 0; i < P.nlinks; i++) if (strcmp(P.links[i].id, id) == 0) return i + 1;
    return 0;
}
static int pattern_index(const char *id)
{
    for (int i = 0; i < P.npats; i++) if (strcmp(P.pats[i].id, id) == 0) return i + 1;
    return 0;
}
static int curve_index(const char *id)
{
    for (int i = 0; i < P.ncurves; i++) if (strcmp(P.curves[i].id, id) == 0) return i + 1;
    return 0;
}

static Node *add_node(const char *id, int type)
{
    P.nodes = tw_grow(P.nodes, &P.nodecap, P.nnodes + 1, sizeof(Node));
    Node *n = &P.nodes[P.nnodes++];
    memset(n, 0, sizeof(*n));
    tw_copyid(n->id, id, sizeof(n->id));
    n->type = type;
    return n;
}
static void add_demand(Node *n, double base, const char *pat, const char *name)
{
    n->dem = tw_grow(n->dem, &n->demcap, n->ndem + 1, sizeof(Demand));
    Demand *d = &n->dem[n->ndem++];
    d->base = base;
    tw_copyid(d->patname, pat, sizeof(d->patname));
    tw_copyid(d->name, name, sizeof(d->name));
}
static Link *add_link(const char *id, int type, const char *n1, const char *n2)
{
    P.links = tw_grow(P.links, &P.linkcap, P.nlinks + 1, sizeof(Link));
    Link *l = &P.links[P.nlinks++];
    memset(l, 0, sizeof(*l));
    tw_copyid(l->id, id, sizeof(l->id));
    l->type = type;
    l->n1 = node_index(n1);
    l->n2 = node_index(n2);
    l->v[4] = l->v[11] = 1;
    return l;
}
static Pattern *get_pattern(const char *id)
{
    int i = pattern_index(id);
    if (i) return &P.pats[i - 1];
    P.pats = tw_grow(P.pats, &P.patcap, P.npats + 1, sizeof(Pattern));
    Pattern *p = &P.pats[P.npats++];
    memset(p, 0, sizeof(*p));
    tw_copyid(p->id, id, sizeof(p->id));
    return p;
}
static void pattern_add(Pattern *p, double f)
{
    p->f = tw_grow(p->f, &p->cap, p->len + 1, sizeof(double));
    p->f[p->len++] = f;
}
static Curve *get_curve(const char *id)
{
    int i = curve_index(id);
    if (i) return &P.curves[i - 1];
    P.curves = tw_grow(P.curves, &P.curvecap, P.ncurves + 1, sizeof(Curve));
    Curve *c = &P.curves[P.ncurves++];
    memset(c, 0, sizeof(*c));
    tw_copyid(c->id, id, sizeof(c->id));
    c->type = 4;
    return c;
}

/* Seconds from "h:mm[:ss] [AM|PM]" or "value [SEC|MIN|HOURS|DAYS]" (hours by default). */
static long parse_time(char **tok, int n)
{
    if (n < 1) return 0;
    const char *s = tok[0];
    long secs;
    if (strchr(s, ':'))
    {
        int h = 0, m = 0, sec = 0;
        sscanf(s, "%d:%d:%d", &h, &m, &sec);
        secs = h * 3600L + m * 60L + sec;
    }
    else
    {
        double v = atof(s);
        double mult = 3600;
        if (n > 1)
        {
            if (tw_match(tok[1], "SEC")) mult = 1;
            else if (tw_match(tok[1], "MIN")) mult = 60;
            else if (tw_match(tok[1], "DAY")) mult = 86400;
        }
        secs = (long)(v * mult + 0.5);
    }
    if (n > 1 && tw_equal(tok[n - 1], "PM") && secs < 12 * 3600) secs += 12 * 3600;
    if (n > 1 && tw_equal(tok[n - 1], "AM") && secs >= 12 * 3600) secs -= 12 * 3600;
    return secs;
}

static const char *FLOWUNITS[] = { "CFS", "GPM", "MGD", "IMGD", "AFD", "LPS", "LPM", "MLD", "CMH", "CMD", "CMS", "LMH" };
static const char *VALVES[] = { "", "", "", "PRV", "PSV", "PBV", "FCV", "TCV", "GPV", "PCV" };

static void keep_raw(const char *line)
{
    P.raw = tw_grow(P.raw, &P.rawcap, P.nraw + 1, sizeof(char *));
    P.raw[P.nraw++] = strdup(line);
}

static int parse_inp(const char *file)
{
    FILE *f = fopen(file, "r");
    if (!f) return 302;
    char line[TW_MAXLINE], copy[TW_MAXLINE], sec[64] = "", comment[80];
    char *tok[TW_MAXTOK];
    int ntitle = 0, err = 0;
    while (fgets(line, sizeof(line), f))
    {
        char secbuf[64];
        if (tw_section(line, secbuf, sizeof(secbuf)))
        {
            snprintf(sec, sizeof(sec), "%s", secbuf);
            if (strcmp(sec, "END") == 0) break;
            if (!strstr("TITLE JUNCTIONS RESERVOIRS TANKS PIPES PUMPS VALVES DEMANDS PATTERNS CURVES COORDINATES TIMES CONTROLS", sec)) keep_raw(line);
            continue;
        }
        if (strcmp(sec, "TITLE") == 0)
        {
            if (ntitle < 3)
            {
                snprintf(P.title[ntitle], 80, "%s", line);
                size_t l = strlen(P.title[ntitle]);
                while (l && (P.title[ntitle][l - 1] == '\n' || P.title[ntitle][l - 1] == '\r')) P.title[ntitle][--l] = 0;
                if (l) ntitle++;
            }
            continue;
        }
        snprintf(copy, sizeof(copy), "%s", line);
        int n = tw_tokens(line, tok, TW_MAXTOK, comment, sizeof(comment));
        if (n == 0) continue;
        if (!strstr("JUNCTIONS RESERVOIRS TANKS PIPES PUMPS VALVES DEMANDS PATTERNS CURVES COORDINATES TIMES OPTIONS CONTROLS", sec) || !sec[0])
        {
            keep_raw(copy);
            continue;
        }
        if (strcmp(sec, "JUNCTIONS") == 0 && n >= 2)
        {
            Node *nd = add_node(tok[0], 0);
            nd->v[0] = atof(tok[1]);
            add_demand(nd, n > 2 ? atof(tok[2]) : 0, n > 3 ? tok[3] : "", "");
            snprintf(nd->comment, sizeof(nd->comment), "%s", comment);
        }
        else if (strcmp(sec, "RESERVOIRS") == 0 && n >= 2)
        {
            Node *nd = add_node(tok[0], 1);
            nd->v[0] = atof(tok[1]);
            if (n > 2) tw_copyid(nd->patname, tok[2], sizeof(nd->patname));
            snprintf(nd->comment, sizeof(nd->comment), "%s", comment);
        }
        else if (strcmp(sec, "TANKS") == 0 && n >= 6)
        {
            Node *nd = add_node(tok[0], 2);
            nd->v[0] = atof(tok[1]); nd->v[8] = atof(tok[2]); nd->v[20] = atof(tok[3]);
            nd->v[21] = atof(tok[4]); nd->v[17] = atof(tok[5]); nd->v[18] = n > 6 ? atof(tok[6]) : 0;
            if (n > 7 && strcmp(tok[7], "*") != 0) tw_copyid(nd->curvename, tok[7], sizeof(nd->curvename));
            if (n > 8) nd->v[26] = tw_match(tok[8], "YES");
            double area = M_PI * nd->v[17] * nd->v[17] / 4;
            nd->v[14] = area * nd->v[8]; nd->v[25] = area * nd->v[21]; nd->v[22] = 1;
            snprintf(nd->comment, sizeof(nd->comment), "%s", comment);
        }
        else if (strcmp(sec, "PIPES") == 0 && n >= 6)
        {
            int cv = n > 7 && tw_equal(tok[7], "CV");
            Link *l = add_link(tok[0], cv ? 0 : 1, tok[1], tok[2]);
            if (!l->n1 || !l->n2) err = 203;
            l->v[1] = atof(tok[3]); l->v[0] = atof(tok[4]); l->v[2] = l->v[5] = atof(tok[5]);
            l->v[3] = n > 6 ? atof(tok[6]) : 0;
            if (n > 7 && tw_equal(tok[7], "CLOSED")) l->v[4] = l->v[11] = 0;
            l->v[12] = l->v[2];
            snprintf(l->comment, sizeof(l->comment), "%s", comment);
        }
        else if (strcmp(sec, "PUMPS") == 0 && n >= 3)
        {
            Link *l = add_link(tok[0], 2, tok[1], tok[2]);
            if (!l->n1 || !l->n2) err = 203;
            l->v[5] = l->v[12] = 1; l->pumptype = 3;
            for (int i = 3; i + 1 < n; i += 2)
            {
                if (tw_match(tok[i], "HEAD")) { tw_copyid(l->curvename, tok[i + 1], sizeof(l->curvename)); l->pumptype = 2; }
                else if (tw_match(tok[i], "POWER")) { l->v[18] = atof(tok[i + 1]); l->pumptype = 0; }
                else if (tw_match(tok[i], "SPEED")) l->v[5] = l->v[12] = atof(tok[i + 1]);
            }
            snprintf(l->comment, sizeof(l->comment), "%s", comment);
        }
        else if (strcmp(sec, "VALVES") == 0 && n >= 6)
        {
            int type = 3;
            for (int k = 3; k <= 9; k++) if (tw_equal(tok[4], VALVES[k])) type = k;
            Link *l = add_link(tok[0], type, tok[1], tok[2]);
            if (!l->n1 || !l->n2) err = 203;
            l->v[0] = atof(tok[3]);
            if (type == 8) tw_copyid(l->curvename, tok[5], sizeof(l->curvename));
            else l->v[5] = l->v[12] = atof(tok[5]);
            l->v[3] = n > 6 ? atof(tok[6]) : 0;
            snprintf(l->comment, sizeof(l->comment), "%s", comment);
        }
        else if (strcmp(sec, "DEMANDS") == 0 && n >= 2)
        {
            int i = node_index(tok[0]);
            if (!i) { err = 203; continue; }
            Node *nd = &P.nodes[i - 1];
            if (!nd->demreplaced) { nd->ndem = 0; nd->demreplaced = 1; }
            add_demand(nd, atof(tok[1]), n > 2 ? tok[2] : "", comment);
        }
        else if (strcmp(sec, "PATTERNS") == 0 && n >= 1)
        {
            Pattern *p = get_pattern(tok[0]);
            for (int i = 1; i < n; i++) pattern_add(p, atof(tok[i]));
        }
        else if (strcmp(sec, "CURVES") == 0 && n >= 3)
        {
            Curve *c = get_curve(tok[0]);
            c->x = tw_grow(c->x, &c->cap, c->len + 1, sizeof(double));
            c->y = realloc(c->y, (size_t)c->cap * sizeof(double));
            c->x[c->len] = atof(tok[1]); c->y[c->len] = atof(tok[2]); c->len++;
        }
        else if (strcmp(sec, "COORDINATES") == 0 && n >= 3)
        {
            int i = node_index(tok[0]);
            if (i) { P.nodes[i - 1].x = atof(tok[1]); P.nodes[i - 1].y = atof(tok[2]); }
        }
        else if (strcmp(sec, "TIMES") == 0 && n >= 2)
        {
            if (tw_match(tok[0], "DURA")) P.t[0] = parse_time(tok + 1, n - 1);
            else if (tw_match(tok[0], "HYDR")) P.t[1] = parse_time(tok + 2, n - 2);
            else if (tw_match(tok[0], "QUAL")) P.t[2] = parse_time(tok + 2, n - 2);
            else if (tw_match(tok[0], "RULE")) P.t[7] = parse_time(tok + 2, n - 2);
            else if (tw_match(tok[0], "PATT") && n > 2 && tw_match(tok[1], "TIME")) P.t[3] = parse_time(tok + 2, n - 2);
            else if (tw_match(tok[0], "PATT") && n > 2 && tw_match(tok[1], "START")) P.t[4] = parse_time(tok + 2, n - 2);
            else if (tw_match(tok[0], "REPO") && n > 2 && tw_match(tok[1], "TIME")) P.t[5] = parse_time(tok + 2, n - 2);
            else if (tw_match(tok[0], "REPO") && n > 2 && tw_match(tok[1], "START")) P.t[6] = parse_time(tok + 2, n - 2);
            else if (tw_match(tok[0], "START")) P.t[10] = parse_time(tok + 2, n - 2);
            else if (tw_match(tok[0], "STAT"))
                P.t[8] = tw_match(tok[1], "AVER") ? 1 : tw_match(tok[1], "MIN") ? 2 : tw_match(tok[1], "MAX") ? 3 : tw_match(tok[1], "RANGE") ? 4 : 0;
        }
        else if (strcmp(sec, "OPTIONS") == 0 && n >= 2)
        {
            if (tw_match(tok[0], "UNITS")) { for (int k = 0; k < 12; k++) if (tw_equal(tok[1], FLOWUNITS[k])) P.flowunits = k; }
            else if (tw_match(tok[0], "HEADL")) P.headloss = tw_equal(tok[1], "D-W") ? 1 : tw_equal(tok[1], "C-M") ? 2 : 0;
            else if (tw_match(tok[0], "QUAL"))
            {
                if (tw_match(tok[1], "NONE")) P.qualtype = 0;
                else if (tw_match(tok[1], "AGE")) P.qualtype = 2;
                else if (tw_match(tok[1], "TRACE")) { P.qualtype = 3; if (n > 2) P.tracenode = node_index(tok[2]); }
                else { P.qualtype = 1; tw_copyid(P.chemname, tok[1], 32); if (n > 2) tw_copyid(P.chemunits, tok[2], 32); }
            }
            else if (tw_match(tok[0], "TRIALS")) P.opt[0] = atof(tok[1]);
            else if (tw_match(tok[0], "ACCURACY")) P.opt[1] = atof(tok[1]);
            else if (tw_match(tok[0], "TOLERANCE")) P.opt[2] = atof(tok[1]);
            else if (tw_match(tok[0], "EMITTER") && n > 2) P.opt[3] = atof(tok[2]);
            else if (tw_match(tok[0], "DEMAND") && n > 2 && tw_match(tok[1], "MULT")) P.opt[4] = atof(tok[2]);
            else if (tw_match(tok[0], "DEMAND") && n > 2 && tw_match(tok[1], "MODEL")) P.demandmodel = tw_equal(tok[2], "PDA");
            else if (tw_match(tok[0], "MINIMUM") && n > 2) P.pmin = atof(tok[2]);
            else if (tw_match(tok[0], "REQUIRED") && n > 2) P.preq = atof(tok[2]);
            else if (tw_match(tok[0], "PRESSURE") && n > 2) P.pexp = atof(tok[2]);
            else if (tw_match(tok[0], "HEADERROR")) P.opt[5] = atof(tok[1]);
            else if (tw_match(tok[0], "FLOWCHANGE")) P.opt[6] = atof(tok[1]);
            else if (tw_match(tok[0], "SPECIFIC") && n > 2) P.opt[12] = atof(tok[2]);
            else if (tw_match(tok[0], "VISCOSITY")) P.opt[13] = atof(tok[1]);
            else if (tw_match(tok[0], "DIFFUSIVITY")) P.opt[18] = atof(tok[1]);
            else if (tw_match(tok[0], "CHECKFREQ")) P.opt[15] = atof(tok[1]);
            else if (tw_match(tok[0], "MAXCHECK")) P.opt[16] = atof(tok[1]);
            else if (tw_match(tok[0], "DAMPLIMIT")) P.opt[17] = atof(tok[1]);
            keep_raw(copy);
        }
        else if (strcmp(sec, "CONTROLS") == 0 && n >= 6 && tw_equal(tok[0], "LINK"))
        {
            Control c; memset(&c, 0, sizeof(c));
            c.link = link_index(tok[1]);
            if (!c.link) { err = 204; continue; }
            c.setting = tw_equal(tok[2], "OPEN") ? 1 : tw_equal(tok[2], "CLOSED") ? 0 : atof(tok[2]);
            if (tw_equal(tok[3], "IF") && n >= 8)
            {
                c.node = node_index(tok[5]);
                c.type = tw_equal(tok[6], "BELOW") ? 0 : 1;
                c.level = atof(tok[7]);
            }
            else if (tw_equal(tok[3], "AT"))
            {
                c.type = tw_match(tok[4], "CLOCK") ? 3 : 2;
                c.level = (double)parse_time(tok + 5, n - 5);
            }
            P.controls = tw_grow(P.controls, &P.controlcap, P.ncontrols + 1, sizeof(Control));
            P.controls[P.ncontrols++] = c;
        }
    }
    fclose(f);
    /* Names used before their definitions are resolved once everything is read. */
    for (int i = 0; i < P.nnodes; i++)
    {
        Node *nd = &P.nodes[i];
        for (int k = 0; k < nd->ndem; k++) nd->dem[k].pat = pattern_index(nd->dem[k].patname);
        if (nd->ndem) { nd->v[1] = nd->dem[0].base; nd->v[2] = nd->dem[0].pat; }
        if (nd->patname[0]) nd->v[2] = pattern_index(nd->patname);
        if (nd->curvename[0]) { nd->v[19] = curve_index(nd->curvename); if (nd->v[19] > 0) P.curves[(int)nd->v[19] - 1].type = 0; }
    }
    for (int i = 0; i < P.nlinks; i++)
    {
        Link *l = &P.links[i];
        if (!l->curvename[0]) continue;
        int c = curve_index(l->curvename);
        if (l->type == 2) { l->hcurve = c; l->v[19] = c; if (c) { P.curves[c - 1].type = 1; if (P.curves[c - 1].len == 1 || P.curves[c - 1].len == 3) l->pumptype = 1; } }
        else { l->v[5] = l->v[12] = l->v[24] = c; }
    }
    if (P.t[2] == 360 && P.t[1] != 3600) P.t[2] = P.t[1] / 10;
    return err ? 200 : 0;
}

/* ---------- report and binary output ---------- */

static void report_line(const char *text)
{
    if (!P.rptfile[0]) return;
    FILE *f = fopen(P.rptfile, "a");
    if (!f) return;
    fprintf(f, "%s\n", text);
    fclose(f);
}

static int tank_count(void)
{
    int n = 0;
    for (int i = 0; i < P.nnodes; i++) if (P.nodes[i].type) n++;
    return n;
}

static int period_count(void)
{
    if (P.t[5] <= 0 || P.t[0] < P.t[6]) return 1;
    return (int)((P.t[0] - P.t[6]) / P.t[5]) + 1;
}

/* The binary output file: prolog echoing the network, zero energy use, one block of results per
 * reporting period (computed values zero, link status and setting echoed), epilog. */
static int write_output(void)
{
    if (!P.outfile[0]) return 0;
    FILE *f = fopen(P.outfile, "wb");
    if (!f) return 304;
    int ntanks = tank_count(), npumps = 0, nvalves = 0;
    for (int i = 0; i < P.nlinks; i++) { if (P.links[i].type == 2) npumps++; else if (P.links[i].type > 2) nvalves++; }
    tw_int(f, 516114521); tw_int(f, 20012);
    tw_int(f, P.nnodes); tw_int(f, ntanks); tw_int(f, P.nlinks); tw_int(f, npumps); tw_int(f, nvalves);
    tw_int(f, P.qualtype); tw_int(f, P.tracenode); tw_int(f, P.flowunits); tw_int(f, P.flowunits >= 5 ? 1 : 0);
    tw_int(f, (int)P.t[8]); tw_int(f, (int)P.t[6]); tw_int(f, (int)P.t[5]); tw_int(f, (int)P.t[0]);
    for (int i = 0; i < 3; i++) tw_fixed(f, P.title[i], 80);
    tw_fixed(f, P.inpfile, 260); tw_fixed(f, P.rptfile, 260);
    tw_fixed(f, P.chemname, 32); tw_fixed(f, P.chemunits, 32);
    for (int i = 0; i < P.nnodes; i++) tw_fixed(f, P.nodes[i].id, 32);
    for (int i = 0; i < P.nlinks; i++) tw_fixed(f, P.links[i].id, 32);
    for (int i = 0; i < P.nlinks; i++) tw_int(f, P.links[i].n1);
    for (int i = 0; i < P.nlinks; i++) tw_int(f, P.links[i].n2);
    for (int i = 0; i < P.nlinks; i++) tw_int(f, P.links[i].type);
    for (int i = 0; i < P.nnodes; i++) if (P.nodes[i].type) tw_int(f, i + 1);
    for (int i = 0; i < P.nnodes; i++)
        if (P.nodes[i].type) tw_float(f, P.nodes[i].type == 2 ? (float)(M_PI * P.nodes[i].v[17] * P.nodes[i].v[17] / 4) : 0.0f);
    for (int i = 0; i < P.nnodes; i++) tw_float(f, (float)P.nodes[i].v[0]);
    for (int i = 0; i < P.nlinks; i++) tw_float(f, (float)P.links[i].v[1]);
    for (int i = 0; i < P.nlinks; i++) tw_float(f, (float)P.links[i].v[0]);
    for (int i = 0; i < P.nlinks; i++)
        if (P.links[i].type == 2) { tw_int(f, i + 1); for (int k = 0; k < 6; k++) tw_float(f, 0); }
    tw_float(f, 0);
    int nperiods = period_count();
    for (int p = 0; p < nperiods; p++)
    {
        for (int k = 0; k < 4 * P.nnodes; k++) tw_float(f, 0);
        for (int k = 0; k < 4 * P.nlinks; k++) tw_float(f, 0);
        for (int i = 0; i < P.nlinks; i++) tw_float(f, P.links[i].v[11] != 0 ? 3.0f : 2.0f);
        for (int i = 0; i < P.nlinks; i++) tw_float(f, (float)P.links[i].v[12]);
        for (int k = 0; k < 2 * P.nlinks; k++) tw_float(f, 0);
    }
    for (int k = 0; k < 4; k++) tw_float(f, 0);
    tw_int(f, nperiods); tw_int(f, 0); tw_int(f, 516114521);
    fclose(f);
    return 0;
}

static int open_project(const char *inp, const char *rpt, const char *out)
{
    if (P.open) tw_free();
    memset(&P, 0, sizeof(P));
    tw_defaults();
    tw_copyid(P.inpfile, inp, sizeof(P.inpfile));
    tw_copyid(P.rptfile, rpt, sizeof(P.rptfile));
    tw_copyid(P.outfile, out, sizeof(P.outfile));
    if (P.rptfile[0]) { FILE *f = fopen(P.rptfile, "w"); if (f) fclose(f); }
    int err = inp && inp[0] ? parse_inp(inp) : 0;
    if (err)
    {
        char msg[400];
        snprintf(msg, sizeof(msg), "Error %d: %s", err, err == 302 ? "cannot open input file" : "input data error");
        report_line(msg);
        tw_free();
    }
    return err;
}

static void progress_cancel(ProgressCallbackCancel cb, int value, const char *msg)
{
    int cancel = 0;
    if (cb) cb(value, msg, &cancel);
}

/* ---------- opening, running, closing ---------- */

EXPORT int ENopen(const char *f1, const char *f2, const char *f3, ProgressCallbackCancel cb, int aquarun)
{
    (void)aquarun;
    progress_cancel(cb, 0, "Reading network");
    int err = open_project(f1, f2, f3);
    progress_cancel(cb, 100, "Network read");
    return err;
}

EXPORT int ENinit(const char *rpt, const char *out, int units, int headloss)
{
    open_project("", rpt, out);
    P.flowunits = units;
    P.headloss = headloss;
    return 0;
}

EXPORT int ENclose(void) { if (P.open) tw_free(); return 0; }
EXPORT int ENopenH(void) { if (!P.open) return 102; P.hopen = 1; P.htime = 0; return 0; }
EXPORT int ENinitH(int saveflag) { if (!P.hopen) return 103; P.htime = 0; P.hsaved = 0; P.qsave = saveflag & 1; return 0; }
EXPORT int ENrunH(int *t) { if (!P.hopen) { *t = 0; return 103; } *t = (int)P.htime; return 0; }
EXPORT int ENnextH(int *tstep)
{
    if (!P.hopen) { *tstep = 0; return 103; }
    long step = P.htime >= P.t[0] ? 0 : (P.t[0] - P.htime < P.t[1] ? P.t[0] - P.htime : P.t[1]);
    P.htime += step;
    *tstep = (int)step;
    return 0;
}
EXPORT int ENcloseH(void) { P.hopen = 0; return 0; }
EXPORT int ENsolveH(void)
{
    if (!P.open) return 102;
    P.htime = P.t[0];
    P.hsaved = 1;
    return 0;
}
EXPORT int ENsaveH(void) { if (!P.open) return 102; P.hsaved = 1; return write_output(); }
EXPORT int ENsavehydfile(const char *name)
{
    FILE *f = fopen(name, "wb");
    if (!f) return 305;
    tw_int(f, 516114521); tw_int(f, P.nnodes); tw_int(f, P.nlinks); tw_int(f, (int)P.t[0]);
    fclose(f);
    return 0;
}
EXPORT int ENusehydfile(const char *name)
{
    FILE *f = fopen(name, "rb");
    if (!f) return 305;
    int magic = 0;
    size_t r = fread(&magic, 4, 1, f);
    fclose(f);
    if (r != 1 || magic != 516114521) return 306;
    P.hsaved = 1;
    return 0;
}
EXPORT int ENopenQ(void) { if (!P.open) return 102; P.qopen = 1; P.qtime = 0; return 0; }
EXPORT int ENinitQ(int saveflag) { if (!P.qopen) return 105; P.qtime = 0; P.qsave = saveflag; return 0; }
EXPORT int ENrunQ(int *t) { if (!P.qopen) { *t = 0; return 105; } *t = (int)P.qtime; return 0; }
EXPORT int ENnextQ(int *tstep)
{
    if (!P.qopen) { *tstep = 0; return 105; }
    long step = P.qtime >= P.t[0] ? 0 : (P.t[0] - P.qtime < P.t[1] ? P.t[0] - P.qtime : P.t[1]);
    P.qtime += step;
    *tstep = (int)step;
    return 0;
}
EXPORT int ENstepQ(int *tleft)
{
    if (!P.qopen) { *tleft = 0; return 105; }
    long step = P.t[2] > 0 ? P.t[2] : P.t[1];
    P.qtime = P.qtime + step > P.t[0] ? P.t[0] : P.qtime + step;
    *tleft = (int)(P.t[0] - P.qtime);
    return 0;
}
EXPORT int ENcloseQ(void) { int err = P.qopen && P.qsave ? write_output() : 0; P.qopen = 0; return err; }
EXPORT int ENsolveQ(void) { if (!P.open) return 102; P.qtime = P.t[0]; return write_output(); }

EXPORT int ENreport(void)
{
    if (!P.open) return 102;
    char line[400];
    report_line("  Water network stand-in engine: no hydraulic or water-quality solution was computed;");
    report_line("  the results written are zeros.");
    for (int i = 0; i < 3; i++) if (P.title[i][0]) { snprintf(line, sizeof(line), "  %s", P.title[i]); report_line(line); }
    snprintf(line, sizeof(line), "  Input Data File ........ %s", P.inpfile); report_line(line);
    snprintf(line, sizeof(line), "  Number of Junctions .... %d", P.nnodes - tank_count()); report_line(line);
    snprintf(line, sizeof(line), "  Number of Reservoirs/Tanks %d", tank_count()); report_line(line);
    snprintf(line, sizeof(line), "  Number of Links ........ %d", P.nlinks); report_line(line);
    snprintf(line, sizeof(line), "  Flow Units ............. %s", FLOWUNITS[P.flowunits % 12]); report_line(line);
    snprintf(line, sizeof(line), "  Duration ............... %ld s", P.t[0]); report_line(line);
    return 0;
}
EXPORT int ENresetreport(void) { if (P.rptfile[0]) { FILE *f = fopen(P.rptfile, "w"); if (f) fclose(f); } return 0; }
EXPORT int ENclearreport(void) { return ENresetreport(); }
EXPORT int ENsetreport(const char *s) { (void)s; return P.open ? 0 : 102; }
EXPORT int ENsetstatusreport(int level) { P.statuslevel = level; return 0; }
EXPORT int ENwriteline(const char *line) { report_line(line); return 0; }

EXPORT int ENepanet(const char *f1, const char *f2, const char *f3, ViewProgCallback cb)
{
    if (cb) cb("Reading network");
    int err = open_project(f1, f2, f3);
    if (!err) err = ENsolveH();
    if (!err) err = ENsolveQ();
    if (!err) err = ENreport();
    if (cb) cb("Done");
    ENclose();
    return err;
}

/* Special runs: the network is read and a report written, then the result files that the
 * program reads after each run are written by the functions below. */
static int special_run(const char *name, const char *inp, const char *rpt, const char *extra)
{
    int err = open_project(inp, rpt, "");
    if (!err && extra && extra[0]) { FILE *f = fopen(extra, "r"); if (!f) err = 302; else fclose(f); }
    if (!err)
    {
        char line[400];
        snprintf(line, sizeof(line), "  %s: the stand-in engine read the network; no results were computed.", name);
        report_line(line);
    }
    ENclose();
    return err;
}

/* ---------- special runs' result files ---------- */
/* Each is written for the network given, in the layout the program's reader takes, with every
 * computed value zero (flows, pressures, levels, volumes, times, counts); an element named as
 * critical is the first checked one, as all of them tie at zero. */

typedef void (*LineFn)(char **tok, int n, const char *section, void *ctx);

/* Calls fn with the tokens of each line of a file and the "[SECTION]" it stands in, if any. */
static int each_line(const char *file, LineFn fn, void *ctx)
{
    FILE *f = fopen(file, "r");
    if (!f) return 302;
    char line[TW_MAXLINE], sec[64] = "", secbuf[64];
    char *tok[TW_MAXTOK];
    while (fgets(line, sizeof(line), f))
    {
        if (tw_section(line, secbuf, sizeof(secbuf))) { snprintf(sec, sizeof(sec), "%s", secbuf); continue; }
        int n = tw_tokens(line, tok, TW_MAXTOK, NULL, 0);
        if (n) fn(tok, n, sec, ctx);
    }
    fclose(f);
    return 0;
}

typedef struct { FILE *out; int kind; char junction[64], pipe[64]; } ResultCtx;

/* Pipe outage input: "pipe time duration" lines, then "junction pressure" (or "ALL pressure"). */
static void outage_junction(char **tok, int n, const char *sec, void *c)
{
    ResultCtx *x = c; (void)sec;
    if (n != 2 || x->junction[0]) return;
    if (tw_equal(tok[0], "ALL"))
    {
        for (int i = 0; i < P.nnodes; i++) if (P.nodes[i].type == 0) { tw_copyid(x->junction, P.nodes[i].id, 64); break; }
    }
    else if (node_index(tok[0])) tw_copyid(x->junction, tok[0], 64);
}
static void outage_pipe(char **tok, int n, const char *sec, void *c)
{
    ResultCtx *x = c; (void)sec;
    if (n < 3 || !link_index(tok[0])) return;
    for (int i = 0; i < P.nnodes; i++)
    {
        if (P.nodes[i].type != 2) continue;
        fprintf(x->out, "%s\tTankSupplyduringOutage\t%s\t0\n", tok[0], P.nodes[i].id);
        fprintf(x->out, "%s\tTankEmptyingStartandEndTime\t%s\t0\t0\t0\n", tok[0], P.nodes[i].id);
        fprintf(x->out, "%s\tTANKLEVEL\t%s\t0\t0\n", tok[0], P.nodes[i].id);
    }
    fprintf(x->out, "%s\tLowPressureJunctionNumber\t0\n", tok[0]);
    if (x->junction[0]) fprintf(x->out, "%s\tMinPressure\t%s\t0\n", tok[0], x->junction);
}
static int write_outage(const char *inp, const char *poi, const char *poo)
{
    int err = open_project(inp, "", "");
    FILE *out = err ? NULL : fopen(poo, "w");
    if (!err && !out) err = 304;
    if (!err)
    {
        ResultCtx x = { out, 0, "", "" };
        err = each_line(poi, outage_junction, &x);
        if (!err) err = each_line(poi, outage_pipe, &x);
        fclose(out);
    }
    ENclose();
    return err;
}

/* Fire flow input: "node demand pressure" per hydrant, then "id limit JUNCTION|PIPE" checks. */
enum { FF_STANDARD, FF_EXTENDED, FF_MAX_PRESSURE, FF_MAX_VELOCITY, FF_MAX_BOTH };
static void fireflow_check(char **tok, int n, const char *sec, void *c)
{
    ResultCtx *x = c; (void)sec;
    if (n < 3) return;
    if (tw_equal(tok[2], "JUNCTION") && !x->junction[0] && node_index(tok[0])) tw_copyid(x->junction, tok[0], 64);
    if (tw_equal(tok[2], "PIPE") && !x->pipe[0] && link_index(tok[0])) tw_copyid(x->pipe, tok[0], 64);
}
static void fireflow_hydrant(char **tok, int n, const char *sec, void *c)
{
    ResultCtx *x = c; (void)sec;
    if (n != 3 || tw_equal(tok[2], "JUNCTION") || tw_equal(tok[2], "PIPE") || !node_index(tok[0])) return;
    const char *j = x->junction[0] ? x->junction : "***", *p = x->pipe[0] ? x->pipe : "***";
    /* static pressure, available flow, then the columns of each run's reader */
    switch (x->kind)
    {
    case FF_STANDARD: fprintf(x->out, "%s\t0\t0\t0\t%s\t0\t%s\t0\n", tok[0], j, p); break;
    case FF_EXTENDED: fprintf(x->out, "%s\t0\t0\t0\t%s\t0\t0\t%s\t0\t0\t0\n", tok[0], j, p); break;
    case FF_MAX_PRESSURE: fprintf(x->out, "%s\t0\t0\t%s\t0\t0\t0\t0\t%s\t0\t%s\t0\n", tok[0], j, j, p); break;
    case FF_MAX_VELOCITY: fprintf(x->out, "%s\t0\t0\t%s\t0\t0\t0\t0\t%s\t0\t%s\t0\n", tok[0], p, p, j); break;
    default: fprintf(x->out, "%s\t0\t0\t%s\t0\t0\t0\t0\t%s\t0\t0\t0\n", tok[0], j, p); break;
    }
}
static int write_fireflow(int kind, const char *inp, const char *ffi, const char *ffo)
{
    int err = open_project(inp, "", "");
    FILE *out = err ? NULL : fopen(ffo, "w");
    if (!err && !out) err = 304;
    if (!err)
    {
        ResultCtx x = { out, kind, "", "" };
        err = each_line(ffi, fireflow_check, &x);
        if (!err) err = each_line(ffi, fireflow_hydrant, &x);
        fclose(out);
    }
    ENclose();
    return err;
}

/* Surge output: step count, node, link and surge device counts, start, end and step times, the
 * 64-byte names, per step two values a node, three a link and six a device, then the summary of
 * three values a node and six a link. */
typedef struct { double start, duration, step; char (*devices)[64]; int ndev, devcap; } SurgeCtx;
static void surge_input(char **tok, int n, const char *sec, void *c)
{
    SurgeCtx *x = c;
    if (strcmp(sec, "TIMES") == 0 && n > 1 && tw_equal(tok[0], "SURGEDURATION")) x->duration = (double)parse_time(tok + 1, 1);
    else if (strcmp(sec, "TIMES") == 0 && n > 1 && tw_equal(tok[0], "SURGESTART")) x->start = (double)parse_time(tok + 1, 1);
    else if (strcmp(sec, "OPTIONS") == 0 && n > 1 && tw_equal(tok[0], "SURGEMAXTIMESTEP")) x->step = atof(tok[1]);
    else if (strcmp(sec, "SURGEDEVICE") == 0)
    {
        x->devices = tw_grow(x->devices, &x->devcap, x->ndev + 1, 64);
        tw_copyid(x->devices[x->ndev++], tok[0], 64);
    }
}
static int write_surge(const char *inp, const char *out)
{
    SurgeCtx x = { 0, 0, 0, NULL, 0, 0 };
    int err = open_project(inp, "", "");
    if (!err) err = each_line(inp, surge_input, &x);
    FILE *f = err ? NULL : fopen(out, "wb");
    if (!err && !f) err = 304;
    if (!err)
    {
        if (x.step <= 0) x.step = 1;
        int nsteps = (int)(x.duration / x.step) + 1;
        tw_int(f, nsteps); tw_int(f, P.nnodes); tw_int(f, P.nlinks); tw_int(f, x.ndev);
        double times[3] = { x.start, x.start + x.duration, x.step };
        fwrite(times, sizeof(double), 3, f);
        for (int i = 0; i < P.nnodes; i++) tw_fixed(f, P.nodes[i].id, 64);
        for (int i = 0; i < P.nlinks; i++) tw_fixed(f, P.links[i].id, 64);
        for (int i = 0; i < x.ndev; i++) tw_fixed(f, x.devices[i], 64);
        long zeros = (long)nsteps * (2L * P.nnodes + 3L * P.nlinks + 6L * x.ndev) + 3L * P.nnodes + 6L * P.nlinks;
        for (long k = 0; k < zeros; k++) tw_float(f, 0);
        fclose(f);
    }
    free(x.devices);
    ENclose();
    return err;
}

/* Calibration results, beside the report (<report>2): each roughness group of [ROUGHNESS] as
 * given, and each fire flow test's pressures of [CALFIREFLOWTEST] with the model's at zero. */
typedef struct { FILE *out; int groups[256], ngroups, ntests; } CalCtx;
static void calibration_input(char **tok, int n, const char *sec, void *c)
{
    CalCtx *x = c;
    if (strcmp(sec, "ROUGHNESS") == 0 && n >= 3)
    {
        int g = atoi(tok[1]);
        for (int i = 0; i < x->ngroups; i++) if (x->groups[i] == g) return;
        if (x->ngroups < 256) x->groups[x->ngroups++] = g;
        fprintf(x->out, "ROUGHNESS_CALIBRATION\t%d\t%s\n", g, tok[2]);
    }
    else if (strcmp(sec, "CALFIREFLOWTEST") == 0 && n >= 4)
    {
        x->ntests++;
        for (int i = 4; i + 1 < n; i += 2)
            if (node_index(tok[i])) fprintf(x->out, "FIREFLOWTESTEPS_OUTPUT\t%d\t%s\t%s\t%s\t0\n", x->ntests, tok[3], tok[i], tok[i + 1]);
    }
}
static int write_calibration(const char *inp, const char *rpt)
{
    char rpt2[600];
    snprintf(rpt2, sizeof(rpt2), "%s2", rpt);
    int err = open_project(inp, "", "");
    FILE *f = err ? NULL : fopen(rpt2, "w");
    if (!err && !f) err = 304;
    if (!err)
    {
        CalCtx x; memset(&x, 0, sizeof(x)); x.out = f;
        err = each_line(inp, calibration_input, &x);
        fclose(f);
    }
    ENclose();
    return err;
}

/* A live run's output is the binary output of a simulation. */
static int write_live(const char *inp, const char *out)
{
    int err = open_project(inp, "", out);
    if (!err) err = write_output();
    ENclose();
    return err;
}

EXPORT int epanet_fireflowrun(const char *i, const char *r, const char *fi, const char *fo, int flag, ProgressCallbackCancel cb)
{ (void)flag; progress_cancel(cb, 0, "Fire flow"); int e = special_run("Fire flow", i, r, fi); if (!e) e = write_fireflow(FF_STANDARD, i, fi, fo); progress_cancel(cb, 100, "Fire flow"); return e; }
EXPORT int epanet_fireflowrunext(const char *i, const char *r, const char *fi, const char *fo, int flag, ProgressCallbackCancel cb)
{ (void)flag; progress_cancel(cb, 0, "Fire flow"); int e = special_run("Extended fire flow", i, r, fi); if (!e) e = write_fireflow(FF_EXTENDED, i, fi, fo); progress_cancel(cb, 100, "Fire flow"); return e; }
EXPORT int epanet_maxfireflowrunp(const char *i, const char *r, const char *fi, const char *fo, int flag, ProgressCallbackCancel cb)
{ (void)flag; (void)cb; int e = special_run("Maximum fire flow (pressure)", i, r, fi); return e ? e : write_fireflow(FF_MAX_PRESSURE, i, fi, fo); }
EXPORT int epanet_maxfireflowrunv(const char *i, const char *r, const char *fi, const char *fo, int flag, ProgressCallbackCancel cb)
{ (void)flag; (void)cb; int e = special_run("Maximum fire flow (velocity)", i, r, fi); return e ? e : write_fireflow(FF_MAX_VELOCITY, i, fi, fo); }
EXPORT int epanet_maxfireflowrunpandv(const char *i, const char *r, const char *fi, const char *fo, int flag, ProgressCallbackCancel cb)
{ (void)flag; (void)cb; int e = special_run("Maximum fire flow (pressure and velocity)", i, r, fi); return e ? e : write_fireflow(FF_MAX_BOTH, i, fi, fo); }
EXPORT int epanet_outagerun(const char *i, const char *r, const char *pi, const char *po, ProgressCallbackCancel cb)
{ (void)cb; int e = special_run("Pipe outage", i, r, pi); return e ? e : write_outage(i, pi, po); }
EXPORT int epanet_surgerun(const char *i, const char *r, const char *o, ProgressCallbackCancel cb)
{ (void)cb; int e = special_run("Surge", i, r, ""); return e ? e : write_surge(i, o); }
EXPORT int epanet_calrun(const char *i, const char *r, const char *o, ProgressCallbackAutoCal cb)
{ (void)o; (void)cb; int e = special_run("Calibration", i, r, ""); return e ? e : write_calibration(i, r); }
EXPORT int epanet_calruneps(const char *i, const char *r, const char *o, ProgressCallbackAutoCal cb)
{ (void)o; (void)cb; int e = special_run("Calibration (extended period)", i, r, ""); return e ? e : write_calibration(i, r); }
EXPORT int epanet_calrunsteady(const char *i, const char *r, const char *o, ProgressCallbackAutoCal cb)
{ (void)o; (void)cb; int e = special_run("Calibration (steady state)", i, r, ""); return e ? e : write_calibration(i, r); }
EXPORT int epanet_liverun(const char *i, const char *r, const char *o, int append, ProgressCallback cb)
{ (void)append; (void)cb; int e = special_run("Live run", i, r, ""); return e ? e : write_live(i, o); }

/* ---------- network data ---------- */

#define CHECK_NODE(i) if (!P.open) return 102; if ((i) < 1 || (i) > P.nnodes) return 203
#define CHECK_LINK(i) if (!P.open) return 102; if ((i) < 1 || (i) > P.nlinks) return 204

EXPORT int ENgetversion(int *v) { *v = 0; return 0; }
EXPORT int ENgetcount(int code, int *count)
{
    if (!P.open) { *count = 0; return 102; }
    switch (code)
    {
    case 0: *count = P.nnodes; break;
    case 1: *count = tank_count(); break;
    case 2: *count = P.nlinks; break;
    case 3: *count = P.npats; break;
    case 4: *count = P.ncurves; break;
    case 5: *count = P.ncontrols; break;
    case 6: *count = 0; break;
    default: *count = 0; return 251;
    }
    return 0;
}
EXPORT int ENgetnodeindex(const char *id, int *index) { if (!P.open) return 102; *index = node_index(id); return *index ? 0 : 203; }
EXPORT int ENgetnodeid(int index, char *id) { CHECK_NODE(index); tw_copyid(id, P.nodes[index - 1].id, MAXID + 1); return 0; }
EXPORT int ENgetnodetype(int index, int *code) { CHECK_NODE(index); *code = P.nodes[index - 1].type; return 0; }
EXPORT int ENgetnodevalue(int index, int code, float *value)
{
    CHECK_NODE(index);
    if (code < 0 || code >= NPROP) return 251;
    *value = (float)P.nodes[index - 1].v[code];
    return 0;
}
EXPORT int ENsetnodevalue(int index, int code, float v)
{
    CHECK_NODE(index);
    if (code < 0 || code >= NPROP) return 251;
    Node *n = &P.nodes[index - 1];
    n->v[code] = v;
    if (code == 1 && n->ndem) n->dem[0].base = v;
    if (code == 2 && n->ndem) n->dem[0].pat = (int)v;
    return 0;
}
EXPORT int ENgetcoord(int index, double *x, double *y) { CHECK_NODE(index); *x = P.nodes[index - 1].x; *y = P.nodes[index - 1].y; return 0; }
EXPORT int ENaddnode(const char *id, int type, int *index)
{
    if (!P.open) return 102;
    if (node_index(id)) return 215;
    Node *n = add_node(id, type);
    if (type == 0) add_demand(n, 0, "", "");
    *index = P.nnodes;
    return 0;
}

EXPORT int ENgetlinkindex(const char *id, int *index) { if (!P.open) return 102; *index = link_index(id); return *index ? 0 : 204; }
EXPORT int ENgetlinkid(int index, char *id) { CHECK_LINK(index); tw_copyid(id, P.links[index - 1].id, MAXID + 1); return 0; }
EXPORT int ENgetlinktype(int index, int *code) { CHECK_LINK(index); *code = P.links[index - 1].type; return 0; }
EXPORT int ENgetlinknodes(int index, int *n1, int *n2) { CHECK_LINK(index); *n1 = P.links[index - 1].n1; *n2 = P.links[index - 1].n2; return 0; }
EXPORT int ENgetlinkvalue(int index, int code, float *value)
{
    CHECK_LINK(index);
    if (code < 0 || code >= NPROP) return 251;
    *value = (float)P.links[index - 1].v[code];
    return 0;
}
EXPORT int ENsetlinkvalue(int index, int code, float v)
{
    CHECK_LINK(index);
    if (code < 0 || code >= NPROP) return 251;
    Link *l = &P.links[index - 1];
    l->v[code] = v;
    if (code == 4) l->v[11] = v;
    if (code == 5) l->v[12] = v;
    if (code == 2 && l->type <= 1) l->v[5] = l->v[12] = v;
    return 0;
}
EXPORT int ENgetpumptype(int index, int *type) { CHECK_LINK(index); if (P.links[index - 1].type != 2) return 216; *type = P.links[index - 1].pumptype; return 0; }
EXPORT int ENgetheadcurveindex(int index, int *curve) { CHECK_LINK(index); if (P.links[index - 1].type != 2) return 216; *curve = P.links[index - 1].hcurve; return 0; }

EXPORT int ENgetpatternindex(const char *id, int *index) { if (!P.open) return 102; *index = pattern_index(id); return *index ? 0 : 205; }
EXPORT int ENgetpatternid(int index, char *id) { if (!P.open) return 102; if (index < 1 || index > P.npats) return 205; tw_copyid(id, P.pats[index - 1].id, MAXID + 1); return 0; }
EXPORT int ENgetpatternlen(int index, int *len) { if (!P.open) return 102; if (index < 1 || index > P.npats) return 205; *len = P.pats[index - 1].len; return 0; }
EXPORT int ENgetpatternvalue(int index, int period, float *value)
{
    if (!P.open) return 102;
    if (index < 1 || index > P.npats) return 205;
    Pattern *p = &P.pats[index - 1];
    if (period < 1 || period > p->len) return 251;
    *value = (float)p->f[period - 1];
    return 0;
}
EXPORT int ENaddpattern(const char *id)
{
    if (!P.open) return 102;
    if (pattern_index(id)) return 215;
    Pattern *p = get_pattern(id);
    pattern_add(p, 1.0);
    return 0;
}
EXPORT int ENsetpattern(int index, const float *f, int n)
{
    if (!P.open) return 102;
    if (index < 1 || index > P.npats) return 205;
    if (n <= 0) return 202;
    Pattern *p = &P.pats[index - 1];
    p->len = 0;
    for (int i = 0; i < n; i++) pattern_add(p, f[i]);
    return 0;
}
EXPORT int ENsetpatternvalue(int index, int period, float value)
{
    if (!P.open) return 102;
    if (index < 1 || index > P.npats) return 205;
    Pattern *p = &P.pats[index - 1];
    if (period < 1 || period > p->len) return 251;
    p->f[period - 1] = value;
    return 0;
}

EXPORT int ENgetcurveindex(const char *id, int *index) { if (!P.open) return 102; *index = curve_index(id); return *index ? 0 : 206; }
EXPORT int ENgetcurveid(int index, char *id) { if (!P.open) return 102; if (index < 1 || index > P.ncurves) return 206; tw_copyid(id, P.curves[index - 1].id, MAXID + 1); return 0; }
EXPORT int ENgetcurvelen(int index, int *len) { if (!P.open) return 102; if (index < 1 || index > P.ncurves) return 206; *len = P.curves[index - 1].len; return 0; }
EXPORT int ENgetcurvetype(int index, int *type) { if (!P.open) return 102; if (index < 1 || index > P.ncurves) return 206; *type = P.curves[index - 1].type; return 0; }
EXPORT int ENgetcurvevalue(int index, int point, float *x, float *y)
{
    if (!P.open) return 102;
    if (index < 1 || index > P.ncurves) return 206;
    Curve *c = &P.curves[index - 1];
    if (point < 1 || point > c->len) return 251;
    *x = (float)c->x[point - 1]; *y = (float)c->y[point - 1];
    return 0;
}

EXPORT int ENgetcontrol(int cindex, int *ctype, int *lindex, float *setting, int *nindex, float *level)
{
    if (!P.open) return 102;
    if (cindex < 1 || cindex > P.ncontrols) return 241;
    Control *c = &P.controls[cindex - 1];
    *ctype = c->type; *lindex = c->link; *setting = (float)c->setting; *nindex = c->node; *level = (float)c->level;
    return 0;
}
EXPORT int ENsetcontrol(int cindex, int ctype, int lindex, float setting, int nindex, float level)
{
    if (!P.open) return 102;
    if (cindex < 1 || cindex > P.ncontrols) return 241;
    if (lindex < 1 || lindex > P.nlinks) return 204;
    Control *c = &P.controls[cindex - 1];
    c->type = ctype; c->link = lindex; c->setting = setting; c->node = nindex; c->level = level;
    return 0;
}

/* ---------- demands ---------- */

EXPORT int ENgetnumdemands(int node, int *n) { CHECK_NODE(node); *n = P.nodes[node - 1].ndem; return 0; }
#define CHECK_DEMAND(node, d) CHECK_NODE(node); if ((d) < 1 || (d) > P.nodes[(node) - 1].ndem) return 253
EXPORT int ENgetbasedemand(int node, int d, float *base) { CHECK_DEMAND(node, d); *base = (float)P.nodes[node - 1].dem[d - 1].base; return 0; }
EXPORT int ENsetbasedemand(int node, int d, float base)
{
    CHECK_DEMAND(node, d);
    P.nodes[node - 1].dem[d - 1].base = base;
    if (d == 1) P.nodes[node - 1].v[1] = base;
    return 0;
}
EXPORT int ENgetdemandpattern(int node, int d, int *pat) { CHECK_DEMAND(node, d); *pat = P.nodes[node - 1].dem[d - 1].pat; return 0; }
EXPORT int ENsetdemandpattern(int node, int d, int pat)
{
    CHECK_DEMAND(node, d);
    if (pat < 0 || pat > P.npats) return 205;
    P.nodes[node - 1].dem[d - 1].pat = pat;
    if (d == 1) P.nodes[node - 1].v[2] = pat;
    return 0;
}
EXPORT int ENgetdemandname(int node, int d, char *name) { CHECK_DEMAND(node, d); tw_copyid(name, P.nodes[node - 1].dem[d - 1].name, MAXID + 1); return 0; }
EXPORT int ENsetdemandname(int node, int d, const char *name) { CHECK_DEMAND(node, d); tw_copyid(P.nodes[node - 1].dem[d - 1].name, name, 32); return 0; }
EXPORT int ENgetdemandindex(int node, const char *name, int *index)
{
    CHECK_NODE(node);
    *index = 0;
    for (int k = 0; k < P.nodes[node - 1].ndem; k++) if (strcmp(P.nodes[node - 1].dem[k].name, name) == 0) { *index = k + 1; return 0; }
    return 253;
}
EXPORT int ENgetdemandmodel(int *model, float *pmin, float *preq, float *pexp)
{ *model = P.demandmodel; *pmin = (float)P.pmin; *preq = (float)P.preq; *pexp = (float)P.pexp; return P.open ? 0 : 102; }
EXPORT int ENsetdemandmodel(int model, float pmin, float preq, float pexp)
{ if (!P.open) return 102; P.demandmodel = model; P.pmin = pmin; P.preq = preq; P.pexp = pexp; return 0; }

/* ---------- options, times, quality, title, comments ---------- */

EXPORT int ENgetoption(int code, float *value) { if (!P.open) return 102; if (code < 0 || code >= 40) return 251; *value = (float)(code == 7 ? P.headloss : P.opt[code]); return 0; }
EXPORT int ENsetoption(int code, float v) { if (!P.open) return 102; if (code < 0 || code >= 40) return 251; if (code == 7) P.headloss = (int)v; P.opt[code] = v; return 0; }
EXPORT int ENgettimeparam(int code, int *value)
{
    if (!P.open) return 102;
    if (code < 0 || code >= 16) return 251;
    *value = code == 9 ? period_count() : code == 11 ? (int)P.htime : code == 12 ? (int)P.qtime : (int)P.t[code];
    return 0;
}
EXPORT int ENsettimeparam(int code, int value) { if (!P.open) return 102; if (code < 0 || code >= 16) return 251; P.t[code] = value; return 0; }
EXPORT int ENgetflowunits(int *code) { *code = P.flowunits; return P.open ? 0 : 102; }
EXPORT int ENsetflowunits(int units) { if (!P.open) return 102; P.flowunits = units; return 0; }
EXPORT int ENgetqualtype(int *qualcode, int *tracenode) { *qualcode = P.qualtype; *tracenode = P.tracenode; return P.open ? 0 : 102; }
EXPORT int ENgetqualinfo(int *qualcode, char *chemname, char *chemunits, int *tracenode)
{
    *qualcode = P.qualtype; *tracenode = P.tracenode;
    tw_copyid(chemname, P.qualtype == 2 ? "Age" : P.qualtype == 3 ? "Trace" : P.chemname, MAXID + 1);
    tw_copyid(chemunits, P.qualtype == 2 ? "hrs" : P.qualtype == 3 ? "%" : P.chemunits, MAXID + 1);
    return P.open ? 0 : 102;
}
EXPORT int ENsetqualtype(int qualcode, const char *chemname, const char *chemunits, const char *tracenode)
{
    if (!P.open) return 102;
    int trace = 0;
    if (qualcode == 3) { trace = node_index(tracenode); if (!trace) return 212; }
    P.qualtype = qualcode; P.tracenode = trace;
    tw_copyid(P.chemname, chemname, 32); tw_copyid(P.chemunits, chemunits, 32);
    return 0;
}
EXPORT int ENgettitle(char *l1, char *l2, char *l3) { tw_copyid(l1, P.title[0], 80); tw_copyid(l2, P.title[1], 80); tw_copyid(l3, P.title[2], 80); return P.open ? 0 : 102; }
EXPORT int ENsettitle(const char *l1, const char *l2, const char *l3) { tw_copyid(P.title[0], l1, 80); tw_copyid(P.title[1], l2, 80); tw_copyid(P.title[2], l3, 80); return P.open ? 0 : 102; }

static char *comment_of(int type, int index)
{
    if (type == 0 && index >= 1 && index <= P.nnodes) return P.nodes[index - 1].comment;
    if (type == 1 && index >= 1 && index <= P.nlinks) return P.links[index - 1].comment;
    if (type == 2 && index >= 1 && index <= P.npats) return P.pats[index - 1].comment;
    if (type == 3 && index >= 1 && index <= P.ncurves) return P.curves[index - 1].comment;
    return NULL;
}
EXPORT int ENgetcomment(int type, int index, char *line)
{
    if (!P.open) return 102;
    char *c = comment_of(type, index);
    if (!c) return 251;
    tw_copyid(line, c, 80);
    return 0;
}
EXPORT int ENsetcomment(int type, int index, const char *line)
{
    if (!P.open) return 102;
    char *c = comment_of(type, index);
    if (!c) return 251;
    tw_copyid(c, line, 80);
    return 0;
}

/* Group calibration adjustments need the solver; they are accepted and not applied. */
EXPORT int ENsetgrouproughness(const double *v) { (void)v; return P.open ? 0 : 102; }
EXPORT int ENsetgrouppumpspeed(const double *v) { (void)v; return P.open ? 0 : 102; }
EXPORT int ENsetgroupvalveloss(const double *v) { (void)v; return P.open ? 0 : 102; }

/* ---------- connectivity ---------- */

static int disconnected(int *reach)
{
    int *queue = malloc(sizeof(int) * (size_t)(P.nnodes + 1));
    int head = 0, tail = 0;
    for (int i = 0; i < P.nnodes; i++) { reach[i] = P.nodes[i].type != 0; if (reach[i]) queue[tail++] = i; }
    while (head < tail)
    {
        int n = queue[head++] + 1;
        for (int k = 0; k < P.nlinks; k++)
        {
            Link *l = &P.links[k];
            if (l->v[11] == 0) continue;
            int other = l->n1 == n ? l->n2 : l->n2 == n ? l->n1 : 0;
            if (other && !reach[other - 1]) { reach[other - 1] = 1; queue[tail++] = other - 1; }
        }
    }
    free(queue);
    return 0;
}

/* Junctions that no open path joins to a reservoir or tank, and their demands. The resilience
 * index needs heads and flows, which the stand-in does not compute: it is 0. */
EXPORT int EXaw_GetDisconnectionSummary(int *ndemand, int *nnondemand, int *ntotal, double *modeldemand,
    double *servicedemand, double *lostdemand, double *resilience)
{
    *ndemand = *nnondemand = *ntotal = 0;
    *modeldemand = *servicedemand = *lostdemand = *resilience = 0;
    if (!P.open) return 102;
    int *reach = calloc((size_t)P.nnodes + 1, sizeof(int));
    disconnected(reach);
    for (int i = 0; i < P.nnodes; i++)
    {
        if (P.nodes[i].type != 0) continue;
        double d = 0;
        for (int k = 0; k < P.nodes[i].ndem; k++) d += P.nodes[i].dem[k].base;
        *modeldemand += d;
        if (reach[i]) { *servicedemand += d; continue; }
        (*ntotal)++;
        if (d > 0) { (*ndemand)++; *lostdemand += d; } else (*nnondemand)++;
    }
    free(reach);
    return 0;
}
EXPORT int EXaw_CheckDisconnection(void)
{
    if (!P.open) return 102;
    int *reach = calloc((size_t)P.nnodes + 1, sizeof(int));
    disconnected(reach);
    free(reach);
    return 0;
}

/* ---------- input file writing ---------- */

static const char *node_id(int index) { return index >= 1 && index <= P.nnodes ? P.nodes[index - 1].id : ""; }

EXPORT int ENsaveinpfile(const char *filename)
{
    if (!P.open) return 102;
    FILE *f = fopen(filename, "w");
    if (!f) return 308;
    fprintf(f, "[TITLE]\n");
    for (int i = 0; i < 3; i++) if (P.title[i][0]) fprintf(f, "%s\n", P.title[i]);
    fprintf(f, "\n[JUNCTIONS]\n");
    for (int i = 0; i < P.nnodes; i++)
        if (P.nodes[i].type == 0)
            fprintf(f, " %-16s %12.4f %12.4f %-16s ;%s\n", P.nodes[i].id, P.nodes[i].v[0], P.nodes[i].ndem ? P.nodes[i].dem[0].base : 0,
                P.nodes[i].ndem && P.nodes[i].dem[0].pat ? P.pats[P.nodes[i].dem[0].pat - 1].id : "", P.nodes[i].comment);
    fprintf(f, "\n[RESERVOIRS]\n");
    for (int i = 0; i < P.nnodes; i++)
        if (P.nodes[i].type == 1)
            fprintf(f, " %-16s %12.4f %-16s ;%s\n", P.nodes[i].id, P.nodes[i].v[0], P.nodes[i].v[2] > 0 ? P.pats[(int)P.nodes[i].v[2] - 1].id : "", P.nodes[i].comment);
    fprintf(f, "\n[TANKS]\n");
    for (int i = 0; i < P.nnodes; i++)
        if (P.nodes[i].type == 2)
        {
            Node *n = &P.nodes[i];
            fprintf(f, " %-16s %12.4f %12.4f %12.4f %12.4f %12.4f %12.4f %-16s ;%s\n", n->id, n->v[0], n->v[8], n->v[20], n->v[21], n->v[17], n->v[18],
                n->v[19] > 0 ? P.curves[(int)n->v[19] - 1].id : "", n->comment);
        }
    fprintf(f, "\n[PIPES]\n");
    for (int i = 0; i < P.nlinks; i++)
    {
        Link *l = &P.links[i];
        if (l->type > 1) continue;
        fprintf(f, " %-16s %-16s %-16s %12.4f %12.4f %12.4f %12.4f %s ;%s\n", l->id, node_id(l->n1), node_id(l->n2),
            l->v[1], l->v[0], l->v[2], l->v[3], l->type == 0 ? "CV" : l->v[4] == 0 ? "Closed" : "Open", l->comment);
    }
    fprintf(f, "\n[PUMPS]\n");
    for (int i = 0; i < P.nlinks; i++)
    {
        Link *l = &P.links[i];
        if (l->type != 2) continue;
        fprintf(f, " %-16s %-16s %-16s", l->id, node_id(l->n1), node_id(l->n2));
        if (l->hcurve) fprintf(f, " HEAD %s", P.curves[l->hcurve - 1].id);
        else if (l->v[18] > 0) fprintf(f, " POWER %g", l->v[18]);
        if (l->v[5] != 1) fprintf(f, " SPEED %g", l->v[5]);
        fprintf(f, " ;%s\n", l->comment);
    }
    fprintf(f, "\n[VALVES]\n");
    for (int i = 0; i < P.nlinks; i++)
    {
        Link *l = &P.links[i];
        if (l->type < 3) continue;
        char setting[40];
        if (l->type == 8 && l->v[5] > 0) snprintf(setting, sizeof(setting), "%s", P.curves[(int)l->v[5] - 1].id);
        else snprintf(setting, sizeof(setting), "%g", l->v[5]);
        fprintf(f, " %-16s %-16s %-16s %12.4f %-4s %s %g ;%s\n", l->id, node_id(l->n1), node_id(l->n2), l->v[0], VALVES[l->type], setting, l->v[3], l->comment);
    }
    fprintf(f, "\n[DEMANDS]\n");
    for (int i = 0; i < P.nnodes; i++)
        for (int k = 0; k < P.nodes[i].ndem && P.nodes[i].type == 0; k++)
        {
            Demand *d = &P.nodes[i].dem[k];
            fprintf(f, " %-16s %12.4f %-16s %s%s\n", P.nodes[i].id, d->base, d->pat ? P.pats[d->pat - 1].id : "", d->name[0] ? ";" : "", d->name);
        }
    fprintf(f, "\n[PATTERNS]\n");
    for (int i = 0; i < P.npats; i++)
    {
        for (int k = 0; k < P.pats[i].len; k++)
        {
            if (k % 6 == 0) fprintf(f, "%s %-16s", k ? "\n" : "", P.pats[i].id);
            fprintf(f, " %g", P.pats[i].f[k]);
        }
        fprintf(f, "\n");
    }
    fprintf(f, "\n[CURVES]\n");
    for (int i = 0; i < P.ncurves; i++)
        for (int k = 0; k < P.curves[i].len; k++) fprintf(f, " %-16s %12.4f %12.4f\n", P.curves[i].id, P.curves[i].x[k], P.curves[i].y[k]);
    fprintf(f, "\n[CONTROLS]\n");
    for (int i = 0; i < P.ncontrols; i++)
    {
        Control *c = &P.controls[i];
        Link *l = &P.links[c->link - 1];
        char setting[32];
        if (l->type <= 2 && (c->setting == 0 || c->setting == 1)) snprintf(setting, sizeof(setting), "%s", c->setting ? "OPEN" : "CLOSED");
        else snprintf(setting, sizeof(setting), "%g", c->setting);
        if (c->type <= 1) fprintf(f, " LINK %s %s IF NODE %s %s %g\n", l->id, setting, node_id(c->node), c->type ? "ABOVE" : "BELOW", c->level);
        else fprintf(f, " LINK %s %s AT %s %g\n", l->id, setting, c->type == 2 ? "TIME" : "CLOCKTIME", c->level / 3600.0);
    }
    fprintf(f, "\n[TIMES]\n Duration %ld:%02ld\n Hydraulic Timestep %ld:%02ld\n Quality Timestep %ld:%02ld\n Pattern Timestep %ld:%02ld\n"
        " Pattern Start %ld:%02ld\n Report Timestep %ld:%02ld\n Report Start %ld:%02ld\n Start ClockTime %ld:%02ld\n",
        P.t[0] / 3600, P.t[0] % 3600 / 60, P.t[1] / 3600, P.t[1] % 3600 / 60, P.t[2] / 3600, P.t[2] % 3600 / 60, P.t[3] / 3600, P.t[3] % 3600 / 60,
        P.t[4] / 3600, P.t[4] % 3600 / 60, P.t[5] / 3600, P.t[5] % 3600 / 60, P.t[6] / 3600, P.t[6] % 3600 / 60, P.t[10] / 3600, P.t[10] % 3600 / 60);
    fprintf(f, "\n[COORDINATES]\n");
    for (int i = 0; i < P.nnodes; i++) if (P.nodes[i].x != 0 || P.nodes[i].y != 0) fprintf(f, " %-16s %16.4f %16.4f\n", P.nodes[i].id, P.nodes[i].x, P.nodes[i].y);
    fprintf(f, "\n");
    /* Sections the stand-in does not model are written as they were read. */
    for (int i = 0; i < P.nraw; i++) fputs(P.raw[i], f);
    fprintf(f, "\n[END]\n");
    fclose(f);
    return 0;
}

/* ---------- errors ---------- */

EXPORT int ENgeterror(int err, char *msg, int n)
{
    const char *text;
    switch (err)
    {
    case 0: text = "No error."; break;
    case 102: text = "Error 102: no network data available."; break;
    case 103: text = "Error 103: hydraulics not initialized."; break;
    case 105: text = "Error 105: water quality not initialized."; break;
    case 200: text = "Error 200: one or more errors detected in input file."; break;
    case 203: text = "Error 203: undefined node."; break;
    case 204: text = "Error 204: undefined link."; break;
    case 205: text = "Error 205: undefined time pattern."; break;
    case 206: text = "Error 206: undefined curve."; break;
    case 251: text = "Error 251: invalid parameter code."; break;
    case 302: text = "Error 302: cannot open input file."; break;
    case 304: text = "Error 304: cannot open binary output file."; break;
    case 305: text = "Error 305: cannot open hydraulics file."; break;
    default: text = "Error: stand-in engine error."; break;
    }
    if (msg && n > 0) snprintf(msg, (size_t)n + 1, "%s", text);
    return 0;
}
