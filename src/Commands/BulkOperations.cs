/*
 * Runs one action, either an automatic merge or a working-copy switch, over a list of project
 * folders, printing progress and collecting the names that threw. DoBulk takes the names from the
 * comma-separated BulkProjectsNames setting. When that setting yields no names, it uses the
 * non-hidden subfolders of SourcesFolder instead. BulkMerge resolves each name's paths and hands
 * them to the merger. BulkSwitch cleans up and reverts each working copy under SourcesFolder, then
 * switches it.
 */
namespace Dorderia.Merger.Code.Commands
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Dorderia.Merger.Code.Repository;
    using Dorderia.Merger.Code.Settings;

    internal class BulkOperations : IBulkOperations
    {
        private readonly IMerger merger;

        private readonly IMergePathsBuilder mergePathsBuilder;

        private readonly MergeConfig config;

        private readonly IRepositoryFacade facade;

        public BulkOperations(IMerger merger, IMergePathsBuilder mergePathsBuilder, MergeConfig config, IRepositoryFacade facade)
        {
            this.merger = merger;
            this.mergePathsBuilder = mergePathsBuilder;
            this.config = config;
            this.facade = facade;
        }

        public void BulkMerge(bool validate)
        {
            DoBulk(pn => this.DoAutoMerge(pn, validate));
        }

        public void BulkSwitch(string targetSourceUrl)
        {
            // Appending the slash makes the project name a separate path segment: base
            // "repo/branches" and project "Core" become "repo/branches/Core" rather than
            // "repo/branchesCore".
            if (!targetSourceUrl.EndsWith("/"))
            {
                targetSourceUrl += "/";
            }

            DoBulk(pn => this.DoSwitch(targetSourceUrl, pn));
        }

        private void DoBulk(Action<string> action)
        {
            // A null setting counts as empty. Empty entries are dropped before trimming, so "A,
            // B,,C" gives A, B and C.
            var selectedNames = (this.config.BulkProjectsNames ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
            if (!selectedNames.Any())
            {
                // The fallback names come from directory names, so they match the folders that
                // DoSwitch later combines with SourcesFolder.
                selectedNames = new DirectoryInfo(this.config.SourcesFolder).GetDirectories().Where(x => !x.Attributes.HasFlag(FileAttributes.Hidden)).Select(x => x.Name).ToArray();
            }

            var length = selectedNames.Length;
            var index = 0;
            var failed = new List<string>();
            foreach (var projectName in selectedNames)
            {
                // Each project runs in its own try block, so an exception is printed and the
                // project is remembered as failed while the remaining projects still run.
                try
                {
                    Console.WriteLine("Bulk operation: {0}/{1}", ++index, length);

                    action.Invoke(projectName);
                }
                catch (Exception e)
                {
                    failed.Add(projectName);
                    Console.WriteLine(e);
                }
            }

            if (failed.Any())
            {
                Console.WriteLine("Next projects failed:");
                Console.WriteLine(string.Join(Environment.NewLine, failed));
            }
        }

        private void DoAutoMerge(string projectName, bool validate)
        {
            string workingDirectory;
            string mergeUrl;
            string revisions;
            // A project whose paths can't be built is skipped without being counted as failed.
            if (this.mergePathsBuilder.BuildParams(projectName, out workingDirectory, out mergeUrl, out revisions))
            {
                this.merger.DoAutoMerge(workingDirectory, mergeUrl, revisions, validate);
            }
        }

        private void DoSwitch(string targetSourceUrl, string projectName)
        {
            Console.WriteLine("Starting switch '{0}'", projectName);

            var localPath = Path.Combine(this.config.SourcesFolder, projectName);
            var switchTo = targetSourceUrl + projectName;

            // The URL is read before cleanup and revert and compared case-insensitively with the
            // target. Cleanup and revert run even when the copy is already on the target.
            var info = this.facade.GetInfo(localPath);
            this.facade.CleanUp(localPath);
            this.facade.Revert(localPath);
            if (string.Equals(switchTo, info.Url, StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("Can't switch. It is already switched.");
            }
            else
            {
                Console.WriteLine("Switch to: '{0}', from: '{1}'", switchTo, info.Url);
                this.facade.Switch(localPath, switchTo);
            }
        }
    }
}
