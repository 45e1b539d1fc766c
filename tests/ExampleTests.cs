/*
 * Tests of the example program and of the GetSysTick function block. The first test runs
 * Example.dll as a child process and parses the sample lines it prints. The other two set one of
 * the block's last readings close to the 32-bit limit and call __Process to check the wrap
 * counters.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using CalraZo;
using Xunit;

namespace Eclr.Tests
{
    public class ExampleTests
    {
        /// <summary>
        /// Reads the decimal number after "name=" in a sample line. If the name is absent,
        /// Groups[1] is empty and uint.Parse throws, which fails the test.
        /// </summary>
        static uint Value(string line, string name)
        {
            return uint.Parse(Regex.Match(line, name + "=(\\d+)").Groups[1].Value);
        }

        [Fact]
        public void ExampleRunsTheFunctionBlockOnItsTaskAndStopsTheResource()
        {
            // The argument 2 makes Main print two samples, one second apart, before it calls the
            // Stop and TerminateTasks exports.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "Example.dll 2");
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.RedirectStandardOutput = true;
            Process example = Process.Start(start);
            // The output is read to its end before WaitForExit, so the child never blocks on a
            // full output pipe.
            string output = example.StandardOutput.ReadToEnd();
            Assert.True(example.WaitForExit(30000));
            Assert.Equal(0, example.ExitCode);

            string[] lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            string[] samples = lines.Where(l => l.Contains("PlcSysTickCntMilliseconds=")).ToArray();
            Assert.Equal(2, samples.Length);
            // The two samples are one second apart, so the millisecond count should rise by about
            // 1000. The range 700 to 1500 allows for sleep and thread timing.
            uint rise = Value(samples[1], "PlcSysTickCntMilliseconds") - Value(samples[0], "PlcSysTickCntMilliseconds");
            Assert.InRange(rise, 700u, 1500u);
            Assert.InRange(Value(samples[1], "DifferenceMilliseconds"), 9u, 60u);
            Assert.Equal(4294967295u, Value(samples[1], "OverflowValue"));
            // The last line is printed after Stop, so only modeSTOP is expected to be set.
            Assert.Contains("modeRUN=0 modeSTOP=1 modeHALT=0", lines.Last());
        }

        [Fact]
        public void FunctionBlockCountsAMillisecondWrapAndAddsTheWrappedSpan()
        {
            JalleRixBasicLANVOZO_FB_GetSysTickV01 fb = new JalleRixBasicLANVOZO_FB_GetSysTickV01();
            // above any millisecond value of the 32-bit microsecond counter
            fb.LUDI_MsSysTickCnt_klein_Last = uint.MaxValue;
            fb.__Process();
            Assert.Equal(1u, fb.OUT_LUDI_CntOverflow1);
            // 4294967 is 2^32 microseconds in whole milliseconds. That is the span the block adds
            // on top of the fresh reading when the millisecond value wraps.
            Assert.Equal(4294967u + fb.OUT_LUDI_MsSysTickCnt_klein, fb.OUT_LUDI_PlcSysTickCntMilliseconds);
            // A second call finds no new wrap, so the count stays at 1.
            fb.__Process();
            Assert.Equal(1u, fb.OUT_LUDI_CntOverflow1);
        }

        [Fact]
        public void FunctionBlockTakesTheDifferenceAcrossAWrapOfTheContinuousCounter()
        {
            JalleRixBasicLANVOZO_FB_GetSysTickV01 fb = new JalleRixBasicLANVOZO_FB_GetSysTickV01();
            // The last value starts six steps below the wrap: five steps up to uint.MaxValue, then
            // one more to 0. The expected difference is therefore the new reading plus 6.
            fb.LUDI_MsSysTickCnt_Last = uint.MaxValue - 5;
            fb.__Process();
            Assert.Equal(1u, fb.OUT_LUDI_CntOverflow2);
            Assert.Equal(fb.OUT_LUDI_PlcSysTickCntMilliseconds + 6, fb.OUT_LUDI_DifferenceMilliseconds);
        }
    }
}
