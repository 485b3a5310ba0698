/*
 * Extends EventArgs with one settable SyncNow flag for handlers to read.
 */
using System;

namespace ValtaDex
{
    public class EventArgsExt : EventArgs
    {
        public bool SyncNow { get; set; }
    }
}
