/*
 * Checks the design-time pieces of the exchange data through the System.ComponentModel calls a
 * PropertyGrid makes: the element collection's rows and converter text, the flags editor driven by
 * a scripted drop-down, and the file name editor's dialog title taken from DisplayName.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using BaseData;
using BaseData.Iec103;
using BaseData.UITypeEditors;
using Xunit;

namespace Tests
{
	/// <summary>The property-grid pieces as a standard PropertyGrid uses them (FlagEnumUIEditor's list needs a display: xvfb-run).</summary>
	public class GridTests
	{
		/// <summary>Plays the user on the editor's drop-down: notes the checked captions and checks one more.</summary>
		private class DropDown : IWindowsFormsEditorService
		{
			/// <summary>
			/// Comma-joined captions of the items already checked when the list is shown, before
			/// Check is added.
			/// </summary>
			public string Checked;
			public string Check;

			public void DropDownControl(Control control)
			{
				CheckedListBox list = (CheckedListBox)control;
				Checked = string.Join(",", list.CheckedItems.Cast<object>());
				// Checks the item whose text equals Check, which must be among the list's
				// captions, since IndexOf gives -1 otherwise.
				list.SetItemChecked(list.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(Check), true);
			}

			public void CloseDropDown() { }

			public DialogResult ShowDialog(Form dialog) { return DialogResult.Cancel; }
		}

		/// <summary>A file name without Description, edited through FileNameEditor.</summary>
		private class LogFile
		{
			[DisplayName("Log file")]
			public string FileName { get; set; } = "";
		}

		/// <summary>
		/// Element 0 is a request constant and element 1 an XAnalog response element of 4 points;
		/// the tests below depend on these positions.
		/// </summary>
		private static TSExchangeElementCollection Elements()
		{
			TSExchangeElementCollection items = new TSExchangeElementCollection();
			items.Add(new TSExchangeElement(Direction.Req, ExchangeElementType.Constant, 0x0A05, 0));
			items.Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.XAnalog, 0, 0, 4, DisplayFormat.Decimal));
			return items;
		}

		[Fact]
		public void CollectionElementsAreGridProperties()
		{
			TSExchangeElementCollection items = Elements();
			PropertyDescriptorCollection rows = TypeDescriptor.GetProperties(items);

			// Each element becomes a row named by its index in brackets, with the element's type
			// name as its display name.
			Assert.Equal(new[] { "[0]", "[1]" }, rows.Cast<PropertyDescriptor>().Select(r => r.Name));
			Assert.Equal("TSExchangeElement", rows[1].DisplayName);
			Assert.Equal("4 Analog Exception points", rows[1].Converter.ConvertToString(rows[1].GetValue(items)));
			// Setting a row replaces the element in the collection itself, which the next
			// assertion reads directly as items[0].
			rows[0].SetValue(items, new TSExchangeElement(Direction.Req, ExchangeElementType.Mcd, 0, 0, 2, DisplayFormat.Decimal));
			Assert.Equal("2 MCD blocks", rows[0].Converter.ConvertToString(items[0]));
		}

		[Fact]
		public void FlagsRoundTripThroughTheEditorList()
		{
			TSProtocolDefaults defaults = new TSProtocolDefaults();
			defaults.ProtocolProperties = ProtocolDefaultProperties.LowBitFirst | ProtocolDefaultProperties.Nrzi;
			PropertyGrid grid = new PropertyGrid();
			// The flags rows are not Browsable; Mono's setter keeps null while its default is not yet read.
			Assert.Single(grid.BrowsableAttributes);
			// An empty collection drops the Browsable filter, so the flags rows are listed.
			grid.BrowsableAttributes = new AttributeCollection();
			grid.SelectedObject = defaults;
			GridItem root = grid.SelectedGridItem;
			while (root.Parent != null)
				root = root.Parent;
			// Rows sit one level under the category items below the root, so only the root's
			// grandchildren are searched.
			GridItem row = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).First(r => r.Label == "Protocol Flags");
			UITypeEditor editor = (UITypeEditor)row.PropertyDescriptor.GetEditor(typeof(UITypeEditor));
			DropDown user = new DropDown { Check = "Frame" };
			ServiceContainer services = new ServiceContainer();
			services.AddService(typeof(IWindowsFormsEditorService), user);

			// The row serves as the context, and the service container supplies DropDown, whose
			// DropDownControl runs in place of showing a real list.
			object value = editor.EditValue((ITypeDescriptorContext)row, services, row.Value);
			Assert.Equal("LowBitFirst,Nrzi", user.Checked);
			Assert.Equal(ProtocolDefaultProperties.LowBitFirst | ProtocolDefaultProperties.Nrzi | ProtocolDefaultProperties.Frame, value);

			grid.SelectedObject = new LogFile();
			string title = null;
			// FileNameEditor shows a modal dialog; this WinForms timer ticks inside that dialog's
			// message loop, records the first visible form's title and closes it so EditValue can
			// return.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += delegate
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
				if (dialog != null)
				{
					title = dialog.Text;
					dialog.Close();
				}
			};
			timer.Start();
			new FileNameEditor().EditValue((ITypeDescriptorContext)grid.SelectedGridItem, services, "");
			timer.Stop();
			Assert.Equal("Log file", title);
		}

		[Fact]
		public void ExchangeElementTextCarriesDisplayNames()
		{
			TSExchangeElement element = Elements()[1];
			TypeConverter converter = TypeDescriptor.GetConverter(element);
			string text = converter.ConvertToString(element);

			Assert.Equal("4 Analog Exception points", text);
			Assert.Equal(text, converter.ConvertFromString(text));
			// The text "4 Analog Exception points" has 25 characters; taking 25 - 9 = 16 of them
			// from index 2 drops "4 " and " points" and leaves "Analog Exception", which EnumValue
			// maps back to XAnalog.
			Assert.Equal(ExchangeElementType.XAnalog, Enums.EnumValue<ExchangeElementType>(text.Substring(2, text.Length - 9)));
			Assert.Equal("Constant: 1 word of 0xA05", converter.ConvertToString(Elements()[0]));
			Assert.Equal(new[] { "Overflow", "Valid" }, Enums.EnumValueList(typeof(MeaQualities), (int)MeaQualities.OV));
		}
	}
}
