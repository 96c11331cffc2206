// Stand-in for the program's main window, which is not in this repository: a form with a standard
// System.Windows.Forms.PropertyGrid that shows, in turn, an exchange's elements, a
// TSProtocolDefaults and an object with a file name. Each value is
// set through the grid's own path: the element through its row's descriptor, the flags and the
// file name through the row's UITypeEditor, called as the grid calls it. A timer plays the user:
// it checks two flags in the grid's drop-down list and closes it, and types the file name into the
// file dialog and presses its button, so nothing waits for a person (run it under xvfb-run).
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using BaseData;
using BaseData.UITypeEditors;

namespace GridExample
{
	/// <summary>An object with a file name edited through FileNameEditor.</summary>
	public class LogFile
	{
		[Editor(typeof(FileNameEditor), typeof(UITypeEditor)), SaveFile(true),
		FileDialogFilter("Log files (*.log)|*.log|All files (*.*)|*.*"), Description("Log file to write")]
		public string FileName { get; set; } = "";
	}

	public static class Program
	{
		static Form form;
		static PropertyGrid grid;
		static Action<Form> answer;

		[STAThread]
		public static int Main()
		{
			form = new Form { Text = "GridExample", Width = 560, Height = 420 };
			grid = new PropertyGrid { Dock = DockStyle.Fill };
			form.Controls.Add(grid);
			Timer timer = new Timer { Interval = 300 };
			timer.Tick += delegate
			{
				Form other = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
				Action<Form> a = answer;
				if (other != null && a != null)
				{
					answer = null;
					a(other);
				}
			};
			timer.Start();
			int status = 1;
			form.Shown += delegate
			{
				try
				{
					ShowExchange();
					ShowProtocolDefaults();
					ShowFileName();
					status = 0;
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
				}
				form.Close();
			};
			Application.Run(form);
			return status;
		}

		/// <summary>Shows obj in the grid and prints each row as the grid shows it.</summary>
		static GridItem[] Show(object obj)
		{
			grid.SelectedObject = obj;
			Application.DoEvents();
			GridItem root = grid.SelectedGridItem;
			while (root.Parent != null)
				root = root.Parent;
			GridItem[] rows = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItemType == GridItemType.Category ? c.GridItems.Cast<GridItem>() : new[] { c }).ToArray();
			Console.WriteLine(obj.GetType().Name + ":");
			foreach (GridItem row in rows)
				Console.WriteLine("  {0,-20} {1,-6} {2}", row.Label, row.PropertyDescriptor.Name, row.PropertyDescriptor.Converter.ConvertToString((ITypeDescriptorContext)row, row.Value));
			return rows;
		}

		/// <summary>
		/// Calls the row's editor as Mono's grid does (GridEntry.EditValue): the row is the context, and
		/// a service container holds the grid view as the IWindowsFormsEditorService.
		/// </summary>
		static object Edit(GridItem row, Action<Form> user)
		{
			grid.SelectedGridItem = row;
			UITypeEditor editor = (UITypeEditor)row.PropertyDescriptor.GetEditor(typeof(UITypeEditor));
			Console.WriteLine("  edit {0} with {1} ({2})", row.Label, editor.GetType().Name, editor.GetEditStyle((ITypeDescriptorContext)row));
			answer = user;
			ServiceContainer services = new ServiceContainer();
			services.AddService(typeof(IWindowsFormsEditorService), EditorService());
			object value = editor.EditValue((ITypeDescriptorContext)row, services, row.Value);
			row.PropertyDescriptor.SetValue(((ITypeDescriptorContext)row).Instance, value);
			grid.Refresh();
			return value;
		}

		static Control EditorService()
		{
			return Find<Control>(grid, c => c is IWindowsFormsEditorService);
		}

		static T Find<T>(Control parent, Func<T, bool> match) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				T found = c as T;
				if (found != null && match(found))
					return found;
				found = Find(c, match);
				if (found != null)
					return found;
			}
			return null;
		}

		static void ShowExchange()
		{
			TSExchange exchange = new TSExchange { Name = "Poll" };
			exchange.Items.Add(new TSExchangeElement(Direction.Req, ExchangeElementType.Constant, 0x0A05, 0));
			exchange.Items.Add(new TSExchangeElement(Direction.Req, ExchangeElementType.Data, 0, 0, 2, DisplayFormat.Hex));
			exchange.Items.Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.XAnalog, 0, 0, 4, DisplayFormat.Decimal));
			exchange.Items.Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.Mcd, 0, 0, 1, DisplayFormat.Decimal));
			Show(exchange);
			GridItem[] rows = Show(exchange.Items);
			rows[1].PropertyDescriptor.SetValue(exchange.Items, new TSExchangeElement(Direction.Req, ExchangeElementType.DigitalCtl, 0, 0, 3, DisplayFormat.Decimal));
			grid.Refresh();
			Console.WriteLine("  set {0}: exchange {1} element 1 is now {2}", rows[1].PropertyDescriptor.Name, exchange.Name,
				TypeDescriptor.GetConverter(exchange.Items[1]).ConvertToString(exchange.Items[1]));
		}

		static void ShowProtocolDefaults()
		{
			TSProtocolDefaults defaults = new TSProtocolDefaults();
			// The flags rows are hidden from a standard grid (Browsable false); the grid shows them all here.
			grid.BrowsableAttributes = new AttributeCollection();
			GridItem row = Show(defaults).First(r => r.PropertyDescriptor.Name == "ProtocolProperties");
			object value = Edit(row, delegate(Form dropDown)
			{
				CheckedListBox list = Find<CheckedListBox>(dropDown, l => true);
				Console.WriteLine("  list: " + string.Join(", ", list.Items.Cast<object>()));
				list.SetItemChecked(1, true);
				list.SetItemChecked(5, true);
				((IWindowsFormsEditorService)EditorService()).CloseDropDown();
			});
			Console.WriteLine("  set {0}: ProtocolProperties is now {1} ({2})", row.Label, defaults.ProtocolProperties, value);
			grid.BrowsableAttributes = new AttributeCollection(BrowsableAttribute.Yes);
		}

		static void ShowFileName()
		{
			LogFile log = new LogFile();
			string name = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), "log"));
			GridItem row = Show(log).First();
			Edit(row, delegate(Form dialog)
			{
				Console.WriteLine("  dialog: " + dialog.Text);
				Find<ComboBox>(dialog, c => c.Visible && c.DropDownStyle == ComboBoxStyle.DropDown).Text = name;
				Find<Button>(dialog, b => b.Text.Replace("&", "") == "Save").PerformClick();
			});
			Console.WriteLine("  set {0}: FileName is now {1}", row.Label, log.FileName);
		}
	}
}
