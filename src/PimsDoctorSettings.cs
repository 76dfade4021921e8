/*
 * Keeps filter thresholds and the window state in an XML file in the model directory. Deserialize
 * builds the path and reads the file if it is present, or starts from defaults. It also records
 * the path, so a later Serialize writes back to the same file. Read and write errors are shown in
 * a message box.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor 
{
	public class PimsDoctorSettings
	{
		private double djFilter;
		/// <summary>
		/// Used when no file exists; a value in the file replaces it. The DJ filter defaults to 0.
		/// </summary>
		private double edFilter = 1.0;
		private const string FILE_NAME = "PimsDoctorSettings.xml";
		//@MDI
		private bool mdiChildMaximized;

		/// <summary>
		/// Has no public property, so XmlSerializer does not write it. Only Deserialize sets it,
		/// and Serialize depends on it.
		/// </summary>
		private string filePath;

		/// <summary>
		/// Instances come only from Deserialize.
		/// </summary>
		private PimsDoctorSettings()
		{
			
		}

		[XmlElement(typeof(double))]
		public double DjFilter 
		{
			get
			{
				return this.djFilter;
			}

			set
			{
				this.djFilter = value;
			}
		}

		[XmlElement(typeof(double))]
		public double ErrDistribFilter
		{
			get
			{
				return this.edFilter;
			}

			set
			{
				this.edFilter = value;
			}
		}

		//@MDI
		[XmlElement(typeof(bool))]
		public bool MdiChildMaximized 
		{
			get
			{
				return this.mdiChildMaximized;
			}

			set
			{
				this.mdiChildMaximized = value;
			}
		}

		public void Serialize() 
		{
			XmlSerializer xmlSer = new XmlSerializer(typeof(PimsDoctorSettings));
			StreamWriter sw = null;
			try
			{
				sw = new StreamWriter(this.filePath);		
				xmlSer.Serialize(sw, this);
				// The finally block still closes the writer after this return.
				return;
			}
			catch (Exception e)
			{
				MessageBox.Show(global::PimsDoctor.Properties.Resources.Error + ": " + e.ToString());
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
				}
			}
		}

		public static PimsDoctorSettings Deserialize(string modelPath)
		{
			string dirSeparatorChar = Path.DirectorySeparatorChar.ToString();
			string filePath;
			if (!modelPath.EndsWith(dirSeparatorChar))
			{
				filePath = modelPath + dirSeparatorChar + FILE_NAME;
			}
			else
			{
				filePath = modelPath + FILE_NAME;
			}
				
			PimsDoctorSettings settingsInstance = null;
			// A missing file yields defaults. A file that fails to read or parse yields null after
			// the message, so callers must check for null.
			if (File.Exists(filePath))
			{
				XmlSerializer xmlSer = new XmlSerializer(typeof(PimsDoctorSettings));
				FileStream fst = null;
				try
				{
					fst = new FileStream(filePath, FileMode.Open);
					settingsInstance = (PimsDoctorSettings)xmlSer.Deserialize(fst);
				}
				catch (Exception e)
				{
					MessageBox.Show(global::PimsDoctor.Properties.Resources.Error + ": " + e.ToString());
				}
				finally
				{
					if (fst != null)
					{
						fst.Close();
					}
				}

			}
			else
			{
				settingsInstance = new PimsDoctorSettings();
			}

			if (settingsInstance != null)
			{
				settingsInstance.filePath = filePath;
			}
				
			return settingsInstance;
			
		}
	}//end class PimsDoctorSettings
}//end namespace
