/*
 * xUnit tests for the console progress bar's rendered line, the block timer's output lines and
 * shared statistics, the bar and line-clearing console helpers, and the string, char, int and bool
 * extension helpers. Output goes to a StringWriter set as the Writer instead of the console, so
 * the exact text can be matched. Tests that format numbers or times set the current culture to
 * invariant first, so digits and separators match the expected strings.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using GarsaNo;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    /// <summary>
    /// The progress bar's drawing and text rules.
    /// </summary>
    public class ConsoleProgressBarTests
    {
        [Fact]
        public void ValueDrawsOneLineAndIgnoresRepeatedOrOutOfRangeValues()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var writer = new StringWriter();
            var bar = new ConsoleProgressBar(10) { Writer = writer, Width = 10 };
            // Drops anything written before Value is set, so drawn holds only the line for value
            // 5.
            writer.GetStringBuilder().Clear();

            bar.Value = 5;
            string drawn = writer.ToString();
            // The line starts with a carriage return so it overwrites itself; 5 of 10 fills 5 of
            // the 10 cells and leaves 5 blank, then a time estimate follows.
            Assert.Matches(@"^\r5/10 ▐█████     \| \d\d:\d\d:\d\d ᴇᴛᴛᴀ $", drawn);

            // Repeating 5, or setting -1 or 11 outside 0..10, writes nothing more and leaves Value
            // at 5.
            bar.Value = 5;
            bar.Value = -1;
            bar.Value = 11;
            Assert.Equal(drawn, writer.ToString());
            Assert.Equal(5, bar.Value);
        }

        [Fact]
        public void ToStringAppliesStartValueAndDivisor()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // AutoDraw off lets ToString be checked with no writer; value 6 from StartValue 2 to
            // 10 is (6-2)/(10-2) = 0.5, so 5 of 10 cells fill.
            var started = new ConsoleProgressBar(10) { AutoDraw = false, Width = 10, StartValue = 2 };
            started.Value = 6;
            Assert.StartsWith("6/2..10 ▐█████     |", started.ToString());

            // Divisor 1000 shows 5000 of 10000 as 5/10.
            var divided = new ConsoleProgressBar(10000) { AutoDraw = false, Divisor = 1000 };
            divided.Value = 5000;
            Assert.StartsWith("5/10 ", divided.ToString());
        }

        [Fact]
        public void ToStringDrawsAsciiAndShowAllAddsRateAndTotal()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var bar = new ConsoleProgressBar(10) { AutoDraw = false, Width = 10 };
            // The ASCII style draws the bar with '|' ends and '=' cells.
            bar.SetAscii();
            bar.Value = 5;
            Assert.StartsWith("5/10 |=====     | ", bar.ToString());

            // ShowAll adds a per-second rate and a total time after the estimate.
            bar.ShowAll = true;
            Assert.Matches(@"^5/10 \|=====     \| \S+/sec, \d\d:\d\d:\d\d ᴇᴛᴛᴀ, \d\d:\d\d:\d\d total $", bar.ToString());
        }
    }

    /// <summary>
    /// The block timer's lines, nesting and shared statistics.
    /// </summary>
    public class TimeOperationTests
    {
        [Fact]
        public void DisposeWritesNameAndElapsedIndentedByNesting()
        {
            var writer = new StringWriter();
            // The inner timer, built with false, writes elapsed time without the "ended" part, and
            // is indented one space for its nesting.
            using (new TimeOperation("outer") { Writer = writer })
            {
                using (new TimeOperation("inner", false) { Writer = writer })
                {
                }
            }

            // The inner block is disposed first, so its line comes before the outer one.
            string[] lines = writer.ToString().Split(Environment.NewLine);
            Assert.Matches(@"^ inner: elapsed \d\d\.\d{4}$", lines[0]);
            Assert.Matches(@"^outer: ended .+, elapsed \d\d\.\d{4}$", lines[1]);
        }

        [Fact]
        public void SharedStateSkipsFirstRunsAndReportsStatistics()
        {
            var writer = new StringWriter();
            // One State collects results from all three timers; sleeps of 5, 10 and 15 ms give
            // different durations.
            var state = new TimeOperation.State();
            for (int i = 0; i < 3; i++)
            {
                using (new TimeOperation("run", state) { Skip = 1, Writer = writer })
                {
                    Thread.Sleep(5 * (i + 1));
                }
            }

            // Skip = 1 leaves the first run out, so 2 of 3 runs are counted.
            Assert.Equal(2, state.Count);
            Assert.InRange(state.Average, state.Results.Min(), state.Results.Max());
            string[] lines = writer.ToString().TrimEnd().Split(Environment.NewLine);
            // The third run's line ends with the statistics summary over the counted runs.
            Assert.Matches(@", skipped 1, num 2, max \d\d\.\d{4}, average \d\d\.\d{4}, min \d\d\.\d{4}$", lines[2]);
        }
    }

    /// <summary>
    /// The console helpers that need no terminal.
    /// </summary>
    public class ConsoleExtensionsTests
    {
        [Fact]
        public void BarDrawsEighths()
        {
            // A value half of max in one cell draws a half block; 3 of 4 in two cells is 1.5
            // cells, one full block and a half block.
            Assert.Equal("▌", ConsoleExtensions.Bar(0.5, 1, 1));
            Assert.Equal("█", ConsoleExtensions.Bar(1, 1, 1));
            Assert.Equal("█▌", ConsoleExtensions.Bar(3, 4, 2));
            Assert.Equal("0.5: ▌\n1.0: █", ConsoleExtensions.BarTest());
        }

        [Fact]
        public void ClearLineBlanksFiftyColumnsWhenRedirected()
        {
            var writer = new StringWriter();
            writer.ClearLine();
            // A StringWriter is not a terminal, so 49 spaces sit between two carriage returns.
            Assert.Equal("\r" + new string(' ', 49) + "\r", writer.ToString());
        }
    }

    /// <summary>
    /// The text helpers: repeating, counted labels and implication.
    /// </summary>
    public class TextExtensionsTests
    {
        [Fact]
        public void MultiplyRepeatsAndRefusesNegativeCounts()
        {
            // Zero repeats give an empty string; a negative count throws for both string and char.
            Assert.Equal("ababab", "ab".Multiply(3));
            Assert.Equal("", 'x'.Multiply(0));
            Assert.Throws<ArgumentOutOfRangeException>(() => "ab".Multiply(-1));
            Assert.Throws<ArgumentOutOfRangeException>(() => 'x'.Multiply(-1));
        }

        [Fact]
        public void PluralPicksSingularOrPlural()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // A count of 1 keeps the singular; other counts add "s" unless a plural form is given.
            Assert.Equal("1 day", StringExtensions.Plural(1, "day"));
            Assert.Equal("2 days", StringExtensions.Plural(2, "day"));
            Assert.Equal("2 mice", StringExtensions.Plural(2, "mouse", "mice"));
            Assert.Equal("2 days", 2.PluralToString("day"));
        }

        [Fact]
        public void ImpliesIsFalseOnlyFromTrueToFalse()
        {
            // Implication is false only for true implies false.
            Assert.True(false.Implies(false));
            Assert.True(false.Implies(true));
            Assert.False(true.Implies(false));
            Assert.True(true.Implies(true));
        }
    }
}
