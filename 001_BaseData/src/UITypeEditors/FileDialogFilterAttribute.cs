/*
 * Holds a file dialog filter string for a property; FileNameEditor assigns it to
 * FileDialog.Filter, which throws on a malformed filter.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;

namespace BaseData.UITypeEditors
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class FileDialogFilterAttribute : Attribute
	{
		string filter;

		public FileDialogFilterAttribute(string filter)
		{
			this.filter = filter;
		}

		#region Access methods.

		public string Filter
		{
			get { return this.filter; }
		}

		#endregion
	}
}
