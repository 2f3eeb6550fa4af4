/*
 * Creates a native window that is never shown and exists only to receive Windows messages, passing
 * each one to a caller-supplied Hook. Create registers a window class whose name comes from a
 * static counter, so each instance gets its own class, and then creates the window on it.
 * ThisWndProc forwards messages to Hook and falls back to DefWindowProc when the hook does not
 * mark them handled. Clear, reached through Dispose or the finalizer, destroys the window and
 * unregisters its class.
 */
using System;

namespace Utils
{
  public class FakeWindow : IDisposable
  {
    private static int classNo;
    private const string classNamePrefix = "TaskLauncher_FakeWnd_";
    /// <summary>
    /// Holds the delegate whose function pointer was registered with the class, so the garbage
    /// collector cannot collect it while the native window can still call it.
    /// </summary>
    private NativeMethods.WndProc thisWndProc;
    private IntPtr hWnd = IntPtr.Zero;
    private string className;

    public delegate IntPtr WndProcHook(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);
    public WndProcHook Hook { get; set; }

    public FakeWindow()
    {
    }
    
    ~FakeWindow()
    {
      Clear();
    }

    public void Dispose()
    {
      Clear();
      GC.SuppressFinalize(this);
    }

    public void Clear()
    {
      if (hWnd != IntPtr.Zero) {
        NativeMethods.DestroyWindow(hWnd);
        hWnd = IntPtr.Zero;
        // Each window has its own class, so the class goes with it.
        NativeMethods.UnregisterClass(className, System.Runtime.InteropServices.Marshal.GetHINSTANCE(GetType().Module));
        thisWndProc = null;
        Hook = null;
      }
    }

    public IntPtr Create()
    {
      // Calling Create again while the window exists returns the same handle rather than
      // registering a second class.
      if (hWnd != IntPtr.Zero)
        return hWnd;
      var hInst = System.Runtime.InteropServices.Marshal.GetHINSTANCE(GetType().Module);
      var cn = className = classNamePrefix + classNo++;
      if (RegisterClass(hInst, cn) == 0 && System.Runtime.InteropServices.Marshal.GetLastWin32Error() != 1410) // ERROR_CLASS_ALREADY_EXISTS
        return IntPtr.Zero;
      hWnd = NativeMethods.CreateWindowEx(0, cn, string.Empty, 0xCF0000, // WS_OVERLAPPEDWINDOW
        -1, -1, -1, -1, IntPtr.Zero, IntPtr.Zero, hInst, IntPtr.Zero);
      if (hWnd != IntPtr.Zero)
        NativeMethods.UpdateWindow(hWnd);
      return hWnd;
    }

    private ushort RegisterClass(IntPtr hInstance, string cn)
    {
      var wcex = new NativeMethods.WNDCLASSEX {
        cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.WNDCLASSEX)),
        style = 3, // CS_HREDRAW | CS_VREDRAW
        lpfnWndProc = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(thisWndProc = ThisWndProc),
        cbClsExtra = 0,
        cbWndExtra = 0,
        hInstance = hInstance,
        hIcon = IntPtr.Zero,
        hCursor = NativeMethods.LoadCursor(IntPtr.Zero, 32512), // IDC_ARROW
        hbrBackground = (IntPtr)6, // COLOR_WINDOW + 1
        lpszMenuName = null,
        lpszClassName = cn,
        hIconSm = IntPtr.Zero
      };
      return NativeMethods.RegisterClassEx(ref wcex);
    }

    private IntPtr ThisWndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
    {
      bool handled = false;
      // With no Hook, or a hook that leaves handled false, the hook's result is ignored and
      // default processing runs.
      IntPtr res = Hook?.Invoke(hWnd, msg, wParam, lParam, ref handled) ?? IntPtr.Zero;
      return handled ? res : NativeMethods.DefWindowProc(hWnd, (uint)msg, wParam, lParam);
    }
  } // FakeWindow
} // Utils
