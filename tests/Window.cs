using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.Tests
{
	/// <summary>
	/// Starts the doctor window as the host does, on a results database and model folder that a
	/// test writes, and reaches into it on its own thread.
	/// </summary>
	public sealed class Window : IDisposable
	{
		private class HostedDoctor : PimsDoctor
		{
			public FormMain Form { get { return mForm; } }
		}

		private readonly HostedDoctor doctor = new HostedDoctor();
		private readonly ManualResetEvent loaded = new ManualResetEvent(false);
		public readonly string ModelPath = Path.Combine(Path.GetTempPath(), "pimsdoctor-" + Guid.NewGuid().ToString("N"));
		public readonly List<string> HostCalls = new List<string>();
		public readonly List<string> Messages = new List<string>();
		public string PdistXml = "";

		/// <summary>
		/// rows: INSERT statements run after the schema of the sample database.
		/// </summary>
		public Window(string rows, Action<Window, PimsDoctor> setUp = null, bool frame = false)
		{
			Directory.CreateDirectory(ModelPath);
			File.WriteAllText(Path.Combine(ModelPath, "lp.log"), "");
			string schema = string.Join("\n", File.ReadAllLines(Path.Combine(RepositoryFolder(), "stubs", "sample", "results.sql"))
				.Where(line => line.StartsWith("CREATE TABLE")));
			string database = Path.Combine(ModelPath, "results.db");
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
			{
				connection.Open();
				new SqliteCommand(schema + "\n" + rows, connection).ExecuteNonQuery();
			}

			doctor.ConnectionString = "Data Source=" + database;
			doctor.ModelPath = ModelPath;
			doctor.LpOptimizerLog = "lp.log";
			doctor.WarnLog = "x.warn";
			doctor.SetCurrentCase += delegate(ref uint currentCase) { HostCalls.Add("SetCurrentCase " + currentCase); loaded.Set(); };
			doctor.GetPDIST += delegate(ref string xml) { xml = PdistXml; HostCalls.Add("GetPDIST"); };
			doctor.OpenSolutionStatusWindow += delegate(uint old, out uint handle) { handle = old + 7; HostCalls.Add("OpenSolutionStatusWindow " + old); };
			doctor.OpenInfeasibilityWindow += delegate(uint old, out uint handle) { handle = old + 5; HostCalls.Add("OpenInfeasibilityWindow " + old); };
			doctor.UIReady += delegate { HostCalls.Add("UIReady"); };
			if (setUp != null)
			{
				setUp(this, doctor);
			}
			if (frame)
			{
				// The host shows a window of its own and the doctor inside it.
				Thread host = new Thread(() =>
				{
					Host = new Form();
					Host.Shown += delegate { doctor.ShowInFrame((uint)Host.Handle); };
					Application.Run(Host);
				});
				host.SetApartmentState(ApartmentState.STA);
				host.Start();
			}
			else
			{
				doctor.Show();
			}
			// Message boxes shown while the window loads are closed and kept in Messages.
			for (int wait = 0; !loaded.WaitOne(100); wait++)
			{
				Assert(wait < 600, "the window did not load");
				string message = Form != null && Form.IsHandleCreated ? CloseMessageBox() : null;
				if (message != null)
				{
					Messages.Add(message);
				}
			}
			loaded.Reset();
		}

		public FormMain Form { get { return doctor.Form; } }

		public PimsDoctor Doctor { get { return doctor; } }

		/// <summary>
		/// The host's own window in an embedded start.
		/// </summary>
		public Form Host;

		/// <summary>
		/// Writes a file of the model folder with the host's CRLF line ends.
		/// </summary>
		public void Write(string name, params string[] lines)
		{
			File.WriteAllText(Path.Combine(ModelPath, name), string.Join("\r\n", lines) + "\r\n");
		}

		/// <summary>
		/// Runs on the window's thread.
		/// </summary>
		public T Ui<T>(Func<T> function)
		{
			return (T)Form.Invoke(function);
		}

		public void Ui(Action action)
		{
			Form.Invoke(action);
		}

		/// <summary>
		/// A control of the main window by its name; call on the window's thread.
		/// </summary>
		public T Find<T>(string name) where T : Control
		{
			return (T)Form.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Selects a node of the diagnostic tree, as a click does, and returns the child window
		/// it opened.
		/// </summary>
		public FormChild Select(string nodeText)
		{
			return Ui(() =>
			{
				TreeView tree = Find<TreeView>("tvwDiagnostic");
				tree.SelectedNode = null;
				tree.SelectedNode = AllNodes(tree.Nodes).First(node => node.Text == nodeText);
				return Form.ActiveMdiChild as FormChild;
			});
		}

		/// <summary>
		/// Presses Apply, which a change of the filter has enabled.
		/// </summary>
		public void Apply()
		{
			Ui(() =>
			{
				Button apply = Find<Button>("btnApply");
				Assert(apply.Enabled, "Apply is not enabled");
				apply.PerformClick();
			});
		}

		/// <summary>
		/// The rows of the child window's list: the texts of each row's cells.
		/// </summary>
		public string[][] Rows(Form child)
		{
			return Ui(() => AllListViews(child).First().Items
				.Cast<ListViewItem>().Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray()).ToArray());
		}

		/// <summary>
		/// Checks these cases in the case tree, as clicks do, and unchecks the others.
		/// </summary>
		public void CheckCases(params int[] caseIDs)
		{
			Ui(() =>
			{
				foreach (TreeNode node in Find<TreeView>("tvwCase").Nodes)
				{
					node.Checked = caseIDs.Contains((int)node.Tag);
				}
			});
		}

		/// <summary>
		/// Checks these cases and presses Apply, where that changed the filter.
		/// </summary>
		public void UseCases(params int[] caseIDs)
		{
			CheckCases(caseIDs);
			if (Ui(() => Find<Button>("btnApply").Enabled))
			{
				Apply();
			}
		}

		/// <summary>
		/// Chooses a command of the menu bar by its path, e.g. "&View", "&Message", "&Red".
		/// </summary>
		public void Menu(params string[] path)
		{
			Ui(() => MenuItem(path).PerformClick());
		}

		/// <summary>
		/// A command of the menu bar by its path; call on the window's thread.
		/// </summary>
		public ToolStripMenuItem MenuItem(params string[] path)
		{
			ToolStripItemCollection items = Form.Controls.OfType<MenuStrip>().Single().Items;
			ToolStripMenuItem item = null;
			foreach (string text in path)
			{
				item = items.OfType<ToolStripMenuItem>().Single(candidate => candidate.Text == text);
				items = item.DropDownItems;
			}
			return item;
		}

		/// <summary>
		/// Runs an action that shows a message box, and returns the box's text once it is closed
		/// and the action has ended.
		/// </summary>
		public string MessageOf(Action action)
		{
			IAsyncResult running = Form.BeginInvoke(action);
			for (int wait = 0; wait < 300; wait++)
			{
				Thread.Sleep(100);
				string text = CloseMessageBox();
				if (text != null)
				{
					Until(() => running.IsCompleted);
					return text;
				}
			}
			throw new TimeoutException("no message box");
		}

		/// <summary>
		/// Waits until a condition holds, ten seconds at most.
		/// </summary>
		public static void Until(Func<bool> condition)
		{
			for (int wait = 0; wait < 200 && !condition(); wait++)
			{
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Runs an action that opens a dialog of this type, and answers the dialog on its thread.
		/// </summary>
		public void Answer(Action action, string dialogType, Action<Form> answer)
		{
			Form.BeginInvoke(action);
			for (int wait = 0; wait < 300; wait++)
			{
				Thread.Sleep(100);
				if (Ui(() =>
				{
					Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == dialogType && form.Visible);
					if (dialog != null)
					{
						answer(dialog);
					}
					return dialog != null;
				}))
				{
					return;
				}
			}
			throw new TimeoutException("no " + dialogType);
		}

		private string CloseMessageBox()
		{
			return Ui(() =>
			{
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm");
				if (box == null)
				{
					return null;
				}
				string message = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
				box.Close();
				return message;
			});
		}

		/// <summary>
		/// Clicks a column header of a list.
		/// </summary>
		public void ClickColumn(ListView list, int column)
		{
			Ui(() => typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(list, new object[] { new ColumnClickEventArgs(column) }));
		}

		/// <summary>
		/// The list of a child window.
		/// </summary>
		public ListView List(Form child)
		{
			return Ui(() => AllListViews(child).First());
		}

		/// <summary>
		/// The colour of each row's result cell.
		/// </summary>
		public string[] Colours(Form child, int column)
		{
			return Ui(() => AllListViews(child).First().Items.Cast<ListViewItem>().Select(item => item.SubItems[column].BackColor.Name).ToArray());
		}

		/// <summary>
		/// One cell of each row.
		/// </summary>
		public static string[] Column(string[][] rows, int column)
		{
			return rows.Select(row => row[column]).ToArray();
		}

		public static IEnumerable<ListView> AllListViews(Control control)
		{
			foreach (Control child in control.Controls)
			{
				if (child is ListView)
				{
					yield return (ListView)child;
				}
				foreach (ListView list in AllListViews(child))
				{
					yield return list;
				}
			}
		}

		public static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				yield return node;
				foreach (TreeNode child in AllNodes(node.Nodes))
				{
					yield return child;
				}
			}
		}

		/// <summary>
		/// Closes the window as the host does, and waits until it is gone.
		/// </summary>
		public void Close()
		{
			if (Form.IsDisposed)
			{
				return;
			}
			doctor.Dispose();
			Until(() => Form.IsDisposed);
		}

		public string Settings
		{
			get { return File.ReadAllText(Path.Combine(ModelPath, "PimsDoctorSettings.xml")); }
		}

		public void Dispose()
		{
			Close();
			try
			{
				Directory.Delete(ModelPath, true);
			}
			catch (IOException)
			{
			}
		}

		private static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				throw new InvalidOperationException(message);
			}
		}

		public static string RepositoryFolder()
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(folder, "stubs")))
			{
				folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
			}
			return folder;
		}
	}
}
