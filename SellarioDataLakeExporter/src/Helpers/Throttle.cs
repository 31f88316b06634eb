/*
 * Runs an action only if more than the set delay has passed since the last run. Calls that come
 * sooner are dropped, not queued or retried.
 */
using System;

namespace Sellario.DataLakeExporter.Helpers
{
    internal class Throttle
    {
        private TimeSpan delay;
        private DateTime lastSent;

        public Throttle(TimeSpan delay)
        {
            this.delay = delay;
            this.lastSent = DateTime.Now.Subtract(delay);
        }

        public void Run(Action action)
        {
            if (DateTime.Now.Subtract(lastSent) > delay)
            {
                lastSent = DateTime.Now;
                action();
            }
        }
    }
}
