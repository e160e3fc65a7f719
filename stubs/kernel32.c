/* Stand-in for kernel32's GetPrivateProfileString, which Mono lacks: wp8svc.exe.config maps
   kernel32.dll to this library. It copies the value of key in [section] of the INI file at
   path (backslashes read as slashes), or def when there is none, and returns its length. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end = s + strlen(s);
    while (isspace((unsigned char)*s))
        s++;
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char file[4096], line[4096];
    const char *value = def ? def : "";
    int in_section = 0;
    snprintf(file, sizeof file, "%s", path);
    for (char *c = file; *c; c++)
        if (*c == '\\')
            *c = '/';
    FILE *f = fopen(file, "r");
    while (f && fgets(line, sizeof line, f)) {
        char *l = trim(line), *eq = strchr(l, '=');
        if (*l == '[') {
            char *close = strchr(l, ']');
            if (close)
                *close = '\0';
            in_section = strcasecmp(trim(l + 1), section) == 0;
        } else if (in_section && eq) {
            *eq = '\0';
            if (strcasecmp(trim(l), key) == 0) {
                value = trim(eq + 1);
                break;
            }
        }
    }
    if (f)
        fclose(f);
    if (size <= 0)
        return 0;
    snprintf(ret, size, "%s", value);
    return (int)strlen(ret);
}
