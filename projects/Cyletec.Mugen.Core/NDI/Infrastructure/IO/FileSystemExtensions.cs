using System;
using Newtonsoft.Json;

namespace Cyletec.NDI.Infrastructure.IO
{
    public static class FileSystemExtensions
    {
        /// <summary>
        /// Reads a JSON file into a <typeparamref name="T"/>. When the file is missing, unreadable
        /// or holds no value, returns false and gives a new, empty <typeparamref name="T"/>.
        /// </summary>
        public static bool TryParseJson<T>(this IFileSystem fileSystem, string path, out T value) where T : new()
        {
            try
            {
                if (fileSystem.FileExists(path))
                {
                    value = JsonConvert.DeserializeObject<T>(fileSystem.ReadAllText(path));
                    if (value != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            value = new T();
            return false;
        }
    }
}
