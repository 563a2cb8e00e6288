namespace GarsaNo
{
    /// <summary>
    /// Boolean helper used when deciding whether the rate period moves on.
    /// </summary>
    public static class BoolExtensions
    {
        /// <summary>
        /// Return true if thisa implies other
        /// </summary>
        /// <param name="thisa"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static bool Implies(this bool thisa, bool other)
        {
            return (!thisa) || other;
        }
    }
}
