/*
 * Works out, for one project, the local working copy path and the repository URL to merge from by
 * appending the project name to the configured roots. It then reports the merge state to the
 * console. Once the working copy is known to exist, it asks the repository facade for the current
 * branch, the latest merged revisions (returned through revisions) and the next-to-merge progress.
 * Last, it prints the configured validation commands.
 */
using System;
using System.IO;
using Dorderia.Merger.Code.Repository;
using Dorderia.Merger.Code.Settings;

namespace Dorderia.Merger.Code.Commands
{
    internal class MergePathsBuilder : IMergePathsBuilder
    {
        private readonly MergeConfig mergeConfig;
        private readonly IRepositoryFacade facade;

        public MergePathsBuilder(MergeConfig mergeConfig, IRepositoryFacade facade)
        {
            this.mergeConfig = mergeConfig;
            this.facade = facade;
        }

        /// <summary>
        /// Returns false when the working directory is missing, before the facade is queried with
        /// that path; revisions is then null.
        /// </summary>
        public bool BuildParams(string projectName,
                                out string workingDirectory,
                                out string mergeUrl,
                                out string revisions)
        {
            // Roots are normalized before the name is appended, e.g. SourcesFolder 'C:\src ' with
            // project 'web' gives 'C:/src/web'.
            workingDirectory = FixRoot(mergeConfig.SourcesFolder) + projectName;
            Console.WriteLine("Directory to merge to: " + workingDirectory);

            mergeUrl = FixRoot(mergeConfig.MergeUrl) + projectName;
            Console.WriteLine("Repository to merge from: " + mergeUrl);

            if (!Directory.Exists(workingDirectory))
            {
                Console.WriteLine("Directory not exits: " + workingDirectory);
                revisions = null;
                return false;
            }

            Console.WriteLine("Current branch: " + facade.GetInfo(workingDirectory).Url);

            // The same revisions string that is returned to the caller is printed below as the not
            // committed revisions.
            revisions = facade.GetLatestMergedRevisions(workingDirectory, mergeUrl);
            var toMergeInfo = facade.GetRevisionToMerge(workingDirectory, mergeUrl);
            Console.WriteLine(
                "Not committed revisions: '{0}', next to merge: '{1}', total progress: {2}/{3}",
                revisions,
                toMergeInfo.RevisionsToMerge,
                toMergeInfo.Merged,
                toMergeInfo.Total);
            Console.WriteLine("Validation: '{0}'", string.Join(Environment.NewLine, mergeConfig.Validation));

            return true;
        }

        /// <summary>
        /// Trims whitespace, turns backslashes into forward slashes and adds a trailing slash when
        /// none is present, so appending a name always starts a new path segment.
        /// </summary>
        private static string FixRoot(string source)
        {
            source = source.Trim().Replace("\\", "/");
            if (!source.EndsWith("/"))
            {
                source += "/";
            }
            return source;
        }
    }
}
