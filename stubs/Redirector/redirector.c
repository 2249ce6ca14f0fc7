/* Stand-in for the native redirection library (libIMRSDK_x64.so, loaded by ManageabilityStack's
 * AmtRedirectorWrapper as "IMRSDK_x64.dll" in a 64-bit process, as Mono is here): it opens a
 * redirection session on the firmware's redirection port (stubs/AmtDevice/RedirectionPort.cs
 * tells the exchange), authenticates with basic authentication, then carries the session's
 * bytes. Status: 0 success, 1 refused by the firmware, 2 not reached. A call that a signal
 * interrupts (Mono's runtime sends them) is made again. */
#include <errno.h>
#include <netdb.h>
#include <poll.h>
#include <stdio.h>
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

int Redirector_Open(const char *host, int port, const char *user, const char *password, const char *type, int *session)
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
