namespace GarsaNo
{
    /// <summary>
    /// Integer helper used when formatting counts of days.
    /// </summary>
    public static class IntExtensions
    {
        /// <summary>
        /// n value follwed buy singular or plural if n>1
        /// </summary>
        /// n=1 ? "1 Apple" : "2 Apples"
        /// <param name="n">Count</param>
        /// <param name="singular">String value for singular</param>
        /// <returns>n200 apples</returns>
        public static string PluralToString(this int n, string singular)
        {
            return StringExtensions.Plural(n, singular);
        }
    }
}
