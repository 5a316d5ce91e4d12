/*
 * Estimates merge difficulty per project by comparing the paths changed since a revision in the
 * source and target repositories. Source paths are grouped by their first segment. Each group
 * reports its entry count, its distinct file count and the paths also changed in the target.
 * GetChanges is an iterator, so the facade is queried only when the result is first enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorderia.Merger.Code.Repository;

namespace Dorderia.Merger.Code.Commands
{
    internal class MergeSpy : IMergeSpy
    {
        private readonly IRepositoryFacade facade;

        public MergeSpy(IRepositoryFacade facade)
        {
            this.facade = facade;
        }

        public IEnumerable<MergeInfo> GetChanges(string sourceUrl, string targetUrl, string revisionFrom)
        {
            var filesToMerge = GetChanges(sourceUrl, revisionFrom);
            var filesToCorrupt = GetChanges(targetUrl, revisionFrom).Distinct().OrderBy(x => x).ToArray();
            // Empty paths are dropped, and a path such as '/web/src/a.cs' falls into group 'web'.
            var projectInforms = filesToMerge.Where(x => !string.IsNullOrEmpty(x))
                .GroupBy(x => x.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).First())
                .OrderBy(x => x.Key);

            foreach (var value in projectInforms)
            {
                var filesToChange = value.Distinct().ToArray();
                // Commits counts every entry in the group, repeats included, while ChangedFiles
                // counts distinct paths: entries [a, a, b] give 3 and 2.
                yield return new MergeInfo
                {
                    ProjectName = value.Key,
                    Commits = value.Count(),
                    ChangedFiles = filesToChange.Count(),
                    BreakingChanges = ExtendedIntersect(value.ToArray(), filesToCorrupt)
                };
            }
        }

        /// <summary>
        /// Keeps left items found in right, then right items found in left, so left [a, a, b] and
        /// right [a, c] give [a, a, a].
        /// </summary>
        private static IList<string> ExtendedIntersect(IList<string> left, IList<string> right)
        {
            var leftSet = new HashSet<string>(left);
            var rightSet = new HashSet<string>(right);
            return left.Where(x => rightSet.Contains(x)).Concat(right.Where(y => leftSet.Contains(y))).ToList();
        }

        private IEnumerable<string> GetChanges(string url, string revisionFrom)
        {
            return facade.GetChangedFiles(url, revisionFrom).ToArray();
        }
    }
}
