/*
 * Exposes one static event that ContentServerOffline raises with a null sender and null arguments;
 * with no subscribers the call does nothing.
 */
using System;

namespace LandeTec.Events
{
    public static class Events
    {
        public static event EventHandler ContentServerOfflineEvent;

        public static void ContentServerOffline()
        {
            ContentServerOfflineEvent?.Invoke(null, null);
        }
    }
}
