namespace Dorderia.Merger.Code.Commands
{
    /// <summary>
    /// Runs operations across many projects at once.
    /// </summary>
    internal interface IBulkOperations
    {
        void BulkMerge(bool validate);

        void BulkSwitch(string targetSourceUrl);
    }
}
