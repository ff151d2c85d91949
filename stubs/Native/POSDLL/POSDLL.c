/* Stand-in for the SNBC receipt printer library POSDLL.dll used by 001 SNBCPrinter and SNBCCashDrawer.
   Built into libPOSDLL.so by stubs/Native/Native.targets.
   No printer here: what the printer would print is appended to the file named by the environment variable
   POSDLL_OUTPUT (default "posdll_output.txt" in the current directory): text as printed, a line "[cut m d]"
   per cut, "[bitmap path]" per image and "[drawer n on off]" per drawer kick. POS_Open fails (returns -1)
   when that file can't be opened, as when the printer is not there. Calls return POS_SUCCESS (1001) or
   POS_FAIL (1002); all but POS_Open need the port open. */
#include <stdio.h>
#include <stdlib.h>

#define POS_SUCCESS 1001
#define POS_FAIL 1002

static FILE *out;

static int put(const char *fmt, const char *s, int a, int b)
{
    if (!out) return POS_FAIL;
    fprintf(out, fmt, s, a, b);
    fflush(out);
    return POS_SUCCESS;
}

int POS_Open(const char *name, int baud, int dataBits, int stopBits, int parity, int param)
{
    const char *file = getenv("POSDLL_OUTPUT");
    if (out) fclose(out);
    out = fopen(file && *file ? file : "posdll_output.txt", "a");
    return out ? 1 : -1;
}

int POS_Close(void)
{
    if (!out) return POS_FAIL;
    fclose(out);
    out = NULL;
    return POS_SUCCESS;
}

int POS_Reset(void) { return out ? POS_SUCCESS : POS_FAIL; }
int POS_SetMode(int mode) { return out && (mode == 0 || mode == 1) ? POS_SUCCESS : POS_FAIL; }
int POS_SetMotionUnit(int x, int y) { return out ? POS_SUCCESS : POS_FAIL; }
int POS_SetRightSpacing(int d) { return out ? POS_SUCCESS : POS_FAIL; }
int POS_SetLineSpacing(int d) { return out ? POS_SUCCESS : POS_FAIL; }
int POS_S_SetAreaWidth(int w) { return out ? POS_SUCCESS : POS_FAIL; }
int POS_PL_Print(void) { return out ? POS_SUCCESS : POS_FAIL; }
int POS_PL_Clear(void) { return out ? POS_SUCCESS : POS_FAIL; }

int POS_CutPaper(int mode, int distance) { return put("[cut %s%d %d]\n", "", mode, distance); }
int POS_FeedLine(void) { return put("%s\n", "", 0, 0); }

int POS_S_TextOut(const char *text, int orgx, int widthTimes, int heightTimes, int fontType, int fontStyle)
{
    return put("%s", text, 0, 0);
}

int POS_Raster_DownloadAndPrintBmp(const char *path, int orgx)
{
    FILE *f = fopen(path, "rb");
    if (!f) return POS_FAIL;
    fclose(f);
    return put("[bitmap %s]\n", path, 0, 0);
}

int POS_KickOutDrawer(int id, int onTimes, int offTimes)
{
    if (!out || (id != 0 && id != 1)) return POS_FAIL;
    fprintf(out, "[drawer %d %d %d]\n", id, onTimes, offTimes);
    fflush(out);
    return POS_SUCCESS;
}
