/*
 * LogModule: the system's native log module, loaded by LogModuleIntegrate as "LogModule.dll".
 *
 * InitializeLog opens a log file for appending and hands back its id; Log and LogContext append
 * one line (time, level, context where given, message) when the message's level is not above the
 * log's level (higher levels are more detailed). With isByDay the day's date goes into the file
 * name before its extension ("config-.log" becomes "config-2024-05-01.log"), and the file moves
 * to the new day's name when the date changes.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/time.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_LOGS 256

typedef struct {
    FILE *file;
    char *name;
    int level;
    int byDay;
    char day[16];
} log_t;

static log_t logs[MAX_LOGS];
static int log_count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static const char *level_names[] = { "ALL", "RELEASE", "NORMAL", "TEST", "TRACE" };

static void today(char *out, size_t size)
{
    time_t now = time(NULL);
    struct tm tmv;
    localtime_r(&now, &tmv);
    strftime(out, size, "%Y-%m-%d", &tmv);
}

/* Opens the log's file: for a by-day log, the name with the day before the extension. */
static FILE *open_file(log_t *lg)
{
    char path[4096];
    const char *dot = strrchr(lg->name, '.');
    const char *slash = strrchr(lg->name, '/');
    if (!lg->byDay)
        return fopen(lg->name, "a");
    today(lg->day, sizeof lg->day);
    if (!dot || (slash && dot < slash))
        dot = lg->name + strlen(lg->name);
    snprintf(path, sizeof path, "%.*s%s%s", (int)(dot - lg->name), lg->name, lg->day, dot);
    return fopen(path, "a");
}

EXPORT char InitializeLog(const char *fileName, int level, unsigned char isByDay, int *id)
{
    log_t lg;
    if (!fileName || !id)
        return 0;
    memset(&lg, 0, sizeof lg);
    lg.name = strdup(fileName);
    lg.level = level;
    lg.byDay = isByDay != 0;
    lg.file = open_file(&lg);
    if (!lg.file) {
        free(lg.name);
        return 0;
    }
    pthread_mutex_lock(&lock);
    if (log_count == MAX_LOGS) {
        pthread_mutex_unlock(&lock);
        fclose(lg.file);
        free(lg.name);
        return 0;
    }
    logs[log_count] = lg;
    *id = log_count++;
    pthread_mutex_unlock(&lock);
    return 1;
}

static void write_line(int id, const char *msg, const char *ctx, int level)
{
    log_t *lg;
    char day[16], stamp[32];
    struct timeval tv;
    struct tm tmv;
    pthread_mutex_lock(&lock);
    if (id < 0 || id >= log_count || level > logs[id].level) {
        pthread_mutex_unlock(&lock);
        return;
    }
    lg = &logs[id];
    if (lg->byDay) {
        today(day, sizeof day);
        if (strcmp(day, lg->day) != 0) {
            FILE *next = open_file(lg);
            if (next) {
                fclose(lg->file);
                lg->file = next;
            }
        }
    }
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tmv);
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", &tmv);
    fprintf(lg->file, "%s.%03d [%s] ", stamp, (int)(tv.tv_usec / 1000),
            level >= 0 && level <= 4 ? level_names[level] : "?");
    if (ctx && *ctx)
        fprintf(lg->file, "[%s] ", ctx);
    fprintf(lg->file, "%s\n", msg ? msg : "");
    fflush(lg->file);
    pthread_mutex_unlock(&lock);
}

EXPORT void Log(int id, const char *msg, int level)
{
    write_line(id, msg, NULL, level);
}

EXPORT void LogContext(int id, const char *msg, const char *ctx, int level)
{
    write_line(id, msg, ctx, level);
}
