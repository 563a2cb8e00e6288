using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GarsaNo
{
    /// <summary>Used to time blocks of code</summary>
    /// <code>
    /// using (new TimeOperation()) {
    ///   //block to time
    /// }
    /// </code>
    public class TimeOperation : IDisposable
    {
        /// Desc to print when timing ends
        public string Name;
        /// <summary>
        /// Wall-clock start time; Elapsed is measured from here.
        /// </summary>
        private DateTime Start;
        private bool ShowTimes;
        /// <summary>
        /// The nesting depth when this was created, used as the number of leading spaces in output.
        /// </summary>
        private int Indent;
        private TimeSpan Elapsed;
        private bool Disposed;

        public bool Show = true;

        public TextWriter Writer = DefaultWriter;

        /// <summary>
        /// State that saves average etc across time operations 
        /// </summary>
        public class State
        {
            /// <summary>
            /// Number of runs not yet added to Results. It rises until it equals the owner's Skip.
            /// </summary>
            internal int Skipped=0;
            internal List<TimeSpan> Results=new List<TimeSpan>();
            public TimeSpan Average
            {
                get
                {
                    // With no results, MaxValue is returned instead of dividing by zero.
                    if (Results.Count() == 0) return TimeSpan.MaxValue;
                    // Mean of the recorded ticks, e.g. runs of 10 and 20 ticks give 15 ticks.
                    return new TimeSpan(Results.Select(timespan => timespan.Ticks).Sum() / Results.Count());
                }
            }
            public int Count => Results.Count();
        }

        private State TheState = null;

        public static TextWriter DefaultWriter = Console.Out;

        /// <summary>
        /// Used to time code blocks without reporting start and end times
        /// </summary>
        /// <param name="name">Name added to log</param>
        /// <param name="state">State that collects results across time operations</param>
        public TimeOperation(string name, State state) : this(name, false, state)
        {
        }

        /// <summary>
        /// Used to time code blocks
        /// </summary>
        /// <param name="name">Name added to log</param>
        /// <param name="showTimes">true if start and end times should be reported</param>
        public TimeOperation(string name = "", bool showTimes=true, State state=null)
        {
            Name = name;
            // Operations still open set this one's indent: a second nested timer gets one space.
            Indent = NumTimeOperations;
            Start = DateTime.Now;
            ShowTimes = showTimes;

            // ShowStartTimes is a static false, so nothing is printed at start unless that field
            // changes.
            if (ShowTimes && ShowStartTimes) Writer.WriteLine($"{NameSpace}started {DateTime.Now}");
            // Decremented again in Dispose, so disposing out of order gives later timers the wrong
            // indent.
            NumTimeOperations++;
            TheState = state;
        }

        private string NameSpace
        {
            get
            {
                string indent = " ".Multiply(Indent);
                if (Name == "") return indent;
                else return indent + Name + ":";
            }
        }

        public int Skip = 0;

        private static int NumTimeOperations = 0;

        private static bool ShowStartTimes = false;

        private static string Format(TimeSpan span)
        {
            // The day count is shown apart from the time, e.g. 1 day 02:00:00.0000. Shorter spans
            // drop leading zero fields.
            if (span.Days > 0) return span.Days.PluralToString("day") + " " + span.ToString(@"hh\:mm\:ss\.ffff");
            else if (span.Hours > 0) return span.ToString(@"hh\:mm\:ss\.ffff");
            else if (span.Minutes > 0) return span.ToString(@"mm\:ss\.ffff");
            else return span.ToString(@"ss\.ffff");
        }

        public void Dispose()
        {
            // Elapsed is fixed at dispose time. ToString recomputes it only until then.
            Elapsed = DateTime.Now - Start;
            Disposed = true;
            NumTimeOperations--;
            if (TheState != null)
            {
                // The first Skip runs sharing this State are counted as skipped and kept out of
                // the statistics.
                if (Skip>TheState.Skipped)
                {
                    TheState.Skipped++;
                }
                else
                {
                    TheState.Results.Add(Elapsed);
                }
            }
            if (Show) Writer.WriteLine(ToString());
        }

        public override string ToString()
        {
            // Calling ToString before Dispose reports the time so far.
            if (!Disposed) Elapsed = DateTime.Now - Start;
            string stateString = "";
            if (TheState != null)
            {
                if (Skip > 0) stateString = $", skipped {Skip}";
                if (TheState.Results.Any())
                {
                    // Same averaging as State.Average; Any() above keeps the division away from
                    // zero.
                    TimeSpan average = new TimeSpan(TheState.Results.Select(timespan => timespan.Ticks).Sum() / TheState.Results.Count());
                    stateString += $", num {TheState.Results.Count}, max {Format(TheState.Results.Max())}, average {Format(average)}, min {Format(TheState.Results.Min())}";
                }
            }
            if (ShowTimes) return $"{NameSpace} ended {DateTime.Now}, elapsed {Format(Elapsed)}{stateString}";
            else return NameSpace + " elapsed " + Format(Elapsed) + stateString;
        }
    }

}
