/*
 * Console entry points for interactive and automatic merging of one project.
 */
namespace Dorderia.Merger.Code.UI
{
    internal interface IMergeUi
    {
        void Handle(string projectName);

        void AutoMerge(string projectName, bool validate);
    }
}
