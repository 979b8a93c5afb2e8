/*
 * Extension methods that add a suffix when it is missing, or strip a repeated suffix or prefix,
 * for use on path delimiters. The char overloads and the Path and RemoveTrailing helpers only
 * forward to the string forms.
 */
namespace RentaRel.FTPS.Extensions
{
    /// <summary>Path text helpers: make sure a text does or does not end or start with a part.</summary>
    public static class StringExtensions
    {
        public static string EnsureLast(this string text, string last)
        {
            return text.EndsWith(last) ? text : text + last;
        }

        public static string EnsureLast(this string text, char last)
        {
            return text.EnsureLast(last.ToString());
        }

        public static string EnsureLastNot(this string text, string last)
        {
            // Strips as long as the text still ends with the part, so "a//" with "/" gives "a". An
            // empty part is left alone: EndsWith("") is always true, and stripping it would loop
            // forever.
            while (last.Length > 0 && text.EndsWith(last))
                text = text.Substring(0, text.Length - last.Length);
            return text;
        }

        public static string EnsureLastNot(this string text, char last)
        {
            return text.EnsureLastNot(last.ToString());
        }

        public static string PathEnsureEndsWith(this string path, string delimiter)
        {
            return path.EnsureLast(delimiter);
        }

        public static string PathEnsureDoesNotStartWith(this string path, string delimiter)
        {
            // Works like EnsureLastNot but at the start, so "//a/b" with "/" gives "a/b". An empty
            // delimiter returns the path unchanged.
            while (delimiter.Length > 0 && path.StartsWith(delimiter))
                path = path.Substring(delimiter.Length);
            return path;
        }

        public static string RemoveTrailingPathDelimeter(this string path, char delimiter)
        {
            return path.EnsureLastNot(delimiter);
        }
    }
}
