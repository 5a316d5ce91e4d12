namespace Dorderia.Merger.Code.Commands
{
    using System.Collections.Generic;

    /// <summary>
    /// Reports pending changes for each project between two URLs.
    /// </summary>
    internal interface IMergeSpy
    {
        IEnumerable<MergeInfo> GetChanges(string sourceUrl, string targetUrl, string revisionFrom);
    }
}
