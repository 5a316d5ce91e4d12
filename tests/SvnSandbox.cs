using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dorderia.Merger.Code.Common;
using Dorderia.Merger.Code.Repository;
using Dorderia.Merger.Code.UI;
using Xunit;

// The tests share the console, the current directory and the svn working copies.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorderia.Merger.Tests
{
    /// <summary>
    /// A real repository in a temporary folder, shaped as in JOBS.md: r1 trunk with Core/a.txt and
    /// Web/b.txt, r2 branches/feature, then on the branch r3 "#101 core fix one" (bob), r4 "#102 core
    /// feature two" (alice), r5 "#103 web fix" (bob), r6 "#104 core fix three" (carol). "wc" is a
    /// working copy of trunk and merge-config.json points at it.
    /// </summary>
    internal sealed class SvnSandbox : IDisposable
    {
        public SvnSandbox()
        {
            Root = Directory.CreateTempSubdirectory("merger-").FullName;
            Url = "file://" + Root + "/repo";
            Svn("svnadmin", "create", "repo");
            Directory.CreateDirectory(Path.Combine(Root, "init/trunk/Core"));
            Directory.CreateDirectory(Path.Combine(Root, "init/trunk/Web"));
            Directory.CreateDirectory(Path.Combine(Root, "init/branches"));
            File.WriteAllText(Path.Combine(Root, "init/trunk/Core/a.txt"), "line one\n");
            File.WriteAllText(Path.Combine(Root, "init/trunk/Web/b.txt"), "web one\n");
            Svn("svn", "import", "init", Url, "-m", "Initial import");
            Svn("svn", "copy", Url + "/trunk", BranchUrl, "-m", "Create feature branch");
            Svn("svn", "checkout", BranchUrl, "branch");
            Commit("branch", "Core/a.txt", "fix one\n", "#101 core fix one", "bob");
            Commit("branch", "Core/c.txt", "feature two\n", "#102 core feature two", "alice");
            Commit("branch", "Web/b.txt", "web fix\n", "#103 web fix", "bob");
            Commit("branch", "Core/a.txt", "fix three\n", "#104 core fix three", "carol");
            Svn("svn", "checkout", Url + "/trunk", "wc");
            WriteConfig();
        }

        public string Root { get; }

        public string Url { get; }

        public string BranchUrl => Url + "/branches/feature";

        public string WorkingCopy => Path.Combine(Root, "wc");

        public string Config => Path.Combine(Root, "merge-config.json");

        public string CacheFolder => Path.Combine(Root, "cache");

        /// <summary>
        /// Writes merge-config.json; extra is appended to its members, e.g. ",\"MergeFrom\":\"4\"".
        /// </summary>
        public void WriteConfig(string validation = "echo validating", string extra = "")
        {
            File.WriteAllText(Config, "{\"SourcesFolder\":\"" + WorkingCopy + "\",\"MergeUrl\":\"" + BranchUrl
                + "\",\"CacheFolder\":\"" + CacheFolder + "\",\"Validation\":[\"" + validation + "\"]" + extra + "}");
        }

        /// <summary>
        /// Appends text to a file of a working copy, adding it when new, and commits it.
        /// </summary>
        public void Commit(string workingCopy, string file, string text, string message, string author = "jdoe")
        {
            var path = Path.Combine(Root, workingCopy, file);
            var isNew = !File.Exists(path);
            File.AppendAllText(path, text);
            if (isNew)
            {
                Svn("svn", "add", path);
            }

            Svn("svn", "commit", Path.Combine(Root, workingCopy), "-m", message, "--username", author);
        }

        /// <summary>
        /// Messages of the trunk commits after the given revision, oldest first.
        /// </summary>
        public IList<string> TrunkMessagesAfter(int revision)
        {
            var xml = Svn("svn", "log", Url + "/trunk", "-r1:HEAD", "--xml");
            return new Serializer().Deserialize<SvnLogEntities>(xml).LogEntries
                .Where(x => int.Parse(x.Id) > revision).Select(x => x.Msg).ToList();
        }

        public string Svn(string program, params string[] arguments)
        {
            var startInfo = new ProcessStartInfo(program) { WorkingDirectory = Root, RedirectStandardOutput = true };
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }

            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>
        /// Runs merger as Program does, in Root, with the given console input, and returns what it
        /// printed.
        /// </summary>
        public string Merger(string input, params string[] arguments)
        {
            var output = new StringWriter();
            var console = Console.Out;
            var directory = Environment.CurrentDirectory;
            Console.SetOut(output);
            Console.SetIn(new StringReader(input));
            Environment.CurrentDirectory = Root;
            try
            {
                using (var application = new Application())
                {
                    application.Run(arguments);
                }
            }
            finally
            {
                Environment.CurrentDirectory = directory;
                Console.SetOut(console);
            }

            return output.ToString();
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
