/*
 * Describes a pollutant's concentrations, decay, co-pollutant link and settling, and lets a
 * property grid edit a whole Pollutant through a modal command. PollutantEditor JSON-copies the
 * current value, or creates a new Pollutant when there is none, and sends the copy to
 * EditorCallback as a Pollutant command. It returns the handler's object only when the command
 * reports success. Without an editor service, or when the command fails, the original value comes
 * back unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM
{
	public class PollutantEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			Pollutant m_pTemp = value as Pollutant;
			if (editorService != null)
			{
				Pollutant pVal = null;

				// The JSON round trip gives the handler an independent copy, so a cancelled edit
				// leaves the grid's object as it was.
				if (m_pTemp != null) pVal = JsonConvert.DeserializeObject<Pollutant>(JsonConvert.SerializeObject(m_pTemp));
				if (pVal == null)
				{
					pVal = new Pollutant();
				}

				EditorCmdInfo info = new EditorCmdInfo();
				info.EditorCmdType = EditorCmdType.Pollutant;
				info.DataObject = pVal;
				// DataObject is read back after the call, so the handler may either edit the copy
				// in place or put a different Pollutant there.
				if (EditorCallback.GetInstance().InvokeEditorCmd(info))
				{
					m_pTemp = (Pollutant)info.DataObject;
				}
			}

			return m_pTemp;
		}
	}

	[Editor(typeof(PollutantEditor), typeof(UITypeEditor))]
	public class Pollutant
	{
		/// <summary>
		/// ReadOnly only stops editing in the grid; code can still set the ID.
		/// </summary>
		[Category("(ID)")]
		[ReadOnly(true)]
		[DisplayName("Pollutant ID")]
		public string AssetId { get; set; }

		[Category("Properties")]
		[DisplayName("Rain Concen.")]
		[Description("Concentration of the pollutant in rainfall.")]
		public double Crain { get; set; }

		[Category("Properties")]
		[DisplayName("Groundwater Concen.")]
		[Description("Concentration of the pollutant in groundwater.")]
		public double Cgw { get; set; }

		[Category("Properties")]
		[DisplayName("I&I Concen.")]
		[Description("Concentration of the pollutant in inflow/infiltration.")]
		public double Cii { get; set; }

		[Category("Properties")]
		[DisplayName("Decay Coefficient")]
		[Description("First-order decay coefficient (1/days).")]
		public double Kdecay { get; set; }

		[Category("Properties")]
		[DisplayName("Co-Fraction")]
		[Description("Fraction of the co-pollutant’s concentration (default is 0)")]
		public double CoFract { get; set; }

		[Category("Properties")]
		[DisplayName("DWF Concen.")]
		[Description("Pollutant concentration in dry weather flow (default is 0).")]
		public double Cdwf { get; set; }

		[Category("Properties")]
		[DisplayName("Initial Concen.")]
		[Description("Pollutant concentration throughout the conveyance system at the start of the simulation (default is 0).")]
		public double Cinit { get; set; }

		/// <summary>
		/// New pollutants start in MG/L. The string is not checked against the listed units here.
		/// </summary>
		[Category("Properties")]
		[DisplayName("Units")]
		[Description("Concentration units (MG/L for milligrams per liter, UG/L for micrograms per liter, or #/L for direct count per liter.")]
		public string Units { get; set; } = "MG/L";

		[Category("Properties")]
		[DisplayName("Snow Only")]
		[Description("True if pollutant buildup occurs only when there is snow cover, false otherwise (default is false).")]
		public bool Sflag { get; set; } = false;

		[Category("Properties")]
		[DisplayName("Co-Pollutant")]
		[Description("Name of a co-pollutant (default is no co-pollutant designated by a *)")]
		public string CoPoll { get; set; } = "*";

		/// <summary>
		/// The defaults of 0.1 for settling velocity and 1.0 for terminal velocity apply to new
		/// instances and to JSON input that omits these properties.
		/// </summary>
		[Category("Sedimentation")]
		[DisplayName("Settling Velocity")]
		[Description("Particles settling velocity (ft/s or m/s).")]
		public double Settling { get; set; } = 0.1;

		[Category("Sedimentation")]
		[DisplayName("Terminal Velocity")]
		[Description("Threshold flow velocity to keep the particles in suspesion (ft/s or m/s).")]
		public double Terminal { get; set; } = 1.0;
	}
}
