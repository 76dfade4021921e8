/*
 * Hosts this form inside a native window given by handle, as a borderless child of that window.
 * The constructor reparents the form, then OnLoad and a custom resize message both size it from
 * the parent's window rectangle. A mouse-activate message is passed on as a child-activate notice
 * to the parent's own parent. The stored parent handle is the shared state, and zero turns
 * embedding off.
 */
using System;
using System.Windows.Forms;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	/// <summary>
	/// Provides a base form for defining embedded UI capability
	/// </summary>
	public class FormCViewEmbed : Form
    {
        protected const int WM_USER = 0x0400;
        /// <summary>
        /// Custom message 0x0463 (0x0400 + 99); on receipt the form re-fits itself to the parent's
        /// current size.
        /// </summary>
        protected const int WM_PARENT_RESIZE = WM_USER + 99;
        protected const int WM_CHILDACTIVATE = 0x0022;
        protected const int WM_MOUSEACTIVATE = 0x0021;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="SetParent")]
        protected static extern int SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="SetWindowPos")]
        protected static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="GetWindowRect")]
        protected static extern int GetWindowRect(IntPtr hwnd, ref RECT rc);
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="GetParent")]
        protected static extern int GetParent(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="PostMessageA")]
        protected static extern int PostMessageA(IntPtr hWnd, uint uiMsg, IntPtr wParam, IntPtr lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="SendMessage")]
        protected static extern int SendMessage(IntPtr hWnd, uint uiMsg, IntPtr wParam, IntPtr lParam); 

        /// <summary>
        /// Native host window; zero means not embedded, which makes OnLoad and the resize handler
        /// skip sizing.
        /// </summary>
        protected IntPtr parent = IntPtr.Zero;

        /// <summary>
        /// Leaves parent at zero, so the form is an ordinary top-level window.
        /// </summary>
        protected FormCViewEmbed()
        {
        }

        public FormCViewEmbed(IntPtr parent)
		{
            this.parent = parent;
            
            if (parent != IntPtr.Zero)
            {
                // The border is removed before reparenting; reading Handle on the next line forces
                // the native window to exist so it can be attached.
                this.FormBorderStyle= FormBorderStyle.None;
                SetParent(this.Handle, parent);
            }   
		}

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad (e);
            if (parent != IntPtr.Zero)
            {
                RECT rc = new RECT();
                // GetWindowRect gives screen coordinates, so only width and height are used: a
                // parent at (100,50)-(900,650) yields a 796 by 596 child at offset 0,0.
                GetWindowRect(parent, ref rc);
                SetWindowPos(this.Handle, parent, 0, 0, rc.right - rc.left - 4, rc.bottom - rc.top - 4, 
                                    4u);
            }
        }

        protected override void WndProc(ref Message msg)
        {
            switch (msg.Msg)
            {
                case WM_PARENT_RESIZE:
                    // The IsDisposed check keeps a message that arrives after disposal from
                    // touching the handle.
                    if (parent != IntPtr.Zero && !this.IsDisposed)
                    {   
                        RECT rc = new RECT();
                        GetWindowRect(parent, ref rc);
                        SetWindowPos(this.Handle, parent, 0, 0, rc.right - rc.left - 4, rc.bottom - rc.top - 4, 
                            4u);
                    }
                    break;
                case WM_MOUSEACTIVATE:
                {
                    // The host's own parent receives the activation notice, posted without
                    // waiting; base processing then runs so normal activation still happens.
                    IntPtr hParent = (IntPtr)GetParent(parent);
                    PostMessageA(hParent, WM_CHILDACTIVATE, IntPtr.Zero, IntPtr.Zero);
                    base.WndProc (ref msg);
                    break;
                }
                default:
                    base.WndProc (ref msg);
                    break;
            }
        }

        /// <summary>
        /// Field order matches the Win32 RECT layout that GetWindowRect fills.
        /// </summary>
        protected struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCViewEmbed));
            this.SuspendLayout();
            // 
            // FormCViewEmbed
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "FormCViewEmbed";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
