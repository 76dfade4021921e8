using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Drawing.Printing;
using System.Drawing;
using Belnelia.SupplyChain.PIMS.PimsDoctor;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	/// <summary>
	/// A flickerfree listview control
	/// </summary>
	public class FlickerFreeListView : System.Windows.Forms.ListView 
	{
		private const int WM_PAINT        = 0x000F;
		private const int WM_ERASEBKGND   = 0x0014;
		private int columnIndex           = -1;
		private bool drawSortingIndicator = true;
		private DoubleBuffer drawingDB    = null;
		private HeaderControl hdrCtrl     = null;
		private bool sortDescending;
		private ImageList imageList;
		/// <summary>Required designer variable.</summary>
		private System.ComponentModel.IContainer components = null;
    private int lastPrintLine;

	    #region HeaderControl window
	    private class HeaderControl : NativeWindow
	    {
		    private FlickerFreeListView parent;
		    private DoubleBuffer drawingDB = null;

		    public HeaderControl(FlickerFreeListView parent)
		    {
			    this.parent = parent;
			    // Get handle of headercontrol and assign for WndProc
			    IntPtr hHeader = Win32.SendMessage(parent.Handle, (int)Win32.LM.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
			    // The header's messages are routed through this NativeWindow's WndProc from here
			    // on.
			    this.AssignHandle(hHeader);
		    }

		    // Intercept Headercontrol messages
		    protected override void WndProc(ref Message message)
		    {
			    switch(message.Msg)
			    {
				    case WM_PAINT:
					    if(drawingDB == null)
					    {
						    // The double buffer is created on the first paint, when the header
						    // handle is already valid. It passes this WndProc as the callback so
						    // the original painting happens into the buffer.
						    drawingDB = new DoubleBuffer(
							    this.Handle,
							    new DoubleBuffer.WinProcCallback(this.WndProc), 
							    ColorTranslator.ToWin32(SystemColors.Control));
					    }
					    drawingDB.PaintControl();
					    return;

				    // Background erasing is suppressed because the buffered paint covers the whole
				    // area. Erasing first would cause flicker.
				    case WM_ERASEBKGND:
					    return;
			    }

			    base.WndProc(ref message);
		    }

		    ~HeaderControl()
		    {
			    // The handle is released on finalization so the header window no longer points to
			    // this object.
			    this.ReleaseHandle();
		    }
	    }
	    #endregion

	    #region Clipboard support and print
	    /// <summary>
		/// Copies the value of all columns to the clipboard
		/// otherwise Clipboard.SetDataObject(listView.Text) copies only the text
		/// of column 0.
		/// </summary>
		/// <param name="listView"></param>
		public static void CopyToClipboard(ListView listView)
		{			
			StringBuilder sb = new StringBuilder();
			foreach (ListViewItem lvi in listView.SelectedItems)
			{
				sb.Append(lvi.Text); // column 0
				for (int i = 1; i < lvi.SubItems.Count; i++)
				{
					ListViewItem.ListViewSubItem lvsi = lvi.SubItems[i];
					sb.Append("\t" + lvsi.Text);
				}
				// Each row ends in CRLF and cells are tab-separated, so the result pastes into
				// spreadsheets as a grid.
				sb.Append("\r\n");
			}

			// The clipboard is always cleared. With no rows selected it stays empty, because
			// SetText is not called with an empty string.
			Clipboard.Clear();
			if (sb.Length > 0)
			{
				Clipboard.SetText(sb.ToString());
			}
		}


        public static void AutoSizeListViewColumns(ListView listView)
		{
            double newWidth = 0;
			foreach (ColumnHeader ch in listView.Columns)
			{
				Graphics g = Graphics.FromHwnd(ch.ListView.Handle);
                StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
                SizeF size = g.MeasureString(ch.Text, ch.ListView.Font, 500, stringFormat);
                g.Dispose();
				// The 16 pixels of padding leave room for the header margins and a sort arrow. The
				// final width is at least 26, whichever of header or content is wider.
				size.Width += 16;
                // A width of -1 makes the list view size the column to its content. Reading
                // ch.Width afterwards returns that measured content width.
                ch.Width = -1;
				newWidth = ch.Width;
				if (size.Width > newWidth)
				{
					newWidth = size.Width;
				}
                if (newWidth < 26)
                {
                    newWidth = 26;
                }
                ch.Width = (int)newWidth;
			}
		}

        public static void Print(Object sender, PrintPageEventArgs e, FlickerFreeListView listView)
        {
            Graphics gr = e.Graphics;
            // Make the page a little smaller to account for the margins.
            Size size = e.MarginBounds.Size;

            // Initialize the root bounds.
            Rectangle bounds = new Rectangle(e.MarginBounds.Location, size);

            // Get column headers.
            string[] heads = new string[listView.Columns.Count];
            float[] head_widths = new float[listView.Columns.Count];
            float total_wid = 0;
            ColumnHeader col;
            for (int i = 0; i < listView.Columns.Count; i++)
            {
                col = listView.Columns[i];
                heads[i] = col.Text;
                head_widths[i] = col.Width;
                total_wid += head_widths[i];
            }
            for (int i = 0; i < head_widths.Length; i++)
            {
                // The on-screen widths are scaled to fill the printable width, keeping their
                // proportions. Example: widths 100 and 300 on a 600 wide page become 150 and 450.
                // If every column has width 0, total_wid is 0 and the scaled widths come out as
                // NaN.
                head_widths[i] = (head_widths[i] / total_wid) * size.Width;
            }

            Font header_font = new Font(FontFamily.GenericSansSerif,8.0f,FontStyle.Bold);
            Font content_font = new Font(FontFamily.GenericSansSerif,8.0f,FontStyle.Regular);
            float content_height = content_font.GetHeight(gr) + 1;
            float header_height = header_font.GetHeight(gr) + 1;
            string sub = null;

            // create left top starting point
            float left = bounds.Left, top = bounds.Top;

            gr.DrawLine(Pens.Black, left, top, left + size.Width, top);

            // Move entity data downwards
            bool more_columns = true;

            while (more_columns)
            {
                more_columns = false;

                for (int i = 0; i < listView.Columns.Count; i++)
                {
                    col = listView.Columns[i];

                    gr.DrawLine(Pens.Black, left, top, left, top + header_height);
                    if (i == listView.Columns.Count - 1)
                    {
                        gr.DrawLine(Pens.Black, left + head_widths[i], top,
                            left + head_widths[i], top + header_height);
                    }

                    sub = heads[i];
                    // The header text is cleared so that a column that fit on this line draws an
                    // empty cell on the following wrapped lines.
                    heads[i] = "";

                    SizeF str_size = gr.MeasureString(sub, header_font);
                    string s2 = sub;
                    if (str_size.Width > head_widths[i])
                    {
                        more_columns = true; 

                        // String doesn't fit. Move excess text to heads[i].
                        int j = sub.LastIndexOf(" ");
                        // Wrapping cuts at the last space first and moves left one word at a time.
                        // With no space before the overflow (j is 0 or -1), the whole text is
                        // drawn on this line, clipped to the column width.
                        while (j > 0)
                        {
                            // Try removing a word's worth of letters.
                            s2 = s2.Substring(0, j);

                            // Remeasure.
                            str_size = gr.MeasureString(s2, header_font);
                            // Only the text after the most recent cut is kept for the next line.
                            // When more than one word is removed, the words between cuts are not
                            // carried forward.
                            heads[i] = sub.Substring(j + 1);

                            if (str_size.Width <= head_widths[i]) break;
                            j = s2.LastIndexOf(" ");
                        }
                    }
                    // Display the column.
                    StringFormat str_format = new StringFormat();

                    // Set string alignment for text
                    if (col.TextAlign == HorizontalAlignment.Left)
                        str_format.Alignment = StringAlignment.Near;
                    else if (col.TextAlign == HorizontalAlignment.Right)
                        str_format.Alignment = StringAlignment.Far;
                    else
                        str_format.Alignment = StringAlignment.Center;

                    // Create rectangle for displaying text
                    RectangleF str_rect = new RectangleF(left, top, head_widths[i], header_height);

                    // Draw the string onto page
                    gr.DrawString(s2, header_font,
                        Brushes.Black, str_rect, str_format);
                    str_format.Dispose();

                    // Move to the next column.
                    left += head_widths[i];
                }

                // Reset  left axis value
                left = bounds.Left;

                // Move down to create new line
                top += header_height;
                if (top >= bounds.Bottom)
                {
                    // When the wrapped header lines alone reach the bottom of the page, the page
                    // is finished and no further page is requested.
                    listView.lastPrintLine = 0;
                    e.HasMorePages = false;
                    header_font.Dispose();
                    content_font.Dispose();
                    return;
                }
            }

            gr.DrawLine(Pens.Black, left, top, left + size.Width, top);

            string[] subs = new string[listView.Columns.Count];
            int firstLine = listView.lastPrintLine;
            // Print new page for the remaining items in listview
            for (int i = listView.lastPrintLine; i < listView.Items.Count; i++)
            {
                ListViewItem lvi = listView.Items[i];
                for (int j = 0; j < listView.Columns.Count; j++)
                {
                    // This reads one subitem per column. A row with fewer subitems than there are
                    // columns prints its missing cells empty.
                    subs[j] = (j < lvi.SubItems.Count) ? lvi.SubItems[j].Text : "";
                }

                // draw the list item
                more_columns = true;

                gr.DrawLine(Pens.Black, left, top, left + size.Width, top);
                while (more_columns)
                {
                    more_columns = false;
                    for (int j = 0; j < listView.Columns.Count; j++)
                    {
                        col = listView.Columns[j];

                        gr.DrawLine(Pens.Black, left, top, left, top + content_height);
                        if (j == listView.Columns.Count - 1)
                        {
                            gr.DrawLine(Pens.Black, left + head_widths[j], top,
                                left + head_widths[j], top + content_height);
                        }

                        sub = subs[j];
                        subs[j] = "";

                        SizeF str_size = gr.MeasureString(sub, content_font);
                        string s2 = sub;
                        if (str_size.Width > head_widths[j])
                        {
                            more_columns = true;

                            // String doesn't fit. Move excess text to subs[j].
                            int k = sub.LastIndexOf(" ");
                            while (k > 0)
                            {
                                // Try removing a word's worth of letters.
                                s2 = s2.Substring(0, k);

                                // Remeasure.
                                str_size = gr.MeasureString(s2, content_font);
                                subs[j] = sub.Substring(k + 1);

                                if (str_size.Width <= head_widths[j]) break;
                                k = s2.LastIndexOf(" ");
                            }
                        }
                        // Display the column.
                        StringFormat str_format = new StringFormat();

                        // Set string alignment for text
                        if (col.TextAlign == HorizontalAlignment.Left)
                            str_format.Alignment = StringAlignment.Near;
                        else if (col.TextAlign == HorizontalAlignment.Right)
                            str_format.Alignment = StringAlignment.Far;
                        else
                            str_format.Alignment = StringAlignment.Center;

                        // Create rectangle for displaying text
                        RectangleF str_rect = new RectangleF(left, top, head_widths[j], content_height);

                        // Draw the string onto page
                        gr.DrawString(s2, content_font,
                            Brushes.Black, str_rect, str_format);
                        str_format.Dispose();

                        // Move to the next column.
                        left += head_widths[j];
                    }

                    // Reset  left axis value
                    left = bounds.Left;

                    // Move down to create new line
                    top += content_height;
                    // The bottom of the page is checked only after a whole wrapped line is drawn,
                    // so the last line on a page can run past the bottom margin by up to one line
                    // height.
                    if (top >= bounds.Bottom)
                    {
                        // We've reached the end of the available space.
                        // Force a new NewPage event which will reprint headers.
                        listView.lastPrintLine = i + 1;
                        // When the page fills while the current row still has wrapped text
                        // left, that row is printed again from its start on the next page, not
                        // resumed halfway through; a row that began this page is not, since it
                        // would not fit on any page.
                        if (more_columns && i > firstLine)
                            listView.lastPrintLine = i;
                        if (listView.lastPrintLine == listView.Items.Count)
                        {
                            // Every item has been printed, so the index is reset to 0 and the next
                            // print job starts from the first row again.
                            listView.lastPrintLine = 0;
                            e.HasMorePages = false;
                        }
                        else
                        {
                            gr.DrawLine(Pens.Black, left, top, left + size.Width, top);
                            e.HasMorePages = true;
                            header_font.Dispose();
                            content_font.Dispose();
                            return;
                        }
                    }
                }
                gr.DrawLine(Pens.Black, left, top, left + size.Width, top);
            }

            listView.lastPrintLine = 0;
            e.HasMorePages = false;
            header_font.Dispose();
            content_font.Dispose();
        }
	    #endregion

	    #region Properties
	    public bool DrawSortingIndicator
	    {
		    get { return drawSortingIndicator; }
		    set { drawSortingIndicator = value; }
	    }

	    public bool SortDescending
	    {
		    get { return sortDescending; }
	    }
	    #endregion

	    #region Constructor
	    public FlickerFreeListView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
	    #endregion

	    #region Win Message handling
	    protected override void WndProc(ref Message message)
	    {
		    switch(message.Msg)
		    {
			    case WM_PAINT:
				    if(drawingDB == null)
				    {
					    drawingDB = new DoubleBuffer(this, 
						    new DoubleBuffer.WinProcCallback(this.WndProc),
						    ColorTranslator.ToWin32(this.BackColor));
				    }
				    drawingDB.PaintControl();
				    return;

			    case WM_ERASEBKGND:
				    return;
		    }

		    base.WndProc(ref message);
	    }

	    protected override void OnColumnClick(ColumnClickEventArgs e)
	    {
		    // Clicking a new column always starts ascending. Clicking the same column again
		    // toggles the direction.
		    if(columnIndex != e.Column)
		    {
			    columnIndex = e.Column;
			    sortDescending = false;
		    }
		    else
		    {
			    sortDescending = !sortDescending;
		    }

		    // The arrow is updated before the base handler raises ColumnClick, so handlers can
		    // read the new SortDescending value.
		    SetHeaderSortImage(columnIndex);
		    base.OnColumnClick (e);
	    }

	    /// <summary>
	    /// We're now running within the windows context. We take
	    /// advantage of this by now loading our Win32 resources.
	    /// </summary>
	    protected override void OnCreateControl() 
	    {
		    base.OnCreateControl();
		    // The header handle exists only once the list view handle has been created, so it is
		    // hooked here and not in the constructor.
		    hdrCtrl = new HeaderControl(this);

		    // Before common controls version 6 the header cannot draw sort arrows by itself, so
		    // the arrow bitmaps from imageList are attached to it.
		    if(Win32.IsCommCtrlVersion6() == false)
		    {
			    this.SetHeaderImageList();
		    }
	    }

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);

			// Selection changes are forwarded only when the list sits on a FormChild. On other
			// forms nothing more happens.
			FormChild mdiForm = this.FindForm() as FormChild;

			if (mdiForm != null)
			{
				mdiForm.MdiParent.OnKpiSelectionChanged(this);
			}
		}

	    private void SetHeaderImageList()
	    {
		    IntPtr hHeader = hdrCtrl.Handle;
		    Win32.SendMessage(hHeader, (int)Win32.HM.HDM_SETIMAGELIST, IntPtr.Zero, this.imageList.Handle);
	    }

	    private void SetHeaderSortImage(int columnIndex)
	    {
		    bool isComctrlV6 = Win32.IsCommCtrlVersion6();

		    // Get handle of headercontrol and assign for WndProc
		    IntPtr hHeader = hdrCtrl.Handle;

		    for(int i = 0; i < this.Columns.Count; i++)
		    {
			    Win32.HDITEM hditem = new Win32.HDITEM();
			    // Under version 6 only the format is fetched and set. Without it, the image index
			    // is handled too, because the arrow is an image-list entry.
			    hditem.mask = (int)Win32.HEADER_ITEM.HDI_FORMAT 	// The fmt member is valid
				    | (isComctrlV6 ? 0 : (int)Win32.HEADER_ITEM.HDI_IMAGE); // The iImage member is valid

			    Win32.SendMessage(hHeader, (int)Win32.HM.HDM_GETITEM, i, ref hditem);

			    // Set the selected column header icon
			    if(i == columnIndex)
			    {
				    if(isComctrlV6)
				    {
					    // Vista + Win2008+ : Supports arrows on the right - XP/2003 not
					    hditem.fmt &= ~ ((int)Win32.HEADER_FORMAT.HDF_SORTDOWN
						    | (int)Win32.HEADER_FORMAT.HDF_SORTUP);

					    hditem.fmt |= (sortDescending
						    ? (int)Win32.HEADER_FORMAT.HDF_SORTDOWN
						    : (int)Win32.HEADER_FORMAT.HDF_SORTUP);
				    }
				    else
				    {
					    if(hditem.hbm != IntPtr.Zero)
					    {
						    Win32.DeleteObject(hditem.hbm);
					    }
					    hditem.fmt |= (int)Win32.HEADER_FORMAT.HDF_IMAGE
						    | (int)Win32.HEADER_FORMAT.HDF_BITMAP_ON_RIGHT;
					    // Image index 0 is the up arrow and 1 is the down arrow, matching the key
					    // names set in InitializeComponent.
					    hditem.iImage = (sortDescending ? 1 : 0);
				    }
			    }
			    else if(isComctrlV6)
			    {
				    hditem.fmt &= ~ ((int)Win32.HEADER_FORMAT.HDF_SORTDOWN
					    | (int)Win32.HEADER_FORMAT.HDF_SORTUP);
			    }
			    else
			    {
				    if(hditem.hbm != IntPtr.Zero)
				    {
					    Win32.DeleteObject(hditem.hbm);
				    }

				    // HDI_IMAGE is removed from the mask so that HDM_SETITEM leaves the image
				    // index of non-sorted columns untouched while their image flags are cleared.
				    hditem.mask &= ~((int)Win32.HEADER_ITEM.HDI_IMAGE);
				    hditem.fmt &= ~((int)Win32.HEADER_FORMAT.HDF_IMAGE
					    | (int)Win32.HEADER_FORMAT.HDF_BITMAP_ON_RIGHT);
			    }

			    Win32.SendMessage(hHeader, (int)Win32.HM.HDM_SETITEM, i, ref hditem);
		    }
	    }

        

	    private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FlickerFreeListView));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "uparrow.bmp");
			this.imageList.Images.SetKeyName(1, "downarrow.bmp");
			this.ResumeLayout(false);

		}
		#endregion

    }
}
