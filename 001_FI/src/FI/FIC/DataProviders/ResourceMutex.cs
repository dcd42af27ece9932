using System;
using System.Collections.Generic;

namespace FI.FIC.DataProviders
{
    /// <summary>
    /// Named locks of this server process with a lease: a resource is held by one holder (a
    /// process or run id) until that holder releases it or its lease runs out. Used so that a
    /// snapshot, a scheduled job or a plug-in's work on one resource does not run twice at once.
    /// </summary>
    public static class ResourceMutex
    {
        private class Lease
        {
            public string Holder;
            public DateTime ExpiresUtc;
        }

        private static readonly Dictionary<string, Lease> Held = new Dictionary<string, Lease>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Takes the resource for the holder for timeout seconds (renewed when the holder has it
        /// already). Does not wait: false when another holder's lease is still running.
        /// </summary>
        public static bool GetLock(string resId, string holder, int timeout)
        {
            if (resId == null)
            {
                throw new ArgumentNullException("resId");
            }
            DateTime now = DateTime.UtcNow;
            lock (Held)
            {
                Lease lease;
                if (Held.TryGetValue(resId, out lease) && lease.ExpiresUtc > now
                    && !string.Equals(lease.Holder, holder, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                Held[resId] = new Lease { Holder = holder, ExpiresUtc = now.AddSeconds(Math.Max(1, timeout)) };
                return true;
            }
        }

        /// <summary>Gives the resource up if the holder has it; a lock of another holder stays.</summary>
        public static void ReleaseLock(string resId, string holder)
        {
            if (resId == null)
            {
                return;
            }
            lock (Held)
            {
                Lease lease;
                if (Held.TryGetValue(resId, out lease) && string.Equals(lease.Holder, holder, StringComparison.OrdinalIgnoreCase))
                {
                    Held.Remove(resId);
                }
            }
        }
    }
}
