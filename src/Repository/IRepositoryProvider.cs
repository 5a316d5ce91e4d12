/*
 * Collects the log entries for a URL.
 */
namespace Dorderia.Merger.Code.Repository
{
    using System.Collections.Generic;

    internal interface IRepositoryProvider
    {
        IList<SvnLogEntry> Collect(string url);
    }
}
