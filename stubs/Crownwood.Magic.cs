// Stand-in for the Crownwood Magic menu and docking library, which no registry serves. Written
// from the callers in src/ on Windows Forms itself: the menu bar is a MenuStrip, a docked pane is
// a titled panel in a zone at the side of the form, and a border control keeps its child inside
// a border. Only the members that src/ uses are here.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Crownwood.Magic.Common
{
	public enum VisualStyle { IDE }

	public enum Direction { Horizontal }

	/// <summary>
	/// Stand-in: loads images from the resources of an assembly.
	/// </summary>
	public class ResourceHelper
	{
		/// <summary>
		/// Cuts a bitmap strip from the manifest resources of the type's assembly into images of
		/// imageSize; the colour of the pixel at transparentPixel is made transparent.
		/// </summary>
		public static ImageList LoadBitmapStrip(Type type, string resourceName, Size imageSize, Point transparentPixel)
		{
			ImageList images = new ImageList();
			images.ImageSize = imageSize;
			using (Stream stream = type.Assembly.GetManifestResourceStream(resourceName))
			using (Bitmap resource = new Bitmap(stream))
			{
				// The image list reads the strip later, so it gets a copy that outlives the stream.
				Bitmap strip = new Bitmap(resource);
				images.TransparentColor = strip.GetPixel(transparentPixel.X, transparentPixel.Y);
				images.Images.AddStrip(strip);
			}
			return images;
		}
	}
}

namespace Crownwood.Magic.Menus
{
	using Crownwood.Magic.Common;

	public enum Animation { System }

	/// <summary>
	/// Stand-in: the menu bar, showing its MenuCommands.
	/// </summary>
	public class MenuControl : MenuStrip
	{
		private readonly MenuCommandCollection menuCommands;

		public MenuControl()
		{
			menuCommands = new MenuCommandCollection(this.Items);
		}

		public Animation AnimateStyle { get; set; }

		public VisualStyle Style { get; set; }

		public int AnimateTime { get; set; }

		public Direction Direction { get; set; }

		public Color HighlightTextColor { get; set; }

		public Form MdiContainer { get; set; }

		public MenuCommandCollection MenuCommands
		{
			get { return menuCommands; }
		}
	}

	/// <summary>
	/// Stand-in: one command of a menu; the text "-" makes it a separator.
	/// </summary>
	public class MenuCommand
	{
		private readonly ToolStripMenuItem menuItem = new ToolStripMenuItem();
		private readonly ToolStripSeparator separator = new ToolStripSeparator();
		private readonly MenuCommandCollection menuCommands;
		private ImageList imageList;
		private int imageIndex = -1;
		internal MenuCommandCollection parent;

		public event EventHandler Click;

		public MenuCommand()
		{
			menuCommands = new MenuCommandCollection(menuItem.DropDownItems);
			menuItem.Click += delegate(object sender, EventArgs e)
			{
				if (Click != null)
				{
					Click(this, e);
				}
			};
		}

		public MenuCommand(string text) : this()
		{
			Text = text;
		}

		public string Text
		{
			get { return menuItem.Text; }
			set
			{
				bool wasSeparator = menuItem.Text == "-";
				menuItem.Text = value;
				if (parent != null && wasSeparator != (value == "-"))
				{
					parent.Show();
				}
			}
		}

		public bool Checked
		{
			get { return menuItem.Checked; }
			set { menuItem.Checked = value; }
		}

		public bool Enabled
		{
			set { menuItem.Enabled = value; }
		}

		public object Tag { get; set; }

		public string Description { get; set; }

		public Shortcut Shortcut
		{
			set
			{
				menuItem.ShortcutKeys = (Keys)value;
				// A menu takes up the shortcut of an item when the item is added to it.
				if (parent != null)
				{
					parent.Show();
				}
			}
		}

		public ImageList ImageList
		{
			set { imageList = value; ShowImage(); }
		}

		public int ImageIndex
		{
			set { imageIndex = value; ShowImage(); }
		}

		public MenuCommandCollection MenuCommands
		{
			get { return menuCommands; }
		}

		internal ToolStripItem Item
		{
			get { return (menuItem.Text == "-") ? (ToolStripItem)separator : menuItem; }
		}

		private void ShowImage()
		{
			if (imageList != null && imageIndex >= 0 && imageIndex < imageList.Images.Count)
			{
				menuItem.Image = imageList.Images[imageIndex];
			}
		}
	}

	/// <summary>
	/// Stand-in: the commands of a menu; every change shows at once in the menu's items.
	/// </summary>
	public class MenuCommandCollection
	{
		private readonly ArrayList commands = new ArrayList();
		private readonly ToolStripItemCollection items;

		internal MenuCommandCollection(ToolStripItemCollection items)
		{
			this.items = items;
		}

		public int Count
		{
			get { return commands.Count; }
		}

		public MenuCommand this[int index]
		{
			get { return (MenuCommand)commands[index]; }
		}

		public void AddRange(MenuCommand[] values)
		{
			foreach (MenuCommand command in values)
			{
				command.parent = this;
				commands.Add(command);
			}
			Show();
		}

		public void Insert(int index, MenuCommand value)
		{
			value.parent = this;
			commands.Insert(index, value);
			Show();
		}

		public void RemoveAt(int index)
		{
			commands.RemoveAt(index);
			Show();
		}

		internal void Show()
		{
			items.Clear();
			foreach (MenuCommand command in commands)
			{
				items.Add(command.Item);
			}
		}
	}
}

namespace Crownwood.Magic.Docking
{
	using Crownwood.Magic.Common;

	public enum State { DockLeft, DockBottom }

	/// <summary>
	/// Stand-in: a control that the user can show and hide as a titled pane.
	/// </summary>
	public class Content
	{
		internal Content(Control control, string title)
		{
			Control = control;
			Title = title;
			DisplaySize = new Size(200, 200);
		}

		internal Control Control { get; private set; }

		internal string Title { get; private set; }

		internal WindowContent Window { get; set; }

		public Size DisplaySize { get; set; }
	}

	/// <summary>
	/// Stand-in: the contents a docking manager knows.
	/// </summary>
	public class ContentCollection
	{
		public Content Add(Control control, string title)
		{
			return new Content(control, title);
		}
	}

	/// <summary>
	/// Stand-in: a pane showing one content under its title, with a button that closes it.
	/// </summary>
	public class WindowContent : Panel
	{
		internal WindowContent(DockingManager manager, Content content, Zone zone)
		{
			ParentZone = zone;
			Label title = new Label();
			title.Text = content.Title;
			title.Dock = DockStyle.Top;
			title.Height = 20;
			title.TextAlign = ContentAlignment.MiddleLeft;
			title.BackColor = SystemColors.ActiveCaption;
			title.ForeColor = SystemColors.ActiveCaptionText;
			Button close = new Button();
			close.Text = "x";
			close.Dock = DockStyle.Right;
			close.Width = 20;
			close.FlatStyle = FlatStyle.Flat;
			close.Click += delegate { manager.HideContent(content); };
			title.Controls.Add(close);
			content.Control.Dock = DockStyle.Fill;
			Controls.Add(content.Control);
			Controls.Add(title);
		}

		public Zone ParentZone { get; private set; }

		/// <summary>
		/// Whether the pane is shown; Visible also says whether the form is.
		/// </summary>
		internal bool Shown { get; set; }
	}

	/// <summary>
	/// Stand-in: a side of the form holding panes, which share its height.
	/// </summary>
	public class Zone : Panel
	{
		protected override void OnLayout(LayoutEventArgs levent)
		{
			ArrayList shown = new ArrayList();
			foreach (WindowContent window in Controls)
			{
				if (window.Shown)
				{
					shown.Insert(0, window);
				}
			}
			int top = 0;
			for (int i = 0; i < shown.Count; i++)
			{
				int height = (ClientSize.Height - top) / (shown.Count - i);
				((Control)shown[i]).SetBounds(0, top, ClientSize.Width, height);
				top += height;
			}
		}

		internal void UpdateVisible()
		{
			bool any = false;
			foreach (WindowContent window in Controls)
			{
				window.Visible = window.Shown;
				any |= window.Shown;
			}
			Visible = any;
			PerformLayout();
		}
	}

	/// <summary>
	/// Stand-in: docks contents as panes at the sides of a form, inside its outer control.
	/// </summary>
	public class DockingManager
	{
		public delegate void ContentHandler(Content c, EventArgs cea);

		private readonly ContainerControl container;
		private readonly ContentCollection contents = new ContentCollection();

		public event ContentHandler ContentHidden;
		public event ContentHandler ContentShown;

		public DockingManager(ContainerControl container, VisualStyle style)
		{
			this.container = container;
		}

		public Control OuterControl { get; set; }

		public ContentCollection Contents
		{
			get { return contents; }
		}

		public WindowContent AddContentWithState(Content content, State state)
		{
			Zone zone = new Zone();
			if (state == State.DockLeft)
			{
				zone.Dock = DockStyle.Left;
				zone.Width = content.DisplaySize.Width;
			}
			else
			{
				zone.Dock = DockStyle.Bottom;
				zone.Height = content.DisplaySize.Height;
			}
			// Docked after the outer control and the zones before it, and before a control that
			// fills the form (the MDI client), which takes what the zones leave.
			container.Controls.Add(zone);
			zone.BringToFront();
			foreach (Control control in container.Controls)
			{
				if (control.Dock == DockStyle.Fill)
				{
					control.BringToFront();
				}
			}
			AddContentToZone(content, zone, 0);
			return content.Window;
		}

		public void AddContentToZone(Content content, Zone zone, int index)
		{
			content.Window = new WindowContent(this, content, zone);
			content.Window.Shown = true;
			zone.Controls.Add(content.Window);
			zone.Controls.SetChildIndex(content.Window, zone.Controls.Count - 1 - index);
			zone.UpdateVisible();
		}

		public void ShowContent(Content content)
		{
			content.Window.Shown = true;
			content.Window.ParentZone.UpdateVisible();
			if (ContentShown != null)
			{
				ContentShown(content, EventArgs.Empty);
			}
		}

		public void HideContent(Content content)
		{
			content.Window.Shown = false;
			content.Window.ParentZone.UpdateVisible();
			if (ContentHidden != null)
			{
				ContentHidden(content, EventArgs.Empty);
			}
		}
	}
}

namespace Crownwood.Magic.Controls
{
	/// <summary>
	/// Stand-in: keeps its one child control inside a border of the given width.
	/// </summary>
	public class BorderForControl : Control
	{
		protected int _borderWidth = 2;

		// Every double-buffered control of PimsDoctor sits in a border, so its paints end here.
		static BorderForControl()
		{
			PaintDone.Register();
		}

		public BorderForControl()
		{
		}

		public BorderForControl(Control control) : this()
		{
			Controls.Add(control);
		}

		public BorderForControl(Control control, int borderWidth) : this(control)
		{
			_borderWidth = borderWidth;
		}

		protected void ResizeOnlyTheChild()
		{
			if (Controls.Count > 0)
			{
				Rectangle inner = ClientRectangle;
				inner.Inflate(-_borderWidth, -_borderWidth);
				Controls[0].Bounds = inner;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			ResizeOnlyTheChild();
			base.OnResize(e);
		}
	}
}
