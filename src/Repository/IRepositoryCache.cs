/*
 * Returns log entries for a URL, optionally narrowed to a folder, and offers an Update operation.
 */
namespace Dorderia.Merger.Code.Repository
{
    using System.Collections.Generic;

    internal interface IRepositoryCache
    {
        IList<SvnLogEntry> Get(string url, string folder);

        IList<SvnLogEntry> Get(string url);

        void Update();
    }
}
