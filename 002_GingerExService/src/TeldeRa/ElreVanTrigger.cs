/*
 * Base contract for triggers: validate settings, then schedule a job type.
 */
using System;
namespace TeldeRa
{
    public abstract class ElreVanTrigger
    {
        internal abstract DateTimeOffset? SetTrigger(string jobId, Type jobType);

        internal abstract void Validate();

    }
}
