/* Stand-in for Windows CE's Coredll on this host: the device is not rebuilt. Only the registry
   calls and KernelIoControl that src/RegistryCE.cs makes, in the argument forms it uses. Keys and
   values live in the text file coredll.reg in the working directory, one per line:
   "KEY" or "KEY<tab>NAME<tab>TYPE<tab>DATA" (TYPE 1 text, 4 DWORD). The file is read when a key
   is opened and written when something changes; it starts out holding the key
   HKLM\Security\Policies\Policies. Strings arrive as char* (UTF-8) buffers. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>

#define STORE "coredll.reg"
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_MORE_DATA 234
#define MAX_ENTRIES 512
#define MAX_HANDLES 64

typedef struct { char key[512], name[256]; int type; char data[1024]; } Entry; /* type 0: a key */
static Entry reg[MAX_ENTRIES];
static int count;
static char handles[MAX_HANDLES][512]; /* handle i + 1 names the key it opened */

static Entry *add(const char *key, const char *name, int type, const char *data)
{
    Entry *e = count < MAX_ENTRIES ? &reg[count++] : NULL;
    if (e) {
        snprintf(e->key, sizeof e->key, "%s", key);
        snprintf(e->name, sizeof e->name, "%s", name);
        e->type = type;
        snprintf(e->data, sizeof e->data, "%s", data);
    }
    return e;
}

static void load(void)
{
    char line[2048], *name, *type, *data;
    FILE *f = fopen(STORE, "r");
    count = 0;
    if (!f) {
        add("HKLM\\Security\\Policies\\Policies", "", 0, "");
        return;
    }
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!(name = strchr(line, '\t'))) {
            if (*line) add(line, "", 0, "");
        } else if ((type = strchr(name + 1, '\t')) && (data = strchr(type + 1, '\t'))) {
            *name++ = *type++ = *data++ = 0;
            add(line, name, atoi(type), data);
        }
    }
    fclose(f);
}

static void save(void)
{
    FILE *f = fopen(STORE, "w");
    int i;
    if (!f) return;
    for (i = 0; i < count; i++)
        if (reg[i].type) fprintf(f, "%s\t%s\t%d\t%s\n", reg[i].key, reg[i].name, reg[i].type, reg[i].data);
        else fprintf(f, "%s\n", reg[i].key);
    fclose(f);
}

/* The full path of a hive or an open key, with a subkey added when one is given. */
static char *path_of(int hkey, const char *sub, char *out)
{
    const char *base = hkey == (int)0x80000001 ? "HKCU" : hkey == (int)0x80000002 ? "HKLM"
        : hkey > 0 && hkey <= MAX_HANDLES && handles[hkey - 1][0] ? handles[hkey - 1] : NULL;
    if (!base) return NULL;
    if (sub && *sub) snprintf(out, 512, "%s\\%s", base, sub);
    else snprintf(out, 512, "%s", base);
    return out;
}

static int key_exists(const char *path)
{
    size_t n = strlen(path);
    int i;
    for (i = 0; i < count; i++)
        if (!strncasecmp(reg[i].key, path, n) && (!reg[i].key[n] || reg[i].key[n] == '\\')) return 1;
    return 0;
}

static Entry *find_value(const char *path, const char *name)
{
    int i;
    for (i = 0; i < count; i++)
        if (reg[i].type && !strcasecmp(reg[i].key, path) && !strcasecmp(reg[i].name, name)) return &reg[i];
    return NULL;
}

static int open_handle(const char *path, int *phkResult)
{
    int i;
    for (i = 0; i < MAX_HANDLES; i++)
        if (!handles[i][0]) {
            strcpy(handles[i], path);
            *phkResult = i + 1;
            return 0;
        }
    return ERROR_INVALID_HANDLE;
}

int RegOpenKeyExW(int hkey, const char *lpSubKey, int ulOptions, int samDesired, int *phkResult)
{
    char path[512];
    load();
    if (!path_of(hkey, lpSubKey, path)) return ERROR_INVALID_HANDLE;
    if (!key_exists(path)) return ERROR_FILE_NOT_FOUND;
    return open_handle(path, phkResult);
}

int RegCreateKeyExW(int hkey, const char *lpSubKey, int Reserved, const char *lpClass, int dwOptions,
                    int samDesired, int lpSecurityAttributes, int *phkResult, int *lpdwDisposition)
{
    char path[512];
    load();
    if (!path_of(hkey, lpSubKey, path)) return ERROR_INVALID_HANDLE;
    *lpdwDisposition = 2; /* REG_OPENED_EXISTING_KEY */
    if (!key_exists(path)) {
        if (!add(path, "", 0, "")) return ERROR_NOT_ENOUGH_MEMORY;
        save();
        *lpdwDisposition = 1; /* REG_CREATED_NEW_KEY */
    }
    return open_handle(path, phkResult);
}

int RegCloseKey(int hkey)
{
    if (hkey <= 0 || hkey > MAX_HANDLES || !handles[hkey - 1][0]) return ERROR_INVALID_HANDLE;
    handles[hkey - 1][0] = 0;
    return 0;
}

/* lpData is a 32-bit 0 for a type-and-size query, else an int* (DWORD) or a char* buffer. */
int RegQueryValueExW(int hkey, const char *lpValueName, int lpReserved, int *lpType, void *lpData, int *lpcbData)
{
    char path[512];
    Entry *e;
    int size;
    if (!path_of(hkey, NULL, path)) return ERROR_INVALID_HANDLE;
    if (!(e = find_value(path, lpValueName ? lpValueName : ""))) return ERROR_FILE_NOT_FOUND;
    size = e->type == 4 ? 4 : (int)(strlen(e->data) + 1) * 2; /* bytes, as UTF-16 on the device */
    *lpType = e->type;
    if ((uint32_t)(uintptr_t)lpData) {
        if (*lpcbData < size) {
            *lpcbData = size;
            return ERROR_MORE_DATA;
        }
        if (e->type == 4) *(int *)lpData = atoi(e->data);
        else strcpy(lpData, e->data);
    }
    *lpcbData = size;
    return 0;
}

int RegSetValueExW(int hkey, const char *lpValueName, int Reserved, int dwType, const void *lpData, int cbData)
{
    char path[512];
    Entry *e;
    if (!path_of(hkey, NULL, path)) return ERROR_INVALID_HANDLE;
    if (!lpValueName) lpValueName = "";
    if (!(e = find_value(path, lpValueName)) && !(e = add(path, lpValueName, dwType, ""))) return ERROR_NOT_ENOUGH_MEMORY;
    e->type = dwType;
    if (dwType == 4) snprintf(e->data, sizeof e->data, "%d", *(const int *)lpData);
    else snprintf(e->data, sizeof e->data, "%s", (const char *)lpData);
    save();
    return 0;
}

/* The device's soft reset (and any other control code) is only reported. */
int KernelIoControl(int dwIoControlCode, void *lpInBuf, int nInBufSize, void *lpOutBuf, int nOutBufSize, int *lpBytesReturned)
{
    fprintf(stderr, "KernelIoControl: control code 0x%08X (soft reset of the device)\n", (unsigned)dwIoControlCode);
    return 1;
}
