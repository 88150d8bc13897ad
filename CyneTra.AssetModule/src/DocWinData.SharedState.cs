/*
 * Holds static state shared by every DocWinData instance: one stored control reference and an
 * optional selection combination method scoped to the current async flow.
 */
using ArcGIS.Desktop.Mapping;
using System.Threading;
using System.Windows.Forms;
#pragma warning disable SYSLIB0003
#pragma warning disable CS0618
#pragma warning disable CS0219
#pragma warning disable CS0618
#pragma warning disable SYSLIB0014
#pragma warning disable CA2000
#pragma warning disable WFO1000
#pragma warning disable CS8073
#pragma warning disable CS8602

namespace CyneTra.AssetModule
{
	public partial class DocWinData : UserControl, IScenarioActivationHost
	{
		/// <summary>
		/// Starts as null until some code assigns a control.
		/// </summary>
		private static DocWinData m_pInstance = null;

		/// <summary>
		/// AsyncLocal keeps a separate value for each async flow, so setting it in one flow does
		/// not change it in others. A null value means no method has been set.
		/// </summary>
		private static readonly AsyncLocal<SelectionCombinationMethod?> s_selectionPresetCombinationOverride = new AsyncLocal<SelectionCombinationMethod?>();
	}
}
