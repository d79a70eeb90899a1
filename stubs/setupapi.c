/* Stand-in for Windows' setupapi.dll, not the real library: only SetupCopyOEMInf, which copies an INF into the
   driver store $SystemRoot/INF as oemN.inf, the same store that the pnputil.exe stand-in fills.
   Built into libsetupapi.so, which Mono loads for setupapi.dll from LD_LIBRARY_PATH. */
#include <dirent.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_INVALID_DATA 13
#define ERROR_INVALID_FLAGS 1004
/* The copy styles that SetupCopyOEMInf takes: SP_COPY_DELETESOURCE, SP_COPY_REPLACEONLY, SP_COPY_NOOVERWRITE and
   SP_COPY_OEMINF_CATALOG_ONLY. This stand-in refuses any other flag and carries out none of these. */
#define COPY_STYLES 0x4000B

static char *read_file(const char *path, long *size) {
    FILE *file = fopen(path, "rb");
    char *data = NULL;
    if (file == NULL) return NULL;
    if (fseek(file, 0, SEEK_END) == 0 && (*size = ftell(file)) >= 0 && fseek(file, 0, SEEK_SET) == 0
        && (data = malloc(*size + 1)) != NULL) {
        if (fread(data, 1, *size, file) == (size_t)*size) {
            data[*size] = '\0';
        } else {
            free(data);
            data = NULL;
        }
    }
    fclose(file);
    return data;
}

/* Whether the [Version] section holds a Signature entry. */
static int has_signature(char *text) {
    int in_version = 0;
    for (char *line = strtok(text, "\r\n"); line != NULL; line = strtok(NULL, "\r\n")) {
        line += strspn(line, " \t");
        if (*line == '[') {
            in_version = strncasecmp(line, "[Version]", 9) == 0;
        } else if (in_version && strncasecmp(line, "Signature", 9) == 0 && line[9 + strspn(line + 9, " \t")] == '=') {
            return 1;
        }
    }
    return 0;
}

static int write_file(const char *path, const char *data, long size) {
    FILE *file = fopen(path, "wb");
    int written;
    if (file == NULL) return 0;
    written = fwrite(data, 1, size, file) == (size_t)size;
    return fclose(file) == 0 && written;
}

int SetupCopyOEMInf(const char *source_inf, const char *media_location, int media_type, int copy_style,
                    char *destination_inf, int destination_size, int *required_size, char **destination_component) {
    const char *root = getenv("SystemRoot");
    char source[4096], store[4096], stored[4400];
    char *data, *stored_data, *text;
    long size, stored_size;
    int valid, found = 0;
    DIR *dir;
    struct dirent *entry;

    if (copy_style & ~COPY_STYLES) {
        errno = ERROR_INVALID_FLAGS;
        return 0;
    }
    snprintf(source, sizeof source, "%s", source_inf);
    for (char *c = source; *c; c++) {
        if (*c == '\\') *c = '/';
    }
    if ((data = read_file(source, &size)) == NULL) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    text = strdup(data);
    valid = text != NULL && has_signature(text);
    free(text);
    if (!valid) {
        free(data);
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    if (root == NULL) {
        free(data);
        errno = ERROR_PATH_NOT_FOUND;
        return 0;
    }
    snprintf(store, sizeof store, "%s/INF", root);
    mkdir(store, 0755);

    /* An INF whose bytes already stand in the store is not copied again. */
    if ((dir = opendir(store)) != NULL) {
        while (!found && (entry = readdir(dir)) != NULL) {
            size_t length = strlen(entry->d_name);
            if (strncmp(entry->d_name, "oem", 3) != 0 || length < 4 || strcmp(entry->d_name + length - 4, ".inf") != 0) continue;
            snprintf(stored, sizeof stored, "%s/%s", store, entry->d_name);
            if ((stored_data = read_file(stored, &stored_size)) != NULL) {
                found = stored_size == size && memcmp(stored_data, data, size) == 0;
                free(stored_data);
            }
        }
        closedir(dir);
    }
    if (!found) {
        struct stat info;
        int n = 0;
        do {
            snprintf(stored, sizeof stored, "%s/oem%d.inf", store, n++);
        } while (stat(stored, &info) == 0);
        if (!write_file(stored, data, size)) {
            int error = errno;
            free(data);
            errno = error;
            return 0;
        }
    }
    free(data);
    if (required_size != NULL) *required_size = (int)strlen(stored) + 1;
    return 1;
}
