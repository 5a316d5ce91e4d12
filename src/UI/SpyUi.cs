/*
 * Prints a report of changes between two URLs from IMergeSpy. It shows one table row per project
 * with commit, changed-file, breaking-commit and distinct breaking-file counts. Totals for the
 * whole run come next. The report ends with each breaking file and the number of times it occurs.
 */
namespace Dorderia.Merger.Code.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Dorderia.Merger.Code.Commands;

    internal class SpyUi : ISpyUi
    {
        private readonly IMergeSpy mergeSpy;

        public SpyUi(IMergeSpy mergeSpy)
        {
            this.mergeSpy = mergeSpy;
        }

        public void Collect(string sourceUrl, string targetUrl, string revisionFrom)
        {
            var totalProjects = 0;
            var totalCommits = 0;
            var totalChangedFiles = 0;
            var allBreaking = new List<string>();
            // The result is materialised once because it is enumerated several times: for Any, Max
            // and the row loop.
            var result = this.mergeSpy.GetChanges(sourceUrl, targetUrl, revisionFrom).ToArray();
            if (!result.Any())
            {
                Console.WriteLine("No changes");
                return;
            }

            // The first column is as wide as the longest project name. The early return above
            // keeps Max from throwing on an empty sequence.
            var maxNameLength = result.Max(x => x.ProjectName.Length);
            Console.WriteLine(
                "{0}| {1}| {2}| {3}|",
                Prepare("Project Name", maxNameLength),
                Prepare("Commits", 8),
                Prepare("Changed", 8),
                Prepare("Breaking commits/files", 22));

            foreach (var source in result)
            {
                Console.WriteLine(
                    "{0}| {1}| {2}| {3}| {4}|",
                    Prepare(source.ProjectName, maxNameLength),
                    Prepare(source.Commits.ToString(), 8),
                    Prepare(source.ChangedFiles.ToString(), 8),
                    Prepare(source.BreakingChanges.Count.ToString(), 10),
                    Prepare(source.BreakingChanges.Distinct().Count().ToString(), 10));

                allBreaking.AddRange(source.BreakingChanges);
                totalProjects++;
                totalCommits += source.Commits;
                totalChangedFiles += source.ChangedFiles;
            }

            Console.WriteLine();
            Console.WriteLine("Total:");
            Console.WriteLine(
                "Projects: {0}, commits: {1}, changed files:{2}, breaking commits: {3}, breaking files: {4}",
                totalProjects,
                totalCommits,
                totalChangedFiles,
                allBreaking.Count,
                allBreaking.Distinct().Count());

            Console.WriteLine();
            Console.WriteLine("Changes in the same files(breaking):");
            // Sorting before grouping lists files alphabetically, each with its count, for example
            // "a.cs (2)" then "b.cs (1)".
            foreach (var breaking in allBreaking.OrderBy(x=>x).GroupBy(x=>x))
            {
                Console.WriteLine(breaking.Key + "\t (" + breaking.Count() + ")");
            }
        }

        private static string Prepare(string text, int width)
        {
            // Shorter text is padded to the width. Longer text is kept whole, so a long value
            // widens its cell instead of being cut.
            return text.Length < width ? text.PadRight(width, ' ') : text;
        }
    }
}
