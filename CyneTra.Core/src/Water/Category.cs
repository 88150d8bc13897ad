/*
 * Holds one named demand with a pattern and a value, grouping all three properties under Demand in
 * a property grid.
 */
using CyneTra.Editor;
using System.ComponentModel;

namespace CyneTra.Core.Water
{
    public class Category
    {
        [System.ComponentModel.Category("Demand")]
        public string Name { get; set; }
        [System.ComponentModel.Category("Demand")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string Pattern { get; set; }
        [System.ComponentModel.Category("Demand")]
        public float Demand { get; set; }
		#region ToString method
		/// <summary>
		/// Override Method
		/// </summary>
		/// <returns>Demand in string mode</returns>
		override public string ToString()
        {
            // Formats with the current culture, so a demand of 12.5 may show as "12,5".
            return Demand.ToString();
        }
        #endregion
    }
}
