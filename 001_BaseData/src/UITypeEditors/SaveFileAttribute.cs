/*
 * Marks a property whose file name FileNameEditor edits with a Save dialog when true, and with an
 * Open dialog when false or absent.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;

namespace BaseData.UITypeEditors
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class SaveFileAttribute : Attribute
	{
		private bool saveFile;

		public SaveFileAttribute(bool saveFile)
		{
			this.saveFile = saveFile;
		}

		#region Access methods.

		public bool SaveFile
		{
			get { return this.saveFile; }
		}

		#endregion
	}
}
