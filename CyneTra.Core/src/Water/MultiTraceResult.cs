/*
 * Writes a pair of two-dimensional single-precision grids, one for nodes and one for links, to a
 * JSON file and loads them back, using Newtonsoft.Json in both directions.
 */
using Newtonsoft.Json;
using System;

namespace CyneTra.Core.Water
{
    public class MultiTraceResult
    {
        public Single[,] NodeQuality { get; set; }

        public Single[,] LinkQuality { get; set; }

        /// <summary>
        /// Returns false instead of throwing when serialization or the write fails, and overwrites
        /// any existing file.
        /// </summary>
        public bool SaveData(string sFile)
        {
            try
            {
                var sToSave = JsonConvert.SerializeObject(this, Formatting.None);

                System.IO.File.WriteAllText(sFile, sToSave);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the file is absent or when reading or parsing throws, so callers must
        /// check the result before using it.
        /// </summary>
        public static MultiTraceResult? ReadData(string sFile)
        {
            if (!System.IO.File.Exists(sFile))
                return null;

            try
            {
                using (var reader = new System.IO.StreamReader(sFile))
                {
                    var json = reader.ReadToEnd();

                    return JsonConvert.DeserializeObject<MultiTraceResult>(json);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
