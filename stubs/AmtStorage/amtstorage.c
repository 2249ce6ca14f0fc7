/* Stand-in for the native third-party storage library (libAmtStorage64.so, loaded by
 * ManageabilityStack's AmtStorageWrapper64 in a 64-bit process, as Mono is here): the calls that
 * AmtStorage makes. Each call is one request to the firmware stand-in at the session's URL,
 * posted to /StorageService with basic authentication (stubs/AmtDevice/Storage.cs tells the
 * requests). Attributes are handed back in these layouts: an application's as three UTF-8
 * names of 64 bytes (enterprise, vendor, application), a block's as its name (64 bytes) and
 * its size (32 bits). Any failure is status 1. A read that a signal interrupts (Mono's runtime
 * sends them) is made again. */
#include <errno.h>
#include <netdb.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef struct { char host[256], port[8], auth[512]; uint32_t app; struct { char name[64]; uint32_t size; } block; } session;

static void base64(const char *in, char *out)
{
    static const char *abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    size_t n = strlen(in), i;
    for (i = 0; i < n; i += 3)
    {
        uint32_t v = (unsigned char)in[i] << 16 | (i + 1 < n ? (unsigned char)in[i + 1] << 8 : 0) | (i + 2 < n ? (unsigned char)in[i + 2] : 0);
        *out++ = abc[v >> 18 & 63]; *out++ = abc[v >> 12 & 63];
        *out++ = i + 1 < n ? abc[v >> 6 & 63] : '=';
        *out++ = i + 2 < n ? abc[v & 63] : '=';
    }
    *out = 0;
}

/* Posts the request; the answer's lines after the status go to answer (NUL between lines). */
static int call(session *s, const char *request, char *answer, size_t size)
{
    struct addrinfo *a, hints = { 0 };
    char head[1024], *reply, *body, *p;
    size_t got = 0, cap = 65536 + 2 * strlen(request) + size;
    long length;
    ssize_t r;
    int fd, status = 1;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(s->host, s->port, &hints, &a)) return 1;
    fd = socket(a->ai_family, SOCK_STREAM, 0);
    if (fd < 0 || connect(fd, a->ai_addr, a->ai_addrlen)) { freeaddrinfo(a); if (fd >= 0) close(fd); return 1; }
    freeaddrinfo(a);
    snprintf(head, sizeof head, "POST /StorageService HTTP/1.1\r\nHost: %s\r\nAuthorization: Basic %s\r\nContent-Type: text/plain\r\nContent-Length: %zu\r\n\r\n", s->host, s->auth, strlen(request));
    reply = malloc(cap);
    if (write(fd, head, strlen(head)) < 0 || write(fd, request, strlen(request)) < 0) goto done;
    /* The headers, then Content-Length bytes of body. */
    while ((body = (got ? strstr(reply, "\r\n\r\n") : NULL)) == NULL && got < cap - 1 && ((r = read(fd, reply + got, cap - 1 - got)) > 0 || (r < 0 && errno == EINTR))) { if (r > 0) got += r; reply[got] = 0; }
    if (body == NULL || strncmp(reply, "HTTP/1.1 200", 12) || (p = strstr(reply, "Content-Length: ")) == NULL) goto done;
    length = atol(p + 16);
    body += 4;
    while ((size_t)(reply + got - body) < (size_t)length && got < cap - 1 && ((r = read(fd, reply + got, cap - 1 - got)) > 0 || (r < 0 && errno == EINTR))) { if (r > 0) got += r; reply[got] = 0; }
    body[length] = 0;
    status = atoi(body);
    /* The lines end with a NUL each, and the last with two. */
    if (answer) memset(answer, 0, size);
    if (answer && (p = strchr(body, '\n')) != NULL) { strncpy(answer, p + 1, size - 2); for (p = answer; *p; p++) if (*p == '\n') *p = 0; }
done:
    free(reply);
    close(fd);
    return status;
}

/* The lines of an answer, as numbers. */
static void numbers(const char *answer, uint32_t start, size_t *total, uint32_t *count, uint32_t *out)
{
    uint32_t n = 0, i = 0;
    for (; *answer; answer += strlen(answer) + 1, i++) if (i >= start && n < *count) out[n++] = (uint32_t)strtoul(answer, NULL, 10);
    *total = i;
    *count = n;
}

int Storage_Initialize(size_t *major, size_t *minor, size_t *build) { *major = 1; *minor = 0; *build = 0; return 0; }
int Storage_Uninitialize(void) { return 0; }

int Storage_RegisterApplicationEx(session **handle, const char *user, const char *password, const char *url, void *uuid, const char *vendor, const char *app, const char *enterprise, void *auth)
{
    char credentials[256], request[512], answer[32];
    session *s = calloc(1, sizeof *s);
    if (sscanf(url, "http://%255[^:/]:%7[0-9]", s->host, s->port) != 2) { free(s); return 1; }
    snprintf(credentials, sizeof credentials, "%s:%s", user, password);
    base64(credentials, s->auth);
    snprintf(request, sizeof request, "register\n%s\n%s\n%s", enterprise, vendor, app);
    if (call(s, request, answer, sizeof answer)) { free(s); return 1; }
    s->app = (uint32_t)strtoul(answer, NULL, 10);
    *handle = s;
    return 0;
}

int Storage_UnregisterApplication(session *s) { free(s); return 0; }

int Storage_GetCurrentApplicationHandle(session *s, uintptr_t *app) { *app = s->app; return 0; }

static int simple(session *s, const char *op, uint32_t arg, char *answer, size_t size)
{
    char request[64];
    snprintf(request, sizeof request, "%s\n%u\n%u", op, s->app, arg);
    return call(s, request, answer, size);
}

int Storage_RemoveApplication(session *s) { return simple(s, "remove", 0, NULL, 0); }

int Storage_GetRegisteredApplications(session *s, uint32_t start, size_t *total, uint32_t *count, uint32_t *handles)
{
    char answer[4096];
    if (simple(s, "applications", 0, answer, sizeof answer)) return 1;
    numbers(answer, start, total, count, handles);
    return 0;
}

int Storage_GetApplicationAttributes(session *s, uint32_t app, char *attributes)
{
    char answer[256], *p = answer;
    int i;
    if (simple(s, "application", app, answer, sizeof answer)) return 1;
    for (i = 0; i < 3; i++, p += strlen(p) + 1) { strncpy(attributes + i * 64, p, 63); attributes[i * 64 + 63] = 0; }
    return 0;
}

int Storage_AllocateBlock(session *s, uint32_t bytes, int hidden, const char *name, uintptr_t *block)
{
    char request[256], answer[32];
    snprintf(request, sizeof request, "allocate\n%u\n%u\n%s", s->app, bytes, name);
    if (call(s, request, answer, sizeof answer)) return 1;
    *block = strtoul(answer, NULL, 10);
    return 0;
}

int Storage_GetAllocatedBlocks(session *s, uint32_t owner, uint32_t start, size_t *total, size_t *count, uint32_t *handles)
{
    char answer[4096];
    uint32_t n = (uint32_t)*count;
    if (simple(s, "blocks", 0, answer, sizeof answer)) return 1;
    numbers(answer, start, total, &n, handles);
    *count = n;
    return 0;
}

int Storage_GetBlockAttributes(session *s, uint32_t block, void **attributes)
{
    char answer[128];
    if (simple(s, "block", block, answer, sizeof answer)) return 1;
    strncpy(s->block.name, answer, 63);
    s->block.size = (uint32_t)strtoul(answer + strlen(answer) + 1, NULL, 10);
    *attributes = &s->block;
    return 0;
}

int Storage_DeallocateBlock(session *s, uint32_t block) { return simple(s, "deallocate", block, NULL, 0); }

int Storage_WriteBlock(session *s, uint32_t block, uint32_t offset, uint32_t count, size_t *written, const unsigned char *data)
{
    char *request = malloc(64 + 2 * (size_t)count);
    int n = sprintf(request, "write\n%u\n%u\n%u\n", s->app, block, offset), status;
    for (uint32_t i = 0; i < count; i++) n += sprintf(request + n, "%02X", data[i]);
    status = call(s, request, NULL, 0);
    free(request);
    *written = status ? 0 : count;
    return status;
}

int Storage_ReadBlock(session *s, uint32_t block, uint32_t offset, uint32_t count, size_t *read, unsigned char *data)
{
    char request[96], *answer = malloc(2 * (size_t)count + 8);
    int status;
    snprintf(request, sizeof request, "read\n%u\n%u\n%u\n%u", s->app, block, offset, count);
    status = call(s, request, answer, 2 * (size_t)count + 8);
    for (uint32_t i = 0; !status && i < count; i++) sscanf(answer + 2 * i, "%2hhx", &data[i]);
    *read = status ? 0 : count;
    free(answer);
    return status;
}
