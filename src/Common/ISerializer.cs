/*
 * Converts a source string into an object of the requested type.
 */
namespace Dorderia.Merger.Code.Common
{
    internal interface ISerializer
    {
        T Deserialize<T>(string source);
    }
}
