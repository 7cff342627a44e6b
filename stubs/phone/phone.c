/*
 * Stand-in for phone.dll, the native SIP/RTP/video engine that Phone.Net (Phone.Net/Library*.cs)
 * calls through [DllImport("phone.dll")]. The real engine can't be had here; this plain C file does its
 * part for the callers and tests: handles, stored states, callbacks from its own thread per phone, SIP
 * registration of profiles, an in-process network between the profiles of this process (any other number
 * is answered by a simulated far end), BLF watch, DTMF, media channels with video frames, one microphone,
 * one speaker, one camera and a codec table. Build: gcc -shared -fPIC -pthread -o libphone.so phone.c
 * (Mono maps "phone.dll" to libphone.so beside the calling assembly). Layouts follow Library.Structure.cs.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

/* SP_Result */
enum { R_OK, R_INVARGS, R_INVHANDLE, R_INVMODE, R_NOTFOUND, R_NOTREADY, R_ALREADY,
       R_INVPROFILESTATE = 19, R_INVCALLSTATE = 21, R_NOCODECS = 24, R_NOMEDIADEVICE = 30, R_NOTINITED = 39 };
/* SP_MessageType */
enum { M_PHONE_EVENT = 1, M_PROFILE_STATE, M_BLF_STATE, M_BLF_NOTIFY, M_SESSION_INCOMING, M_SESSION_STATE,
       M_CHANNEL_STATE, M_MEDIA_FRAME, M_LAST };
/* SP_State (the ones the engine acts on) */
enum { S_DIRECTION = 4, S_PICKUPID = 5, S_VIDEOSIZE = 11, S_VIDEOFPS = 13, S_DEFPIXELXFORMAT = 19,
       S_WNDHANDLE = 31, S_VIDEOOUTRECT = 32, S_MAX = 129 };
enum { PS_DISABLED, PS_REGISTERING, PS_REGISTERED, PS_UNREGISTERING, PS_UNREGISTERED };
enum { SS_TERMINATED, SS_REGISTERING, SS_TRYING, SS_RINGING, SS_PROGRESS, SS_ANSWERED, SS_DTMF };
enum { MST_NONE, MST_MICROPHONE, MST_SPEAKERS, MST_CAMERA, MST_SCREEN, MST_FILEREADER, MST_FILEWRITER,
       MST_CALLBACK, MST_RENDERER };
enum { MCT_NONE, MCT_AUDIO, MCT_VIDEO };
enum { MCS_CREATED = 1, MCS_DESTROYED, MCS_STARTED, MCS_STOPED, MCS_SETUP, MCS_READY };
enum { MCD_NONE, MCD_SEND, MCD_RECV };

/* ---- structures of Library.Structure.cs ---- */
typedef struct { int iSize; char DisplayName[64], UserName[64], AuthUserName[64], Password[64], Domain[64],
                 Registrar[64], Proxy[64]; } SP_SipAccount;
typedef struct { int iState, iCode; char szDesc[128]; } SP_ProfileStateArgs;
typedef struct { char szUri[64]; int iState, iCode; char szDesc[128]; } SP_ProfileBlfStateArgs;
typedef struct { char szUri[64], szLocalUri[64], szRemoteUri[64], szState[64], szCallId[64], szDirection[64];
               } SP_ProfileBlfNotifyArgs;
typedef struct { char Uri[64], DisplayName[64]; int WithVideo; } SP_SessionIncomingArgs;
typedef struct { int iState, iCode, SipCode; char Description[128], Dtmf[64]; } SP_SessionStateArgs;
typedef struct { int type, length; char address[16]; uint16_t port; } SP_IpAddress;
typedef struct { int iType, media, iIndex; char name[512]; void *handle; SP_IpAddress address; int iFlags;
               } SP_ChannelDirection;
typedef struct { int iCodec, iType; char ShortName[64], LongName[128]; int iMode, iPriority; char RtpName[64];
                 int RtpPayload, ClockRate, ChannelsCount, AvgBitrate, AvgCpuPerc, Enabled; } SP_Codec;
typedef struct { void *pSession; int iType, iState, iDirection; SP_Codec targetCodec, listenerCodec;
               } SP_MediaChannelStateArgs;
typedef struct { int type, codec, channels, sample_rate, px_fmt, pitch, width, height; } SP_MediaFormat;
typedef struct { void *session, *channel; SP_MediaFormat format; int size; void *data; } SP_MediaFrame;
typedef struct { char name[128]; } SP_MediaDevDesc;
typedef struct { int type; float left, top, right, bottom; } SP_Variant_RECTF;

typedef int (*cb3)(void *, intptr_t, void *);
typedef int (*dev_enum_cb)(SP_ChannelDirection *, SP_MediaDevDesc *, void *);
typedef int (*codec_enum_cb)(void *, SP_Codec *);

/* ---- objects: never freed, only marked dead, so a stale handle is recognised ---- */
enum { K_PHONE = 1, K_PROFILE, K_SESSION, K_CHANNEL, K_WINDOW };
typedef struct obj { int kind, alive; } obj;
typedef struct item item;
typedef struct phone {
    obj h; int inited, running; void *cb[M_LAST]; int st[S_MAX + 1];
    SP_Codec codecs[8]; int ncodecs; item *queue; pthread_t thread; pthread_cond_t cond;
} phone;
typedef struct profile {
    obj h; phone *ph; SP_SipAccount acc; int status; char blf[16][64]; int nblf;
} profile;
typedef struct channel channel;
typedef struct session {
    obj h; phone *ph; profile *pr; struct session *peer; int far, incoming, state, callid, video, hold;
    int st[S_MAX + 1]; char uri[64], display[64]; channel *audio, *vid;
} session;
struct channel {
    obj h; phone *ph; session *se; int type, state, started; int st[S_MAX + 1];
    int capOn, refType, refOn; void *wnd; double nextFrame;
    unsigned frameNo; SP_Codec codec;
};
struct item { double due; long seq; int type; void *target; void (*action)(void *); unsigned char args[640]; item *next; };

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static obj **reg; static int nreg, capreg; static long seqno; static int callids;

static double now_ms(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec * 1e3 + t.tv_nsec / 1e6; }
static void *new_obj(size_t size, int kind) {
    obj *o = calloc(1, size); o->kind = kind; o->alive = 1;
    if (nreg == capreg) { capreg = capreg ? capreg * 2 : 64; reg = realloc(reg, capreg * sizeof *reg); }
    reg[nreg++] = o; return o;
}
static void *valid(void *h, int kind) {
    for (int i = 0; i < nreg; i++) if (reg[i] == h) return (reg[i]->alive && reg[i]->kind == kind) ? h : NULL;
    return NULL;
}
static void copy(char *dst, const char *src, size_t n) { strncpy(dst, src ? src : "", n - 1); dst[n - 1] = 0; }
/* user part of "sip:user@host", "user@host" or "user" */
static void user_of(const char *uri, char *out) {
    if (!strncmp(uri, "sip:", 4)) uri += 4;
    copy(out, uri, 64); char *at = strchr(out, '@'); if (at) *at = 0;
}
static void own_uri(profile *p, char *out) {
    snprintf(out, 64, "sip:%.24s@%.32s", p->acc.UserName, p->acc.Domain[0] ? p->acc.Domain : p->acc.Registrar);
}

/* ---- event queue of a phone, run by its own thread in order of time and posting ---- */
static item *post(phone *ph, double delay, int type, void *target, const void *args, size_t n) {
    item *it = calloc(1, sizeof *it), **p = &ph->queue;
    it->due = now_ms() + delay; it->seq = ++seqno; it->type = type; it->target = target;
    if (args) memcpy(it->args, args, n);
    while (*p && (*p)->due <= it->due) p = &(*p)->next;
    it->next = *p; *p = it; pthread_cond_signal(&ph->cond); return it;
}
static void later(phone *ph, double delay, void (*action)(void *), void *target) {
    post(ph, delay, 0, target, NULL, 0)->action = action;
}
static void send_frames(phone *ph);
static double next_frame_due(phone *ph);
static void *worker(void *arg) {
    phone *ph = arg;
    pthread_mutex_lock(&mu);
    while (ph->running) {
        double t = now_ms(), due = next_frame_due(ph);
        if (ph->queue && ph->queue->due < due) due = ph->queue->due;
        if (due > t) {
            double w = due - t; if (w > 100) w = 100;
            struct timespec ts; clock_gettime(CLOCK_REALTIME, &ts);
            long ns = ts.tv_nsec + (long)(w * 1e6); ts.tv_sec += ns / 1000000000; ts.tv_nsec = ns % 1000000000;
            pthread_cond_timedwait(&ph->cond, &mu, &ts); continue;
        }
        if (ph->queue && ph->queue->due <= t) {
            item *it = ph->queue; ph->queue = it->next;
            if (it->action) it->action(it->target);
            else if (ph->cb[it->type]) {
                void *f = ph->cb[it->type];
                pthread_mutex_unlock(&mu);
                ((cb3)f)(it->target, 0, it->args);
                pthread_mutex_lock(&mu);
            }
            free(it);
        } else send_frames(ph);
    }
    pthread_mutex_unlock(&mu);
    return NULL;
}

/* ---- phone ---- */
static const SP_Codec default_codecs[] = {
    { 3, MCT_AUDIO, "PCMU", "G.711 u-law", 0, 0, "PCMU", 0, 8000, 1, 64000, 1, 1 },
    { 2, MCT_AUDIO, "PCMA", "G.711 A-law", 0, 1, "PCMA", 8, 8000, 1, 64000, 1, 1 },
    { 4, MCT_AUDIO, "GSM", "GSM 06.10", 0, 2, "GSM", 3, 8000, 1, 13200, 3, 1 },
    { 8, MCT_AUDIO, "SPEEX", "Speex", 0, 3, "speex", 97, 16000, 1, 24600, 8, 1 },
    { 66, MCT_VIDEO, "H264", "H.264 AVC", 0, 0, "H264", 99, 90000, 1, 512000, 30, 1 },
    { 65, MCT_VIDEO, "H263P", "H.263+", 0, 1, "H263-1998", 98, 90000, 1, 384000, 15, 1 },
    { 64, MCT_VIDEO, "H263", "H.263", 0, 2, "H263", 34, 90000, 1, 256000, 10, 1 },
};

EXPORT int SP_PhoneAllocate(phone **pp, int debug) {
    if (!pp) return R_INVARGS;
    pthread_mutex_lock(&mu);
    phone *ph = new_obj(sizeof *ph, K_PHONE);
    pthread_cond_init(&ph->cond, NULL);
    ph->ncodecs = sizeof default_codecs / sizeof *default_codecs;
    memcpy(ph->codecs, default_codecs, sizeof default_codecs);
    *pp = ph;
    pthread_mutex_unlock(&mu);
    return R_OK;
}
EXPORT int SP_PhoneInitialize(phone *ph, int flags) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(ph, K_PHONE)) r = R_INVHANDLE;
    else if (ph->inited) r = R_ALREADY;
    else { ph->inited = ph->running = 1; pthread_create(&ph->thread, NULL, worker, ph); }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_PhoneSetCallback(phone *ph, int type, void *f) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(ph, K_PHONE)) r = R_INVHANDLE;
    else if (type <= 0 || type >= M_LAST) r = R_INVARGS;
    else ph->cb[type] = f;
    pthread_mutex_unlock(&mu);
    return r;
}
static int set_int(void *h, int kind, int *st, int state, int value) {
    if (!valid(h, kind)) return R_INVHANDLE;
    if (state <= 0 || state > S_MAX) return R_INVARGS;
    st[state] = value; return R_OK;
}
static int get_int(void *h, int kind, int *st, int state, int *value) {
    if (!valid(h, kind)) return R_INVHANDLE;
    if (state <= 0 || state > S_MAX || !value) return R_INVARGS;
    *value = st[state]; return R_OK;
}
EXPORT int SP_PhoneSetStateInt(phone *ph, int state, int value) {
    pthread_mutex_lock(&mu); int r = set_int(ph, K_PHONE, ph ? ph->st : NULL, state, value); pthread_mutex_unlock(&mu); return r;
}
EXPORT int SP_PhoneSetStateStr(phone *ph, int state, const char *value) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(ph, K_PHONE)) r = R_INVHANDLE;
    pthread_mutex_unlock(&mu);
    return r;
}

/* ---- profiles and registration ---- */
static void profile_state(profile *p, int status, int code, const char *desc) {
    SP_ProfileStateArgs a = { status, code, "" }; copy(a.szDesc, desc, sizeof a.szDesc);
    p->status = status; post(p->ph, 0, M_PROFILE_STATE, p, &a, sizeof a);
}
static void registered(void *t) {
    profile *p = t;
    if (p->h.alive && p->status == PS_REGISTERING) profile_state(p, PS_REGISTERED, 200, "OK");
}
static void unregistered(void *t) {
    profile *p = t;
    if (p->status == PS_UNREGISTERING) profile_state(p, PS_UNREGISTERED, 200, "OK");
}
EXPORT int SP_PhoneCreateProfile(phone *ph, SP_SipAccount *acc, profile **pp) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(ph, K_PHONE)) r = R_INVHANDLE;
    else if (!acc || !pp) r = R_INVARGS;
    else { profile *p = new_obj(sizeof *p, K_PROFILE); p->ph = ph; p->acc = *acc; *pp = p; }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_ProfileActivate(profile *p, int on) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(p, K_PROFILE)) r = R_INVHANDLE;
    else if (!p->ph->running) r = R_NOTINITED;
    else if (on) {
        profile_state(p, PS_REGISTERING, 0, "Registering");
        if (!p->acc.UserName[0]) profile_state(p, PS_UNREGISTERED, 404, "Not Found: no user name");
        else if (!p->acc.Registrar[0]) profile_state(p, PS_UNREGISTERED, 400, "Bad Request: no registrar");
        else later(p->ph, 30, registered, p);
    } else if (p->status == PS_REGISTERED || p->status == PS_REGISTERING) {
        profile_state(p, PS_UNREGISTERING, 0, "Unregistering");
        later(p->ph, 30, unregistered, p);
    }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_ProfileDestroy(profile *p) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(p, K_PROFILE)) r = R_INVHANDLE; else { p->status = PS_DISABLED; p->h.alive = 0; }
    pthread_mutex_unlock(&mu);
    return r;
}
/* ---- BLF: contacts of registered profiles hear of every state of a call of that user ---- */
static void blf_uri(profile *watcher, const char *contact, char *out) {
    if (strchr(contact, '@')) copy(out, contact, 64);
    else snprintf(out, 64, "sip:%.24s@%.32s", contact, watcher->acc.Domain[0] ? watcher->acc.Domain : watcher->acc.Registrar);
}
static void blf_notify(session *s, const char *state) {
    char user[64], c[64];
    user_of(s->pr->acc.UserName, user);
    for (int i = 0; i < nreg; i++) {
        profile *w = (profile *)reg[i];
        if (w->h.kind != K_PROFILE || !w->h.alive || w->status != PS_REGISTERED || !w->ph->running) continue;
        for (int k = 0; k < w->nblf; k++) {
            user_of(w->blf[k], c);
            if (strcmp(c, user)) continue;
            SP_ProfileBlfNotifyArgs a; memset(&a, 0, sizeof a);
            blf_uri(w, w->blf[k], a.szUri); own_uri(s->pr, a.szLocalUri); copy(a.szRemoteUri, s->uri, 64);
            copy(a.szState, state, 64); snprintf(a.szCallId, 64, "%d", s->callid);
            copy(a.szDirection, s->incoming ? "recipient" : "initiator", 64);
            post(w->ph, 0, M_BLF_NOTIFY, w, &a, sizeof a);
        }
    }
}
static int blf_change(profile *p, const char *uri, int add) {
    if (!valid(p, K_PROFILE)) return R_INVHANDLE;
    if (!uri || !uri[0]) return R_INVARGS;
    int k = 0;
    while (k < p->nblf && strcmp(p->blf[k], uri)) k++;
    SP_ProfileBlfStateArgs a; memset(&a, 0, sizeof a); blf_uri(p, uri, a.szUri);
    if (add) {
        if (p->status != PS_REGISTERED) return R_INVPROFILESTATE;
        if (k < p->nblf) return R_ALREADY;
        if (p->nblf == 16) return R_INVARGS;
        copy(p->blf[p->nblf++], uri, 64);
        a.iState = 1; a.iCode = 200; copy(a.szDesc, "OK", sizeof a.szDesc);
    } else {
        if (k == p->nblf) return R_NOTFOUND;
        memmove(p->blf[k], p->blf[k + 1], (size_t)(--p->nblf - k) * 64);
        a.iState = 2; a.iCode = 200; copy(a.szDesc, "Unsubscribed", sizeof a.szDesc);
    }
    post(p->ph, 0, M_BLF_STATE, p, &a, sizeof a);
    return R_OK;
}
EXPORT int SP_ProfileAddBlfContact(profile *p, const char *uri) {
    pthread_mutex_lock(&mu); int r = blf_change(p, uri, 1); pthread_mutex_unlock(&mu); return r;
}
EXPORT int SP_ProfileRemoveBlfContact(profile *p, const char *uri) {
    pthread_mutex_lock(&mu); int r = blf_change(p, uri, 0); pthread_mutex_unlock(&mu); return r;
}

/* ---- channels ---- */
static const int sizes[][2] = { {0, 0}, {128, 96}, {176, 144}, {352, 288}, {704, 576}, {1408, 1152}, {320, 200},
    {320, 240}, {640, 480}, {800, 480}, {800, 480}, {800, 600}, {1024, 768}, {1280, 720}, {1280, 800},
    {1280, 960}, {1280, 1024} };
static void channel_state(channel *c, int state) {
    SP_MediaChannelStateArgs a; memset(&a, 0, sizeof a);
    c->state = state; a.pSession = c->se; a.iType = c->type; a.iState = state; a.iDirection = MCD_NONE;
    a.targetCodec = a.listenerCodec = c->codec;
    post(c->ph, 0, M_CHANNEL_STATE, c, &a, sizeof a);
}
static channel *new_channel(phone *ph, session *s, int type) {
    channel *c = new_obj(sizeof *c, K_CHANNEL);
    c->ph = ph; c->se = s; c->type = type; c->st[S_VIDEOFPS] = 15;
    c->st[S_VIDEOSIZE] = s && s->st[S_VIDEOSIZE] ? s->st[S_VIDEOSIZE] : 7;
    return c;
}
/* the first enabled codec of the type by priority, as both ends offer the same table */
static int pick_codec(phone *ph, int type, SP_Codec *out) {
    int best = -1;
    for (int i = 0; i < ph->ncodecs; i++)
        if (ph->codecs[i].iType == type && ph->codecs[i].Enabled && (best < 0 || ph->codecs[i].iPriority < ph->codecs[best].iPriority)) best = i;
    if (best >= 0) *out = ph->codecs[best];
    return best >= 0;
}
static void open_media(session *s) {
    SP_Codec c;
    if (pick_codec(s->ph, MCT_AUDIO, &c)) { s->audio = new_channel(s->ph, s, MCT_AUDIO); s->audio->codec = c; }
    if (s->video && pick_codec(s->ph, MCT_VIDEO, &c)) { s->vid = new_channel(s->ph, s, MCT_VIDEO); s->vid->codec = c; }
    for (int i = 0; i < 2; i++) {
        channel *ch = i ? s->vid : s->audio;
        if (ch) { channel_state(ch, MCS_CREATED); channel_state(ch, MCS_READY); }
    }
}
static void close_media(session *s) {
    for (int i = 0; i < 2; i++) {
        channel *ch = i ? s->vid : s->audio;
        if (ch && ch->h.alive && ch->state != MCS_DESTROYED) { ch->started = 0; channel_state(ch, MCS_DESTROYED); }
    }
}
static channel *chan(void *h) { return valid(h, K_CHANNEL); }
static int media_ok(channel *c) { return c->state != MCS_DESTROYED && (!c->se || c->se->state == SS_ANSWERED); }
EXPORT int SP_ChannelCapture(channel *c, SP_ChannelDirection *d, int on) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!chan(c)) r = R_INVHANDLE;
    else if (!d) r = R_INVARGS;
    else if (!media_ok(c)) r = R_NOTREADY;
    else if (d->iIndex != 0 || (c->type == MCT_AUDIO ? d->iType != MST_MICROPHONE
             : d->iType != MST_CAMERA && d->iType != MST_SCREEN && d->iType != MST_FILEREADER)) r = R_NOMEDIADEVICE;
    else c->capOn = on;
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_ChannelRefer(channel *c, SP_ChannelDirection *d, int on) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!chan(c)) r = R_INVHANDLE;
    else if (!d) r = R_INVARGS;
    else if (!media_ok(c)) r = R_NOTREADY;
    else if (c->type == MCT_AUDIO ? d->iType != MST_SPEAKERS || d->iIndex != 0
             : d->iType != MST_RENDERER && d->iType != MST_CALLBACK) r = R_NOMEDIADEVICE;
    else {
        c->refType = d->iType; c->refOn = on;
        if (d->iType == MST_RENDERER) c->wnd = d->handle ? d->handle : (c->wnd ? c->wnd : new_obj(sizeof(obj), K_WINDOW)); /* the engine's own window */
    }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_ChannelStart(channel *c, int dir) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!chan(c)) r = R_INVHANDLE;
    else if (!media_ok(c)) r = R_NOTREADY;
    else { c->started = 1; c->nextFrame = 0; channel_state(c, MCS_STARTED); }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_ChannelStop(channel *c, int dir) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!chan(c)) r = R_INVHANDLE;
    else { c->started = 0; if (c->state != MCS_DESTROYED) channel_state(c, MCS_STOPED); }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_ChannelDestroy(channel *c) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!chan(c)) r = R_INVHANDLE; else { c->started = 0; c->h.alive = 0; }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_ChannelSetStateInt(channel *c, int state, int value) {
    pthread_mutex_lock(&mu); int r = set_int(c, K_CHANNEL, c ? c->st : NULL, state, value); pthread_mutex_unlock(&mu); return r;
}
EXPORT int SP_ChannelGetStateInt(channel *c, int state, int *value) {
    pthread_mutex_lock(&mu); int r = get_int(c, K_CHANNEL, c ? c->st : NULL, state, value); pthread_mutex_unlock(&mu); return r;
}
EXPORT int SP_ChannelGetStatePtr(channel *c, int state, void **value) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!chan(c)) r = R_INVHANDLE; else if (state != S_WNDHANDLE || !value) r = R_INVARGS; else *value = c->wnd;
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_ChannelSetState(channel *c, int state, SP_Variant_RECTF *v) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!chan(c)) r = R_INVHANDLE; else if (state != S_VIDEOOUTRECT || !v || v->type != 6) r = R_INVARGS;
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_PhoneCaptureDevice(phone *ph, SP_ChannelDirection *d, channel **pc) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(ph, K_PHONE)) r = R_INVHANDLE;
    else if (!d || !pc) r = R_INVARGS;
    else if (d->iIndex != 0 || (d->iType != MST_CAMERA && d->iType != MST_MICROPHONE)) r = R_NOMEDIADEVICE;
    else {
        channel *c = new_channel(ph, NULL, d->iType == MST_CAMERA ? MCT_VIDEO : MCT_AUDIO);
        c->capOn = 1; c->state = MCS_READY; *pc = c;
    }
    pthread_mutex_unlock(&mu);
    return r;
}

/* video frames: a started video channel that refers to the callback gets frames of its set size in the phone's
   pixel format (SP_S_DEFPIXELXFORMAT: BGR24, ARGB, ABGR, else RGB24) while a camera is captured for it: by the
   preview channel itself, or in a call by the peer's started video channel (a simulated far end always sends) */
static int camera_on(channel *c) {
    channel *src = c->se ? (c->se->peer ? c->se->peer->vid : NULL) : c;
    return (c->se && c->se->far) || (src && src->h.alive && src->started && src->capOn);
}
static int frames_to(channel *c, phone *ph) {
    return c->h.kind == K_CHANNEL && c->h.alive && c->ph == ph && c->type == MCT_VIDEO && c->started
        && c->refType == MST_CALLBACK && c->refOn && (!c->se || !c->se->hold) && camera_on(c);
}
static double next_frame_due(phone *ph) {
    double due = 1e300;
    for (int i = 0; i < nreg; i++) {
        channel *c = (channel *)reg[i];
        if (frames_to(c, ph) && c->nextFrame < due) due = c->nextFrame;
    }
    return due;
}
static void send_frames(phone *ph) {
    double t = now_ms();
    for (int i = 0; i < nreg; i++) {
        channel *c = (channel *)reg[i];
        if (!frames_to(c, ph) || c->nextFrame > t) continue;
        int fps = c->st[S_VIDEOFPS] > 0 ? c->st[S_VIDEOFPS] : 15, vs = c->st[S_VIDEOSIZE];
        c->nextFrame = t + 1000.0 / fps;
        if (vs <= 0 || vs > 16 || !ph->cb[M_MEDIA_FRAME]) continue;
        int px = ph->st[S_DEFPIXELXFORMAT], bpp = px == 6 || px == 7 ? 4 : 3;
        SP_MediaFrame f; memset(&f, 0, sizeof f);
        f.session = c->se; f.channel = c; f.format.type = MCT_VIDEO; f.format.codec = c->codec.iCodec;
        f.format.px_fmt = px == 2 || bpp == 4 ? px : 1; f.format.width = sizes[vs][0]; f.format.height = sizes[vs][1];
        f.format.pitch = f.format.width * bpp; f.size = f.format.pitch * f.format.height;
        unsigned char *data = malloc((size_t)f.size), shade = (unsigned char)(c->frameNo++ * 8);
        for (int k = 0; k < f.size; k++) data[k] = (unsigned char)(shade + k / f.format.pitch);
        f.data = data;
        void *cb = ph->cb[M_MEDIA_FRAME];
        pthread_mutex_unlock(&mu);
        ((cb3)cb)(c, 0, &f);
        pthread_mutex_lock(&mu);
        free(data);
        return;
    }
}

/* ---- sessions and the in-process network ---- */
static void session_state(session *s, int state, int code, int sip, const char *desc, const char *dtmf) {
    SP_SessionStateArgs a; memset(&a, 0, sizeof a);
    if (state != SS_DTMF) s->state = state;
    a.iState = state; a.iCode = code; a.SipCode = sip; copy(a.Description, desc, 128); copy(a.Dtmf, dtmf, 64);
    if (s->ph->running) post(s->ph, 0, M_SESSION_STATE, s, &a, sizeof a);
    if (state == SS_RINGING) blf_notify(s, "early");
    if (state == SS_ANSWERED) blf_notify(s, "confirmed");
    if (state == SS_TERMINATED) { blf_notify(s, "terminated"); close_media(s); }
}
static void answered(session *s) {
    session_state(s, SS_ANSWERED, 0, 200, "OK", ""); open_media(s);
}
static void far_end_answers(void *t) {
    session *s = t;
    if (s->h.alive && s->state == SS_RINGING) answered(s);
}
static void end_leg(session *s, int code, int sip, const char *desc) {
    if (s && s->state != SS_TERMINATED) session_state(s, SS_TERMINATED, code, sip, desc, "");
}
static session *find_call(int callid) {
    for (int i = 0; i < nreg; i++) {
        session *s = (session *)reg[i];
        if (s->h.kind == K_SESSION && s->h.alive && s->incoming && s->callid == callid && s->state == SS_RINGING) return s;
    }
    return NULL;
}
static profile *find_user(const char *uri) {
    char want[64], have[64];
    user_of(uri, want);
    for (int i = 0; i < nreg; i++) {
        profile *p = (profile *)reg[i];
        if (p->h.kind != K_PROFILE || !p->h.alive || p->status != PS_REGISTERED || !p->ph->running) continue;
        user_of(p->acc.UserName, have);
        if (!strcmp(want, have)) return p;
    }
    return NULL;
}
EXPORT int SP_PhoneCreateSession(phone *ph, profile *pr, session **ps) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(ph, K_PHONE) || !valid(pr, K_PROFILE) || pr->ph != ph) r = R_INVHANDLE;
    else if (!ps) r = R_INVARGS;
    else { session *s = new_obj(sizeof *s, K_SESSION); s->ph = ph; s->pr = pr; *ps = s; }
    pthread_mutex_unlock(&mu);
    return r;
}
/* places the call: to the ringing call picked up, to a profile of this process, or to a simulated far end */
EXPORT int SP_SessionRegister(session *s, const char *uri, const char *display) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(s, K_SESSION)) r = R_INVHANDLE;
    else if (!uri || !uri[0]) r = R_INVARGS;
    else if (s->pr->status != PS_REGISTERED) r = R_INVPROFILESTATE;
    else if (s->state != SS_TERMINATED || s->callid) r = R_INVCALLSTATE;
    else {
        copy(s->uri, uri, 64); copy(s->display, display, 64);
        s->video = s->st[S_VIDEOSIZE] != 0;
        session_state(s, SS_TRYING, 0, 100, "Trying", "");
        session *rung = s->st[S_PICKUPID] ? find_call(s->st[S_PICKUPID]) : NULL;
        profile *callee = rung ? NULL : find_user(uri);
        if (rung) {                     /* pickup: the caller's leg moves to this session */
            session *caller = rung->peer;
            s->callid = rung->callid; s->incoming = 1; rung->peer = NULL;
            end_leg(rung, 0, 487, "Call picked up");
            s->peer = caller; caller->peer = s; s->video = s->video && caller->video;
            answered(s); answered(caller);
        } else if (callee) {
            session *in = new_obj(sizeof *in, K_SESSION);
            in->ph = callee->ph; in->pr = callee; in->incoming = 1; in->peer = s; s->peer = in;
            s->callid = in->callid = ++callids;
            own_uri(s->pr, in->uri); copy(in->display, s->pr->acc.DisplayName, 64); in->video = s->video;
            in->state = SS_RINGING;
            SP_SessionIncomingArgs a; memset(&a, 0, sizeof a);
            copy(a.Uri, in->uri, 64); copy(a.DisplayName, in->display, 64); a.WithVideo = in->video;
            post(in->ph, 0, M_SESSION_INCOMING, in, &a, sizeof a);
            blf_notify(in, "early");
            session_state(s, SS_RINGING, 0, 180, "Ringing", "");
        } else {
            s->far = 1; s->callid = ++callids;
            session_state(s, SS_RINGING, 0, 180, "Ringing", "");
            later(s->ph, 200, far_end_answers, s);
        }
    }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_SessionAnswer(session *s) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(s, K_SESSION)) r = R_INVHANDLE;
    else if (!s->incoming || s->state != SS_RINGING || !s->peer) r = R_INVCALLSTATE;
    else {
        s->video = s->video && s->st[S_VIDEOSIZE] != 0; s->peer->video = s->video;
        answered(s); answered(s->peer);
    }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_SessionTerminate(session *s, int code) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(s, K_SESSION)) r = R_INVHANDLE;
    else if (s->state == SS_TERMINATED) r = R_INVCALLSTATE;
    else {
        session *peer = s->peer; int ringing = s->state == SS_RINGING;
        end_leg(s, code, 200, "OK");
        if (peer && ringing && s->incoming && code == 1) end_leg(peer, 1, 486, "Busy Here");
        else if (peer && ringing && s->incoming) end_leg(peer, 0, 603, "Decline");
        else if (peer && ringing) end_leg(peer, 0, 487, "Request Terminated");
        else end_leg(peer, 0, 200, "BYE");
    }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_SessionDestroy(session *s) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(s, K_SESSION)) r = R_INVHANDLE;
    else {
        if (s->state != SS_TERMINATED) { end_leg(s->peer, 0, 200, "BYE"); s->state = SS_TERMINATED; close_media(s); }
        if (s->peer && s->peer->peer == s) s->peer->peer = NULL;
        s->h.alive = 0;
    }
    pthread_mutex_unlock(&mu);
    return r;
}
EXPORT int SP_SessionDtmf(session *s, int type, const char *signal, int duration) {
    int r = R_OK;
    pthread_mutex_lock(&mu);
    if (!valid(s, K_SESSION)) r = R_INVHANDLE;
    else if (!signal || !signal[0]) r = R_INVARGS;
    else if (s->state != SS_ANSWERED) r = R_INVCALLSTATE;
    else if (s->peer) session_state(s->peer, SS_DTMF, 0, 0, "INFO", signal);
    pthread_mutex_unlock(&mu);
    return r;
}
/* SP_S_DIRECTION on a connected call: SP_MCD_NONE holds it (media of both legs stop), send|recv resumes */
EXPORT int SP_SessionSetStateInt(session *s, int state, int value) {
    pthread_mutex_lock(&mu);
    int r = set_int(s, K_SESSION, s ? s->st : NULL, state, value);
    if (r == R_OK && state == S_DIRECTION && s->state == SS_ANSWERED && s->hold != (value == MCD_NONE)) {
        for (int i = 0; i < 2; i++) {
            session *leg = i ? s->peer : s;
            if (!leg) continue;
            leg->hold = value == MCD_NONE;
            for (int k = 0; k < 2; k++) {
                channel *c = k ? leg->vid : leg->audio;
                if (c && c->h.alive && c->started) channel_state(c, leg->hold ? MCS_STOPED : MCS_STARTED);
            }
        }
    }
    pthread_mutex_unlock(&mu);
    return r;
}

/* ---- devices and codecs ---- */
EXPORT int SP_PhoneEnumDevice(phone *ph, int type, void **ctx, dev_enum_cb cb) {
    static const char *names[] = { "", "Microphone (phone stand-in)", "Speakers (phone stand-in)", "Camera (phone stand-in)" };
    pthread_mutex_lock(&mu);
    int ok = valid(ph, K_PHONE) != NULL;
    pthread_mutex_unlock(&mu);
    if (!ok) return R_INVHANDLE;
    if (!cb) return R_INVARGS;
    if (type < MST_MICROPHONE || type > MST_CAMERA) return R_NOMEDIADEVICE;
    SP_ChannelDirection d; memset(&d, 0, sizeof d); SP_MediaDevDesc desc;
    d.iType = type; d.media = type == MST_CAMERA ? MCT_VIDEO : MCT_AUDIO; copy(desc.name, names[type], 128);
    cb(&d, &desc, ctx ? *ctx : NULL);
    return R_OK;
}
EXPORT int SP_PhoneEnumCodecs(phone *ph, int flags, void **ctx, codec_enum_cb cb) {
    SP_Codec list[8]; int n = 0;
    pthread_mutex_lock(&mu);
    int ok = valid(ph, K_PHONE) != NULL;
    if (ok) { n = ph->ncodecs; memcpy(list, ph->codecs, sizeof list); }
    pthread_mutex_unlock(&mu);
    if (!ok) return R_INVHANDLE;
    if (!cb) return R_INVARGS;
    for (int i = 0; i < n; i++) cb(ctx ? *ctx : NULL, &list[i]);
    return n ? R_OK : R_NOCODECS;
}
static SP_Codec *codec(phone *ph, int type, int mode) {
    for (int i = 0; i < ph->ncodecs; i++) if (ph->codecs[i].iCodec == type && ph->codecs[i].iMode == mode) return &ph->codecs[i];
    return NULL;
}
EXPORT int SP_PhoneSetCodecStateInt(phone *ph, int type, int mode, int state, int value) {
    int r = R_OK; SP_Codec *c;
    pthread_mutex_lock(&mu);
    if (!valid(ph, K_PHONE)) r = R_INVHANDLE;
    else if (!(c = codec(ph, type, mode))) r = R_NOTFOUND;
    else if (state == 0) c->Enabled = value != 0;
    else if (state == 1) c->iPriority = value;
    else r = R_INVARGS;
    pthread_mutex_unlock(&mu);
    return r;
}

/* ---- shutdown: profiles unregister silently, calls end, the thread stops ---- */
EXPORT int SP_PhoneShutdown(phone *ph, int timeout) {
    pthread_mutex_lock(&mu);
    if (!valid(ph, K_PHONE)) { pthread_mutex_unlock(&mu); return R_INVHANDLE; }
    for (int i = 0; i < nreg; i++) {
        session *s = (session *)reg[i];
        if (s->h.kind == K_SESSION && s->h.alive && s->ph == ph && s->state != SS_TERMINATED) {
            end_leg(s->peer, 0, 200, "BYE"); s->state = SS_TERMINATED;
        }
        profile *p = (profile *)reg[i];
        if (p->h.kind == K_PROFILE && p->ph == ph) p->status = PS_UNREGISTERED;
    }
    int running = ph->running; ph->running = 0;
    pthread_cond_signal(&ph->cond);
    pthread_mutex_unlock(&mu);
    if (running && !pthread_equal(pthread_self(), ph->thread)) pthread_join(ph->thread, NULL);
    return R_OK;
}
EXPORT int SP_PhoneFinalize(phone *ph) {
    if (SP_PhoneShutdown(ph, 0) != R_OK) return R_INVHANDLE;
    pthread_mutex_lock(&mu);
    ph->h.alive = 0;
    while (ph->queue) { item *it = ph->queue; ph->queue = it->next; free(it); }
    pthread_mutex_unlock(&mu);
    return R_OK;
}
