/*
 * Lets a land-use coverage list be edited through a modal editor launched from a PropertyGrid.
 * EditValue copies the current Coverage with a JSON round trip and wraps the copy in an
 * EditorCmdInfo. It then hands the command to the shared EditorCallback instance. The returned
 * object replaces the property value only when that call reports success. Otherwise the original
 * reference is returned unchanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
	public class CoverageEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext? context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext? context, IServiceProvider? provider, object value)
		{
			IWindowsFormsEditorService srv = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

			Coverage? cov = value as Coverage;

			if (srv != null)
			{
				Coverage? input = null;
				if (cov != null)
				{
					// Serializing and then deserializing produces a separate copy, so edits
					// abandoned in the dialog do not touch the original object.
					input = JsonConvert.DeserializeObject<Coverage>(JsonConvert.SerializeObject(cov));
				}

				if (input == null)
				{
					input = new Coverage();
				}

				EditorCmdInfo cmd = new EditorCmdInfo();
				cmd.EditorCmdType = EditorCmdType.Coverage;
				cmd.DataObject = input;

				// On success the handler's DataObject is taken as the new value, so the handler
				// may either modify the copy or substitute another Coverage.
				if (EditorCallback.GetInstance().InvokeEditorCmd(cmd))
				{
					cov = (Coverage)cmd.DataObject;
				}
			}

			return cov;
		}
	}

	[Editor(typeof(CoverageEditor), typeof(UITypeEditor))]
	public class Coverage
	{
		public List<CovItem>? Landuses { get; set; }

		public Coverage()
		{
			Landuses = new List<CovItem>();
		}

		/// <summary>
		/// The grid shows the number of land-use entries. For example, three items display as "3",
		/// and a null list shows "None".
		/// </summary>
		public override string ToString()
		{
            if (Landuses == null)
				return "None";
			else
				return Landuses.Count.ToString();
		}
	}

	public class CovItem
	{
		public string? Landuse { get; set; }

		public double Percent { get; set; }
	}

}
