/*
 * Lets the property grid edit a flags enum. EditValue lists each non-zero entry whose item reports
 * IsFlag, checking those fully set in the current value. It shows the list through the editor
 * service's drop-down and ORs the checked flags back into the same enum type. Non-enum or missing
 * inputs go to the base editor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BaseData.UITypeEditors
{
	/// <summary>
	/// Grid editor for a flags enum: a drop-down list with a check box for each flag.
	/// </summary>
	public class FlagEnumUIEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context == null || provider == null || value == null || !value.GetType().IsEnum)
				return base.EditValue(context, provider, value);

			IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (service == null)
				return value;

			Type enumType = value.GetType();
			int current = Convert.ToInt32(value);
			CheckedListBox list = new CheckedListBox();
			list.CheckOnClick = true;
			foreach (object flag in Enum.GetValues(enumType))
			{
				FlagCheckedListBoxItem item = new FlagCheckedListBoxItem(Convert.ToInt32(flag), Enums.EnumDescription(enumType, Convert.ToInt32(flag)));
				// Only single flags are offered; a composite value follows from them.
				if (item.IsFlag && item.FlagValue != 0)
					list.Items.Add(item, (current & item.FlagValue) == item.FlagValue);
			}
			// DropDownControl returns only when the drop-down closes, so the checked items read
			// below are the user's final choice.
			service.DropDownControl(list);

			// Checking 0x01 and 0x04 gives 0x05. Checking nothing gives 0.
			int result = 0;
			foreach (FlagCheckedListBoxItem item in list.CheckedItems)
				result |= item.FlagValue;
			return Enum.ToObject(enumType, result);
		}
	}
}
