/* Stand-in for the native redirection library (libIMRSDK_x64.so, loaded by ManageabilityStack's
 * AmtRedirectorWrapper as "IMRSDK_x64.dll" in a 64-bit process, as Mono is here): it opens a
 * redirection session on the firmware's redirection port (stubs/AmtDevice/RedirectionPort.cs
 * tells the exchange), authenticates with basic authentication, then carries the session's
 * bytes: serial-over-LAN ones as they come, IDE-R ones answered by a thread of this library (see
 * Redirector_OpenIder). Status: 0 success, 1 refused by the firmware, 2 not reached. A call that
 * a signal interrupts (Mono's runtime sends them) is made again. */
#include <errno.h>
#include <netdb.h>
#include <poll.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

int Redirector_Version(void) { return 1; }

static int full(int fd, unsigned char *b, int n)
{
    for (int got = 0, r; got < n; got += r) { do r = (int)read(fd, b + got, n - got); while (r < 0 && errno == EINTR); if (r <= 0) return 0; }
    return 1;
}

/* The authenticate reply: its status byte, its data in data (up to 256 bytes); -1 when cut. */
static int reply(int fd, unsigned char *data, int *length)
{
    unsigned char h[9];
    if (!full(fd, h, 9) || h[0] != 0x14) return -1;
    *length = h[5] | h[6] << 8 | h[7] << 16 | h[8] << 24;
    if (*length > 256 || !full(fd, data, *length)) return -1;
    return h[1];
}

static int open_session(const char *host, int port, const char *user, const char *password, const char *type, int *session)
{
    struct addrinfo *a, hints = { 0 };
    char service[8];
    unsigned char b[600] = { 0x10, 1, 0, 0 }, data[256];
    int fd, n, ul = (int)strlen(user), pl = (int)strlen(password), length;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof service, "%d", port);
    if (getaddrinfo(host, service, &hints, &a)) return 2;
    fd = socket(a->ai_family, SOCK_STREAM, 0);
    if (fd < 0 || connect(fd, a->ai_addr, a->ai_addrlen)) { freeaddrinfo(a); if (fd >= 0) close(fd); return 2; }
    freeaddrinfo(a);
    memcpy(b + 4, type, 4);
    /* Start the session, ask for the authentication methods, then log in with basic authentication. */
    if (write(fd, b, 8) != 8 || !full(fd, b, 13) || b[0] != 0x11 || b[1] != 0) goto refused;
    unsigned char query[9] = { 0x13, 0, 0, 0, 0, 0, 0, 0, 0 };
    if (write(fd, query, 9) != 9 || reply(fd, data, &length) != 0 || memchr(data, 1, length) == NULL || ul > 255 || pl > 255) goto refused;
    n = ul + pl + 2;
    unsigned char login[9] = { 0x13, 0, 0, 0, 1, (unsigned char)n, (unsigned char)(n >> 8), 0, 0 };
    memcpy(b, login, 9);
    b[9] = (unsigned char)ul; memcpy(b + 10, user, ul);
    b[10 + ul] = (unsigned char)pl; memcpy(b + 11 + ul, password, pl);
    if (write(fd, b, 9 + n) != 9 + n || reply(fd, data, &length) != 0) goto refused;
    *session = fd;
    return 0;
refused:
    close(fd);
    return 1;
}

int Redirector_Open(const char *host, int port, const char *user, const char *password, const char *type, int *session)
{
    return open_session(host, port, user, password, type, session);
}

int Redirector_Send(int session, const unsigned char *data, int length)
{
    for (int sent = 0, r; sent < length; sent += r) { do r = (int)write(session, data + sent, length - sent); while (r < 0 && errno == EINTR); if (r <= 0) return 2; }
    return 0;
}

/* Bytes received, up to size: 0 when none came within the timeout, -1 once the session ended. */
int Redirector_Receive(int session, unsigned char *buffer, int size, int timeout)
{
    struct pollfd p = { session, POLLIN, 0 };
    int r;
    do r = poll(&p, 1, timeout); while (r < 0 && errno == EINTR);
    if (r == 0) return 0;
    if (r < 0) return -1;
    do r = (int)read(session, buffer, size); while (r < 0 && errno == EINTR);
    return r > 0 ? r : -1;
}

int Redirector_Close(int session) { shutdown(session, SHUT_RDWR); return close(session) ? 2 : 0; }

/* IDE-R: after the login the console sends 0x42, its start mode (1 at once, 2 gracefully, 3 at
 * the computer's next reset) and whether it gives a floppy and a CD. The firmware tells when the
 * computer's redirected drives are enabled (0x44, 1 or 0) and reads them: 0x50, the drive (0
 * floppy, 512-byte sectors; 1 CD, 2048-byte sectors), the sector count (16 bits) and first
 * sector (32 bits), answered 0x51, the status (0, or 1 no medium), two zero bytes, the data's
 * length (32 bits) and the data. The statistics count the bytes each way. */
struct ider { int fd; FILE *drive[2]; volatile int transfer, open; volatile long long sent, received; pthread_t thread; };
static struct ider *iders[64];

static void *serve(void *p)
{
    struct ider *s = p;
    unsigned char r[8];
    while (full(s->fd, r, 2))
    {
        s->received += 2;
        if (r[0] == 0x44) { s->transfer = r[1]; continue; }
        if (r[0] != 0x50 || !full(s->fd, r + 2, 6)) break;
        s->received += 6;
        int size = (r[1] & 1) ? 2048 : 512, count = r[2] | r[3] << 8;
        long first = (long)(r[4] | r[5] << 8 | r[6] << 16 | (unsigned)r[7] << 24);
        FILE *f = s->drive[r[1] & 1];
        unsigned char *b = calloc(1, 8 + (size_t)count * size);
        size_t n = (f && fseek(f, first * size, SEEK_SET) == 0) ? fread(b + 8, 1, (size_t)count * size, f) : 0;
        b[0] = 0x51; b[1] = f ? 0 : 1;
        b[4] = (unsigned char)n; b[5] = (unsigned char)(n >> 8); b[6] = (unsigned char)(n >> 16); b[7] = (unsigned char)(n >> 24);
        int failed = Redirector_Send(s->fd, b, (int)(8 + n));
        free(b);
        if (failed) break;
        s->sent += 8 + (long long)n;
    }
    s->open = 0;
    return NULL;
}

/* An IDE-R session giving the image files floppy and cd (either may be empty or absent: no medium). */
int Redirector_OpenIder(const char *host, int port, const char *user, const char *password, const char *floppy, const char *cd, int start, int *session)
{
    int i = 0, fd, status;
    while (i < 64 && iders[i]) i++;
    if (i == 64) return 2;
    if ((status = open_session(host, port, user, password, "IDER", &fd))) return status;
    struct ider *s = calloc(1, sizeof *s);
    s->fd = fd;
    s->open = 1;
    s->drive[0] = (floppy && *floppy) ? fopen(floppy, "rb") : NULL;
    s->drive[1] = (cd && *cd) ? fopen(cd, "rb") : NULL;
    unsigned char hello[4] = { 0x42, (unsigned char)start, s->drive[0] != NULL, s->drive[1] != NULL };
    Redirector_Send(fd, hello, 4);
    iders[i] = s;
    pthread_create(&s->thread, NULL, serve, s);
    *session = i;
    return 0;
}

/* 2 once the session has ended. */
int Redirector_IderStatistics(int session, int *transfer, long long *sent, long long *received)
{
    struct ider *s = (session >= 0 && session < 64) ? iders[session] : NULL;
    if (!s || !s->open) return 2;
    *transfer = s->transfer; *sent = s->sent; *received = s->received;
    return 0;
}

int Redirector_CloseIder(int session)
{
    struct ider *s = (session >= 0 && session < 64) ? iders[session] : NULL;
    if (!s) return 2;
    shutdown(s->fd, SHUT_RDWR);
    pthread_join(s->thread, NULL);
    close(s->fd);
    for (int d = 0; d < 2; d++) if (s->drive[d]) fclose(s->drive[d]);
    iders[session] = NULL;
    free(s);
    return 0;
}
