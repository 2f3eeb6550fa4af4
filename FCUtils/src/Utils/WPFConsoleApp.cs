/*
 * Hosts a WPF Application on its own STA thread so non-WPF code can use WPF resources and windows.
 * Create blocks until the instance exists, and other threads reach it through DispatchToApp, which
 * runs work synchronously on the application thread.
 */
using System.Threading;
using System.Windows;

namespace Utils
{
    public class WPFConsoleApp : Application
    {
        private WPFConsoleApp(string[] resList)
        {
            // With explicit shutdown, Run keeps going after windows close, so the thread lives
            // until Shutdown is called, as Close does.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            foreach(string resString in resList)
            {
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new System.Uri(resString, System.UriKind.Absolute) });
            }
        }

        public static WPFConsoleApp Create(string[] resList)
        {
            WPFConsoleApp app = null;
            var splashStart = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                app = new WPFConsoleApp(resList);
                splashStart.Set();
                app.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            splashStart.WaitOne();
            return app;
        }

        public void Close()
        {
            DispatchToApp(() => { Shutdown(); });
        }

        public void DispatchToApp(System.Action action)
        {
            Dispatcher.Invoke(action);
        }
    }
}
