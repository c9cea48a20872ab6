/*
 * Each test runs a LoggingModel through a CSV logging session. Columns go into LoggingOptions or
 * the trackpad lists. StartLogging arms or opens the session, samples arrive through
 * LoggingCollection or LatestLoggingSample, and StopLogging is awaited before the file is read
 * back. Rows are compared with column 1 (Time) dropped, since it depends on the clock. The last
 * test writes a key into the shared ICModel.CurrentIC settings and removes it in a finally block,
 * so later tests do not see it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonModule;
using CTManagerModule;
using org.mariuszgromada.math.mxparser;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// The manager's CSV logging session (LoggingModel, SingleLogOptionModel). CTManagerModel itself holds WPF fields
    /// (Visibility, Brush), which Mono cannot load: connecting, setting up and streaming through the manager are
    /// checked by reading.
    /// </summary>
    public class CTManagerModuleTests
    {
        /// <summary>A logged column: its Logging sub-option, and the Math node's expression with the arguments it names.</summary>
        private static SingleLogOptionModel Column(string label, string index, string expression = null, bool prevValue = false, params Argument[] arguments)
        {
            // A math column is only set up when an expression is given; the mXparser Expression
            // must already hold every argument the option will later fill.
            SingleLogOptionModel option = new SingleLogOptionModel { Label = label, Index = index };
            if (expression != null)
            {
                option.IsMathDefined = true;
                option.IsPrevValueUsedInMath = prevValue;
                option.MathExpression = new Expression(expression);
                option.MathExpression.addArguments(arguments);
            }
            return option;
        }

        /// <summary>
        /// A new GUID folder for each call keeps tests from reading or appending to another test's
        /// log file.
        /// </summary>
        private static string LogFile() => Path.Combine(Path.GetTempPath(), "ctm_" + Guid.NewGuid().ToString("N"), "IQS_log.csv");

        /// <summary>
        /// Skip(1) drops the header, so the cells are Sample, Time, then one cell per enabled
        /// column in order.
        /// </summary>
        private static string[][] Rows(string file) => File.ReadAllLines(file).Skip(1).Select(l => l.Split(',')).ToArray();

        [Fact]
        public async Task LoggingWritesEachStreamedSampleWithItsComputedColumns()
        {
            // The sample counter starts at initial_stamp_counter, so the two rows below are
            // numbered 7 and 8.
            LoggingModel log = new LoggingModel { FileName = LogFile(), initial_stamp_counter = 7 };
            // Bytes 0x34, 0x12 over index range 0-1 give 4660 (0x1234), so a range with no Endian
            // set is read little-endian.
            log.LoggingOptions.Add(Column("Raw", "0-1"));
            // prevvalue starts at 0, so the first row is 5 * 2 + 0 = 10; it then takes the raw
            // byte 5, not the computed 10.
            log.LoggingOptions.Add(Column("Scaled", "2", "value*2+prevvalue", true, new Argument("value", 0), new Argument("prevvalue", 0)));
            // The hex style writes the value as 0x with two upper-case digits (0xAB, 0x0F).
            log.LoggingOptions.Add(new SingleLogOptionModel { Label = "Flags", Index = "3", DisplayStyle = "hex" });
            // A disabled option gets no header entry and no cell, which is why "Off" is missing
            // below.
            log.LoggingOptions.Add(new SingleLogOptionModel { Label = "Off", Index = "0", IsEnabled = false });

            log.StartLogging();
            Assert.True(log.DoLogging);
            log.LoggingCollection.Add(new List<byte> { 0x34, 0x12, 5, 0xAB });
            log.LoggingCollection.Add(new List<byte> { 0x01, 0x00, 6, 0x0F });
            await log.StopLogging();
            Assert.False(log.DoLogging);
            Assert.True(log.StartLoggingButtonEnabled);

            Assert.Equal("Sample,Time,Raw,Scaled,Flags", File.ReadLines(log.FileName).First());
            string[][] rows = Rows(log.FileName);
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { "7", "4660", "10", "0xAB" }, rows[0].Where((_, i) => i != 1));
            // prevvalue is the previous sample's value: 6 * 2 + 5.
            Assert.Equal(new[] { "8", "1", "17", "0x0F" }, rows[1].Where((_, i) => i != 1));
        }

        [Fact]
        public async Task LoggingWithEventStartsOnlyAtTheLoggingEvent()
        {
            // With LogWithEvent set, StartLogging only arms the session: no file exists until
            // StartLoggingWithEvent runs.
            LoggingModel log = new LoggingModel { FileName = LogFile(), LogWithEvent = true };
            log.LoggingOptions.Add(Column("Count", "0"));

            log.StartLogging();
            Assert.False(log.DoLogging);
            Assert.False(File.Exists(log.FileName));

            log.StartLoggingWithEvent();
            Assert.True(log.DoLogging);
            log.LoggingCollection.Add(new List<byte> { 42 });
            await log.StopLogging();
            Assert.Equal("42", Rows(log.FileName).Single()[2]);
        }

        [Fact]
        public async Task LoggingAtAnIntervalLogsTheNewestSampleOnlyOnceOneArrived()
        {
            // Interval ticks that fire before LatestLoggingSample is set write nothing. Every row
            // after that repeats the newest sample, so every row shows 9.
            LoggingModel log = new LoggingModel { FileName = LogFile(), LoggingInterval = 20 };
            log.LoggingOptions.Add(Column("Count", "0"));

            log.StartLogging();
            await Task.Delay(100);
            log.LatestLoggingSample = new List<byte> { 9 };
            await Task.Delay(150);
            await log.StopLogging();
            string[][] rows = Rows(log.FileName);
            Assert.True(rows.Length >= 2);
            Assert.All(rows, r => Assert.Equal("9", r[2]));
        }

        [Fact]
        public async Task LoggingAddsTheCheckedTrackpadColumnsAlsoWhenNoLoggingBlockIsStreamed()
        {
            // As LoggingView builds them: one TPLogGroups entry and one column a trackpad checkbox.
            LoggingModel log = new LoggingModel { FileName = LogFile(), initial_stamp_counter = 3 };
            // TPLogGroups and TPLogColumns pair up by position: a false entry leaves its column
            // out of the header and the rows.
            log.TPLogGroups.Add(true);
            log.TPLogColumns.Add(("Finger0 X", () => 120));
            log.TPLogGroups.Add(false);
            log.TPLogColumns.Add(("Finger0 Y", () => 7));
            // A cell that the trackpad is rebuilding leaves its column empty.
            log.TPLogGroups.Add(true);
            // Indexing an empty list throws when the cell is read, and that cell is written as an
            // empty string.
            log.TPLogColumns.Add(("Counts CH0", () => new List<int>()[0]));

            log.StartLogging();
            // A trackpad-only chip feeds an empty Logging sample a frame (LogTrackpadFrame).
            log.LoggingCollection.Add(new List<byte>());
            await log.StopLogging();
            Assert.Equal("Sample,Time,Finger0 X,Counts CH0", File.ReadLines(log.FileName).First());
            Assert.Equal(new[] { "3", "120", "" }, Rows(log.FileName).Single().Where((_, i) => i != 1));
        }

        [Fact]
        public void MathArgumentsAreReadFromTheSampleSignedOrNotAndFromTheTreeSettings()
        {
            // setting=Gain/Offset below reads this key, so the expression gets 3.
            ICModel.CurrentIC.SettingPathsForMath_Logging["Gain/Offset"] = 3;
            SingleLogOptionModel option = Column("Calc", "0", "value + a*gain + b + setting", false, new Argument("value", 0), new Argument("a", 0),
                                                 new Argument("gain", 2.5), new Argument("b", 0), new Argument("setting", 0));
            // "i:N" reads the sample byte at index N, a plain number is a constant, and any other
            // text is looked up as a settings path.
            option.MathArguments = new List<string> { "a=i:1", "gain=2.5", "b=i:2", "setting=Gain/Offset" };
            option.SignedArguments = new List<string> { "a" };
            // One decimal place formats 265.5 as "265.5".
            option.DecimalPlaces = 1;
            try
            {
                // a = 0xFF signed = -1, b = 0xFF unsigned = 255: 10 - 2.5 + 255 + 3.
                Assert.Equal("265.5", option.CalculateValue(new List<byte> { 10, 0xFF, 0xFF }));
            }
            finally
            {
                ICModel.CurrentIC.SettingPathsForMath_Logging.Remove("Gain/Offset");
            }
        }
    }
}
