/*
 * Checks that each Tracer call writes its line to the configured log file, and that raising the
 * root level to Error hides Info lines. A fresh marker on every message keeps lines from earlier
 * runs in the same file from satisfying the assertions.
 */
using System;
using System.IO;
using ElreVan.Utilities;
using Xunit;

namespace Service.Tests
{
    public class TracerTests
    {
        [Fact]
        public void InitializeTracer_LogCallsWriteToConfiguredFile()
        {
            Tracer.InitializeTracer();
            string marker = Guid.NewGuid().ToString("N");
            Tracer.LogEntrace("in-" + marker, null, 5);
            Tracer.Log("info-" + marker);
            Tracer.LogCriticalInfo("critical-" + marker);
            Tracer.LogException(new InvalidOperationException("boom-" + marker));
            string text = File.ReadAllText(Tracer.GetLogPath());
            // The entry line has the form "Enter" plus the name and a " | " before the passed
            // value, here 5.
            Assert.Contains("Enter in-" + marker + " | 5", text);
            Assert.Contains("INFO info-" + marker, text);
            Assert.Contains("ERROR critical-" + marker, text);
            Assert.Contains("boom-" + marker, text);

            // Raising the root level hides Info lines but keeps Error lines.
            Tracer.SetLogLevel(log4net.Core.Level.Error);
            // The finally block puts the level back to All, so a failing assertion does not leave
            // later logging filtered.
            try
            {
                Tracer.Log("hidden-" + marker);
                Assert.DoesNotContain("hidden-" + marker, File.ReadAllText(Tracer.GetLogPath()));
            }
            finally { Tracer.SetLogLevel(log4net.Core.Level.All); }
        }
    }
}
