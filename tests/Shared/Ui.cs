// Test helper: runs WinForms code on one STA thread kept for all tests (Mono's WinForms posts to the first UI thread).
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Shared
{
    public static class Ui
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static Thread thread;

        /// <summary>Runs body on the UI thread and waits for it (two minutes at most). While body runs, tick is called
        /// every "interval" ms from its modal loops. What body or the thread's message loop throws is thrown here.</summary>
        public static void Run(Action body, Action tick = null, int interval = 100)
        {
            lock (Queue)
                if (thread == null)
                {
                    thread = new Thread(() =>
                    {
                        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                        foreach (Action a in Queue.GetConsumingEnumerable()) a();
                    }) { IsBackground = true };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
            Exception error = null;
            var done = new ManualResetEvent(false);
            Queue.Add(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = interval };
                timer.Tick += (s, e) => tick?.Invoke();
                ThreadExceptionEventHandler failed = (s, e) => { if (error == null) error = e.Exception; };
                Application.ThreadException += failed;
                timer.Start();
                try { body(); }
                catch (Exception ex) { error = ex; }
                finally
                {
                    timer.Dispose();
                    Application.ThreadException -= failed;
                    done.Set();
                }
            });
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)), "UI thread hung");
            if (error != null) throw new Exception("UI thread failed", error);
        }
    }
}
