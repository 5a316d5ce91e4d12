/*
 * Drives svn through the process executor for one merge workflow. It lists a branch's commits via
 * the repository cache and filters them by configured revisions, authors and messages. It reads
 * which revisions the working copy records as merged, merges a single revision and commits with a
 * message built from the cached log, and it also wraps update, revert, cleanup and switch.
 * Revision lists pass through GetRevisions, which expands ranges and strips asterisks, and the XML
 * output of svn info, propget and log is deserialized into the Svn* types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dorderia.Merger.Code.Common;
using Dorderia.Merger.Code.Settings;

namespace Dorderia.Merger.Code.Repository
{
    internal class RepositoryFacade : IRepositoryFacade
    {
        private readonly IProcessExecutor commands;
        private readonly IRepositoryCache cache;
        private readonly MergeConfig config;
        private readonly ISerializer serializer;

        public RepositoryFacade(IProcessExecutor commands, IRepositoryCache cache, MergeConfig config, ISerializer serializer)
        {
            this.commands = commands;
            this.cache = cache;
            this.config = config;
            this.serializer = serializer;
        }

        public string GetLatestMergedRevisions(string workingDirectory, string mergeUrl)
        {
            var info = this.GetInfo(workingDirectory);
            var relativeUrl = GetRelativeUrl(mergeUrl, info);

            var processResult = this.commands.Execute("svn diff", workingDirectory);
            var merged = false;
            var result = string.Empty;
            foreach (var line in processResult.StandardOutputLines)
            {
                if (merged)
                {
                    // Hunk lines such as "## -0,0 +0,1 ##" are passed over; the mergeinfo block
                    // ends at the first other line not starting with "   Merged ".
                    if (line.StartsWith("## "))
                    {
                        continue;
                    }

                    if (!line.StartsWith("   Merged "))
                    {
                        break;
                    }

                    // Substring(10) drops the "   Merged " prefix; after the split, Substring(1)
                    // drops the first character of the revision list, the r in svn's r10-12 form.
                    var pathAndRevisions = line.Substring(10).Split(':');
                    if (string.Equals(pathAndRevisions[0], relativeUrl))
                    {
                        return pathAndRevisions[1].Substring(1);
                    }

                    if (!String.IsNullOrEmpty(result))
                    {
                        result += ",";
                    }

                    result += pathAndRevisions[1].Substring(1);
                }

                // This check comes after the block above, so the header line itself only switches
                // parsing on for the lines that follow it.
                if (string.Equals(line, "Modified: svn:mergeinfo") || string.Equals(line, "Added: svn:mergeinfo"))
                {
                    merged = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs svn info --xml in the working copy; callers use its repository root to turn merge
        /// URLs into relative paths.
        /// </summary>
        public SvnInfoEntry GetInfo(string workingDirectory)
        {
            var processResult = this.commands.Execute("svn info --xml", workingDirectory);
            return this.serializer.Deserialize<SvnInfo>(processResult.StandardOutput).Entry;
        }

        /// <summary>
        /// Reads the committed svn:mergeinfo at the working copy root (depth files) and flattens
        /// every line into single revision numbers. mergeUrl is not used, so revisions merged from
        /// any source are included. When the property is absent, Target is null and an empty list
        /// is returned.
        /// </summary>
        public IList<string> GetMergedRevisions(string workingDirectory, string mergeUrl)
        {
            var processResult = this.commands.Execute("svn propget svn:mergeinfo --xml --depth files", workingDirectory);
            var properties = this.serializer.Deserialize<SvnProperties>(processResult.StandardOutput);

            if (properties.Target != null)
            {
                // Each property line has the form path:revisions, one line per merged source.
                var targets = properties.Target.Property.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                var trimmedTargets = targets.Select(x => x.Trim()).ToArray();

                return trimmedTargets.SelectMany(this.GetMergedRevisions).ToArray();
            }

            return new List<string>();
        }

        private IList<string> GetMergedRevisions(string target)
        {
            // Takes the last piece after a colon, e.g. "/branches/f:10-12,15*" gives "10-12,15*",
            // which expands to 10, 11, 12 and 15.
            var revisionsString = target.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries).Last();

            return revisionsString.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(GetRevisions).ToArray();
        }

        private string[] GetRestrictedRevisions()
        {
            return this.config.RevisionsToMerge.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).SelectMany(
                GetRevisions).ToArray();
        }

        public IList<SvnLogEntry> GetCommits(string mergeUrl)
        {
            var entries = this.cache.Get(mergeUrl);

            // RevisionsToMerge uses the same syntax as mergeinfo, so "10-12,15" keeps entries 10,
            // 11, 12 and 15.
            if (!String.IsNullOrEmpty(this.config.RevisionsToMerge))
            {
                var toMerge = this.GetRestrictedRevisions();
                // Only entries whose revision is named in RevisionsToMerge are kept in the commit
                // list.
                entries = entries.Where(x => toMerge.Contains(x.Id)).ToArray();
            }

            return entries;
        }

        /// <summary>
        /// Applies the author filter (case-insensitive exact match) and the message filter
        /// (case-insensitive substring) on top of GetCommits. It then picks the first remaining
        /// revision, in cache order, that the working copy does not list as merged.
        /// RevisionsToMerge is null when all of them are merged. Total and Merged count the
        /// filtered revisions, e.g. five candidates with two merged give Total 5 and Merged 2.
        /// </summary>
        public ToMergeInfo GetRevisionToMerge(string workingDirectory, string mergeUrl)
        {
            var entries = this.GetCommits(mergeUrl);

            if (!string.IsNullOrEmpty(this.config.AuthorsToMerge))
            {
                var authors = this.config.AuthorsToMerge.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                entries = entries.Where(x => authors.Contains(x.Author, StringComparer.OrdinalIgnoreCase)).ToArray();
            }

            if (!string.IsNullOrEmpty(this.config.MessagesToMerge))
            {
                var messages = this.config.MessagesToMerge.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                entries = entries.Where(x => messages.Any(m => x.Msg.IndexOf(m, StringComparison.OrdinalIgnoreCase) != -1)).ToArray();
            }

            var revisions = entries.Select(x => x.Id).ToArray();
            var merged = this.GetMergedRevisions(workingDirectory, mergeUrl);
            var revisionToMerge = revisions.FirstOrDefault(c => !merged.Any(m => string.Equals(c, m)));

            return new ToMergeInfo
                       {
                           Total = revisions.Length,
                           Merged = revisions.Intersect(merged).Count(),
                           RevisionsToMerge = revisionToMerge
                       };
        }

        /// <summary>
        /// With UseDryMerge, a --dry-run merge runs first and stops on any conflict, and the real
        /// merge then runs without an accept option. Otherwise the real merge runs once with
        /// --accept p, which postpones conflicts. Returns false when the output reports a conflict.
        /// </summary>
        public bool Merge(string workingDirectory, string mergeUrl, string revision)
        {
            var command = string.Format("svn merge -c{0} {1} --allow-mixed-revisions", revision, mergeUrl);
            if (this.config.UseDryMerge)
            {
                if (!this.CheckOutput(command + " --dry-run", workingDirectory))
                {
                    return false;
                }
            }
            else
            {
                    command += " --accept p ";
            }

            return this.CheckOutput(command, workingDirectory);
        }

        private bool CheckOutput(string command, string workingDirectory)
        {
            var processResult = this.commands.Execute(command, workingDirectory);
            var standardOutputLines = processResult.StandardOutputLines;
            // Any output line starting with C counts as a conflict; the command, output and stderr
            // are printed before returning false. The exit code is not consulted.
            if (standardOutputLines.Any(x => x.StartsWith("C")))
            {
                Console.WriteLine(command);
                Console.WriteLine(string.Join(Environment.NewLine, standardOutputLines));
                Console.WriteLine(processResult.StandardError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The message is written to a temp file with \n line endings and passed with -F, so
        /// multi-line text needs no quoting. The file is deleted in finally even when the commit
        /// throws. BuildMessage throws when none of the revisions is in the cached log.
        /// </summary>
        public void Commit(string workingDirectory, string mergeUrl, string revisions)
        {
            var message = this.config.MessageDescription + Environment.NewLine + this.BuildMessage(workingDirectory, mergeUrl, revisions);
            var tempFileName = Path.GetTempFileName();
            try
            {
                File.WriteAllText(tempFileName, message.Replace(Environment.NewLine, "\n"));
                var command = string.Format("svn ci -F \"{0}\"", tempFileName);

                this.commands.Execute(command, workingDirectory);
            }
            finally
            {
                File.Delete(tempFileName);
            }
        }

        public void Update(string workingDirectory)
        {
            this.commands.Execute("svn up", workingDirectory);
        }

        public void Revert(string workingDirectory)
        {
            this.commands.Execute("svn revert -R .", workingDirectory);
        }

        public void CleanUp(string workingDirectory)
        {
            this.commands.Execute("svn cleanup", workingDirectory);
        }

        public void Switch(string workingDirectory, string targetSourceUrl)
        {
            this.commands.Execute("svn switch " + targetSourceUrl, workingDirectory);
        }

        /// <summary>
        /// Lists every path changed on url from the given revision up to HEAD, relative to url. For
        /// a url whose relative part is "/branches/f" (two segments), "/branches/f/src/a.cs"
        /// becomes "src/a.cs". A path changed in several log entries appears once per entry.
        /// </summary>
        public IList<string> GetChangedFiles(string url, string revision)
        {
            var revisionRange = string.Format("-r{0}:HEAD", revision);

            var processResult = this.commands.Execute(string.Format("svn log \"{0}\" {1} -v --xml", url, revisionRange), "");
            var log = this.serializer.Deserialize<SvnLogEntities>(processResult.StandardOutput);

            var paths = log.LogEntries.SelectMany(x => x.SvnPaths.Paths).ToArray();

            // Runs svn info on the URL itself from the current directory, since no working copy is
            // involved.
            var info = this.GetInfo(url, Environment.CurrentDirectory);
            var relativeUrlParts = GetRelativeUrl(url, info).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Count();
            return paths.Select(x => NormalizePath(x, relativeUrlParts)).ToArray();
        }

        private static string NormalizePath(string str, int relativeUrlParts)
        {
            var strings = str.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Skip(relativeUrlParts);
            return string.Join("/", strings);
        }

        private static string GetRelativeUrl(string url, SvnInfoEntry info)
        {
            // Plain text removal of the root wherever it occurs, leaving a leading slash, e.g.
            // "/branches/f".
            return url.Replace(info.Repository.Root, "");
        }

        private SvnInfoEntry GetInfo(string url, string workingDirectory)
        {
            var processResult = this.commands.Execute(
                string.Format("svn info {0} --xml", url),
                workingDirectory);
            return this.serializer.Deserialize<SvnInfo>(processResult.StandardOutput).Entry;
        }

        /// <summary>
        /// Builds one block per revision found in the cached log: a header line, the log message
        /// and a dotted separator. Revisions absent from the log are skipped. If none is found, an
        /// Exception is thrown, so no commit is made with only the description line.
        /// </summary>
        private string BuildMessage(string workingDirectory, string mergeUrl, string revisions)
        {
            var entries = this.cache.Get(mergeUrl);

            var sb = new StringBuilder();
            foreach (var revision in GetRevisions(revisions))
            {
                var entry = entries.FirstOrDefault(x => string.Equals(x.Id, revision));
                if (entry != null)
                {
                    var url = GetRelativeUrl(mergeUrl, this.GetInfo(workingDirectory));
                    // Substring(1) drops the leading slash of the relative URL.
                    sb.AppendLine(string.Format("Merged revision(s) {0} from {1}:", entry.Id, url.Substring(1)));
                    sb.AppendLine(entry.Msg);
                    sb.AppendLine("........");
                }
            }

            if (sb.Length == 0)
            {
                throw new Exception("No revisions info");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Expands a comma-separated list, e.g. "10-12,15*" gives 10, 11, 12, 15. Changed items are
        /// removed and their results appended, so expanded values follow the untouched items and
        /// the order can differ from the input. A range with more than one dash throws
        /// ArgumentException, non-numeric range ends throw from int.Parse, and a reversed range
        /// such as "12-10" yields nothing.
        /// </summary>
        private static IEnumerable<string> GetRevisions(string revisions)
        {
            var result = revisions.Split(new[] { ',' }).ToList();
            // Iterates over a copy because the list is modified inside the loop.
            foreach (var listedRevision in result.ToArray())
            {
                var revision = listedRevision;
                if (revision.Contains("*"))
                {
                    result.Remove(revision);
                    revision = revision.Replace("*", "");
                    result.Add(revision);
                }

                if (revision.Contains("-"))
                {
                    var range = revision.Split('-');

                    if (range.Length != 2)
                    {
                        throw new ArgumentException("Invalid revisions range: " + revision);
                    }

                    var start = int.Parse(range[0]);
                    var finish = int.Parse(range[1]);

                    result.Remove(revision);

                    for (var current = start; current <= finish; current++)
                    {
                        result.Add(current.ToString());
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Result of GetRevisionToMerge: counts of the filtered candidate revisions and of those
    /// already merged, plus the next revision to merge or null.
    /// </summary>
    internal class ToMergeInfo
    {
        public int Total { get; set; }
        public int Merged { get; set; }
        public string RevisionsToMerge { get; set; }
    }
}
