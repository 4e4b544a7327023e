/* Stand-in for the part of Windows' ole32 that Mono calls when Installer.UpdateShortcuts creates
   WshShell through COM: CoCreateInstance for the WshShell class id. Its objects' vtables follow the
   interfaces of the IWshRuntimeLibrary stand-in (strings arrive as BSTR); Save writes the
   shortcut's properties as plain text at its path; a .lnk file's first value, LinkFlags, stands at
   offset 21, where a real shortcut holds its link flags and UpdateShortcuts marks run-as-administrator. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK ((HRESULT)0)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

static const GUID CLSID_WshShell = {0x72C24DD5, 0xD70A, 0x438B, {0x8A, 0x42, 0x98, 0x42, 0x4B, 0x88, 0xAF, 0xB8}};
static const GUID IID_IUnknown = {0, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_WshShell = {0x0C1A7F3E, 0x5B7C, 0x4E0A, {0x9C, 0x35, 0x6A, 0x1D, 0x2B, 0x40, 0xE0, 0x01}};
static const GUID IID_IWshShortcut = {0x0C1A7F3E, 0x5B7C, 0x4E0A, {0x9C, 0x35, 0x6A, 0x1D, 0x2B, 0x40, 0xE0, 0x02}};
static const GUID IID_IWshURLShortcut = {0x0C1A7F3E, 0x5B7C, 0x4E0A, {0x9C, 0x35, 0x6A, 0x1D, 0x2B, 0x40, 0xE0, 0x03}};

enum { TARGET, ARGUMENTS, ICON, WORKINGDIR, DESCRIPTION, FIELDS };
static const char *fieldNames[FIELDS] = {"TargetPath", "Arguments", "IconLocation", "WorkingDirectory", "Description"};

typedef struct Object {
    void **vtbl;
    int refs;
    const GUID *iid;
    char *path;
    char *fields[FIELDS];
} Object;

/* BSTR: UTF-16 with its length in bytes in the 4 bytes before the pointer. */
static char *ToUtf8(const uint16_t *text)
{
    size_t count = text ? ((const uint32_t *)text)[-1] / 2 : 0;
    char *result = malloc(count * 3 + 1), *out = result;
    for (size_t i = 0; i < count; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < count) {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | c >> 6);
            *out++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *out++ = (char)(0xE0 | c >> 12);
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xF0 | c >> 18);
            *out++ = (char)(0x80 | (c >> 12 & 0x3F));
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return result;
}

static HRESULT QueryInterface(Object *self, const GUID *iid, void **result)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) != 0 && memcmp(iid, self->iid, sizeof(GUID)) != 0) {
        *result = NULL;
        return E_NOINTERFACE;
    }
    self->refs++;
    *result = self;
    return S_OK;
}

static uint32_t AddRef(Object *self)
{
    return (uint32_t)++self->refs;
}

static uint32_t Release(Object *self)
{
    int refs = --self->refs;
    if (refs == 0) {
        free(self->path);
        for (int i = 0; i < FIELDS; i++) {
            free(self->fields[i]);
        }
        free(self);
    }
    return (uint32_t)refs;
}

static HRESULT SetField(Object *self, int field, const uint16_t *value)
{
    free(self->fields[field]);
    self->fields[field] = ToUtf8(value);
    return S_OK;
}

static HRESULT PutTargetPath(Object *self, const uint16_t *value) { return SetField(self, TARGET, value); }
static HRESULT PutArguments(Object *self, const uint16_t *value) { return SetField(self, ARGUMENTS, value); }
static HRESULT PutIconLocation(Object *self, const uint16_t *value) { return SetField(self, ICON, value); }
static HRESULT PutWorkingDirectory(Object *self, const uint16_t *value) { return SetField(self, WORKINGDIR, value); }
static HRESULT PutDescription(Object *self, const uint16_t *value) { return SetField(self, DESCRIPTION, value); }

static HRESULT Save(Object *self)
{
    FILE *file = fopen(self->path, "w");
    if (!file) {
        return E_FAIL;
    }
    if (self->iid == &IID_IWshURLShortcut) {
        fprintf(file, "[InternetShortcut]\nURL=%s\n", self->fields[TARGET] ? self->fields[TARGET] : "");
    } else {
        fprintf(file, "[Shortcut]\nLinkFlags=0\n");
        for (int i = 0; i < FIELDS; i++) {
            if (self->fields[i]) {
                fprintf(file, "%s=%s\n", fieldNames[i], self->fields[i]);
            }
        }
    }
    return fclose(file) == 0 ? S_OK : E_FAIL;
}

static void *shortcutVtbl[] = {QueryInterface, AddRef, Release, PutTargetPath, PutArguments, PutIconLocation, PutWorkingDirectory, PutDescription, Save};
static void *urlShortcutVtbl[] = {QueryInterface, AddRef, Release, PutTargetPath, Save};

static Object *NewObject(void **vtbl, const GUID *iid)
{
    Object *self = calloc(1, sizeof(Object));
    self->vtbl = vtbl;
    self->refs = 1;
    self->iid = iid;
    return self;
}

/* A path ending in .url gives an IWshURLShortcut, any other an IWshShortcut. */
static HRESULT CreateShortcut(Object *self, const uint16_t *pathLink, Object **result)
{
    char *path = ToUtf8(pathLink);
    size_t length = strlen(path);
    int isUrl = length >= 4 && strcasecmp(path + length - 4, ".url") == 0;
    *result = isUrl ? NewObject(urlShortcutVtbl, &IID_IWshURLShortcut) : NewObject(shortcutVtbl, &IID_IWshShortcut);
    (*result)->path = path;
    return S_OK;
}

static void *shellVtbl[] = {QueryInterface, AddRef, Release, CreateShortcut};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **result)
{
    (void)outer;
    (void)context;
    *result = NULL;
    if (memcmp(clsid, &CLSID_WshShell, sizeof(GUID)) != 0) {
        return REGDB_E_CLASSNOTREG;
    }
    Object *shell = NewObject(shellVtbl, &IID_WshShell);
    HRESULT hr = QueryInterface(shell, iid, result);
    Release(shell);
    return hr;
}
