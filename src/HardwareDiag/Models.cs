/*
 * Holds one finding as a critical flag plus title, detail and fix texts; the fix text defaults to
 * empty.
 */
namespace HardwareDiag
{
    internal class Issue
    {
        public bool IsCritical;
        public string Title;
        public string Detail;
        public string Fix;
        public Issue(bool critical, string title, string detail, string fix = "")
        { IsCritical = critical; Title = title; Detail = detail; Fix = fix; }
    }
}
