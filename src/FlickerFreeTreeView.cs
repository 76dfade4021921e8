#region Using directives
using System.Drawing;
using System.Windows.Forms;
#endregion
namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	/// <summary>
	/// Provides a flicker-free tree view by double-buffering
	/// the window and handling the window messages.
	/// </summary>
	public class FlickerFreeTreeView : TreeView
	{
		private DoubleBuffer drawingDB = null;

		#region Private const...
		private const int WM_ERASEBKGND = 0x14;
		private const int WM_PAINT = 0x0F;
		#endregion
		#region Add additional methods to augment functionality...
		public FlickerFreeTreeView() : base()
		{
		}

		protected override void OnBackColorChanged(System.EventArgs e)
		{
			drawingDB = null;
			base.OnBackColorChanged(e);
		}
    /// <summary>
    /// Override WndProc to provide DoubleBuffering
    /// </summary>
    /// <param name="message"></param>
    override protected void WndProc(ref Message message)
		{
			switch (message.Msg)
			{
				//Display, manage scroll bars...
				case WM_PAINT:
					// The buffer is made on the first paint with the BackColor of then, and made
					// again after the BackColor changes.
					if (drawingDB == null)
					{
						drawingDB = new DoubleBuffer(this,
							new DoubleBuffer.WinProcCallback(this.WndProc),
							ColorTranslator.ToWin32(this.BackColor));
					}
					drawingDB.PaintControl();
					break;

				case WM_ERASEBKGND:
					//Stop Windows from erasing background...
					return; 
	
				default:
					base.WndProc(ref message);
					break;
			}
		}
    #endregion
    #region Highlight/disable/restore functions
    /// <summary>
		/// Static method used to highlight a node
		/// </summary>
		/// <param name="node"> Node to highlight </param>
		public static void Highlight(TreeNode node)
		{
			// The node must already belong to a tree view, or node.TreeView is null and this
			// throws. Each node takes the tree's font.
			Font hFont = node.TreeView.Font;
			node.ForeColor = Color.Red;
			node.NodeFont = hFont;
		}	

		/// <summary>
		/// Static method used to disable a node
		/// </summary>
		/// <param name="node"> Node to disable</param>
		public static void Disable(TreeNode node)
		{
			Font hFont = node.TreeView.Font;
			node.ForeColor = Color.Gray;
			node.NodeFont = hFont;
		}

		/// <summary>
		/// Static method use to determine if a node is disable
		/// </summary>
		/// <param name="node"> Node to test </param>
		/// <returns> True/False whether the node is disable or not </returns>
		public static bool IsDisabled(TreeNode node)
		{	
			bool isDisabled = false;
			// Color equality also compares the color name, so only Color.Gray as set by Disable
			// counts; a gray built from the same ARGB values does not.
			if (node.ForeColor  == Color.Gray)
				isDisabled = true;
			return isDisabled;
		}

		/// <summary>
		/// Static method use to restore a node highlight or disable status to neutral
		/// </summary>
		/// <param name="node">Node to restore</param>
		public static void Restore(TreeNode node)
		{	
			Font hFont = node.TreeView.Font;
			// This takes the tree's current ForeColor, not the color the node had before.
			node.ForeColor = node.TreeView.ForeColor;
			node.NodeFont = hFont;
		}

		#endregion
    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.ResumeLayout(false);

    }
	}
}
