/*
 * A property grid editor that edits a file name through an Open or Save dialog chosen by
 * SaveFileAttribute. The dialog is titled from the property's Description or DisplayName and
 * filtered by FileDialogFilterAttribute, and the editor returns the chosen path or the old value.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;

namespace BaseData.UITypeEditors
{
	public class FileNameEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Without an instance to edit, None hides the dialog button.
			if (context != null && context.Instance != null)
				return UITypeEditorEditStyle.Modal;
			else
				return UITypeEditorEditStyle.None;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			if (value == null)
				throw new ArgumentNullException("value");

			if (context == null || provider == null || context.Instance == null)
				return base.EditValue(provider, value);

			FileDialog dialog;
			SaveFileAttribute fileAttr = (SaveFileAttribute)context.PropertyDescriptor.Attributes[typeof(SaveFileAttribute)];

			// An absent attribute and SaveFile set to false both give an Open dialog.
			if (fileAttr == null || fileAttr.SaveFile == false)
				dialog = new OpenFileDialog();
			else
			{
				dialog = new SaveFileDialog();
				// A Save dialog must accept names of files that do not exist yet.
				dialog.CheckFileExists = false;
			}

			// Description wins over DisplayName as the dialog title; a property without one gets
			// the empty default DescriptionAttribute.
			DescriptionAttribute descAttr = (DescriptionAttribute)context.PropertyDescriptor.Attributes[typeof(DescriptionAttribute)];
			if (!descAttr.IsDefaultAttribute())
				dialog.Title = descAttr.Description;
			else
				dialog.Title = context.PropertyDescriptor.DisplayName;

			dialog.FileName = value.ToString();

			FileDialogFilterAttribute filterAttr = (FileDialogFilterAttribute)context.PropertyDescriptor.Attributes[typeof(FileDialogFilterAttribute)];
			if (filterAttr != null)
				dialog.Filter = filterAttr.Filter;
			// On Cancel the incoming value is returned unchanged, so the property is left as it
			// was.
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				value = dialog.FileName;
			}
			dialog.Dispose();
			return value;
		}
	}
}
