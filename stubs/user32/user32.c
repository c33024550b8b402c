/* Stand-in for the user32 calls of WFCLControl's message hook (Linux has no user32).
   It keeps the hook procedure of the one hook it sets; no window messages reach it here. */
#include <stddef.h>

static void *hook_proc;

void *SetWindowsHookEx(int idHook, void *lpfn, void *hMod, unsigned int dwThreadId)
{
    hook_proc = lpfn;
    return lpfn ? &hook_proc : NULL;
}

int UnhookWindowsHookEx(void *hhk)
{
    if (hhk != &hook_proc || hook_proc == NULL)
        return 0;
    hook_proc = NULL;
    return 1;
}

void *CallNextHookEx(void *hhk, int nCode, void *wParam, void *lParam)
{
    return NULL;
}
