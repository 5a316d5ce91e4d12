/*
 * Console front end for merging one project. Handle repeats DoStep, which rebuilds the project's
 * paths, prints the menu, reads one line and sends it to the merger or the facade. The session
 * ends when paths can't be built, when the user enters x or input ends, or when a step throws
 * outside Helpers.Handle. AutoMerge performs a single unattended auto-merge run.
 */
namespace Dorderia.Merger.Code.UI
{
    using System;

    using Dorderia.Merger.Code.Commands;
    using Dorderia.Merger.Code.Common;
    using Dorderia.Merger.Code.Repository;

    internal class MergeUi : IMergeUi
    {
        private readonly IMerger merger;

        private readonly IMergePathsBuilder mergePathsBuilder;

        private readonly IRepositoryFacade facade;

        public MergeUi(IMerger merger, IMergePathsBuilder mergePathsBuilder, IRepositoryFacade facade)
        {
            this.merger = merger;
            this.mergePathsBuilder = mergePathsBuilder;
            this.facade = facade;
        }

        /// <summary>
        /// Handles manual merge.
        /// </summary>
        public void Handle(string projectName)
        {
            // The loop runs until DoStep returns false. An exception from DoStep itself is printed
            // and also ends the session.
            do
            {
                Console.WriteLine();
                Console.WriteLine();

                try
                {
                    if (!this.DoStep(projectName))
                    {
                        break;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    break;
                }
            }
            while (true);
        }

        private bool DoStep(string projectName)
        {
            string workingDirectory;
            string mergeUrl;
            string revisions;
            // Paths are rebuilt on every step, so each command sees the current state; if they
            // can't be built, the session ends.
            if (!this.mergePathsBuilder.BuildParams(projectName, out workingDirectory, out mergeUrl, out revisions))
            {
                return false;
            }

            PrintHelp();

            var operation = Console.ReadLine();
            // Revisions are read after the input and replace BuildParams' value, so "m" refuses
            // while a merge is uncommitted and "c" commits whatever is currently merged.
            revisions = this.facade.GetLatestMergedRevisions(workingDirectory, mergeUrl);
            switch (operation)
            {
                case "m":
                    Helpers.Handle(() => this.merger.DoMerge(workingDirectory, mergeUrl, revisions));
                    break;
                case "v":
                    Helpers.Handle(() => this.merger.DoValidation(workingDirectory));
                    break;
                case "c":
                    Helpers.Handle(() => this.merger.DoCommit(workingDirectory, mergeUrl, revisions));
                    break;
                case "C":
                    Helpers.Handle(
                        () =>
                            {
                                // The commit runs only when validation returns true.
                                if (this.merger.DoValidation(workingDirectory))
                                {
                                    this.merger.DoCommit(workingDirectory, mergeUrl, revisions);
                                }
                            });
                    break;
                case "a":
                    // "a" and "A" differ only in the validate flag: "A" runs the validation
                    // commands before each commit.
                    Helpers.Handle(() => this.merger.DoAutoMerge(workingDirectory, mergeUrl, revisions, false));
                    break;
                case "A":
                    Helpers.Handle(() => this.merger.DoAutoMerge(workingDirectory, mergeUrl, revisions, true));
                    break;
                case "u":
                    Helpers.Handle(() => this.facade.Update(workingDirectory));
                    break;
                case "r":
                    Helpers.Handle(
                        () =>
                            {
                                // Cleanup runs before revert, the same order BulkOperations uses
                                // before a switch.
                                this.facade.CleanUp(workingDirectory);
                                this.facade.Revert(workingDirectory);
                            });
                    break;
                case "x":
                case null:
                    // "x" or the end of the input exits the loop without an error.
                    return false;
                default:
                    // An unknown command is only reported; returning true shows the menu again.
                    Console.WriteLine("Unknown command: '{0}'", operation);
                    break;
            }

            return true;
        }

        public void AutoMerge(string projectName, bool validate)
        {
            string workingDirectory;
            string mergeUrl;
            string revisions;
            // When paths can't be built, nothing runs and nothing is printed.
            if (!this.mergePathsBuilder.BuildParams(projectName, out workingDirectory, out mergeUrl, out revisions))
            {
                return;
            }

            Helpers.Handle(() => this.merger.DoAutoMerge(workingDirectory, mergeUrl, revisions, validate));
        }

        private static void PrintHelp()
        {
            // The keys here must match the switch cases above exactly, including case, since "c"
            // and "C" are different commands.
            Console.Write(@"Please, choose the next operation:
Basic:
m - Merge next revision - try to merge and if success - code will be merged.
v - Validate changes
c - Commit changes with auto generated message
a - Do auto merge. System will try to merge revision and if no error occurred, commit changes, continue until no conflicts.
x - exit

Advanced:
u - update folder
r - cleanup and revert changes
C - Validate and commit changes with auto generated message
A - Do safe auto merge. System will try to merge code, validate and if no error occurred, commit changes, revision by revision.
");
        }
    }
}
