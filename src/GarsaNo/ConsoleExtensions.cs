using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace GarsaNo
{

    /// <summary>
    /// Console helpers used by the progress bar.
    /// </summary>
    public static class ConsoleExtensions
    {
        /// <summary>
        /// Clear the line
        /// </summary>
        public static void ClearLine()
        {
            ClearLine(Console.Out);
        }

        /// <summary>
        /// Clear the line and put the cursor at the begining of the line
        /// </summary>
        /// <param name="writer">TextWriter, probably Console.Out</param>
        public static void ClearLine(this TextWriter writer)
        {
            int num;
            // A redirected output has no usable buffer width, so a fixed 50 columns is cleared
            // instead.
            if (Console.IsOutputRedirected) num = 50;
            else num = Console.BufferWidth;
            // Writes width-1 spaces between carriage returns so the line is blanked without
            // wrapping onto the next one.
            writer.Write("\r{0}\r", " ".Multiply(num -1));
        }

        /// <summary>
        /// Prompt for a y/n response via console
        /// </summary>
        /// <param name="prompt"></param>
        /// <returns></returns>
        public static bool Prompt(string prompt)
        {
            Console.Write(prompt);
            ConsoleKeyInfo response;
            // Loops until a plain y or n arrives; keys with Alt or Ctrl held never count.
            while (true)
            {
                response = Console.ReadKey();
                if (!response.Modifiers.HasFlag(ConsoleModifiers.Alt) && !response.Modifiers.HasFlag(ConsoleModifiers.Control))
                {
                    if (response.Key == ConsoleKey.Y)
                    {
                        Console.WriteLine();
                        return true;
                    }
                    if (response.Key == ConsoleKey.N)
                    {
                        Console.WriteLine();
                        return false;
                    }
                }
                // Echoes the rejected key and asks again on a new line.
                Console.WriteLine(response.KeyChar);
                Console.Write(prompt);
            }
        }

        /// <summary>
        /// Try to read a key from the Console without blocking, returns false if no key
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool TryGetKey(out ConsoleKeyInfo info)
        {
            // Checks KeyAvailable first so the call returns at once instead of waiting for input.
            if (Console.KeyAvailable)
            {
                info = Console.ReadKey();
                return true;
            }
            else
            {
                info = default(ConsoleKeyInfo);
                return false;
            }
        }

        /// <summary>
        /// It displays relative values as bar widths in progress bar chars, it is used by ConsoleProgressBar
        /// </summary>
        /// <returns></returns>
        public static string BarTest()
        {
            return "0.5: " + Bar(0.5, 1d, 1) + "\n1.0: " + Bar(1.0, 1d, 1);
        }

        /// <summary>
        /// It displays relative values as bar widths in progress bar chars, it is used by ConsoleProgressBar
        /// </summary>
        /// <param name="value">A value</param>
        /// <param name="max">Maximun value</param>
        /// <param name="width">Maximum width desired</param>
        /// <returns></returns>
        public static string Bar(double value, double max, int width)
        {
            // Width is counted in eighths of a character cell, rounded to the nearest eighth. For
            // example, 0.5 of 1 at width 1 gives 4 eighths.
            int bars = (int)(value / max * width * 8 + .5);
            string bar = "█".Multiply(bars / 8);
            
            if ((bars % 8 > 0))
            {
                // The remainder of 1 to 7 eighths picks a partial glyph from this string; for a
                // remainder of 4 that is '▌'.
                bar += ("   ▌▌▌██")[bars % 8];
            }
            return bar;
        }
    }
}
