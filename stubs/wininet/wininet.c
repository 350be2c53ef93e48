/* Stand-in for the one function of Windows' wininet.dll that the app calls: it answers from the
   machine's network interfaces. Built by PelraTro.csproj into a library named wininet.dll. */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <sys/socket.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *interfaces, *item;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&interfaces) == 0)
    {
        for (item = interfaces; item != NULL; item = item->ifa_next)
        {
            if (item->ifa_addr != NULL
                && (item->ifa_addr->sa_family == AF_INET || item->ifa_addr->sa_family == AF_INET6)
                && (item->ifa_flags & IFF_UP) && (item->ifa_flags & IFF_RUNNING)
                && !(item->ifa_flags & IFF_LOOPBACK))
            {
                connected = 1;
                break;
            }
        }

        freeifaddrs(interfaces);
    }

    if (description != NULL)
    {
        *description = connected ? INTERNET_CONNECTION_LAN : 0;
    }

    return connected;
}
