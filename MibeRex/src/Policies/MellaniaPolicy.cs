using System;
using System.Net;
using Polly;

namespace MibeRex.Policies
{
    /// <summary>
    /// Defines the retry strategy for errors communicating with the Api.  Currently set to retry three times
    /// before failing, with the 1st retry at 1 second from failure time, 2nd at 2 seconds from failure time and 3rd at
    /// 3 seconds from failure time.
    /// </summary>
    public static class MellaniaPolicy
    {
        /// <summary>
        /// Only WebException triggers a retry, so any other failure surfaces at once. The total
        /// wait before the last attempt is 1 + 2 + 3 = 6 seconds.
        /// </summary>
        public static AsyncPolicy Retry = Policy.Handle<WebException>()
            .WaitAndRetryAsync(new[] {
                TimeSpan.FromSeconds(1),
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(3),
            });
    }
}
