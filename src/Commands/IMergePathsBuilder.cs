namespace Dorderia.Merger.Code.Commands
{
    /// <summary>
    /// Returns false when the project cannot be merged, and callers then skip it.
    /// </summary>
    internal interface IMergePathsBuilder
    {
        bool BuildParams(string projectName, out string workingDirectory, out string mergeUrl, out string revisions);
    }
}
