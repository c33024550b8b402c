/*
 * Installs a single WH_GETMESSAGE hook, on the thread that first calls CreateMessageHook, and
 * shares it among all WFCLControl instances. The hook handle g_hHook and the control list
 * s_ControlHandles are shared statics, both guarded by s_hHookLock. CreateMessageHook sets the
 * hook only while g_hHook is zero. On a Tab key-up taken from that thread's queue, the hook
 * procedure lets the first listed control that contains the focus move it, and it always hands the
 * message on through CallNextHookEx.
 */
using System;
using System.Runtime.InteropServices;

public partial class WFCLControl
{
    /// <summary>
    /// Sets the thread's message hook, once for all controls of s_ControlHandles.
    /// </summary>
    protected void CreateMessageHook()
    {
        System.Threading.Monitor.Enter(s_hHookLock);

        if (NativeMethods.g_hHook == IntPtr.Zero)
        {
            // A zero module handle together with the native id of the current thread hooks only
            // the messages this thread takes from its queue; a managed thread id would not do
            // here. If the call fails, g_hHook stays zero and the next call tries again.
            NativeMethods.g_hHook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_GETMESSAGE, NativeMethods.s_hookProc, IntPtr.Zero, AppDomain.GetCurrentThreadId());
        }
        System.Threading.Monitor.Exit(s_hHookLock);
    }
}

public static class NativeMethods
{
    public const int WH_GETMESSAGE = 3;
    public const uint WM_KEYUP = 0x0101;
    public const int VK_TAB = 0x09;

    public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

    public static IntPtr g_hHook = IntPtr.Zero;

    // Kept alive as long as the hook is set.
    public static readonly HookProc s_hookProc = GetMsgProc;

    [StructLayout(LayoutKind.Sequential)]
    private struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public int ptX;
        public int ptY;
    }

    [DllImport("user32.dll")]
    public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    /// On the Tab key's key-up, moves the focus within the control that holds it.
    private static unsafe IntPtr GetMsgProc(int nCode, IntPtr wParam, IntPtr lParam)
    {
        MSG* msg = (MSG*)lParam;
        if ((nCode >= 0) && (msg->message == WM_KEYUP) && (msg->wParam == (IntPtr)VK_TAB))
        {
            System.Threading.Monitor.Enter(WFCLControl.s_hHookLock);
            foreach (WFCLControl control in WFCLControl.s_ControlHandles)
            {
                if (control.ContainsFocus)
                {
                    control.ApplyTabKeyUp();
                    break;
                }
            }
            System.Threading.Monitor.Exit(WFCLControl.s_hHookLock);
        }
        return CallNextHookEx(g_hHook, nCode, wParam, lParam);
    }
}
