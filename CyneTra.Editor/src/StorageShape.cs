/*
 * Lets a property grid edit a storage shape in a modal frmStorageShape dialog, and gives each
 * shape type a caption. The editor JSON-copies the current StorageShape, or makes a new one, and
 * passes it to the dialog's Init. It shows the dialog only when Init returns true, and the
 * dialog's m_pValue becomes the result only when m_bOK is set. StorageShape holds a tabular curve
 * ID, functional coefficients and L, W, Z dimensions alongside the chosen Shape.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM
{
	public class StorageShapeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			StorageShape pShape = value as StorageShape;
			if (editorService != null) {
				// The using block disposes the dialog only after m_pValue has been read.
				using (frmStorageShape dialogBox = new frmStorageShape()) {
					StorageShape pVal = null;

					// Copying keeps the grid's object untouched if the dialog is cancelled. A null
					// value or a null copy becomes a new StorageShape, which is FUNCTIONAL.
					if (pShape != null) pVal = JsonConvert.DeserializeObject<StorageShape>(JsonConvert.SerializeObject(pShape));
					if (pVal == null)
					{
						pVal = new StorageShape();
					}

					// If Init returns false, the dialog never shows and the original value is
					// returned.
					if (dialogBox.Init(pVal))
					{
						editorService.ShowDialog(dialogBox);

						// Any close without m_bOK set keeps the original value.
						if (dialogBox.m_bOK)
						{
							pShape = dialogBox.m_pValue;
						}
					}
				}
			}

			return pShape;
		}
	}

	[Editor(typeof(StorageShapeEditor), typeof(UITypeEditor))]
	public class StorageShape
	{
		[Category("Hydraulic")]
		[DisplayName("Shape")]
		public StorageType Shape { get; set; } = StorageType.FUNCTIONAL;

		[Category("Tabular Storage")]
		[DisplayName("Curve ID")]
		public string Acurve { get; set; }

		[Category("Functional Storage")]
		[DisplayName("Coefficient (a1)")]
		public double A1 { get; set; }

		[Category("Functional Storage")]
		[DisplayName("Exponent (a2)")]
		public double A2 { get; set; }
		
		[Category("Functional Storage")]
		[DisplayName("Constant (a0)")]
		public double A0 { get; set; }

		[Category("Storage Dimensions")]
		[DisplayName("L")]
		public double L { get; set; }

		[Category("Storage Dimensions")]
		[DisplayName("W")]
		public double W { get; set; }

		[Category("Storage Dimensions")]
		[DisplayName("Z")]
		public double Z { get; set; }

		/// <summary>
		/// The grid shows the raw enum name, e.g. FUNCTIONAL for a new instance, not the caption
		/// from GetShapeCaption.
		/// </summary>
		public override string ToString()
		{
			return Shape.ToString();
		}

		public static string GetShapeCaption(StorageType nType)
		{
			switch (nType)
			{
				case StorageType.TABULAR: return "Tabular";
				case StorageType.FUNCTIONAL: return "Functional";
				case StorageType.CYLINDRICAL: return "Cylindrical";
				case StorageType.CONICAL: return "Conical";
				case StorageType.PARABOLOID: return "Parabolic";
				case StorageType.PYRAMIDAL: return "Pyramidal";
				// Any other StorageType value falls back to its enum name.
				default:
					return nType.ToString();
			}
		}
	}
}
