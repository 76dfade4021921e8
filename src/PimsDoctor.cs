/*
 * Exposes the diagnosis window to COM hosts. The host sets the connection, model path, log paths
 * and solver flags, and subscribes to callback events. It then opens the main form either on a new
 * STA thread or inside a parent window it supplies. The form is built only when shown, from the
 * settings and event handlers present at that moment. Dispose and RefreshUI pass their work to the
 * form's thread when called from another thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	/// <summary>
	/// ClassInterfaceType.None with ComSourceInterfaces means COM clients reach the class through
	/// IPimsDoctor and receive its events through IPimsDoctorCallback.
	/// </summary>
	[GuidAttribute("a70fb8ae-1b67-3bd8-8809-a2a80cd76644"),
		ClassInterface(ClassInterfaceType.None), 
		ComSourceInterfaces(typeof(IPimsDoctorCallback)), 
		ComVisible(true)
	]
	public class PimsDoctor : IPimsDoctor
	{
		protected string mConnectionString;
		protected string mModelPath;
		protected string mLpOptimizerLog;
		protected string mXslpControlLog;
		protected string mExecutionLog;
		//@ESS-0015
		protected string mWarnLog;
		protected NodeType mModelType;

		//NLP
		protected bool mUseXNLP;
		protected bool mUseXSLP;
		
		protected FormMain mForm;
		/// <summary>
		/// Handle of the host window; 0 means a top-level window on its own thread.
		/// </summary>
		protected uint mParent;
		private Thread mUIThread;

		public PimsDoctor()
		{
		}
		
		public void Dispose()
		{
			if (this.mForm == null)
			{
				return;
			}

			// BeginInvoke queues the disposal on the UI thread and returns at once, so the form
			// can still exist when Dispose returns.
			if (this.mForm.InvokeRequired)
			{
				DefaultDelegate disposeDelegate = new DefaultDelegate(this.mForm.Dispose);
				this.mForm.BeginInvoke(disposeDelegate);
				return;
			}

			this.mForm.Dispose();

		}


		public string ConnectionString
		{
			set
			{
				this.mConnectionString = value;
			}
		}

		public string ModelPath
		{
			set
			{
				this.mModelPath = value;
			}
		}

		public string LpOptimizerLog
		{
			set
			{
				this.mLpOptimizerLog = value;
			}
		}

		//NLP
		public string XslpControlLog
		{
			set
			{
				this.mXslpControlLog = value;
			}
		}

		//@ESS-0015
		public string WarnLog
		{
			set
			{
				this.mWarnLog = value;
			}
		}

		public bool UseXNLP
		{
			set
			{
				this.mUseXNLP = value;
			}
		}

		public bool UseXSLP
		{
			set
			{
				this.mUseXSLP = value;
			}
		}

		public void Show()
		{
			this.mUIThread = new Thread(new ThreadStart(this.ShowInternal));
			// Reset before the thread starts, so ShowInternal sees no parent.
			this.mParent = 0;
			
			// Windows Forms needs a single-threaded apartment, and the apartment must be set
			// before Start.
			this.mUIThread.SetApartmentState(ApartmentState.STA);
			this.mUIThread.Start();
			
		}
	
		public void ShowInFrame(uint parent)
		{
			// Unlike Show, the form runs on the caller's thread, and this call blocks in
			// Application.Run until the form closes.
			this.mParent = parent;

			string title = "Solution Evaluation"; 

			// Raises the SetTitle event when the host has attached a handler.
			if (this.SetTitle != null)
			{
				this.SetTitle(ref title);
			}

			this.ShowInternal();
		}

		public void RefreshUI()
		{
			if (this.mForm == null)
			{
				return;
			}

			if (this.mForm.InvokeRequired)
			{
				DefaultDelegate refreshDelegate = new DefaultDelegate(this.mForm.Refresh);
				this.mForm.BeginInvoke(refreshDelegate);
				return;
			}

			this.mForm.Refresh();
		}

		public event OpenSolutionStatusWindowCallback OpenSolutionStatusWindow;
		public event OpenInfeasibilityWindowCallback OpenInfeasibilityWindow;
		public event GetPDISTCallback GetPDIST;
		public event SetWindowHandleCallback SetWindowHandle;
		public event SetTitleCallback SetTitle;
		public event SetCurrentCaseCallback SetCurrentCase;
		public event CloseMeCallback CloseMe;
		public event UIReadyCallback UIReady;

		protected void ShowInternal()
		{
			// Values set after this point do not reach a form that is already built.
			this.mForm = new FormMain(
				(IntPtr)mParent, 
				mModelPath, 
				mConnectionString,
				mUseXNLP);

			//NLP
			if (mUseXNLP)
			{
				// In XNLP mode the XSLP and optimizer logs are passed only when XSLP is on.
				// Otherwise the LP log and the warning log are passed.
				this.mForm.UseXSLP = mUseXSLP;
				if (mUseXSLP)
				{
					this.mForm.XslpControlLog = mXslpControlLog;
					this.mForm.LpOptimizerLog = mLpOptimizerLog;
				}
			}
			else
			{
				//LP
				this.mForm.LpOptimizerLog = mLpOptimizerLog;
				//@ESS-0015
				this.mForm.WarnLog = mWarnLog;
			}


			// Copies the current handler lists, so handlers added to these events after this point
			// do not reach the form.
			this.mForm.OpenSolutionStatusWindowEvent = this.OpenSolutionStatusWindow;
			this.mForm.OpenInfeasibilityWindowEvent = this.OpenInfeasibilityWindow;
			this.mForm.GetPDISTEvent = this.GetPDIST;
			this.mForm.SetTitleEvent = this.SetTitle;
			this.mForm.SetCurrentCaseEvent = this.SetCurrentCase;
			this.mForm.CloseMeEvent = this.CloseMe;
			this.mForm.UIReadyEvent = this.UIReady;

			
			// The handle is reported only for embedded windows; reading Handle creates it before
			// Run starts.
			if ((this.SetWindowHandle != null) && (mParent != 0))
			{
				this.SetWindowHandle((uint)this.mForm.Handle);
			}

			try 
			{
				// Blocks until the form closes. Any exception, including a thread abort, ends the
				// message loop and is swallowed.
				Application.Run(this.mForm);
			} 
			catch (ThreadAbortException)
			{
				     
			} 
			catch 
			{
				
			}
		}

		private delegate void DefaultDelegate();
	}
}
