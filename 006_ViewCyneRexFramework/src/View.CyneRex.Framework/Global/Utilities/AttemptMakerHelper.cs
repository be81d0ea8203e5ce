using System;
using System.Threading;

namespace Global.Utilities
{
    public static class AttemptMakerHelper
    {
        /// <summary>
        /// Runs action until it succeeds, at most maxAttempt times; the last failure is thrown.
        /// </summary>
        public static T AttemptAction<T>(Func<T> action, int maxAttempt)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return action();
                }
                catch (Exception) when (attempt < maxAttempt)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }

        public static void AttemptAction(Action action, int maxAttempt)
        {
            AttemptAction(() =>
            {
                action();
                return true;
            }, maxAttempt);
        }
    }
}
