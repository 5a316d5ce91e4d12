/*
 * Collects svn log entries for a branch URL as XML and returns them for the repository cache to
 * store. Without MergeFrom, the log stops at the branch's copy and the copy commit itself is left
 * out. With MergeFrom, it covers that revision up to HEAD with merge history and drops entries
 * below the start revision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorderia.Merger.Code.Common;
using Dorderia.Merger.Code.Settings;

namespace Dorderia.Merger.Code.Repository
{
    internal class RepositoryProvider : IRepositoryProvider
    {
        private readonly ISerializer serializer;
        private readonly IProcessExecutor commands;
        private readonly MergeConfig config;

        public RepositoryProvider(ISerializer serializer, IProcessExecutor commands, MergeConfig config)
        {
            this.serializer = serializer;
            this.commands = commands;
            this.config = config;
        }

        public IList<SvnLogEntry> Collect(string url)
        {
            var logOptions = "--stop-on-copy";
            if (!String.IsNullOrEmpty(this.config.MergeFrom))
            {
                logOptions = "--use-merge-history -r" + this.config.MergeFrom + ":HEAD";
            }

            var processResult = this.commands.Execute(string.Format("svn log \"{0}\" {1} --xml", url, logOptions), "");
            var log = this.serializer.Deserialize<SvnLogEntities>(processResult.StandardOutput);

            if (!String.IsNullOrEmpty(this.config.MergeFrom))
            {
                var from = Int32.Parse(this.config.MergeFrom);
                // MergeFrom and every revision id must be numeric, or Int32.Parse throws. With
                // MergeFrom "100", entries 100 and above are kept.
                return log.LogEntries.Where(x => Int32.Parse(x.Id) >= from).ToArray();
            }

            // Log entries come newest first; reversing and skipping the first gives oldest first
            // without the oldest entry, the branch copy.
            return log.LogEntries.Any()
                       ? log.LogEntries.AsEnumerable().Reverse().Skip(1).ToArray()
                       : new SvnLogEntry[] {};
        }
    }
}
