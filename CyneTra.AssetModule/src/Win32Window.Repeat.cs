/*
 * Wraps a raw native window handle as an IWin32Window, so Windows Forms calls that take an owner
 * window can accept it.
 */
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
	public class Win32Window : IWin32Window
	{
		/// <summary>
		/// Assigned only by the constructor, so it stays fixed afterward.
		/// </summary>
		public System.IntPtr Handle { get; private set; }
		public Win32Window(System.IntPtr handle) => Handle = handle;
	}
}
