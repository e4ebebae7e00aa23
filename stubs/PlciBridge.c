/*
 * STAND-IN for the native bridge library PlciBridge.dll and the PLC behind it; it is not the
 * real bridge. It is built by stubs/PlciBridge.targets with gcc into PlciBridge.dll.so, the
 * name .NET on Linux loads for DllImport("PlciBridge.dll"), so that the library's code runs
 * here. Its container parts (CString, CArray, CObject, the metadata parser) do the real work;
 * the PLC is a plain in-process device, one per process, behind one mutex, that keeps its
 * state (run state, boot project, files, variables, subscriptions, attributes) and computes
 * every answer from it.
 *
 * Error sources (ErrorSource in PlciException.cs): 0 PlciError, 1 StdComError, 2 FileError.
 * Error codes, one for each error case (AddCode in brackets):
 *   1 StdComError  no PLC answers at that address and port (the port)
 *   2 StdComError  a connection string not of the form tcp://host:port or udp://host:port
 *   3 PlciError    StartPlc with a number that is no StartMode (the number)
 *   4 PlciError    ActivateBootProject without a boot project
 *   5 FileError    OpenRead or RemoveFile of a missing file, or its file removed while open
 *   6 FileError    an unknown file handle, or one opened for the other direction (the handle)
 *   7 PlciError    reading or subscribing to a variable never written (its position)
 *   8 PlciError    names (or codes) and values differ in number
 *   9 PlciError    an unknown subscription
 *  10 PlciError    an unknown attribute code (the code)
 *  11 PlciError    a write to a read-only attribute (the code)
 *  12 PlciError    metadata: empty input
 *  13 PlciError    metadata: an unknown KIND (the line)
 *  14 PlciError    metadata: an indent that skips a level, or a second root (the line)
 *  15 PlciError    metadata: an array without valid bounds (the line)
 *  16 PlciError    metadata: a line without NAME or TYPE, an unknown option, or an
 *                  elementary of an unknown IEC type (the line)
 *  17 PlciError    metadata: GetMetaRoot before Init
 */
#define _GNU_SOURCE /* asprintf, strndup */
#include <arpa/inet.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { PLCI_ERROR, STD_COM_ERROR, FILE_ERROR };
enum {
    ERR_NO_ANSWER = 1, ERR_CONNECTION_STRING, ERR_START_MODE, ERR_NO_BOOT_PROJECT,
    ERR_FILE_NOT_FOUND, ERR_FILE_HANDLE, ERR_UNKNOWN_VARIABLE, ERR_VALUE_COUNT,
    ERR_UNKNOWN_SUBSCRIPTION, ERR_UNKNOWN_ATTRIBUTE, ERR_READ_ONLY_ATTRIBUTE,
    ERR_META_EMPTY, ERR_META_KIND, ERR_META_INDENT, ERR_META_BOUNDS, ERR_META_LINE,
    ERR_META_NOT_INIT
};

/* MetaElementType numbers, as in MetaElementType.cs; EncodingType numbers as in EncodingType.cs. */
enum {
    T_NONE, T_BOOL, T_CHAR, T_SBYTE, T_BYTE, T_INT16, T_UINT16, T_INT32, T_UINT32, T_INT64,
    T_UINT64, T_FLOAT, T_DOUBLE, T_STRING, T_STRUCT, T_ARRAY
};
enum { ENC_UTF8, ENC_UTF16 };
static const uint32_t type_sizes[] = { 0, 1, 1, 1, 1, 2, 2, 4, 4, 8, 8, 4, 8 };

typedef struct { int32_t source, code, add; } ErrorData;

/* ---- CString: bytes with their length, always followed by two NUL bytes ---- */

typedef struct { char *data; int32_t len; } CString;

static void cstring_set(CString *s, const void *bytes, int32_t len)
{
    char *data = malloc((size_t)len + 2);
    if (len > 0)
        memcpy(data, bytes, (size_t)len);
    data[len] = data[len + 1] = 0;
    free(s->data);
    s->data = data;
    s->len = len;
}

CString *CStringCreateInstance(void)
{
    CString *s = calloc(1, sizeof *s);
    cstring_set(s, "", 0);
    return s;
}

void CStringDisposeInstance(CString *s)
{
    if (s) {
        free(s->data);
        free(s);
    }
}

void CStringSetString(CString *s, const char *value, int32_t len)
{
    if (s)
        cstring_set(s, value, len);
}

void CStringGetString(const CString *s, const char **value, int32_t *len)
{
    *value = s ? s->data : "";
    *len = s ? s->len : 0;
}

/* ---- CArray: elements of one MetaElementType; strings and objects are held as copies ---- */

typedef struct { int kind; uint32_t count, cap; char *data; } CArray;
typedef struct CObject { int type, encoding; unsigned char value[8]; CString text; CArray *array; } CObject;

static void cobject_copy(CObject *dst, const CObject *src);
static void cobject_clear(CObject *o);

/* Arrays of strings hold CString pointers, arrays of CObject (counted as arrays of structs)
   CObject pointers. */
static size_t elem_size(int kind)
{
    return kind == T_STRING || kind == T_STRUCT ? sizeof(void *) : type_sizes[kind];
}

static CArray *carray_new(int kind)
{
    CArray *a = calloc(1, sizeof *a);
    a->kind = kind;
    return a;
}

/* The element's value: the raw bytes of a number, else the CString or CObject itself. */
static const void *carray_elem(const CArray *a, uint32_t i)
{
    if (!a || i >= a->count)
        return NULL;
    const char *slot = a->data + (size_t)i * elem_size(a->kind);
    return a->kind == T_STRING || a->kind == T_STRUCT ? *(void *const *)slot : slot;
}

static int carray_push(CArray *a, const void *elem)
{
    if (!a || !elem)
        return 0;
    if (a->count == a->cap) {
        a->cap = a->cap ? a->cap * 2 : 16;
        a->data = realloc(a->data, a->cap * elem_size(a->kind));
    }
    char *slot = a->data + (size_t)a->count++ * elem_size(a->kind);
    if (a->kind == T_STRING) {
        CString *s = calloc(1, sizeof *s);
        cstring_set(s, ((const CString *)elem)->data, ((const CString *)elem)->len);
        *(CString **)slot = s;
    } else if (a->kind == T_STRUCT) {
        CObject *o = calloc(1, sizeof *o);
        cobject_copy(o, elem);
        *(CObject **)slot = o;
    } else {
        memcpy(slot, elem, elem_size(a->kind));
    }
    return 1;
}

static void carray_get(const CArray *a, uint32_t i, void *out, size_t size)
{
    const void *elem = carray_elem(a, i);
    if (elem)
        memcpy(out, elem, size);
    else
        memset(out, 0, size);
}

static void carray_free(CArray *a)
{
    if (!a)
        return;
    for (uint32_t i = 0; i < a->count; i++) {
        void *elem = (void *)carray_elem(a, i);
        if (a->kind == T_STRING)
            CStringDisposeInstance(elem);
        else if (a->kind == T_STRUCT) {
            cobject_clear(elem);
            free(elem);
        }
    }
    free(a->data);
    free(a);
}

static CArray *carray_copy(const CArray *src)
{
    CArray *a = carray_new(src->kind);
    for (uint32_t i = 0; i < src->count; i++)
        carray_push(a, carray_elem(src, i));
    return a;
}

#define CARRAY_COMMON(Name, KIND)                                                                \
    CArray *CArrayCreateInstance##Name(void) { return carray_new(KIND); }                        \
    void CArrayDisposeInstance##Name(CArray *a) { carray_free(a); }                              \
    uint32_t CArrayGetSize##Name(const CArray *a) { return a ? a->count : 0; }

/* Integers up to 32 bits come back as the result, 64-bit and floating-point values through a
   pointer. */
#define CARRAY_VALUE(Name, KIND, CType)                                                          \
    CARRAY_COMMON(Name, KIND)                                                                    \
    int32_t CArrayPushBack##Name(CArray *a, const CType *v) { return carray_push(a, v); }        \
    CType CArrayGetElement##Name(const CArray *a, uint32_t i)                                    \
    {                                                                                            \
        CType v;                                                                                 \
        carray_get(a, i, &v, sizeof v);                                                          \
        return v;                                                                                \
    }
#define CARRAY_REF(Name, KIND, CType)                                                            \
    CARRAY_COMMON(Name, KIND)                                                                    \
    int32_t CArrayPushBack##Name(CArray *a, const CType *v) { return carray_push(a, v); }        \
    void CArrayGetElement##Name(const CArray *a, uint32_t i, CType *v) { carray_get(a, i, v, sizeof *v); }

/* A bool comes in as a 4-byte int and goes out as one byte. */
CARRAY_COMMON(Boolean, T_BOOL)
int32_t CArrayPushBackBoolean(CArray *a, const int32_t *v)
{
    uint8_t b = *v != 0;
    return carray_push(a, &b);
}
uint8_t CArrayGetElementBoolean(const CArray *a, uint32_t i)
{
    uint8_t v;
    carray_get(a, i, &v, sizeof v);
    return v;
}
CARRAY_VALUE(Char, T_CHAR, uint8_t)
CARRAY_VALUE(Byte, T_BYTE, uint8_t)
CARRAY_VALUE(SByte, T_SBYTE, int8_t)
CARRAY_VALUE(Int16, T_INT16, int16_t)
CARRAY_VALUE(UInt16, T_UINT16, uint16_t)
CARRAY_VALUE(Int32, T_INT32, int32_t)
CARRAY_VALUE(UInt32, T_UINT32, uint32_t)
CARRAY_REF(Int64, T_INT64, int64_t)
CARRAY_REF(UInt64, T_UINT64, uint64_t)
CARRAY_REF(Float, T_FLOAT, float)
CARRAY_REF(Double, T_DOUBLE, double)

CARRAY_COMMON(CString, T_STRING)
int32_t CArrayPushBackCString(CArray *a, const CString *v) { return carray_push(a, v); }
int32_t CArrayGetElementCString(const CArray *a, uint32_t i, CString *out)
{
    const CString *s = carray_elem(a, i);
    if (!s || !out)
        return 0;
    cstring_set(out, s->data, s->len);
    return 1;
}

CARRAY_COMMON(CObject, T_STRUCT)
int32_t CArrayPushBackCObject(CArray *a, const CObject *v) { return carray_push(a, v); }
int32_t CArrayGetElementCObject(const CArray *a, uint32_t i, CObject *out)
{
    const CObject *o = carray_elem(a, i);
    if (!o || !out)
        return 0;
    cobject_copy(out, o);
    return 1;
}

/* ---- CObject: one value, a string in its encoding, or an array ---- */

static void cobject_clear(CObject *o)
{
    free(o->text.data);
    carray_free(o->array);
    memset(o, 0, sizeof *o);
}

static void cobject_copy(CObject *dst, const CObject *src)
{
    if (dst == src)
        return;
    cobject_clear(dst);
    dst->type = src->type;
    dst->encoding = src->encoding;
    memcpy(dst->value, src->value, sizeof dst->value);
    if (src->text.data)
        cstring_set(&dst->text, src->text.data, src->text.len);
    if (src->array)
        dst->array = carray_copy(src->array);
}

static void cobject_set(CObject *o, int type, const void *value, size_t size)
{
    if (!o)
        return;
    cobject_clear(o);
    o->type = type;
    memcpy(o->value, value, size);
}

static int is_elementary(int type) { return type >= T_BOOL && type <= T_DOUBLE; }

CObject *CObjectCreateInstance(void) { return calloc(1, sizeof(CObject)); }

void CObjectDisposeInstance(CObject *o)
{
    if (o) {
        cobject_clear(o);
        free(o);
    }
}

uint8_t CObjectIsElementary(const CObject *o) { return o && is_elementary(o->type); }
uint8_t CObjectIsString(const CObject *o) { return o && o->type == T_STRING; }
uint8_t CObjectIsValueType(const CObject *o) { return o && is_elementary(o->type); }
uint8_t CObjectIsArray(const CObject *o) { return o && o->type == T_ARRAY; }
uint8_t CObjectIsElementaryArray(const CObject *o) { return o && o->array && is_elementary(o->array->kind); }
uint8_t CObjectIsStringArray(const CObject *o) { return o && o->array && o->array->kind == T_STRING; }
/* Arrays of strings are held as arrays of CString pointers. */
uint8_t CObjectIsStringPtrArray(const CObject *o) { return CObjectIsStringArray(o); }
int32_t CObjectGetType(const CObject *o) { return o ? o->type : T_NONE; }
int32_t CObjectGetArrayType(const CObject *o) { return o && o->array ? o->array->kind : T_NONE; }

#define COBJECT_GET(Name, CType)                                                                 \
    CType CObjectGetValue##Name(const CObject *o)                                                \
    {                                                                                            \
        CType v = 0;                                                                             \
        if (o)                                                                                   \
            memcpy(&v, o->value, sizeof v);                                                      \
        return v;                                                                                \
    }
#define COBJECT_GET_REF(Name, CType)                                                             \
    void CObjectGetValue##Name(const CObject *o, CType *v)                                       \
    {                                                                                            \
        if (o)                                                                                   \
            memcpy(v, o->value, sizeof *v);                                                      \
    }
#define COBJECT_SET(Name, KIND, CType)                                                           \
    void CObjectSetValue##Name(CObject *o, CType v) { cobject_set(o, KIND, &v, sizeof v); }

/* A bool comes in as a 4-byte int and goes out as one byte; a char is one byte. */
void CObjectSetValueBool(CObject *o, int32_t v)
{
    uint8_t b = v != 0;
    cobject_set(o, T_BOOL, &b, sizeof b);
}
COBJECT_GET(Bool, uint8_t)
COBJECT_SET(Char, T_CHAR, uint8_t)
COBJECT_GET(Char, uint8_t)
COBJECT_SET(Byte, T_BYTE, uint8_t)
COBJECT_GET(Byte, uint8_t)
COBJECT_SET(Int8, T_SBYTE, int8_t)
COBJECT_GET(Int8, int8_t)
COBJECT_SET(Int16, T_INT16, int16_t)
COBJECT_GET(Int16, int16_t)
COBJECT_SET(UInt16, T_UINT16, uint16_t)
COBJECT_GET(UInt16, uint16_t)
COBJECT_SET(Int32, T_INT32, int32_t)
COBJECT_GET(Int32, int32_t)
COBJECT_SET(UInt32, T_UINT32, uint32_t)
COBJECT_GET(UInt32, uint32_t)
COBJECT_SET(Int64, T_INT64, int64_t)
COBJECT_GET_REF(Int64, int64_t)
COBJECT_SET(UInt64, T_UINT64, uint64_t)
COBJECT_GET_REF(UInt64, uint64_t)
COBJECT_SET(Float, T_FLOAT, float)
COBJECT_GET_REF(Float, float)
COBJECT_SET(Double, T_DOUBLE, double)
COBJECT_GET_REF(Double, double)

static void cobject_set_text(CObject *o, const void *bytes, int32_t len, int32_t encoding)
{
    if (!o)
        return;
    cobject_clear(o);
    o->type = T_STRING;
    o->encoding = encoding;
    cstring_set(&o->text, bytes, len);
}

void CObjectSetByteString(CObject *o, const char *value, int32_t len, int32_t encoding)
{
    cobject_set_text(o, value, len, encoding);
}

/* UTF-16 text is kept as its bytes; the two NUL bytes after them end it. */
void CObjectSetString(CObject *o, const uint16_t *value)
{
    int32_t n = 0;
    while (value && value[n])
        n++;
    cobject_set_text(o, value, n * 2, ENC_UTF16);
}

void CObjectGetByteString(const CObject *o, const char **value, int32_t *len)
{
    *value = o && o->text.data ? o->text.data : "";
    *len = o && o->text.data ? o->text.len : 0;
}

void CObjectGetString(const CObject *o, const uint16_t **value)
{
    static const uint16_t empty = 0;
    *value = o && o->text.data ? (const uint16_t *)o->text.data : &empty;
}

int32_t CObjectGetEncoding(const CObject *o) { return o ? o->encoding : ENC_UTF8; }
int32_t CObjectGetArrayLength(const CObject *o) { return o && o->array ? (int32_t)o->array->count : 0; }

/* SetArray keeps a copy of the given array; GetArray hands out a new copy that the caller
   owns, empty when the object holds no array of that element type. */
static CObject *cobject_set_array(CObject *o, const CArray *data)
{
    if (o && data) {
        cobject_clear(o);
        o->type = T_ARRAY;
        o->array = carray_copy(data);
    }
    return o;
}

static CArray *cobject_get_array(const CObject *o, int kind)
{
    return o && o->array && o->array->kind == kind ? carray_copy(o->array) : carray_new(kind);
}

#define COBJECT_SET_ARRAY(Name)                                                                  \
    CObject *CObjectSetArray##Name(CObject *o, const CArray *data) { return cobject_set_array(o, data); }
#define COBJECT_ARRAY(Name, KIND)                                                                \
    COBJECT_SET_ARRAY(Name)                                                                      \
    CArray *CObjectGetArray##Name(const CObject *o) { return cobject_get_array(o, KIND); }

COBJECT_ARRAY(Bool, T_BOOL)
COBJECT_SET_ARRAY(Char)
COBJECT_ARRAY(Byte, T_BYTE)
COBJECT_ARRAY(Int8, T_SBYTE)
COBJECT_ARRAY(Int16, T_INT16)
COBJECT_ARRAY(UInt16, T_UINT16)
COBJECT_ARRAY(Int32, T_INT32)
COBJECT_ARRAY(UInt32, T_UINT32)
COBJECT_ARRAY(Int64, T_INT64)
COBJECT_ARRAY(UInt64, T_UINT64)
COBJECT_ARRAY(Float, T_FLOAT)
COBJECT_ARRAY(Double, T_DOUBLE)
COBJECT_ARRAY(String, T_STRING)
COBJECT_ARRAY(CObject, T_STRUCT)

/* ---- The PLC: one in-process device behind one mutex ---- */

enum { PLC_PORT = 41100, TRANSFER_PACKET_SIZE = 1024, READ_ALL_LIMIT = 1 << 20 };
enum { PLC_RUNNING = 3, PLC_STOP = 7 }; /* PlcState numbers */

typedef struct { ErrorData error; int connected; } CPlci;
typedef struct File { char *name; unsigned char *data; size_t len; struct File *next; } File;
typedef struct Handle { int32_t id; char *name; size_t pos; int writing; struct Handle *next; } Handle;

static struct {
    int state, boot_project;
    File *files;
    Handle *handles;
    int32_t last_handle;
} device = { PLC_RUNNING, 1, NULL, NULL, 0 };

static pthread_mutex_t device_mutex = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t *lock_device(void)
{
    pthread_mutex_lock(&device_mutex);
    return &device_mutex;
}
static void unlock_device(pthread_mutex_t **mutex) { pthread_mutex_unlock(*mutex); }
/* Holds the device until the end of the enclosing block. */
#define LOCK_DEVICE pthread_mutex_t *held __attribute__((cleanup(unlock_device), unused)) = lock_device()

/* Sets the instance's error; gives 0, the result of a failed call. */
static int fail(CPlci *p, int32_t source, int32_t code, int32_t add)
{
    if (p)
        p->error = (ErrorData){ source, code, add };
    return 0;
}

CPlci *CPlciCreateInstance(void) { return calloc(1, sizeof(CPlci)); }
void CPlciDisposeInstance(CPlci *p) { free(p); }

static uint8_t connect_to(CPlci *p, const char *host, unsigned long port)
{
    struct in_addr address;
    if (!p)
        return 0;
    if (inet_pton(AF_INET, host, &address) != 1 || ((const uint8_t *)&address)[0] != 127 || port != PLC_PORT)
        return fail(p, STD_COM_ERROR, ERR_NO_ANSWER, (int32_t)port);
    p->connected = 1;
    return 1;
}

uint8_t CPlciConnect(CPlci *p, const char *address, uint16_t port, uint16_t timeout)
{
    (void)timeout;
    return connect_to(p, address, port);
}

uint8_t CPlciConnectStr(CPlci *p, const char *connection)
{
    char host[64], rest;
    unsigned long port;
    if ((strncmp(connection, "tcp://", 6) && strncmp(connection, "udp://", 6))
        || sscanf(connection + 6, "%63[^:]:%lu%c", host, &port, &rest) != 2)
        return fail(p, STD_COM_ERROR, ERR_CONNECTION_STRING, 0);
    return connect_to(p, host, port);
}

void CPlciDisconnect(CPlci *p)
{
    if (p)
        p->connected = 0;
}

void CPlciGetLastError(const CPlci *p, ErrorData *error)
{
    *error = p ? p->error : (ErrorData){ 0, 0, 0 };
}

void CPlciResetLastError(CPlci *p) { fail(p, 0, 0, 0); }

/* A service is a token; the device behind it is the same for all. */
static uint8_t get_service(const CPlci *p, void **service)
{
    *service = p && p->connected ? malloc(1) : NULL;
    return *service != NULL;
}

/* ---- PlcControlService ---- */

uint8_t PlcControlServiceGetService(const CPlci *p, void **service) { return get_service(p, service); }

int32_t PlcControlServiceDelete(void *service)
{
    free(service);
    return 0;
}

uint8_t PlcControlServiceStartPlc(CPlci *p, void *service, int32_t mode)
{
    (void)service;
    LOCK_DEVICE;
    if (mode < 1 || mode > 3) /* ColdStart, WarmStart, HotStart */
        return fail(p, PLCI_ERROR, ERR_START_MODE, mode);
    device.state = PLC_RUNNING;
    return 1;
}

uint8_t PlcControlServiceStopPlc(CPlci *p, void *service)
{
    (void)p, (void)service;
    LOCK_DEVICE;
    device.state = PLC_STOP;
    return 1;
}

uint8_t PlcControlServiceReset(CPlci *p, void *service)
{
    (void)p, (void)service;
    LOCK_DEVICE;
    device.state = PLC_RUNNING;
    return 1;
}

uint8_t PlcControlServiceActivateBootProject(CPlci *p, void *service)
{
    (void)service;
    LOCK_DEVICE;
    if (!device.boot_project)
        return fail(p, PLCI_ERROR, ERR_NO_BOOT_PROJECT, 0);
    device.state = PLC_RUNNING;
    return 1;
}

uint8_t PlcControlServiceDeleteBootProject(CPlci *p, void *service)
{
    (void)p, (void)service;
    LOCK_DEVICE;
    device.boot_project = 0;
    return 1;
}

/* ---- FileService: files by name, open files by handle ---- */

static File **file_find(const char *name)
{
    File **f = &device.files;
    while (*f && strcmp((*f)->name, name))
        f = &(*f)->next;
    return f;
}

static Handle **handle_find(int32_t id)
{
    Handle **h = &device.handles;
    while (*h && (*h)->id != id)
        h = &(*h)->next;
    return h;
}

static int32_t handle_open(const char *name, int writing)
{
    Handle *h = calloc(1, sizeof *h);
    h->id = ++device.last_handle;
    h->name = strdup(name);
    h->writing = writing;
    h->next = device.handles;
    device.handles = h;
    return h->id;
}

/* The file of an open handle for the given direction, or NULL with the error set. */
static File *handle_file(CPlci *p, int32_t id, int writing, Handle **handle)
{
    *handle = *handle_find(id);
    if (!*handle || (*handle)->writing != writing) {
        fail(p, FILE_ERROR, ERR_FILE_HANDLE, id);
        return NULL;
    }
    File *f = *file_find((*handle)->name);
    if (!f)
        fail(p, FILE_ERROR, ERR_FILE_NOT_FOUND, id);
    return f;
}

uint8_t FileServiceGetService(const CPlci *p, void **service) { return get_service(p, service); }
void FileServiceDelete(void *service) { free(service); }

int32_t FileServiceOpenRead(CPlci *p, void *service, const char *name)
{
    (void)service;
    LOCK_DEVICE;
    if (!*file_find(name))
        return fail(p, FILE_ERROR, ERR_FILE_NOT_FOUND, 0);
    return handle_open(name, 0);
}

int32_t FileServiceOpenWrite(CPlci *p, void *service, const char *name)
{
    (void)p, (void)service;
    LOCK_DEVICE;
    File **f = file_find(name);
    if (!*f) {
        *f = calloc(1, sizeof **f);
        (*f)->name = strdup(name);
    }
    (*f)->len = 0;
    return handle_open(name, 1);
}

uint8_t FileServiceRead(CPlci *p, void *service, int32_t id, CArray **data, int32_t length)
{
    (void)service;
    LOCK_DEVICE;
    Handle *h;
    File *f = handle_file(p, id, 0, &h);
    if (!f)
        return 0;
    size_t n = h->pos < f->len ? f->len - h->pos : 0;
    size_t limit = length > 0 ? (size_t)length : READ_ALL_LIMIT;
    if (n > limit)
        n = limit;
    for (size_t i = 0; i < n; i++)
        carray_push(*data, &f->data[h->pos + i]);
    h->pos += n;
    return h->pos >= f->len;
}

void FileServiceWrite(CPlci *p, void *service, int32_t id, const unsigned char *data, int32_t length)
{
    (void)service;
    LOCK_DEVICE;
    Handle *h;
    File *f = handle_file(p, id, 1, &h);
    if (!f || length <= 0)
        return;
    f->data = realloc(f->data, f->len + (size_t)length);
    memcpy(f->data + f->len, data, (size_t)length);
    f->len += (size_t)length;
}

void FileServiceClose(CPlci *p, void *service, int32_t id)
{
    (void)service;
    LOCK_DEVICE;
    Handle **h = handle_find(id), *closed = *h;
    if (!closed) {
        fail(p, FILE_ERROR, ERR_FILE_HANDLE, id);
        return;
    }
    *h = closed->next;
    free(closed->name);
    free(closed);
}

void FileServiceRemoveFile(CPlci *p, void *service, const char *name)
{
    (void)service;
    LOCK_DEVICE;
    File **f = file_find(name), *removed = *f;
    if (!removed) {
        fail(p, FILE_ERROR, ERR_FILE_NOT_FOUND, 0);
        return;
    }
    *f = removed->next;
    free(removed->name);
    free(removed->data);
    free(removed);
}

uint32_t FileServiceGetTransferPaketSize(CPlci *p, void *service)
{
    (void)p, (void)service;
    return TRANSFER_PACKET_SIZE;
}

/* ---- DataAccessService: variables by name, subscriptions to them ---- */

typedef struct Variable { char *name; CObject value; struct Variable *next; } Variable;
typedef struct Subscription { CArray *names; struct Subscription *next; } Subscription;
static Variable *variables;
static Subscription *subscriptions;

static const char *name_at(const CArray *names, uint32_t i) { return ((const CString *)carray_elem(names, i))->data; }

static Variable **variable_find(const char *name)
{
    Variable **v = &variables;
    while (*v && strcmp((*v)->name, name))
        v = &(*v)->next;
    return v;
}

static Subscription **subscription_find(const Subscription *s)
{
    Subscription **found = &subscriptions;
    while (*found && *found != s)
        found = &(*found)->next;
    return found;
}

/* Adds the current values of the named variables to values (if given); 0 with the error set
   at a name never written. */
static int read_variables(CPlci *p, const CArray *names, CArray *values)
{
    for (uint32_t i = 0; i < CArrayGetSizeCString(names); i++) {
        Variable *v = *variable_find(name_at(names, i));
        if (!v)
            return fail(p, PLCI_ERROR, ERR_UNKNOWN_VARIABLE, (int32_t)i);
        carray_push(values, &v->value);
    }
    return 1;
}

uint8_t DataAccessServiceGetService(const CPlci *p, void **service) { return get_service(p, service); }
void DataAccessServiceDelete(void *service) { free(service); }

void DataAccessServiceWriteVariables(CPlci *p, void *service, const CArray *names, const CArray *values)
{
    (void)service;
    LOCK_DEVICE;
    if (CArrayGetSizeCString(names) != CArrayGetSizeCObject(values)) {
        fail(p, PLCI_ERROR, ERR_VALUE_COUNT, 0);
        return;
    }
    for (uint32_t i = 0; i < CArrayGetSizeCString(names); i++) {
        Variable **v = variable_find(name_at(names, i));
        if (!*v) {
            *v = calloc(1, sizeof **v);
            (*v)->name = strdup(name_at(names, i));
        }
        cobject_copy(&(*v)->value, carray_elem(values, i));
    }
}

void DataAccessServiceReadVariables(CPlci *p, void *service, const CArray *names, CArray *values)
{
    (void)service;
    LOCK_DEVICE;
    read_variables(p, names, values);
}

Subscription *DataAccessServiceCreateSubscription(CPlci *p, void *service, const CArray *names)
{
    (void)service;
    LOCK_DEVICE;
    if (!read_variables(p, names, NULL))
        return NULL;
    Subscription *s = calloc(1, sizeof *s);
    s->names = carray_copy(names);
    s->next = subscriptions;
    subscriptions = s;
    return s;
}

void DataAccessServiceGetResponse(CPlci *p, void *service, const Subscription *s, CArray *values)
{
    (void)service;
    LOCK_DEVICE;
    if (!*subscription_find(s))
        fail(p, PLCI_ERROR, ERR_UNKNOWN_SUBSCRIPTION, 0);
    else
        read_variables(p, s->names, values);
}

void DataAccessServiceDestroySubscription(CPlci *p, void *service, Subscription *s)
{
    (void)service;
    LOCK_DEVICE;
    Subscription **found = subscription_find(s);
    if (!*found) {
        fail(p, PLCI_ERROR, ERR_UNKNOWN_SUBSCRIPTION, 0);
        return;
    }
    *found = s->next;
    carray_free(s->names);
    free(s);
}

/* ---- DeviceAttributeService: a value for every StandardDeviceAttribute code ---- */

enum { ATTRIBUTE_IMAGE_ON_PLC = 0x4008, ATTRIBUTE_PLC_STATE = 0x4E19 };

/* The attributes that keep what is written, with their first values; PlcState and ImageOnPlc
   follow the control state and the boot project, and refuse writes. */
static struct { int16_t code; int type; const char *text; uint64_t number; CObject value; } attributes[] = {
    { 0x0000, T_STRING, "PlciBridge stand-in", 0, { 0 } }, /* Manufacturer */
    { 0x0001, T_STRING, "Stand-in PLC", 0, { 0 } },        /* ProductName */
    { 0x0003, T_STRING, "1.0", 0, { 0 } },                 /* HardwareVersion */
    { 0x0004, T_STRING, "1.0.0", 0, { 0 } },               /* FirmwareVersion */
    { 0x0005, T_UINT32, NULL, 1 << 20, { 0 } },            /* EClrMaxApplicationDataSize */
    { 0x0006, T_UINT32, NULL, 1 << 16, { 0 } },            /* EClrMaxApplicationRetainDataSize */
    { 0x0007, T_UINT32, NULL, 1 << 22, { 0 } },            /* EClrMaxApplicationProgramSize */
    { 0x000b, T_STRING, "1.0", 0, { 0 } },                 /* EClrRuntimeVersion */
    { 0x000f, T_INT32, NULL, 5, { 0 } },                   /* EClrThreadingPriorityLevel */
    { 0x4000, T_UINT32, NULL, 1 << 20, { 0 } },            /* EClrFreeApplicationDataSize */
    { 0x4001, T_UINT32, NULL, 1 << 22, { 0 } },            /* EClrFreeApplicationProgramSize */
    { 0x4003, T_BOOL, NULL, 0, { 0 } },                    /* SourceOnPlc */
    { 0x4005, T_UINT32, NULL, 1 << 16, { 0 } },            /* EClrFreeRetainDataSize */
    { 0x4006, T_STRING, "stand-in-0001", 0, { 0 } },       /* Identity */
    { 0x400b, T_UINT32, NULL, 0, { 0 } },                  /* EClrMetaCrc */
    { 0x400d, T_UINT64, NULL, 0, { 0 } },                  /* EClrImageTime */
    { 0x400e, T_STRING, "BootProject", 0, { 0 } },         /* EClrBootProjName */
};
enum { ATTRIBUTE_COUNT = sizeof attributes / sizeof attributes[0] };

static CObject *attribute_find(int16_t code)
{
    static int ready;
    if (!ready) {
        ready = 1;
        for (int i = 0; i < ATTRIBUTE_COUNT; i++) {
            if (attributes[i].text)
                cobject_set_text(&attributes[i].value, attributes[i].text, (int32_t)strlen(attributes[i].text), ENC_UTF8);
            else
                cobject_set(&attributes[i].value, attributes[i].type, &attributes[i].number, sizeof attributes[i].number);
        }
    }
    for (int i = 0; i < ATTRIBUTE_COUNT; i++)
        if (attributes[i].code == code)
            return &attributes[i].value;
    return NULL;
}

uint8_t DeviceAttributeServiceGetService(const CPlci *p, void **service) { return get_service(p, service); }
void DeviceAttributeServiceDelete(void *service) { free(service); }

void DeviceAttributeServiceGetAttributes(CPlci *p, void *service, const CArray *codes, CArray *values)
{
    (void)service;
    LOCK_DEVICE;
    for (uint32_t i = 0; i < CArrayGetSizeInt16(codes); i++) {
        CObject value = { 0 };
        int16_t code = CArrayGetElementInt16(codes, i);
        if (code == ATTRIBUTE_PLC_STATE) {
            int32_t state = device.state;
            cobject_set(&value, T_INT32, &state, sizeof state);
        } else if (code == ATTRIBUTE_IMAGE_ON_PLC) {
            uint8_t present = device.boot_project != 0;
            cobject_set(&value, T_BOOL, &present, sizeof present);
        } else if (attribute_find(code)) {
            cobject_copy(&value, attribute_find(code));
        } else {
            fail(p, PLCI_ERROR, ERR_UNKNOWN_ATTRIBUTE, code);
            return;
        }
        carray_push(values, &value);
        cobject_clear(&value);
    }
}

void DeviceAttributeServiceSetAttributes(CPlci *p, void *service, const CArray *codes, const CArray *values)
{
    (void)service;
    LOCK_DEVICE;
    uint32_t count = CArrayGetSizeInt16(codes);
    if (count != CArrayGetSizeCObject(values)) {
        fail(p, PLCI_ERROR, ERR_VALUE_COUNT, 0);
        return;
    }
    for (uint32_t i = 0; i < count; i++) {
        int16_t code = CArrayGetElementInt16(codes, i);
        if (code == ATTRIBUTE_PLC_STATE || code == ATTRIBUTE_IMAGE_ON_PLC) {
            fail(p, PLCI_ERROR, ERR_READ_ONLY_ATTRIBUTE, code);
            return;
        }
        if (!attribute_find(code)) {
            fail(p, PLCI_ERROR, ERR_UNKNOWN_ATTRIBUTE, code);
            return;
        }
    }
    for (uint32_t i = 0; i < count; i++)
        cobject_copy(attribute_find(CArrayGetElementInt16(codes, i)), carray_elem(values, i));
}

/* ---- MetaDataParser: the element tree of the stand-in's metadata text (DESIGN.md) ---- */

enum { K_RESOURCE, K_TASK, K_PROGRAM, K_STRUCT, K_ARRAY, K_STRING, K_ELEMENTARY, K_COUNT };
static const char *const kind_names[] = { "resource", "task", "program", "struct", "array", "string", "elementary" };
static const int kind_types[] = { T_NONE, T_NONE, T_NONE, T_STRUCT, T_ARRAY, T_STRING, T_NONE };
static const struct { const char *name; int type; } iec_types[] = {
    { "BOOL", T_BOOL }, { "SINT", T_SBYTE }, { "USINT", T_BYTE }, { "BYTE", T_BYTE },
    { "INT", T_INT16 }, { "UINT", T_UINT16 }, { "WORD", T_UINT16 }, { "DINT", T_INT32 },
    { "UDINT", T_UINT32 }, { "DWORD", T_UINT32 }, { "LINT", T_INT64 }, { "ULINT", T_UINT64 },
    { "LWORD", T_UINT64 }, { "REAL", T_FLOAT }, { "LREAL", T_DOUBLE }, { "CHAR", T_CHAR },
};

typedef struct MetaElement {
    int kind, data_type, opc;
    CString name, type_name, array_type_name, path;
    uint32_t lower, upper, size, depth, fields;
    int16_t bit; /* -1 without bit= */
    struct MetaElement *parent, *child, *prev, *next;
} MetaElement;

typedef struct { MetaElement *root; int initialized, error, error_line; } MetaDataParser;
static ErrorData parser_error; /* shared by all parsers */

static int iec_type(const char *name)
{
    for (size_t i = 0; i < sizeof iec_types / sizeof iec_types[0]; i++)
        if (!strcmp(iec_types[i].name, name))
            return iec_types[i].type;
    return T_NONE;
}

static void meta_free(MetaElement *e)
{
    while (e) {
        MetaElement *next = e->next;
        meta_free(e->child);
        free(e->name.data);
        free(e->type_name.data);
        free(e->array_type_name.data);
        free(e->path.data);
        free(e);
        e = next;
    }
}

/* Fills in what depends on the children: the field amount and the data size. An array's
   element is of an elementary type, a string of size=, or the struct its children form. */
static void meta_finish(MetaElement *e)
{
    uint32_t sum = 0;
    for (MetaElement *c = e->child; c; c = c->next) {
        meta_finish(c);
        sum += c->size;
        e->fields++;
    }
    uint32_t element = type_sizes[iec_type(e->type_name.data)];
    if (e->kind == K_ELEMENTARY)
        e->size = element;
    else if (e->kind == K_STRUCT)
        e->size = sum;
    else if (e->kind == K_ARRAY)
        e->size = (e->upper - e->lower + 1) * (element ? element : e->size ? e->size : sum);
}

static void set_text(CString *s, const char *text) { cstring_set(s, text, (int32_t)strlen(text)); }

/* Adds the element of one line below the one before it; gives an error code, 0 if none. */
static int meta_line(MetaDataParser *mp, char *line, MetaElement **last)
{
    size_t indent = strspn(line, " ");
    char *save, *kind = strtok_r(line + indent, " \t\r", &save);
    if (!kind)
        return 0; /* a blank line */
    uint32_t level = (uint32_t)indent / 2;
    if (indent % 2 || (*last ? level < 1 || level > (*last)->depth + 1 : level != 0))
        return ERR_META_INDENT;
    int k = 0;
    while (k < K_COUNT && strcmp(kind, kind_names[k]))
        k++;
    if (k == K_COUNT)
        return ERR_META_KIND;
    char *name = strtok_r(NULL, " \t\r", &save), *type = strtok_r(NULL, " \t\r", &save);
    if (!type)
        return ERR_META_LINE;

    MetaElement *e = calloc(1, sizeof *e), *parent = *last;
    while (parent && parent->depth >= level)
        parent = parent->parent;
    e->kind = k;
    e->depth = level;
    e->bit = -1;
    e->parent = parent;
    if (!parent) {
        mp->root = e;
    } else {
        MetaElement **slot = &parent->child;
        while (*slot) {
            e->prev = *slot;
            slot = &(*slot)->next;
        }
        *slot = e;
    }
    *last = e;
    set_text(&e->name, name);
    set_text(&e->type_name, type);
    set_text(&e->array_type_name, k == K_ARRAY ? type : "");
    if (!parent || !parent->parent) {
        set_text(&e->path, parent ? name : "");
    } else {
        char *path;
        int length = asprintf(&path, "%s%s.%s", parent->path.data, parent->kind == K_ARRAY ? "[%i]" : "", name);
        cstring_set(&e->path, path, length);
        free(path);
    }

    int bounds = 0;
    for (char *option; (option = strtok_r(NULL, " \t\r", &save));) {
        if (!strcmp(option, "opc"))
            e->opc = 1;
        else if (sscanf(option, "lower=%u", &e->lower) == 1)
            bounds |= 1;
        else if (sscanf(option, "upper=%u", &e->upper) == 1)
            bounds |= 2;
        else if (sscanf(option, "size=%u", &e->size) != 1 && sscanf(option, "bit=%hd", &e->bit) != 1)
            return ERR_META_LINE;
    }
    e->data_type = k == K_ELEMENTARY ? iec_type(type) : kind_types[k];
    if (k == K_ELEMENTARY && e->data_type == T_NONE)
        return ERR_META_LINE;
    if (k == K_ARRAY && (bounds != 3 || e->upper < e->lower))
        return ERR_META_BOUNDS;
    return 0;
}

static int meta_parse(MetaDataParser *mp, const CArray *data)
{
    const char *text = data && data->data ? data->data : "", *end = text + CArrayGetSizeByte(data);
    MetaElement *last = NULL;
    mp->error_line = 0;
    for (const char *p = text; p < end;) {
        const char *eol = memchr(p, '\n', (size_t)(end - p));
        if (!eol)
            eol = end;
        char *line = strndup(p, (size_t)(eol - p));
        p = eol + 1;
        mp->error_line++;
        int error = meta_line(mp, line, &last);
        free(line);
        if (error)
            return error;
    }
    if (!mp->root)
        return ERR_META_EMPTY;
    meta_finish(mp->root);
    return 0;
}

uint8_t MetaDataParserGetObject(MetaDataParser **parser)
{
    *parser = calloc(1, sizeof **parser);
    return *parser != NULL;
}

void MetaDataParserDeleteObject(MetaDataParser *mp)
{
    if (mp) {
        meta_free(mp->root);
        free(mp);
    }
}

/* Parses the bytes now and reports an error; GetMetaRoot reports it again. */
void MetaDataParserInit(MetaDataParser *mp, CArray *const *data)
{
    if (!mp)
        return;
    meta_free(mp->root);
    mp->root = NULL;
    mp->initialized = 1;
    mp->error = meta_parse(mp, *data);
    if (mp->error) {
        meta_free(mp->root);
        mp->root = NULL;
        parser_error = (ErrorData){ PLCI_ERROR, mp->error, mp->error_line };
    }
}

MetaElement *MetaDataParserGetMetaRoot(const MetaDataParser *mp)
{
    if (!mp || !mp->initialized) {
        parser_error = (ErrorData){ PLCI_ERROR, ERR_META_NOT_INIT, 0 };
        return NULL;
    }
    if (mp->error) {
        parser_error = (ErrorData){ PLCI_ERROR, mp->error, mp->error_line };
        return NULL;
    }
    return mp->root;
}

void MetaDataParserGetLastError(ErrorData *error) { *error = parser_error; }
void MetaDataParserResetLastError(void) { parser_error = (ErrorData){ 0, 0, 0 }; }

#define META_VALUE(Name, Type, expr)                                                             \
    Type MetaElement##Name(const MetaElement *e) { return e ? (Type)(expr) : 0; }
#define META_TEXT(Name, field)                                                                   \
    void MetaElement##Name(const MetaElement *e, const char **value, int32_t *length)           \
    {                                                                                            \
        *value = e ? e->field.data : "";                                                         \
        *length = e ? e->field.len : 0;                                                          \
    }

META_VALUE(GetDataType, int32_t, e->data_type)
META_VALUE(IsString, uint8_t, e->kind == K_STRING)
META_VALUE(IsStruct, uint8_t, e->kind == K_STRUCT)
META_VALUE(IsArray, uint8_t, e->kind == K_ARRAY)
META_VALUE(IsResource, uint8_t, e->kind == K_RESOURCE)
META_VALUE(IsElementary, uint8_t, e->kind == K_ELEMENTARY)
META_VALUE(IsValueType, uint8_t, e->kind == K_ELEMENTARY || e->kind == K_STRUCT)
META_VALUE(IsProgram, uint8_t, e->kind == K_PROGRAM)
META_VALUE(IsTask, uint8_t, e->kind == K_TASK)
META_VALUE(IsOPC, uint8_t, e->opc)
META_VALUE(GetLowerBound, uint32_t, e->lower)
META_VALUE(GetUpperBound, uint32_t, e->upper)
META_VALUE(GetDataSize, uint32_t, e->size)
META_VALUE(GetBitPosition, int16_t, e->bit)
META_VALUE(GetInstancePathDepth, uint32_t, e->depth)
META_VALUE(GetFieldAmount, uint32_t, e->fields)
META_VALUE(GetParent, const MetaElement *, e->parent)
META_VALUE(GetChild, const MetaElement *, e->child)
META_VALUE(GetPreviousElement, const MetaElement *, e->prev)
META_VALUE(GetNextElement, const MetaElement *, e->next)
META_TEXT(GetInstancePath, path)
META_TEXT(GetName, name)
META_TEXT(GetTypeName, type_name)
META_TEXT(GetArrayTypeName, array_type_name)
