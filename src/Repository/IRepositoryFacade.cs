/*
 * Repository operations on working copies and URLs: reading info, logs, merge state and changed
 * files, and running merge, commit, update, revert, cleanup and switch. Merger uses the
 * merge-state reads to decide whether to merge or commit. BulkOperations and MergeUi call cleanup,
 * revert, update and switch directly.
 */
namespace Dorderia.Merger.Code.Repository
{
    using System.Collections.Generic;

    internal interface IRepositoryFacade
    {
        /// <returns>Latest revision(s).</returns>
        string GetLatestMergedRevisions(string workingDirectory, string mergeUrl);

        SvnInfoEntry GetInfo(string workingDirectory);

        IList<string> GetMergedRevisions(string workingDirectory, string mergeUrl);

        IList<SvnLogEntry> GetCommits(string mergeUrl);

        /// <returns>Revision(s) to merge.</returns>
        ToMergeInfo GetRevisionToMerge(string workingDirectory, string mergeUrl);

        /// <returns>True if merge complete without conflicts.</returns>
        bool Merge(string workingDirectory, string mergeUrl, string revision);

        void Commit(string workingDirectory, string mergeUrl, string revisions);

        void Update(string workingDirectory);

        void Revert(string workingDirectory);

        void CleanUp(string workingDirectory);

        /// <summary>
        /// BulkOperations passes the full URL here, with the project name already appended to the
        /// base.
        /// </summary>
        void Switch(string workingDirectory, string targetSourceUrl);

        IList<string> GetChangedFiles(string url, string revision);
    }
}
