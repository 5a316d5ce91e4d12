/*
 * Runs a command line through cmd /c, collects its output lines and error text, and throws when
 * the exit code is nonzero. Both streams are captured before WaitForExit, and Verify then checks
 * the exit code.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ServiceStack;

namespace Dorderia.Merger.Code.Common
{
    internal class ProcessExecutor : IProcessExecutor
    {
        /// <summary>
        /// An empty workingDirectory leaves the child in the current directory.
        /// </summary>
        public ProcessResult Execute(string command, string workingDirectory = "")
        {
            using (var process = CreateProcess(command, workingDirectory))
            {
                // Standard error is read while standard output is, so a full stderr pipe can't block
                // the child.
                var standardError = process.StandardError.ReadToEndAsync();
                var result = new ProcessResult()
                {
                    StandardOutputLines = process.StandardOutput.BaseStream.ReadLines().ToArray(),
                    StandardError = standardError.Result
                };
                // Waiting after both streams have been read to the end makes ExitCode available to
                // Verify.
                process.WaitForExit();
                Verify(process, result);
                return result;
            }
        }

        private static Process CreateProcess(string command, string workingDirectory)
        {
            return Process.Start(new ProcessStartInfo()
            {
                FileName = "cmd",
                Arguments = "/c " + command,
                WorkingDirectory = workingDirectory,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            });
        }

        /// <summary>
        /// The thrown message carries the cmd arguments, the exit code, the joined output lines and
        /// the error text.
        /// </summary>
        private static void Verify(Process p, ProcessResult result)
        {
            if (p.ExitCode == 0)
            {
                return;
            }
            throw new Exception(
                "Can't execute command: " + p.StartInfo.Arguments + ", exitCode=" + p.ExitCode + Environment.NewLine
                + "Output: " + Environment.NewLine + result.StandardOutput + Environment.NewLine + result.StandardError);
        }
    }
}
