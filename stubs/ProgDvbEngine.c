/* Stand-in for the native ProgDVB engine (ProgDvbEngine.dll) that EngineWrapper.ProgEngine.DirectEngineAPI
   imports. It has no tuner hardware: it offers one tuner, keeps the channel of each graph, and a record
   writes a TS null packet a second to <Folder>/<name>.ts until its duration is over, then reports through
   the record-state callback. Strings are UTF-16 (CharSet.Unicode); returned ones are malloc'ed. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef uint16_t wchar16;
typedef void (*UpdateDynamicUrlCallback)(int graphID, const wchar16 *channel);
typedef void (*UpdateRecordStateCallback)(int graphID, int recordID, int updateType, const wchar16 *fileName, int finishAction);

#define MAX_GRAPHS 16
#define MAX_RECORDS 16

typedef struct
{
    int m_ID;
    char *m_Channel;
} Graph;

typedef struct
{
    int m_ID;
    int m_GraphID;
    int m_Duration;
    int m_FinishAction;
    int m_Finished;
    int m_Stop;
    char *m_Path;
    FILE *m_File;
    pthread_t m_Thread;
} Record;

static pthread_mutex_t g_Lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_Wake = PTHREAD_COND_INITIALIZER;
static UpdateDynamicUrlCallback g_OnUpdateDynamicUrl;
static UpdateRecordStateCallback g_OnUpdateRecordState;
static char *g_Folder;
static int g_Started;
static Graph g_Graphs[MAX_GRAPHS];
static int g_CurrentGraph;
static int g_NextGraphID = 1;
static Record *g_Records[MAX_RECORDS];
static int g_NextRecordID = 1;

static char *ToUtf8(const wchar16 *s)
{
    size_t n = 0, i, o = 0;
    char *r;
    while (s && s[n])
        n++;
    r = malloc(n * 3 + 1);
    for (i = 0; i < n; i++)
    {
        unsigned int c = s[i];
        if (c < 0x80)
            r[o++] = (char)c;
        else if (c < 0x800)
        {
            r[o++] = (char)(0xC0 | (c >> 6));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            r[o++] = (char)(0xE0 | (c >> 12));
            r[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    r[o] = 0;
    return r;
}

static wchar16 *ToUtf16(const char *s)
{
    size_t n = strlen(s), i = 0, o = 0;
    wchar16 *r = malloc((n + 1) * sizeof(wchar16));
    while (i < n)
    {
        unsigned char c = (unsigned char)s[i];
        if (c < 0x80)
            r[o++] = c, i += 1;
        else if (c < 0xE0)
            r[o++] = (wchar16)(((c & 0x1F) << 6) | (s[i + 1] & 0x3F)), i += 2;
        else
            r[o++] = (wchar16)(((c & 0x0F) << 12) | ((s[i + 1] & 0x3F) << 6) | (s[i + 2] & 0x3F)), i += 3;
    }
    r[o] = 0;
    return r;
}

static Graph *FindGraph(int id)
{
    int i;
    for (i = 0; i < MAX_GRAPHS; i++)
        if (g_Graphs[i].m_ID == id && id != 0)
            return &g_Graphs[i];
    return NULL;
}

static Record *FindRecord(int graphID, int recordID)
{
    int i;
    for (i = 0; i < MAX_RECORDS; i++)
        if (g_Records[i] && g_Records[i]->m_GraphID == graphID && g_Records[i]->m_ID == recordID)
            return g_Records[i];
    return NULL;
}

void CPAPI_FreeString(void *str)
{
    free(str);
}

void CPAPI_EnableLog(const wchar16 *logPath, int loglevel)
{
}

void CPAPI_SetBackApi(void *addepg, void *afterinit, void *scantransponder, void *tunerstate, void *mediaprop,
    void *notsupport, void *txtsubs, void *bmp, UpdateDynamicUrlCallback dynurl, UpdateRecordStateCallback recordstate,
    void *videosize, void *uicall, void *openUrl, void *playmode, void *channelTextInfo, void *playbackFinished,
    void *uicommand, void *uirckey, void *mosaicImage, void *recreateOfSurface, void *spdifOverPcmMode,
    void *recordStartStop, void *recordTraffic)
{
    pthread_mutex_lock(&g_Lock);
    g_OnUpdateDynamicUrl = dynurl;
    g_OnUpdateRecordState = recordstate;
    pthread_mutex_unlock(&g_Lock);
}

int CPAPI_Preinit(int bNoGraphMode, const wchar16 *configPath, int bRestartApplication, int bEnableCrashReport,
    int customMode, const wchar16 *customParams, int androidSdkAPI, int asyncThreadMode)
{
    return 1;
}

wchar16 *CPAPI_AboutEngine(void)
{
    return ToUtf16("ProgDvbEngine stand-in");
}

int CPAPI_Start(void *win32WndOrNull, int notBeforeSetChannel)
{
    pthread_mutex_lock(&g_Lock);
    g_Started = 1;
    pthread_mutex_unlock(&g_Lock);
    return 1;
}

void CPAPI_Stop(void)
{
    int i;
    pthread_mutex_lock(&g_Lock);
    for (i = 0; i < MAX_RECORDS; i++)
        if (g_Records[i])
            g_Records[i]->m_Stop = 1;
    pthread_cond_broadcast(&g_Wake);
    pthread_mutex_unlock(&g_Lock);
    for (i = 0; i < MAX_RECORDS; i++)
    {
        if (g_Records[i])
        {
            pthread_join(g_Records[i]->m_Thread, NULL);
            free(g_Records[i]->m_Path);
            free(g_Records[i]);
            g_Records[i] = NULL;
        }
    }
    pthread_mutex_lock(&g_Lock);
    for (i = 0; i < MAX_GRAPHS; i++)
    {
        free(g_Graphs[i].m_Channel);
        g_Graphs[i].m_Channel = NULL;
        g_Graphs[i].m_ID = 0;
    }
    g_CurrentGraph = 0;
    g_Started = 0;
    pthread_mutex_unlock(&g_Lock);
}

wchar16 *CPAPI_GetModulesList(int listType)
{
    return listType == 1 ? ToUtf16("1;DVB_S;ProgDvbEngine stand-in tuner") : NULL;
}

int CPAPI_EnableModules(int listType, const wchar16 *devices)
{
    return 1;
}

int CPAPI_SetSettings(const wchar16 *rec, const wchar16 *av, const wchar16 *dvb, const wchar16 *ts,
    const wchar16 *other, const wchar16 *lng)
{
    char *text = ToUtf8(rec);
    char *value = strstr(text, "Folder=");
    pthread_mutex_lock(&g_Lock);
    if (value)
    {
        free(g_Folder);
        g_Folder = strdup(value + strlen("Folder="));
    }
    pthread_mutex_unlock(&g_Lock);
    free(text);
    return 1;
}

void CPAPI_SetCodecs(int posibility, const wchar16 *codecs, int bRemuxForOpenMAX, int bSavePictureFromPreviousChannel)
{
}

int CPAPI_SetChannel(int graphID, const wchar16 *chParams, const wchar16 *provParams, const wchar16 *extFields,
    int64_t utcStartTime, int setmode, int forcePlaybackMode, int IDOfSetChannelOperation)
{
    int i, id;
    Graph *graph;
    pthread_mutex_lock(&g_Lock);
    graph = FindGraph(graphID == 0 ? g_CurrentGraph : graphID);
    for (i = 0; graph == NULL && i < MAX_GRAPHS; i++)
    {
        if (g_Graphs[i].m_ID == 0)
        {
            graph = &g_Graphs[i];
            graph->m_ID = g_NextGraphID++;
        }
    }
    if (graph == NULL)
    {
        pthread_mutex_unlock(&g_Lock);
        return -1;
    }
    free(graph->m_Channel);
    graph->m_Channel = ToUtf8(chParams);
    if (graphID == 0)
        g_CurrentGraph = graph->m_ID;
    id = graph->m_ID;
    pthread_mutex_unlock(&g_Lock);
    return id + 65536;
}

wchar16 *CPAPI_Graph_GetChannel(int graphID)
{
    wchar16 *result = NULL;
    Graph *graph;
    pthread_mutex_lock(&g_Lock);
    graph = FindGraph(graphID == 0 ? g_CurrentGraph : graphID);
    if (graph && graph->m_Channel)
        result = ToUtf16(graph->m_Channel);
    pthread_mutex_unlock(&g_Lock);
    return result;
}

int CPAPI_Graph_Close(int graphID)
{
    Graph *graph;
    pthread_mutex_lock(&g_Lock);
    graph = FindGraph(graphID);
    if (graph)
    {
        free(graph->m_Channel);
        graph->m_Channel = NULL;
        graph->m_ID = 0;
        if (g_CurrentGraph == graphID)
            g_CurrentGraph = 0;
    }
    pthread_mutex_unlock(&g_Lock);
    return graph != NULL;
}

static void *RecordThread(void *arg)
{
    static const unsigned char header[4] = { 0x47, 0x1F, 0xFF, 0x10 };
    unsigned char packet[188];
    Record *record = arg;
    int seconds = 0, completed;
    struct timespec until;
    wchar16 *path;
    UpdateRecordStateCallback callback;

    memset(packet, 0xFF, sizeof(packet));
    memcpy(packet, header, sizeof(header));
    clock_gettime(CLOCK_REALTIME, &until);
    pthread_mutex_lock(&g_Lock);
    while (!record->m_Stop && (record->m_Duration < 0 || seconds < record->m_Duration))
    {
        fwrite(packet, 1, sizeof(packet), record->m_File);
        fflush(record->m_File);
        until.tv_sec++;
        while (!record->m_Stop && pthread_cond_timedwait(&g_Wake, &g_Lock, &until) == 0)
        {
        }
        seconds++;
    }
    fclose(record->m_File);
    record->m_File = NULL;
    record->m_Finished = 1;
    completed = !record->m_Stop;
    callback = g_OnUpdateRecordState;
    pthread_mutex_unlock(&g_Lock);
    if (completed && callback)
    {
        path = ToUtf16(record->m_Path);
        callback(record->m_GraphID, record->m_ID, 1, path, record->m_FinishAction);
        free(path);
    }
    return NULL;
}

wchar16 *CPAPI_ThRecordStart(int graphID, const wchar16 *filename, int isManual, int durationSecondsOrMinus,
    int finishAction, int useUiReceiver)
{
    int i;
    char *name, *answer;
    wchar16 *result;
    Record *record = NULL;
    pthread_mutex_lock(&g_Lock);
    for (i = 0; i < MAX_RECORDS && g_Records[i]; i++)
    {
    }
    if (FindGraph(graphID) == NULL || g_Folder == NULL || i == MAX_RECORDS)
    {
        pthread_mutex_unlock(&g_Lock);
        return NULL;
    }
    name = ToUtf8(filename);
    record = calloc(1, sizeof(Record));
    record->m_Path = malloc(strlen(g_Folder) + strlen(name) + 5);
    sprintf(record->m_Path, "%s/%s.ts", g_Folder, name);
    free(name);
    record->m_File = fopen(record->m_Path, "wb");
    if (record->m_File == NULL)
    {
        pthread_mutex_unlock(&g_Lock);
        free(record->m_Path);
        free(record);
        return NULL;
    }
    record->m_ID = g_NextRecordID++;
    record->m_GraphID = graphID;
    record->m_Duration = durationSecondsOrMinus;
    record->m_FinishAction = finishAction;
    g_Records[i] = record;
    answer = malloc(strlen(record->m_Path) + 16);
    sprintf(answer, "%d;%s", record->m_ID, record->m_Path);
    pthread_create(&record->m_Thread, NULL, RecordThread, record);
    pthread_mutex_unlock(&g_Lock);
    result = ToUtf16(answer);
    free(answer);
    return result;
}

wchar16 *CPAPI_GetRecordState(int graphID, int recordID)
{
    Record *record;
    wchar16 *result = NULL;
    pthread_mutex_lock(&g_Lock);
    record = FindRecord(graphID, recordID);
    if (record)
        result = ToUtf16(record->m_Finished ? "Finished" : "Recording");
    pthread_mutex_unlock(&g_Lock);
    return result;
}

wchar16 *CPAPI_ThGetState(unsigned int graphIDOrDeviceID, int statemode)
{
    int started;
    pthread_mutex_lock(&g_Lock);
    started = g_Started;
    pthread_mutex_unlock(&g_Lock);
    return ToUtf16(started ? "Started" : "Stopped");
}
