/*
 * Loads and saves objects as JSON files through ServiceStack.Text, and creates the file from the
 * default value when it is missing.
 */
using System.IO;
using ServiceStack.Text;

namespace Dorderia.Merger.Code.Common
{
    internal class JsonDataSerializer : IJsonDataSerializer
    {
        public T Load<T>(string path, T defValue = null)
            where T : class
        {
            if (File.Exists(path))
            {
                using (var stream = File.Open(path, FileMode.Open))
                {
                    // A file that deserializes to null also yields defValue.
                    return JsonSerializer.DeserializeFromStream<T>(stream) ?? defValue;
                }
            }
            else
            {
                // A missing file with a non-null default is written out, so the next Load reads
                // that file instead.
                if (defValue != null)
                {
                    Save(path, defValue);
                }
                return defValue;
            }
        }

        public void Save<T>(string path, T data) where T : class
        {
            // FileMode.Create overwrites any existing file.
            using (var stream = File.Open(path, FileMode.Create))
            {
                JsonSerializer.SerializeToStream(data, stream);
            }
        }
    }
}
