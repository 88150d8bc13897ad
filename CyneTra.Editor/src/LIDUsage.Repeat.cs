/*
 * Lets a property grid edit a list of LID placements through a modal command instead of inline
 * text. When the grid opens the editor, EditValue deep-copies the current LIDUsage with a JSON
 * round trip and hands the copy to EditorCallback as an LIDUsage command. It returns the edited
 * object only if the command reports success; otherwise it returns the original. LIDItem holds one
 * placement, and its Percentege is computed from Area and a subcatchment area supplied through
 * SetSubcatchArea.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM
{
	public class LIDUsageEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			LIDUsage m_pTemp = value as LIDUsage;
			if (editorService != null)
			{
				LIDUsage pVal = null;

				// The round trip gives the command a separate object, so edits reach the grid's
				// value only through the success branch below. A null value, or a null result from
				// deserializing, falls back to a new empty LIDUsage.
				if (m_pTemp != null) pVal = JsonConvert.DeserializeObject<LIDUsage>(JsonConvert.SerializeObject(m_pTemp));
				if (pVal == null)
				{
					pVal = new LIDUsage();
				}

				EditorCmdInfo info = new EditorCmdInfo();
				info.EditorCmdType = EditorCmdType.LIDUsage;
				info.DataObject = pVal;
				// Only a true result adopts info.DataObject, which the handler may have edited in
				// place or replaced. On false, the original value is returned unchanged.
				if (EditorCallback.GetInstance().InvokeEditorCmd(info))
				{
					m_pTemp = (LIDUsage)info.DataObject;
				}
			}

			// Without an editor service, the value passes straight through, and it may be null.
			return m_pTemp;
		}
	}

	[Editor(typeof(LIDUsageEditor), typeof(UITypeEditor))]
	public class LIDUsage
	{
		public List<LIDItem> LIDs { get; set; }

		public LIDUsage()
		{
			LIDs = new List<LIDItem>();
		}

		/// <summary>
		/// The grid shows the item count, e.g. "3". An empty list shows "0", and "None" appears
		/// only if LIDs was set to null.
		/// </summary>
		public override string ToString()
		{
			if (LIDs == null) return "None";
			return LIDs.Count.ToString();
		}
	}

	public class LIDItem
	{
		/// <summary>
		/// This private field is not written by the JSON copy, so a copied item reads 0 here until
		/// SetSubcatchArea is called again.
		/// </summary>
		private double m_rSubcatchArea = 0.0;

		public void SetSubcatchArea(double rArea)
		{
			m_rSubcatchArea = rArea;
		}

		[Category("(ID)")]
		[ReadOnly(true)]
		[DisplayName("LID Control")]
		public string LID { get; set; }

		[DisplayName("Units")]
		public int Number { get; set; }

		[DisplayName("Area (sq. ft)")]
		public double Area { get; set; }

		[JsonIgnore]
		public double Percentege
		{
			// Area as a percent of the subcatchment: Area 2500 over 10000 gives 25. Results above
			// 100 are capped at 100, and a subcatchment area of zero or less gives 0.
			get
			{
				double rVal = 0.0;
				if (m_rSubcatchArea > 0.0)
				{
					rVal = 100 * Area / m_rSubcatchArea;
					if (rVal > 100.0) rVal = 100.0;
				}
				// Rounds to two decimals, so a third of the area reads 33.33.
				rVal = System.Math.Round(rVal, 2);
				return rVal;
			}
		}

		public double Width { get; set; }

		[DisplayName("Init. Saturated (%)")]
		public double InitSat { get; set; }

		[DisplayName("% of Impervious")]
		public double FromImp { get; set; }

		[DisplayName("% of Pervious")]
		public double FromPerv { get; set; }

		[DisplayName("Report File")]
		public string RptFile { get; set; }

		[DisplayName("Back to Pervious")]
		public bool ToPerv { get; set; } = false;

		public string DrainTo { get; set; }
	}
}
