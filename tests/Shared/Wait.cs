// Test helper: waits until what another thread (or a window's message loop) does has happened.
using System;
using System.Threading;
using Xunit;

namespace Shared
{
    public static class Wait
    {
        /// <summary>Asks done until it is true, running pump in between when given (e.g. Application.DoEvents);
        /// fails the test with the text "what" after the given seconds.</summary>
        public static void Until(Func<bool> done, string what, int seconds = 30, Action pump = null)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < until, what);
                pump?.Invoke();
                Thread.Sleep(pump == null ? 100 : 20);
            }
        }
    }
}
