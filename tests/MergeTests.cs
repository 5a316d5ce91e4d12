/*
 * Exercises the merge task against the sandbox branch in its interactive, unattended ("A" or "a")
 * and bulk forms. Results are judged by the trunk commits after r6, the last revision the sandbox
 * builds, so only what the merger commits is seen. Console input strings script the prompt
 * replies, such as "m\nc\nx\n". Message rebuilds the exact commit text a merged revision must
 * carry. The faults covered are failing validation, a conflict, a second merge before commit, and
 * validation flooding standard error.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Dorderia.Merger.Tests
{
    /// <summary>
    /// Interactive, unattended and bulk merge, and the faults that stop them.
    /// </summary>
    public class MergeTests
    {
        /// <summary>
        /// For example, Message(3, "Core", "#101 core fix one") gives "#00000: Merge.\nMerged
        /// revision(s) 3 from branches/feature/Core:\n#101 core fix one\n........\n".
        /// </summary>
        private static string Message(int revision, string project, string message)
        {
            return "#00000: Merge.\nMerged revision(s) " + revision + " from branches/feature/" + project + ":\n"
                + message + "\n........\n";
        }

        [Fact]
        public void UnattendedMergeValidatesAndCommitsEachRevision()
        {
            using (var sandbox = new SvnSandbox())
            {
                // The marker lands in Root only if validation runs two folders below it, which the
                // assert at 96 checks.
                sandbox.WriteConfig("touch ../../validated");

                // Core owns r3, r4 and r6; r5 changes only Web, so it is never offered here.
                var output = sandbox.Merger("", "merge", "Core", sandbox.Config, "A");

                Assert.True(File.Exists(Path.Combine(sandbox.Root, "validated")));
                Assert.Equal(
                    new[]
                    {
                        Message(3, "Core", "#101 core fix one"),
                        Message(4, "Core", "#102 core feature two"),
                        Message(6, "Core", "#104 core fix three")
                    },
                    sandbox.TrunkMessagesAfter(6));
                Assert.EndsWith("Nothing to merge\n", output);
            }
        }

        [Fact]
        public void InteractiveMergeMergesAndCommitsOneRevision()
        {
            using (var sandbox = new SvnSandbox())
            {
                // "m" merges the next revision (r3), "c" commits it and "x" exits, so exactly one
                // commit reaches trunk.
                sandbox.Merger("m\nc\nx\n", "merge", "Core", sandbox.Config);

                Assert.Equal(new[] { Message(3, "Core", "#101 core fix one") }, sandbox.TrunkMessagesAfter(6));
            }
        }

        [Fact]
        public void ValidationWritingMuchToStandardErrorDoesNotHang()
        {
            using (var sandbox = new SvnSandbox())
            {
                // Writes 200000 bytes to standard error; a run that let that stream fill would
                // block.
                sandbox.WriteConfig("head -c 200000 /dev/zero >&2");

                // Running on a task lets the one-minute Wait turn a hang into a failing assert
                // instead of a stuck test run.
                var merge = Task.Run(() => sandbox.Merger("", "merge", "Core", sandbox.Config, "A"));

                Assert.True(merge.Wait(TimeSpan.FromMinutes(1)));
                Assert.Equal(3, sandbox.TrunkMessagesAfter(6).Count);
            }
        }

        [Fact]
        public void CommitMessageFileMayLieInAFolderWithASpace()
        {
            using (var sandbox = new SvnSandbox())
            {
                // The old value may be null, and setting null afterwards removes the variable
                // again; the finally restores it even when the merge throws.
                var temp = Environment.GetEnvironmentVariable("TMPDIR");
                Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(sandbox.Root, "t m p")).FullName);
                try
                {
                    sandbox.Merger("m\nc\nx\n", "merge", "Core", sandbox.Config);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TMPDIR", temp);
                }

                Assert.Equal(new[] { Message(3, "Core", "#101 core fix one") }, sandbox.TrunkMessagesAfter(6));
            }
        }

        [Fact]
        public void ProjectNameWithATrailingSlashIsMerged()
        {
            using (var sandbox = new SvnSandbox())
            {
                // The trailing slash and lowercase "a" must still select Core and merge all three
                // of its revisions.
                var output = sandbox.Merger("", "merge", "Core/", sandbox.Config, "a");

                Assert.Equal(3, sandbox.TrunkMessagesAfter(6).Count);
                Assert.EndsWith("Nothing to merge\n", output);
            }
        }

        [Fact]
        public void BulkMergeMergesEveryProject()
        {
            using (var sandbox = new SvnSandbox())
            {
                // Four commits are r3, r4 and r6 for Core plus r5 for Web; the order across
                // projects is not asserted, hence Contains.
                sandbox.Merger("", "bulk-merge", "a", sandbox.Config);

                var messages = sandbox.TrunkMessagesAfter(6);
                Assert.Equal(4, messages.Count);
                Assert.Contains(Message(5, "Web", "#103 web fix"), messages);
                Assert.Contains(Message(6, "Core", "#104 core fix three"), messages);
            }
        }

        [Fact]
        public void FailingValidationStopsAutoMergeBeforeItsCommit()
        {
            using (var sandbox = new SvnSandbox())
            {
                sandbox.WriteConfig("false");

                var output = sandbox.Merger("", "merge", "Core", sandbox.Config, "A");

                Assert.Contains("Can't execute command: /c false, exitCode=1", output);
                // Validation fails before the first commit, so not even r3 reaches trunk.
                Assert.Empty(sandbox.TrunkMessagesAfter(6));
            }
        }

        [Fact]
        public void ConflictStopsAutoMergeWithNothingCommitted()
        {
            using (var sandbox = new SvnSandbox())
            {
                // This trunk commit (r7, author jdoe) appends to Core/a.txt, which r3 also
                // changes, so merging r3 conflicts.
                sandbox.Commit("wc", "Core/a.txt", "trunk change\n", "Trunk change");

                var output = sandbox.Merger("", "merge", "Core", sandbox.Config, "a");

                Assert.Contains("\nC    a.txt\n", output);
                Assert.Equal(new[] { "Trunk change" }, sandbox.TrunkMessagesAfter(6));
            }
        }

        [Fact]
        public void SecondMergeBeforeCommitIsRefused()
        {
            using (var sandbox = new SvnSandbox())
            {
                // The second "m" comes without a "c" in between, so r3 is still uncommitted when
                // r4 is asked for.
                var output = sandbox.Merger("m\nm\nx\n", "merge", "Core", sandbox.Config);

                Assert.Contains("Please commit all the changes before merge", output);
                Assert.Contains("Not committed revisions: '3', next to merge: '4'", output);
            }
        }
    }
}
