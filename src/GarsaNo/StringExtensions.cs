using System.Text;

namespace GarsaNo
{

    /// <summary>
    /// String helpers used for padding and counted labels.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Return value value concatenated repeatCount times
        /// </summary>
        /// <param name="repeatCount"></param>
        /// <returns></returns>
        public static string Multiply(this string value, int repeatCount)
        {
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

        /// <summary>
        /// n value follwed buy singular or plural if n>1
        /// </summary>
        /// <param name="n">Count</param>
        /// <param name="singular">String value for singular</param>
        /// <param name="plural">String value for plural, if null (singular+s will be used)</param>
        /// <returns>n200 apples</returns>
        public static string Plural(int n, string singular, string plural=null)
        {
            if (n == 1)
            {
                return $"{n:N0} {singular}";
            }
            else
            {
                if (plural == null) plural = singular + "s";
                return $"{n:N0} {plural}";
            }
        }
    }
}
