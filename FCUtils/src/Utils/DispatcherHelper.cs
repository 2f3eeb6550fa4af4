/*
 * Lets work already queued on the current thread's dispatcher run before returning, by pushing a
 * nested frame that a Background-priority callback ends.
 */
using System.Windows.Threading;

namespace Utils
{
    public class DispatcherHelper
    {
        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperation oper = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback,  frame);
            Dispatcher.PushFrame(frame);
            //PushFrame blocks until all previously queued operations have run!
            if(oper.Status != DispatcherOperationStatus.Completed)
            {
                // If the frame ended before ExitFrame ran, the still-queued callback is aborted so
                // it does not linger in the dispatcher queue.
                oper.Abort();
            }
        }

        private static object ExitFrame(object state)
        {
            (state as DispatcherFrame).Continue = false;
            return null;
        }
    }
}
