/*
 * Saves objects as JSON text files and loads them back with Newtonsoft.Json. WriteFile and
 * ReadFile throw on a blank path and let I/O or parse errors pass up. TryReadFile wraps ReadFile
 * and reports any failure as false with a default value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace CyneTra.Core.Utl
{
    public static class JsonUtl
    {
        public static void WriteFile<T>(string path, T value, Formatting formatting = Formatting.None)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("JSON file path is required.", nameof(path));
            }

            // A bare file name gives an empty directory, so a directory is created only when the
            // path names one. Existing directories are left as they are.
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string content = JsonConvert.SerializeObject(value, formatting);
            File.WriteAllText(path, content);
        }

        public static T ReadFile<T>(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("JSON file path is required.", nameof(path));
            }

            string content = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<T>(content);
        }

        public static bool TryReadFile<T>(string path, out T value)
        {
            value = default;
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return false;
            }

            try
            {
                value = ReadFile<T>(path);
                return true;
            }
            catch
            {
                value = default;
                return false;
            }
        }
    }
}
