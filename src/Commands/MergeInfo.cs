/*
 * Per-project summary of a planned merge, built by MergeSpy from grouped changed paths.
 */
using System.Collections.Generic;

namespace Dorderia.Merger.Code.Commands
{
    internal class MergeInfo
    {
        public string ProjectName { get; set; }
        public int ChangedFiles { get; set; }
        public int Commits { get; set; }
        public IList<string> BreakingChanges { get; set; }
    }
}
