namespace SE.Extensions
{
    /// <summary>
    /// Extension methods on the framework's own types.
    /// </summary>
    public static class CSharpExtensions
    {
        /// <summary>
        /// string.IsNullOrEmpty as an extension: also callable on a null string.
        /// </summary>
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }
    }
}
