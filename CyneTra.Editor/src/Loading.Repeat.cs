/*
 * Lets a property grid edit a list of initial pollutant buildups through a modal command.
 * EditValue JSON-copies the current Loading, or starts a new one, and passes it to EditorCallback
 * as a Loading command. It returns the edited object only when the command reports success. Each
 * LoadItem pairs a pollutant name with its initial buildup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM
{
	public class LoadingEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			Loading m_pTemp = value as Loading;
			if (editorService != null)
			{
				Loading pVal = null;

				if (m_pTemp != null) pVal = JsonConvert.DeserializeObject<Loading>(JsonConvert.SerializeObject(m_pTemp));
				if (pVal == null)
				{
					pVal = new Loading();
				}

				EditorCmdInfo info = new EditorCmdInfo();
				info.EditorCmdType = EditorCmdType.Loading;
				info.DataObject = pVal;
				// The handler may edit the copy or replace DataObject. On false, the untouched
				// original is returned.
				if (EditorCallback.GetInstance().InvokeEditorCmd(info))
				{
					m_pTemp = (Loading)info.DataObject;
				}
			}

			return m_pTemp;
		}
	}

	[Editor(typeof(LoadingEditor), typeof(UITypeEditor))]
	public class Loading
	{
		public List<LoadItem> Buildups { get; set; }

		public Loading()
		{
			Buildups = new List<LoadItem>();
		}

		/// <summary>
		/// An empty list shows "0", and "None" appears only when Buildups was set to null.
		/// </summary>
		public override string ToString()
		{
			if (Buildups == null) return "None";
			return Buildups.Count.ToString();
		}
	}

	public class LoadItem
	{
		public string Pollut { get; set; }

		public double InitBuildup { get; set; }
	}
}
