/*
 * Drives the merge cycle on one working copy through the repository facade. DoMerge refuses while
 * merged revisions are uncommitted, asks the facade which revisions are pending, runs the
 * configured pre-merge steps and then merges. DoValidation runs the configured commands. DoCommit
 * commits the given revisions. DoAutoMerge chains these steps in a loop until a merge or a commit
 * does not go ahead.
 */
namespace Dorderia.Merger.Code.Commands
{
    using System;

    using Dorderia.Merger.Code.Common;
    using Dorderia.Merger.Code.Repository;
    using Dorderia.Merger.Code.Settings;

    /// <summary>
    /// Provides basic operations of merge 
    /// </summary>
    internal class Merger : IMerger
    {
        private readonly IRepositoryFacade facade;

        private readonly IProcessExecutor executor;

        private readonly MergeConfig mergeConfig;

        public Merger(IRepositoryFacade facade, IProcessExecutor executor, MergeConfig mergeConfig)
        {
            this.facade = facade;
            this.executor = executor;
            this.mergeConfig = mergeConfig;
        }

        /// <summary>
        /// Runs each configured validation command in the working directory, in list order, and
        /// returns true once all have run.
        /// </summary>
        public bool DoValidation(string workingDirectory)
        {
            foreach (var validation in this.mergeConfig.Validation)
            {
                Console.WriteLine("Validate: " + validation);
                this.executor.Execute(validation, workingDirectory);
            }

            return true;
        }

        public bool DoCommit(string workingDirectory, string mergeUrl, string revisions)
        {
            // Null or empty revisions mean nothing has been merged since the last commit, so the
            // commit is skipped; the false result also ends DoAutoMerge.
            if (string.IsNullOrEmpty(revisions))
            {
                Console.WriteLine("Nothing to commit");
                return false;
            }

            Console.WriteLine("Commit to: {0}, revisions: {1}", workingDirectory, revisions);
            this.facade.Commit(workingDirectory, mergeUrl, revisions);

            return true;
        }

        public bool DoMerge(string workingDirectory, string mergeUrl, string revisions)
        {
            // A non-empty value means an earlier merge is still uncommitted, and merging on top of
            // it would mix two merges into one commit.
            if (!string.IsNullOrEmpty(revisions))
            {
                Console.WriteLine("Please commit all the changes before merge");
                return false;
            }

            var mergeInfo = this.facade.GetRevisionToMerge(workingDirectory, mergeUrl);
            if (string.IsNullOrEmpty(mergeInfo.RevisionsToMerge))
            {
                Console.WriteLine("Nothing to merge");
                return false;
            }

            // Each character is one step, matched case-insensitively and run in order: "cru"
            // cleans up, reverts, then updates. Any other character throws ArgumentException
            // before the merge starts.
            foreach (var action in this.mergeConfig.OperationsBeforeMerge)
            {
                switch (char.ToUpper(action))
                {
                    case 'C':
                        Console.WriteLine("Cleanup folder: {0}", workingDirectory);
                        this.facade.CleanUp(workingDirectory);
                        break;
                    case 'R':
                        Console.WriteLine("Revert folder: {0}", workingDirectory);
                        this.facade.Revert(workingDirectory);
                        break;
                    case 'U':
                        Console.WriteLine("Update folder: {0}", workingDirectory);
                        this.facade.Update(workingDirectory);
                        break;
                    default:
                        throw new ArgumentException("Unknown command: " + action);
                }
            }

            Console.WriteLine("Merge to: {0}, revision: {1}, from: {2}", workingDirectory, mergeInfo.RevisionsToMerge, mergeUrl);
            // The facade's result (true when the merge has no conflicts) decides whether
            // DoAutoMerge commits and loops again.
            return this.facade.Merge(workingDirectory, mergeUrl, mergeInfo.RevisionsToMerge);
        }

        public void DoAutoMerge(string workingDirectory, string mergeUrl, string revisions, bool validate)
        {
            // Each pass merges, optionally validates, then commits. A conflicting or empty merge
            // makes DoMerge return false and ends the loop.
            while (this.DoMerge(workingDirectory, mergeUrl, revisions))
            {
                if (validate && !this.DoValidation(workingDirectory))
                {
                    return;
                }

                // Revisions are reread after the merge so that the commit covers exactly what was
                // merged.
                revisions = this.facade.GetLatestMergedRevisions(workingDirectory, mergeUrl);
                if (!this.DoCommit(workingDirectory, mergeUrl, revisions))
                {
                    return;
                }

                // Revisions are reread after the commit so the next DoMerge check sees current
                // state; anything still uncommitted makes it refuse and the loop ends.
                revisions = this.facade.GetLatestMergedRevisions(workingDirectory, mergeUrl);
                Console.WriteLine();
            }
        }
    }
}
