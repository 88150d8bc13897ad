using Newtonsoft.Json;
using System; 
using System.IO; 
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Water
{
	public class GroupFFDemand
    {
		public int No { get; set; }
        public string AssetId { get; set; }
        public string AssetId2 { get; set; }
        public float Demand { get; set; }
        public string Pattern { get; set; }

        /// <summary>
        /// Nullable, so a value that was never set stays null after a save and load instead of
        /// turning into 0.
        /// </summary>
        public float? MinPressure { get; set; }
        public float? AvailFF { get; set; }

		/// <summary>
		/// These are public fields, not properties; Json.NET still writes and reads them with the
		/// rest of the object.
		/// </summary>
		public List<Dictionary<string, float>> Result1;
		public List<Dictionary<string, float>> Result2;

		#region Saves the list to the file.
		/// <summary>
		/// Saves the list to the file
		/// </summary>
		/// <param name="pList">Group fire flow demands</param>
		/// <param name="sFile">A file name</param>
		/// <returns>Is or isn't completed</returns>
		public static bool SaveData(List<GroupFFDemand> pList, string sFile)
        {
            try
            {
                string sData = "";
                // A null list still writes an empty file, which replaces any earlier contents.
                if (pList != null) sData = JsonConvert.SerializeObject(pList, Formatting.None);
                File.WriteAllText(sFile, sData);
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a bad path, denied access or a serialization error, is
                // reported only as false.
                return false;
            }
        }
        #endregion

        #region Reads the list from the file
        /// <summary>
        /// Reads the list from the file.
        /// </summary>
        /// <param name="sFile">A file name</param>
        /// <returns>List of group fire flow demands</returns>
        public static List<GroupFFDemand> ReadData(string sFile)
        {
            // A missing file returns null, just like a read or parse failure, so callers cannot
            // tell the two apart.
            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader reader = new StreamReader(sFile))
                {
                    string sData = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<GroupFFDemand>>(sData);
                }
            }
            catch
            {
                return null;
            }
        }
		#endregion
	}
}
