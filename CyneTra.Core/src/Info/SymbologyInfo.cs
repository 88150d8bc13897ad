/*
 * Describes one named symbology of a given type and flags which asset types it applies to.
 * SaveData writes the whole object to a file as indented JSON with Newtonsoft.
 */
using System;

namespace CyneTra.Core.Info
{
    public class SymbologyInfo
    {
        public string Name { get; set; }
        public string Comment { get; set; }

        public SymbologyType SymbologyType { get; set; }

        /// <summary>
        /// A public field with exactly 11 flags that are all false at first. Newtonsoft serializes
        /// public fields as well, so the flags are written by SaveData.
        /// </summary>
        public bool[] ApplyAssetType = new bool[11];

        public SymbologyInfo(SymbologyType nType)
        { 
            this.SymbologyType = nType;
        }

        //Save to json file
        public bool SaveData(string sFile)
        {
            try
            {
                // Writes every public member, including Name and Comment, and replaces any
                // existing file. Any failure returns false with the exception discarded.
                string sJson = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(sFile, sJson);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }


    }
}
