namespace Dorderia.Merger.Code.Commands
{
    /// <summary>
    /// Merge, validation and commit steps on one working copy.
    /// </summary>
    internal interface IMerger
    {
        void DoAutoMerge(string workingDirectory, string mergeUrl, string revisions, bool validate);

        bool DoValidation(string workingDirectory);

        bool DoCommit(string workingDirectory, string mergeUrl, string revisions);

        bool DoMerge(string workingDirectory, string mergeUrl, string revisions);
    }
}
