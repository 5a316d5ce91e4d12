/*
 * Loads a typed object from a path, with a fallback default, and saves one.
 */
namespace Dorderia.Merger.Code.Common
{
    interface IJsonDataSerializer
    {
        T Load<T>(string path, T defValue = null) where T : class;

        void Save<T>(string path, T data) where T : class;
    }
}
