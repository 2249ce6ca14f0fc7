/* Stand-in for the local management engine driver (libHeci.so, loaded by ManageabilityStack's
 * HeciWrapper as "Heci"). It holds one engine's facts as named values in memory and answers a
 * text request a call: "get <name>", "set <name> <value>", "unprovision" (allowed in client
 * control mode only: the engine goes back to pre-provisioning) or "setup <admin password>"
 * (host-based setup, allowed in pre-provisioning only: client control mode). Each answer begins with the
 * status number; HeciWrapper.AMTSTATUS names them. An unknown name answers status 1. */
#include <stdio.h>
#include <string.h>

static char names[32][32], values[32][256];
static int count;

static void set(const char *name, const char *value)
{
    int i;
    for (i = 0; i < count && strcmp(names[i], name); i++) ;
    if (i == count && count < 32) strncpy(names[count++], name, 31);
    if (i < 32) strncpy(values[i], value, 255);
}

static const char *get(const char *name)
{
    for (int i = 0; i < count; i++) if (!strcmp(names[i], name)) return values[i];
    return NULL;
}

/* 1 when the engine is there (the driver opened). */
int HeciOpen(void)
{
    if (count) return 1;
    set("DriverVersion", "8.1.0");
    set("BiosVersion", "BIOS-STANDIN-0042");
    set("Versions", "AMT=8.1.20\tFlash=8.1.20\tNetstack=8.1.20\tAMTApps=8.1.20\tSku=Standard Manageability");
    set("ProvisioningMode", "Enterprise");
    set("ProvisioningState", "2");
    set("HostMac", "00:11:22:33:44:55");
    set("DedicatedMac", "");
    set("ZeroTouchEnabled", "1");
    set("PkiFqdnSuffix", "");
    set("RandomGeneratorStatus", "0");
    set("ConfigurationServerFqdn", "");
    set("ControlMode", "1");
    set("AllowedControlModes", "1,2");
    set("AuditRecord", "");
    set("Hashes", "");
    set("LocalSystemAccount", "$$OsAdmin\tstand-in");
    return 1;
}

/* Answers one request into response (size bytes); returns the answer's length. */
int HeciCall(const char *request, char *response, int size)
{
    char name[32] = "";
    const char *value;
    if (!strcmp(request, "unprovision"))
    {
        if (strcmp(get("ControlMode"), "1")) return snprintf(response, size, "3");
        set("ProvisioningState", "0"); set("ControlMode", "0"); set("AuditRecord", "");
        return snprintf(response, size, "0");
    }
    if (!strncmp(request, "setup ", 6))
    {
        if (strcmp(get("ProvisioningState"), "0")) return snprintf(response, size, "3");
        set("ProvisioningState", "2"); set("ControlMode", "1"); set("AdminPassword", request + 6);
        return snprintf(response, size, "0");
    }
    if (sscanf(request, "set %31s", name) == 1 && strlen(request) > strlen(name) + 4)
    {
        set(name, request + strlen(name) + 5);
        return snprintf(response, size, "0");
    }
    if (sscanf(request, "get %31s", name) == 1 && (value = get(name)) != NULL) return snprintf(response, size, "0 %s", value);
    return snprintf(response, size, "1");
}
