/*
 * Holds a named symbology definition of a given type, with one apply flag per asset type slot, and
 * saves it as indented JSON.
 */
using System;
using System.IO;
using CyneTra.Core.Common;
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    public class SymbologyInfo
    {
        public string Name { get; set; }
        public string Comment { get; set; }

        public SymbologyType SymbologyType { get; set; }

        /// <summary>
        /// Eleven flags, all false initially; being a public field, the array is serialized by
        /// SaveData along with the properties.
        /// </summary>
        public bool[] ApplyAssetType = new bool[11]; 

        public SymbologyInfo(SymbologyType nType)
        {
            SymbologyType = nType;
        }


        /// <summary>
        /// Overwrites sFile; any exception is caught and returned as false.
        /// </summary>
        public bool SaveData(string sFile)
        {
            try
            {
                // Serialize the object to a JSON string
                string jsonString = JsonConvert.SerializeObject(this, Formatting.Indented);

                // Save the JSON string to a file
                File.WriteAllText(sFile, jsonString);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

    }

}
