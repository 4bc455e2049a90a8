/*
 * Runs an action after a delay: a BackgroundWorker sleeps off the delay, then its completion
 * handler invokes the action.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Nokia.CameraLensBase
{
    public static class Helpers
    {
        public static void ExecuteWithDelay(Action methodToExecute, int delayInMilliseconds)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => { Thread.Sleep(delayInMilliseconds); };
            // Completion fires only after DoWork's sleep returns, which produces the delay.
            worker.RunWorkerCompleted += (s, e) => { methodToExecute.Invoke(); };
            worker.RunWorkerAsync();
        }
    }
}
