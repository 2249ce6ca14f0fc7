/* Stand-in for the Windows IP helper library (iphlpapi.dll) calls that ISDUUtils makes
 * (libiphlpapi.so; the program's config maps the name), working on this machine's neighbour
 * table (/proc/net/arp). SendARP finds the hardware address of an IPv4 address, prodding the
 * neighbour with an empty datagram when the table lacks it; a loopback address answers at once
 * with the zero address. DeleteIpNetEntry drops an address from the table (which needs the right
 * to change it). Addresses are in network order, as on Windows; errors are Windows codes: 31 no
 * answer, 5 refused, 1168 no such entry. */
#include <arpa/inet.h>
#include <errno.h>
#include <net/if_arp.h>
#include <netinet/in.h>
#include <stdio.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

struct ipnetrow { unsigned index, physlen; unsigned char phys[8]; unsigned addr, type; };

static int lookup(unsigned dest, unsigned char *mac)
{
    char line[256], ip[64], hw[64];
    unsigned type, flags, m[6];
    int found = 0;
    FILE *f = fopen("/proc/net/arp", "r");
    if (!f) return 0;
    fgets(line, sizeof line, f);
    while (!found && fgets(line, sizeof line, f))
        if (sscanf(line, "%63s %x %x %63s", ip, &type, &flags, hw) == 4 && inet_addr(ip) == dest && (flags & ATF_COM)
            && sscanf(hw, "%x:%x:%x:%x:%x:%x", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5]) == 6)
            for (int i = 0; i < 6; i++) { mac[i] = (unsigned char)m[i]; found = 1; }
    fclose(f);
    return found;
}

int SendARP(unsigned dest, unsigned src, unsigned char *mac, unsigned *len)
{
    unsigned char found[6] = { 0 };
    int known = (dest & 0xFF) == 127 || lookup(dest, found);
    if (!known)
    {
        struct sockaddr_in a = { 0 };
        int s = socket(AF_INET, SOCK_DGRAM, 0);
        a.sin_family = AF_INET; a.sin_port = htons(9); a.sin_addr.s_addr = dest;
        if (s >= 0) { sendto(s, "", 0, 0, (struct sockaddr *)&a, sizeof a); close(s); }
        for (int i = 0; i < 10 && !known; i++) { usleep(100000); known = lookup(dest, found); }
    }
    if (!known) return 31;
    memcpy(mac, found, *len < 6 ? *len : 6);
    *len = 6;
    return 0;
}

unsigned DeleteIpNetEntry(struct ipnetrow *row)
{
    struct arpreq r;
    struct sockaddr_in *a = (struct sockaddr_in *)&r.arp_pa;
    int s = socket(AF_INET, SOCK_DGRAM, 0), result;
    memset(&r, 0, sizeof r);
    a->sin_family = AF_INET;
    a->sin_addr.s_addr = row->addr;
    if (s < 0) return 5;
    result = ioctl(s, SIOCDARP, &r);
    close(s);
    if (result == 0) return 0;
    return (errno == ENXIO || errno == ENOENT) ? 1168 : 5;
}
