/* The user's hand on the renderer host under Wine: waits for the top-level window of the given title in the Wine
   session, closes it as its close button would (WM_CLOSE). With a file name after the title, the window is a file
   dialog (any, for an empty title): the name goes into its file name box and the dialog is confirmed as its Open or
   Save button would. Exit code 1 when it does not show within ten seconds. */
#include <windows.h>

static BOOL CALLBACK find_edit(HWND child, LPARAM found)
{
    char name[16];
    if (GetClassNameA(child, name, sizeof name) && !lstrcmpiA(name, "Edit") && IsWindowVisible(child))
    {
        *(HWND *)found = child;
        return FALSE;
    }
    return TRUE;
}

int main(int argc, char **argv)
{
    for (int i = 0; (argc == 2 || argc == 3) && i < 100; i++)
    {
        HWND window = argv[1][0] ? FindWindowA(NULL, argv[1]) : FindWindowA("#32770", NULL);
        HWND edit = NULL;
        if (window && IsWindowVisible(window) && argc == 2)
        {
            PostMessageW(window, WM_CLOSE, 0, 0);
            return 0;
        }
        if (window && IsWindowVisible(window) && (EnumChildWindows(window, find_edit, (LPARAM)&edit), edit))
        {
            SendMessageA(edit, WM_SETTEXT, 0, (LPARAM)argv[2]);
            PostMessageW(window, WM_COMMAND, IDOK, 0);
            return 0;
        }
        Sleep(100);
    }
    return 1;
}
