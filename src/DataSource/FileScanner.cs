/*
 * Base for readers of one file in the model directory. The constructor builds the path and checks
 * once whether the file exists. LoadFile reads the whole file as text, and GetBuffer holds that
 * text behind a weak reference so it is reread after collection. Subclasses supply BuildIndex.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource 
{
	public abstract class FileScanner
	{
		
		protected static readonly string dirSeparatorChar;
		protected readonly string modelPath;
		protected readonly string fileName;
		protected readonly string filePath;
		/// <summary>
		/// Checked only at construction, so a file created later is not seen by this instance.
		/// </summary>
		protected readonly bool fileExist;
		
		protected string buffer;
		protected WeakReference weakRef;

		static FileScanner()
		{
			dirSeparatorChar = Path.DirectorySeparatorChar.ToString();
		}

		/// <summary>
		/// Limits the missing-file warning to once per instance.
		/// </summary>
		private bool fileWarning = true;

		protected FileScanner(string modelPath, string fileName)
		{
			this.modelPath = modelPath;
			this.fileName = fileName;
			
			// Avoids a doubled separator: "model" and "model\" both become "model\name".
			if (!modelPath.EndsWith(dirSeparatorChar))
			{
				this.filePath = modelPath + dirSeparatorChar + fileName;
			}
			else
			{
				this.filePath = modelPath + fileName;
			}

			this.fileExist = File.Exists(filePath);
		}

		protected virtual void LoadFile()
		{
			// The buffer stays null when the file is missing, so readers must handle null text.
			this.buffer = null;
		
			if (fileExist)
			{
				FileStream fs = File.OpenRead(filePath);
				StreamReader sr = new StreamReader(fs);
				this.buffer = sr.ReadToEnd();
				sr.Close();
			}
			else
			{
				if (fileWarning)
				{
					//@ESS-0004
					MessageBox.Show(global::PimsDoctor.Properties.Resources.CannotLoadDataBecauseFile + " '" + this.fileName + "' " + global::PimsDoctor.Properties.Resources.DoesNotExistInTheModelDirectory, 
					"", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					fileWarning = false;
				}

			}			

		}

		protected void GetBuffer()
		{
			// The first call loads and wraps the text, and a collected target triggers a reload.
			// Otherwise the cached text is put back into buffer. With a missing file the target is
			// null, so each call runs LoadFile again.
			if (weakRef == null)
			{
				this.LoadFile();
				this.weakRef = new WeakReference(this.buffer, false);
			}
			else if (weakRef.Target == null)
			{
				this.LoadFile();
				this.weakRef.Target = this.buffer;
			}
			else
			{
				this.buffer = (string) weakRef.Target;
			}
		}

		/// <summary>
		/// A null table gives a match on Constant.UNKNOWN_VALUE; an empty table gives an empty
		/// string. For example, keys 2 and 4 give "CaseID=2 OR CaseID=4".
		/// </summary>
		protected string BuildCaseFilter(Hashtable selCases)
		{
			string caseStr = ""; 
			if (selCases != null)
			{
				foreach (int i in selCases.Keys)
				{
					if (caseStr == "") 
					{
						caseStr = caseStr + @"CaseID=" + i;
					} 
					else 
					{
						caseStr = caseStr + @" OR CaseID=" + i;
					}
				}
			}
			else
			{
				caseStr = "CaseID=" + Constant.UNKNOWN_VALUE;
			}

			return caseStr;
		}

		public abstract void BuildIndex();
	}
}
//end namespace
