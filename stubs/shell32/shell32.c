/*
 * Stand-in for Windows' shell32.dll, built into libshell32.so, which Mono loads for
 * DllImport("shell32.dll"). It holds only what src/Classes/Shell32.cs calls:
 * SHGetFileInfo gives placeholder icons (the shell's icon set is not on this machine), and
 * SHFileOperation copies, moves and deletes (to the user's trash) through cp and mv.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

#define SHGFI_ICON 0x100
#define SHGFI_SMALLICON 0x1
#define SHGFI_USEFILEATTRIBUTES 0x10
#define FO_MOVE 0x0001
#define FO_COPY 0x0002
#define FO_DELETE 0x0003
#define PIXELFORMAT_32BPP_ARGB 0x0026200A
#define GDIPLUS_NOT_INITIALIZED 18

/* From libgdiplus: under Mono an HICON is a GDI+ image. */
typedef struct
{
    uint32_t GdiplusVersion;
    void *DebugEventCallback;
    int32_t SuppressBackgroundThread;
    int32_t SuppressExternalCodecs;
} GdiplusStartupInput;

int GdiplusStartup(uintptr_t *puToken, const GdiplusStartupInput *pInput, void *pOutput);
int GdipCreateBitmapFromScan0(int iWidth, int iHeight, int iStride, int iFormat, unsigned char *pScan0, void **ppBitmap);
int GdipBitmapSetPixel(void *pBitmap, int iX, int iY, uint32_t uColor);

typedef struct
{
    void *hIcon;
    int32_t iIcon;
    uint32_t dwAttributes;
    char szDisplayName[256];
    char szTypeName[80];
} SHFILEINFO;

typedef struct
{
    void *hwnd;
    uint32_t wFunc;
    const char *pFrom;
    const char *pTo;
    uint16_t fFlags;
    int32_t fAnyOperationsAborted;
    void *hNameMappings;
    const void *lpszProgressTitle;
} SHFILEOPSTRUCT;

/*
 * Icons are 16x16 with SHGFI_SMALLICON and 32x32 without. With SHGFI_USEFILEATTRIBUTES the file
 * is never opened and every name gets the type icon: a white page with a black outline. Without
 * it the file must exist (a link is followed, and backslashes in the path are read as slashes):
 * a program, an executable file, gets its own icon, a window with a blue title bar; any other
 * file gets the page.
 */
intptr_t SHGetFileInfo(const char *pszPath, uint32_t dwFileAttributes, SHFILEINFO *psfi, uint32_t cbFileInfo, uint32_t uFlags)
{
    int iSize = (uFlags & SHGFI_SMALLICON) ? 16 : 32;
    int bProgram = 0;
    void *pBitmap = NULL;

    if (!(uFlags & SHGFI_ICON))
        return 1;

    if (!(uFlags & SHGFI_USEFILEATTRIBUTES))
    {
        char szPath[4096];
        struct stat st;
        snprintf(szPath, sizeof(szPath), "%s", pszPath);
        for (char *pch = szPath; *pch != '\0'; pch++)
        {
            if (*pch == '\\')
                *pch = '/';
        }
        if (stat(szPath, &st) != 0)
            return 0;
        bProgram = S_ISREG(st.st_mode) && (st.st_mode & S_IXUSR);
    }

    int iLeft = bProgram ? 0 : iSize / 8;
    int iRight = iSize - 1 - iLeft;

    if (GdipCreateBitmapFromScan0(iSize, iSize, 0, PIXELFORMAT_32BPP_ARGB, NULL, &pBitmap) == GDIPLUS_NOT_INITIALIZED)
    {
        /* System.Drawing has not started GDI+ in this process yet: start it, then try again. */
        GdiplusStartupInput input = { 1, NULL, 0, 0 };
        uintptr_t uToken;
        GdiplusStartup(&uToken, &input, NULL);
        GdipCreateBitmapFromScan0(iSize, iSize, 0, PIXELFORMAT_32BPP_ARGB, NULL, &pBitmap);
    }
    if (pBitmap == NULL)
        return 0;

    for (int iY = 0; iY < iSize; iY++)
    {
        for (int iX = iLeft; iX <= iRight; iX++)
        {
            int bEdge = iX == iLeft || iX == iRight || iY == 0 || iY == iSize - 1;
            int bTitle = bProgram && iY < iSize / 4;
            GdipBitmapSetPixel(pBitmap, iX, iY, bEdge ? 0xFF000000 : bTitle ? 0xFF2050C0 : 0xFFFFFFFF);
        }
    }

    psfi->hIcon = pBitmap;
    return 1;
}

/* Runs a program with its arguments, no shell between; 0 when it exits with 0. */
static int Run(char *const argv[])
{
    int iStatus;
    pid_t pid = fork();

    if (pid == 0)
    {
        execvp(argv[0], argv);
        _exit(127);
    }
    if (pid < 0 || waitpid(pid, &iStatus, 0) < 0)
        return -1;

    return (WIFEXITED(iStatus) && WEXITSTATUS(iStatus) == 0) ? 0 : -1;
}

/*
 * pFrom is a list of paths, each ended by a null and the list by one more. FO_COPY and FO_MOVE
 * put each into the folder pTo names, creating it; FO_DELETE moves each into the user's trash.
 * Returns 0 when every item succeeded.
 */
int SHFileOperation(SHFILEOPSTRUCT *lpFileOp)
{
    char szTrash[4096];
    const char *pszDestination = lpFileOp->pTo;
    const char *pszFile;
    int iResult = 0;

    if (lpFileOp->wFunc == FO_DELETE)
    {
        const char *pszDataHome = getenv("XDG_DATA_HOME");
        if (pszDataHome != NULL && pszDataHome[0] != '\0')
            snprintf(szTrash, sizeof(szTrash), "%s/Trash/files", pszDataHome);
        else
            snprintf(szTrash, sizeof(szTrash), "%s/.local/share/Trash/files", getenv("HOME"));
        pszDestination = szTrash;
    }
    else if (lpFileOp->wFunc != FO_COPY && lpFileOp->wFunc != FO_MOVE)
    {
        return -1;
    }

    char *argvMkdir[] = { "mkdir", "-p", "--", (char *)pszDestination, NULL };
    if (Run(argvMkdir) != 0)
        return -1;

    for (pszFile = lpFileOp->pFrom; *pszFile != '\0'; pszFile += strlen(pszFile) + 1)
    {
        char *argvCopy[] = { "cp", "-R", "--", (char *)pszFile, (char *)pszDestination, NULL };
        char *argvMove[] = { "mv", "--", (char *)pszFile, (char *)pszDestination, NULL };
        if (Run(lpFileOp->wFunc == FO_COPY ? argvCopy : argvMove) != 0)
            iResult = -1;
    }

    return iResult;
}
