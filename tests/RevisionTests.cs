/*
 * Checks which branch revisions the merge task offers a project. Most cases read the "next to
 * merge" and progress line printed before the first prompt, which "x\n" then leaves. The
 * RevisionsToMerge case instead reads the trunk log. Each filter is added to the config as extra
 * JSON members through WriteConfig.
 */
using Xunit;

namespace Dorderia.Merger.Tests
{
    /// <summary>
    /// Which revisions a project is offered: the branch log and the filters of the config.
    /// </summary>
    public class RevisionTests
    {
        /// <summary>
        /// Web has only r5, giving 0/1. MergeFrom 4 drops r3 and leaves 4 and 6. "Alice" matches
        /// only alice's r4 despite the case. Of "nothing,FIX THREE", only the second part matches,
        /// through r6 "#104 core fix three".
        /// </summary>
        [Theory]
        [InlineData("Web", "", "next to merge: '5', total progress: 0/1")]
        [InlineData("Core", ",\"MergeFrom\":\"4\"", "next to merge: '4', total progress: 0/2")]
        [InlineData("Core", ",\"AuthorsToMerge\":\"Alice\"", "next to merge: '4', total progress: 0/1")]
        [InlineData("Core", ",\"MessagesToMerge\":\"nothing,FIX THREE\"", "next to merge: '6', total progress: 0/1")]
        public void OfferedRevisionsFollowTheLogAndTheFilters(string project, string extra, string expected)
        {
            using (var sandbox = new SvnSandbox())
            {
                sandbox.WriteConfig(extra: extra);

                Assert.Contains(expected, sandbox.Merger("x\n", "merge", project, sandbox.Config));
            }
        }

        [Fact]
        public void OnlyRevisionsToMergeAreMerged()
        {
            using (var sandbox = new SvnSandbox())
            {
                // r6 is left out, so only two commits appear, r3 before r4, and the run ends with
                // nothing left.
                sandbox.WriteConfig(extra: ",\"RevisionsToMerge\":\"3,4\"");

                var output = sandbox.Merger("", "merge", "Core", sandbox.Config, "a");

                var messages = sandbox.TrunkMessagesAfter(6);
                Assert.Equal(2, messages.Count);
                Assert.Contains("Merged revision(s) 3 from", messages[0]);
                Assert.Contains("Merged revision(s) 4 from", messages[1]);
                Assert.EndsWith("Nothing to merge\n", output);
            }
        }

        [Fact]
        public void MissingProjectFolderIsReportedNotThrown()
        {
            using (var sandbox = new SvnSandbox())
            {
                // A project folder absent from the working copy yields a printed message naming
                // its full path, and the run does not throw.
                var output = sandbox.Merger("", "merge", "Missing", sandbox.Config, "a");

                Assert.Contains("Directory not exits: " + sandbox.WorkingCopy + "/Missing", output);
            }
        }
    }
}
