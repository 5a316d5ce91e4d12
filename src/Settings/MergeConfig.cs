/*
 * Holds the settings for a run, with defaults set in the constructor: a cache under the system
 * temp folder, a commit message prefix, a validation list, before-merge operations, and dry-run
 * merging turned off.
 */
using System.IO;
using System.Collections.Generic;

namespace Dorderia.Merger.Code.Settings
{
    public class MergeConfig
    {
        public MergeConfig()
        {
            this.CacheFolder = Path.Combine(Path.GetTempPath(), "Merger");
            this.MessageDescription = "#00000: Merge.";
            this.Validation = new List<string> {"msbuild"};
            OperationsBeforeMerge = "CRU";
            UseDryMerge = false;
        }

        public string ProjectName { get; set; }

        public string CacheFolder { get; set; }

        public string MessageDescription { get; set; }

        public string SourcesFolder { get; set; }

        public string MergeUrl { get; set; }

        public IList<string> Validation { get; set; }

        public string BulkProjectsNames { get; set; }

        /// <summary>
        /// Comma-separated revision numbers or ranges such as "10-12,15"; empty means no
        /// restriction.
        /// </summary>
        public string RevisionsToMerge { get; set; }

        public string AuthorsToMerge { get; set; }

        public string MessagesToMerge { get; set; }

        public string OperationsBeforeMerge { get; set; }

        /// <summary>
        /// Start revision for collecting the log; it must be numeric and also becomes part of the
        /// cache file names.
        /// </summary>
        public string MergeFrom { get; set; }

        public bool UseDryMerge { get; set; }
    }
}
