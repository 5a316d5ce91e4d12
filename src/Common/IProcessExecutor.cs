/*
 * Runs a command, optionally in a given working directory, and returns its ProcessResult.
 */
namespace Dorderia.Merger.Code.Common
{
    interface IProcessExecutor
    {
        ProcessResult Execute(string command, string workingDirectory = "");
    }
}
