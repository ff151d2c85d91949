/* Stand-in for the Windows user32.dll calls used by PubConsole GFunc (FindWindow, ShowWindow,
 * SetWindowPos, SendMessage). There are no native top-level windows to look up under Mono, so
 * FindWindow finds none (NULL) and the code opens a new form; the others do nothing. */
#include <stddef.h>

void *FindWindow(const char *className, const char *windowName) { (void)className; (void)windowName; return NULL; }
int ShowWindow(void *hWnd, int nCmdShow) { (void)hWnd; (void)nCmdShow; return 0; }
int SetWindowPos(void *hWnd, int after, int x, int y, int cx, int cy, unsigned int flags)
{ (void)hWnd; (void)after; (void)x; (void)y; (void)cx; (void)cy; (void)flags; return 0; }
void *SendMessage(void *hWnd, int msg, int wparam, int lparam) { (void)hWnd; (void)msg; (void)wparam; (void)lparam; return NULL; }
