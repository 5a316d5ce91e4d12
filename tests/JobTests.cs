/*
 * Runs the merger's top-level tasks end to end on a fresh SvnSandbox repository in each test. Each
 * test checks either the console text that Merger captures or the svn state left behind. Each
 * sandbox is disposed at the end of its test, so tests share only the console and current
 * directory, which Merger swaps and restores.
 */
using System.IO;
using Xunit;

namespace Dorderia.Merger.Tests
{
    /// <summary>
    /// One test a job of JOBS.md, run through Application on a real repository.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The three rows are an unknown task, spy with one argument where the next test passes
        /// three, and bulk-merge with one argument too many; all must print the help text.
        /// </summary>
        [Theory]
        [InlineData("bogus")]
        [InlineData("spy", "only-one-url")]
        [InlineData("bulk-merge", "a", "merge-config.json", "extra")]
        public void HelpIsPrintedForAnUnknownTaskOrAWrongArgumentCount(params string[] arguments)
        {
            using (var sandbox = new SvnSandbox())
            {
                var output = sandbox.Merger("", arguments);

                Assert.Contains("You are able to do next tasks", output);
            }
        }

        [Fact]
        public void SpyListsTheChangesPerProject()
        {
            using (var sandbox = new SvnSandbox())
            {
                // The "2" argument makes the branch log cover r3 to r6: Core has r3, r4 and r6
                // touching a.txt and c.txt, and Web has r5 touching b.txt, giving the totals 2, 4
                // and 3.
                var output = sandbox.Merger("", "spy", sandbox.BranchUrl + "/", sandbox.Url + "/trunk", "2");

                Assert.Matches(@"Core\| 3 +\| 2 +\| 0 +\| 0 +\|", output);
                // "Web " carries a trailing space because the column is padded to the width of
                // "Core".
                Assert.Matches(@"Web \| 1 +\| 1 +\| 0 +\| 0 +\|", output);
                Assert.Contains("Projects: 2, commits: 4, changed files:3", output);
            }
        }

        [Fact]
        public void BulkSwitchSwitchesEveryProjectOnce()
        {
            using (var sandbox = new SvnSandbox())
            {
                sandbox.Merger("", "bulk-switch", sandbox.BranchUrl, sandbox.Config);

                Assert.Contains("URL: " + sandbox.BranchUrl + "/Core\n", sandbox.Svn("svn", "info", "wc/Core"));
                Assert.Contains("URL: " + sandbox.BranchUrl + "/Web\n", sandbox.Svn("svn", "info", "wc/Web"));
                // A second run switches nothing, so the notice appears once per project; splitting
                // on it gives three pieces, and minus one that counts 2.
                var output = sandbox.Merger("", "bulk-switch", sandbox.BranchUrl, sandbox.Config);
                Assert.Equal(2, output.Split("It is already switched.").Length - 1);
            }
        }

        [Fact]
        public void UpdateCacheDeletesTheCacheFolder()
        {
            using (var sandbox = new SvnSandbox())
            {
                // "x\n" leaves the interactive prompt at once; the run only has to create the
                // cache folder and its settings.json.
                sandbox.Merger("x\n", "merge", "Core", sandbox.Config);
                Assert.True(File.Exists(Path.Combine(sandbox.CacheFolder, "settings.json")));

                sandbox.Merger("", "update-cache", sandbox.Config);

                Assert.False(Directory.Exists(sandbox.CacheFolder));
            }
        }
    }
}
