/*
 * Prints collected changes between a source URL and a target URL, starting from a revision.
 */
namespace Dorderia.Merger.Code.UI
{
    internal interface ISpyUi
    {
        void Collect(string sourceUrl, string targetUrl, string revisionFrom);
    }
}
