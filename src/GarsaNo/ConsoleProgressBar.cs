using System;
using System.IO;

namespace GarsaNo
{
    /// <summary>
    /// Generate a console progress bar for a value and maximum
    /// </summary>
    /// <code>
    /// ConsoleProgressBar bar = new ConsoleProgressBar();
    /// bar.Maximum = 600;
    /// actionInALoop() { bar.Value++; }
    /// </code>
    /// <code>
    /// ConsoleProgressBar bar = new ConsoleProgressBar(600);
    /// actionInALoop() { bar.Value++; }
    /// bar.Value += 100;
    /// </code>
    /// <code>
    /// static readonly int MaxIter = 600;
    ///
    /// static void Main(string[] args)
    /// {
    ///    ConsoleProgressBar bar0 = new ConsoleProgressBar();
    ///    bar0.Maximum = MaxIter;
    ///    ConsoleProgressBar bar = new ConsoleProgressBar(MaxIter);
    ///    for (int i = 0; i<MaxIter; i++)
    ///    {
    ///    Thread.Sleep(100);
    ///    bar.Value++;
    ///    if (i % 50 == 0 && i>0) bar.Value+=10;
    ///    }
    ///    Console.WriteLine(ConsoleExtensions.BarTest());
    ///    Console.ReadLine();
    ///}
    /// </code>

    public class ConsoleProgressBar
    {
        /// <summary>
        /// Update the bar automatically
        /// </summary>
        public bool AutoDraw { get; set; } = true;

        /// <summary>
        /// Char used for the bar
        /// </summary>
        public char BarChar { get; set; } = '█';

        /// <summary>
        /// Bar left end
        /// </summary>
        public string StartBar { get; set; } = "▐";

        /// <summary>
        /// Bar right end
        /// </summary>
        public string EndBar { get; set; } = "|";

        /// <summary>
        /// Preceeding value
        /// </summary>
        public string Prefix { get; set; } = "";

        /// <summary>
        /// Show value as a float
        /// </summary>
        public bool ShowValue { get; set; } = true;

        /// <summary>
        /// Show maximum value next to value
        /// </summary>
        public bool ShowMax { get; set; } = true;

        /// <summary>
        /// Appended after value
        /// </summary>
        public string ValueSuffix { get; set; } = "";


        /// <summary>
        /// Shows progress bar
        /// </summary>
        public bool ShowBar { get; set; } = true;

        /// <summary>
        /// Show the Bar suffix
        /// </summary>
        public string BarSuffix { get; set; } = "";

        /// <summary>
        /// Show time to go
        /// </summary>
        public bool ShowEtta { get; set; } = true;

        /// <summary>
        /// Show total time
        /// </summary>
        public bool ShowTotal { get; set; } = false;
        /// <summary>
        /// Use the console for output, otherwise use a Textwriter
        /// </summary>
        public bool UseConsole { get; set; } = false;

        /// <summary>
        /// Suffix for the time to go value
        /// </summary>
        public string EttaSuffix { get; set; } = " ᴇᴛᴛᴀ";

        /// <summary>
        /// Suffix for total value
        /// </summary>
        public string TotalSuffix { get; set; } = " total";

        /// <summary>
        /// Show average rate
        /// </summary>
        public bool ShowRate { get; set; } = false;

        /// <summary>
        /// Rate output Suffix
        /// </summary>
        public string RateSuffix { get; set; } = "";

        /// <summary>
        /// Reduce the Value and Maximum by this divisor
        /// </summary>
        public double Divisor { get; set; } = 1d;

        /// <summary>
        /// Units of measure, used after the /second value on Rate
        /// </summary>
        public string Unit { get; set; } = "";

        /// <summary>
        /// Suffix tacked on at the end
        /// </summary>
        public string Suffix { get; set; } = "";

        /// <summary>
        /// Do a carrigage return flag to return to the start of the line on Draw
        /// </summary>
        public bool StartCarrigeReturn { get; set; } = true;

        /// <summary>
        /// Append a character to bring the cursor to the start of the line on Draw
        /// </summary>
        public bool EndCarrigeReturn { get; set; } = false;

        /// <summary>
        /// TextWriter to use for output if UseConsole is false
        /// </summary>
        public TextWriter Writer { get; set; } = null;

        /// <summary>
        /// Time the bar started; ETA and total are projected from it.
        /// </summary>
        private DateTime start;
        private double startValue = 0d;
        private double theValue = 0d;
        private double max = 0d;
        private int maxWidthChars = 40;
        private string lastOutput = "";
        /// <summary>
        /// Rate is measured over periods of at least minPeriod, starting at this time and value.
        /// </summary>
        private DateTime lastPeriodStart = DateTime.MinValue;
        private double lastPeriodValue = double.MinValue;
        private string lastRateStr = "";
        private TimeSpan minPeriod = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Used to show the progress of a long running operation, by showing a graidual bar ▐██████    ▌ and percent togo
        /// </summary>
        public ConsoleProgressBar()
        {
            ResetStart();
        }

        /// <summary>
        /// Used to show a progress bar for a long running operation, by showing a graidual bar ▐██████    ▌ and percent togo
        /// </summary>
        /// <param name="max">Maximum value</param>
        public ConsoleProgressBar(int max) : this()
        {
            Maximum = max;
        }

        /// <summary>
        /// The value from which the timings such as ToGo, Total and Rate are predicted
        /// default 0
        /// </summary>
        public double Value
        {
            get
            {
                return theValue;
            }
            set
            {
                // Values that are negative, above Maximum, below StartValue or unchanged are
                // dropped silently with no redraw, so the bar stays at its last accepted value.
                if (value >= 0 && (!HasMaximum || value <= max) && theValue != value && value >= startValue)
                {
                    theValue = value;
                    Draw();
                }
            }
        }

        /// <summary>
        /// Increment the value by 1
        /// default 0
        /// </summary>
        public void Inc()
        {
            Value += 1;
        }

        /// <summary>
        /// True if Maximum is greater than 0
        /// </summary>
        /// <value>The has maximum.</value>
        public bool HasMaximum
        {
            get
            {
                // Maximum 0 means no bar fill, ETA or total, because those all divide by the
                // remaining range.
                return max > 0;
            }
        }

        /// <summary>
        /// The value the bar is to start from
        /// distance between Start and Current/Maximum value is used to predict timings such as ToGo, Total, or Rate
        /// </summary>
        public double StartValue
        {
            get
            {
                return startValue;
            }
            // Moves the current value and the rate base as well, so the next rate does not count
            // the jump.
            set
            {
                startValue = value;
                theValue = value;
                lastPeriodValue= value;
            }
        }


        /// <summary>
        /// The maximum the Value is to achieves, the bar maximum length
        /// </summary>
        public double Maximum
        {
            get
            {
                return max;
            }
            set
            {
                // Values of zero or less are ignored, so once set, a maximum can't be removed this
                // way.
                if (value > 0)
                {
                    max = value;
                    if (theValue > max)
                        theValue = max;
                    // Redraws only if something has already been drawn, so setting it before the
                    // first Value writes nothing.
                    if (HasOutput)
                        Draw();
                }
            }
        }

        /// <summary>
        /// Change Characters to ascii
        /// </summary>
        public void SetAscii()
        {
            StartBar = "|";
            BarChar = '=';
            EndBar = "|";
        }

        /// <summary>
        /// Charcter width of bar
        /// </summary>
        public int Width
        {
            get
            {
                return maxWidthChars;
            }
            set
            {
                if (value > 0)
                {
                    // The line is cleared before the width changes so a longer old bar leaves no
                    // trailing characters.
                    Clear();
                    maxWidthChars = value;
                    // Clearing lastOutput makes the Draw below write even if the text came out the
                    // same.
                    lastOutput = "";
                    Draw();
                }
            }
        }

        /// <summary>
        /// Show time to go
        /// </summary>
        public bool ShowTogo
        {
            get
            {
                return ShowEtta;
            }
            set
            {
                ShowEtta = value;
            }
        }

        /// <summary>
        /// Show all values
        /// </summary>
        public bool ShowAll
        {
            // ShowValue and ShowBar follow the argument, but ETA, rate and total are switched on
            // in both cases.
            set
            {
                ShowValue = value;
                ShowBar = value;
                ShowEtta = true;
                ShowRate = true;
                ShowTotal = true;
                if (AutoDraw) Draw();
            }
        }

        /// <summary>
        /// Suffix Time to Go
        /// </summary>
        public string ToGoSuffix
        {
            get
            {
                return EttaSuffix;
            }
            set
            {
                EttaSuffix = value;
            }
        }
        private bool HasOutput
        {
            get
            {
                return lastOutput != "";
            }
        }

        /// <summary>
        /// Reset Start time - useful when a process is started
        /// </summary>
        public void ResetStart()
        {
            // Puts the value back to StartValue and restarts every timing from now.
            start = DateTime.Now;
            lastPeriodStart = start;
            lastPeriodValue = StartValue;
            theValue = StartValue;
        }


        /// <summary>
        /// Create the bar string for the console
        /// </summary>
        /// <returns>Bar string</returns>
        public override string ToString()
        {
            string bar = "";
            string valueout = "";
            string rate = "";
            string timeToGo = "";
            string total = "";
            double value = theValue - StartValue;
            if (ShowBar)
            {
                int b = 0;
                if (HasMaximum)
                    b = (int)(maxWidthChars * value / (max - StartValue));
                // A Value below StartValue would make b negative, and Multiply would then throw.
                bar = StartBar + BarChar.Multiply(b) + " ".Multiply(maxWidthChars - b) + EndBar;
            }
            if (ShowValue)
            {
                valueout = $"{theValue / Divisor:N0}";
                if (ShowMax && HasMaximum)
                {
                    if (StartValue == 0)
                        valueout += $"/{Maximum / Divisor:N0}";
                    else
                        valueout += $"/{StartValue / Divisor:N0}..{Maximum / Divisor:N0}";
                }
            }
            if (value != 0 && HasMaximum)
            {
                DateTime now = DateTime.Now;

                TimeSpan elapsed = now - start;
                // Projected total duration is elapsed time divided by the fraction done: 30s at a
                // quarter done gives 120s.
                double totalTicks = elapsed.Ticks / (value / (max - StartValue));
                var endTime = new TimeSpan((long)totalTicks);
                if (ShowEtta)
                {
                    TimeSpan doneAt = endTime - elapsed;
                    if (doneAt.Days > 0)
                    {
                        timeToGo += doneAt.Days.PluralToString("day") + ", ";
                        // Whole days are moved into the text, because the hh:mm:ss format below
                        // shows only the part under a day.
                        doneAt = doneAt - new TimeSpan(doneAt.Days * TimeSpan.TicksPerDay);
                    }
                    timeToGo += $"{doneAt:hh\\:mm\\:ss}";
                }
                if (ShowTotal)
                {
                    if (endTime.Days > 0)
                    {
                        total += $"{endTime.Days} days, ";
                        endTime = endTime - new TimeSpan(endTime.Days * TimeSpan.TicksPerDay);
                    }
                    total += $"{endTime:hh\\:mm\\:ss}";
                }
            }
            if (ShowRate)
            {
                DateTime now = DateTime.Now;
                // A rate is worked out on the first draw or once at least minPeriod has passed; in
                // between, the last text is shown again.
                if (now>lastPeriodStart+minPeriod || lastPeriodStart == start)
                {
                    double progress = theValue - lastPeriodValue;
                    double ratep = 0;
                    if (progress == 0)
                    {
                        // Showing no progress before the first period starts gives an empty rate
                        // instead of "stalled".
                        if (lastPeriodStart == start) rate = "";
                        else rate = "stalled";
                    }
                    else
                    {
                        TimeSpan span = now - lastPeriodStart;
                        double seconds = span.TotalSeconds;
                        ratep = progress / Divisor / seconds;
                        rate = $"{ratep:N1}{(Unit == "" ? "" : " ")}{Unit}/sec";
                    }
                    // The period moves on unless this is the first period with no progress, so the
                    // first real rate is measured from the bar's start.
                    if ((lastPeriodStart == start).Implies(progress != 0))
                    {
                        lastPeriodStart = now;
                        lastPeriodValue = theValue;
                    }
                }
                else
                {
                    rate = lastRateStr;
                }
                lastRateStr = rate;
            }
            var s = new System.Text.StringBuilder();

            if (BarSuffix != "" && bar != "") bar += BarSuffix;
            if (ValueSuffix != "" && valueout != "") valueout += ValueSuffix;
            if (EttaSuffix != "" && timeToGo != "") timeToGo += EttaSuffix;
            if (TotalSuffix != "" && total != "") total += TotalSuffix;
            if (rate != "") rate += RateSuffix;

            int nonEmpty = 0;
            foreach (string x in new string[] { Prefix, valueout, bar, rate, timeToGo, total })
            {
                if (x=="") continue;
                // The first two separators are spaces and later ones are ", ", e.g. "5/10 ▐███  |
                // 2.0/sec, 00:00:03 ᴇᴛᴛᴀ".
                if (s.Length != 0)
                    if (nonEmpty <= 2) s.Append(' ');
                    else s.Append(", ");
                s.Append(x);
                nonEmpty++;
            }
            // A space goes in before Suffix unless Suffix begins with one or nothing came before
            // it.
            if (!(s.ToString() == "") && !Suffix.StartsWith(" ")) s.Append(" ");
            s.Append(Suffix);
            return s.ToString();
        }

        private void Draw()
        {
            if (!AutoDraw) return;
            string data = ToString();
            // Identical text is not written again, which avoids console flicker on updates that
            // change nothing visible.
            if (data != lastOutput)
            {
                lastOutput = data;
                // The leading \r sends the cursor back so the new text overwrites the old line in
                // place.
                data = (StartCarrigeReturn ? "\r" : "") + data + (EndCarrigeReturn ? "\r" : "");
                TextWriter writer = Writer ?? Console.Out;
                if (UseConsole)
                    ConsoleExtensions.ClearLine(writer);
                writer.Write(data);
                writer.Flush();
            }
        }
        /// <summary>
        /// Clears console line to prepare for another output
        /// </summary>
        public void Clear()
        {
            // Only clears when UseConsole is on; it always clears Console.Out, whatever Writer is
            // set to.
            if (UseConsole)
                ConsoleExtensions.ClearLine();
        }
    }
}
