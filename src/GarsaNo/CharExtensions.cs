/*
 * Repeats one character into a string; ConsoleProgressBar uses it to draw the filled part of its
 * bar.
 */
using System.Text;

namespace GarsaNo
{
    public static class CharExtensions
    {
        /// <summary>
        /// Repeat char count times and return as a string
        /// </summary>
        public static string Multiply(this char value, int repeatCount)
        {
            // A count of zero returns an empty string, while any negative count throws instead.
            if (repeatCount < 0)
            {
                throw new System.ArgumentOutOfRangeException(
                    "repeatCount",
                    "Multiply: repeatCount must be greater than or equal to 0");
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < repeatCount; i++) builder.Append(value);
            return builder.ToString();
        }

    }
}
