/*
 * Shared separators for splitting text into lines and into space- or tab-separated words.
 */
namespace BraraVan.Base.Helpers
{
    public static class String
    {
        public static readonly string[] linesSplitter = new[] { "\r\n", "\n", "\r" };
        public static readonly char[] spaceSplitter = new[] { ' ', '\t' };
    }
}
