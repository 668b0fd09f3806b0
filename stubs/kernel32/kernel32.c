/*
 * Stand-in for the few kernel32 calls that NtleaManager and Uninstall make, for running them
 * under Mono off Windows (built into libkernel32.so, which Mono's DllImport("kernel32") finds):
 *   GetWindowsDirectory                  - the WINDIR environment variable;
 *   LoadLibrary / LoadLibraryEx / FreeLibrary - read a PE file into memory (nothing is run, so
 *                                        LoadLibraryEx's flags change nothing);
 *   EnumResourceTypes / Names / Languages - walk that file's resource directory and call back.
 * A type or a name is an integer id passed as the pointer value, or else a pointer to its
 * UTF-16 name, as on Windows.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int (*EnumTypeProc)(void *module, void *type, void *param);
typedef int (*EnumNameProc)(void *module, void *type, void *name, void *param);
typedef int (*EnumLangProc)(void *module, void *type, void *name, uint16_t language, void *param);

struct module {
    unsigned char *data;
    uint32_t size;
    uint32_t resources;   /* file offset of the root resource directory, 0 when there is none */
    uint16_t **names;     /* UTF-16 copies of the names handed to callbacks, freed with the module */
    int name_count;
};

unsigned int GetWindowsDirectory(char *buffer, int count)
{
    const char *windir = getenv("WINDIR");
    if (windir == NULL)
        windir = "";
    if (count > 0) {
        strncpy(buffer, windir, count - 1);
        buffer[count - 1] = 0;
    }
    return (unsigned int)strlen(windir);
}

static int in_file(struct module *m, uint32_t offset, uint32_t length)
{
    return offset <= m->size && length <= m->size - offset;
}

static uint16_t u16(struct module *m, uint32_t offset)
{
    return in_file(m, offset, 2) ? (uint16_t)(m->data[offset] | m->data[offset + 1] << 8) : 0;
}

static uint32_t u32(struct module *m, uint32_t offset)
{
    return in_file(m, offset, 4) ? (uint32_t)u16(m, offset) | (uint32_t)u16(m, offset + 2) << 16 : 0;
}

/* Maps the resource directory's RVA (data directory 2) to its file offset through the section table. */
static uint32_t find_resources(struct module *m)
{
    uint32_t pe = u32(m, 0x3c), optional = pe + 24, directories, sections, rva;
    uint16_t magic = u16(m, optional);
    int i;
    if (u16(m, 0) != 0x5a4d || u32(m, pe) != 0x4550)
        return 0;
    directories = optional + (magic == 0x20b ? 112 : 96);
    if (u32(m, directories - 4) < 3)
        return 0;
    rva = u32(m, directories + 2 * 8);
    sections = optional + u16(m, pe + 20);
    for (i = 0; rva != 0 && i < u16(m, pe + 6); i++) {
        uint32_t section = sections + i * 40;
        uint32_t start = u32(m, section + 12), length = u32(m, section + 16);
        if (u32(m, section + 8) > length)
            length = u32(m, section + 8);
        if (rva >= start && rva < start + length)
            return rva - start + u32(m, section + 20);
    }
    return 0;
}

void *LoadLibrary(const char *path)
{
    struct module *m;
    FILE *file = fopen(path, "rb");
    long size;
    if (file == NULL)
        return NULL;
    m = calloc(1, sizeof *m);
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    m->size = size > 0 ? (uint32_t)size : 0;
    m->data = malloc(m->size + 1);
    if (fread(m->data, 1, m->size, file) != m->size || u16(m, 0) != 0x5a4d) {
        fclose(file);
        free(m->data);
        free(m);
        return NULL;
    }
    fclose(file);
    m->resources = find_resources(m);
    return m;
}

void *LoadLibraryEx(const char *path, void *file, unsigned int flags)
{
    return LoadLibrary(path);
}

int FreeLibrary(void *module)
{
    struct module *m = module;
    int i;
    if (m == NULL)
        return 0;
    for (i = 0; i < m->name_count; i++)
        free(m->names[i]);
    free(m->names);
    free(m->data);
    free(m);
    return 1;
}

/* The id, or a UTF-16 copy of the name, of the entry at the given file offset. */
static void *entry_key(struct module *m, uint32_t entry)
{
    uint32_t name = u32(m, entry), string, i;
    uint16_t length, *copy;
    if (!(name & 0x80000000))
        return (void *)(uintptr_t)(name & 0xffff);
    string = m->resources + (name & 0x7fffffff);
    length = u16(m, string);
    copy = calloc(length + 1, 2);
    for (i = 0; i < length; i++)
        copy[i] = u16(m, string + 2 + 2 * i);
    m->names = realloc(m->names, (m->name_count + 1) * sizeof *m->names);
    m->names[m->name_count++] = copy;
    return copy;
}

static int key_matches(struct module *m, uint32_t entry, const void *key)
{
    uint32_t name = u32(m, entry), string, i;
    const uint16_t *text = key;
    if ((uintptr_t)key < 0x10000)
        return !(name & 0x80000000) && (name & 0xffff) == (uintptr_t)key;
    if (!(name & 0x80000000))
        return 0;
    string = m->resources + (name & 0x7fffffff);
    for (i = 0; i < u16(m, string); i++)
        if (text[i] != u16(m, string + 2 + 2 * i))
            return 0;
    return text[i] == 0;
}

static uint32_t entry_count(struct module *m, uint32_t directory)
{
    return (uint32_t)u16(m, directory + 12) + u16(m, directory + 14);
}

/* The file offset of the subdirectory that the entry for key points to, 0 when there is none. */
static uint32_t subdirectory(struct module *m, uint32_t directory, const void *key)
{
    uint32_t i, entry, target;
    for (i = 0; directory != 0 && i < entry_count(m, directory); i++) {
        entry = directory + 16 + i * 8;
        target = u32(m, entry + 4);
        if (key_matches(m, entry, key) && (target & 0x80000000))
            return m->resources + (target & 0x7fffffff);
    }
    return 0;
}

int EnumResourceTypes(void *module, EnumTypeProc callback, void *param)
{
    struct module *m = module;
    uint32_t i;
    if (m == NULL || m->resources == 0)
        return 0;
    for (i = 0; i < entry_count(m, m->resources); i++)
        if (!callback(module, entry_key(m, m->resources + 16 + i * 8), param))
            return 0;
    return 1;
}

int EnumResourceNames(void *module, void *type, EnumNameProc callback, void *param)
{
    struct module *m = module;
    uint32_t i, directory;
    if (m == NULL || (directory = subdirectory(m, m->resources, type)) == 0)
        return 0;
    for (i = 0; i < entry_count(m, directory); i++)
        if (!callback(module, type, entry_key(m, directory + 16 + i * 8), param))
            return 0;
    return 1;
}

int EnumResourceLanguages(void *module, void *type, void *name, EnumLangProc callback, void *param)
{
    struct module *m = module;
    uint32_t i, directory;
    if (m == NULL || (directory = subdirectory(m, subdirectory(m, m->resources, type), name)) == 0)
        return 0;
    for (i = 0; i < entry_count(m, directory); i++)
        if (!callback(module, type, name, u16(m, directory + 16 + i * 8), param))
            return 0;
    return 1;
}
