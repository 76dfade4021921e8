// The example host: does the optimizer's part on the sample model in stubs/sample. It writes the
// results database when it is missing, creates PimsDoctor as the host does through COM, sets its
// properties, attaches every event and shows the window.
//   PimsDoctorExample [--xslp] [--frame]
//   --xslp   an XSLP run: UseXNLP and UseXSLP are set and the XSLP-mode log is read
//   --frame  shows a window of the host's own and the doctor inside it (ShowInFrame)
using System;
using System.IO;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Doctor = Belnelia.SupplyChain.PIMS.PimsDoctor.PimsDoctor;

namespace PimsDoctorExample
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			bool xslp = Array.IndexOf(args, "--xslp") >= 0;
			bool frame = Array.IndexOf(args, "--frame") >= 0;
			string modelPath = FindSampleFolder();
			string database = Path.Combine(modelPath, "results.db");
			if (!File.Exists(database))
			{
				WriteDatabase(database, File.ReadAllText(Path.Combine(modelPath, "results.sql")));
			}

			Doctor doctor = new Doctor();
			doctor.ConnectionString = "Data Source=" + database;
			doctor.ModelPath = modelPath;
			doctor.LpOptimizerLog = xslp ? "xslp_lp_optimizer.log" : "lp_optimizer.log";
			doctor.WarnLog = "x.warn";
			doctor.XslpControlLog = "XSLP_Control.log";
			doctor.UseXNLP = xslp;
			doctor.UseXSLP = xslp;
			Attach(doctor, Path.Combine(modelPath, "pdist.xml"));

			if (frame)
			{
				Form host = new Form();
				host.Text = "Host";
				host.Size = new System.Drawing.Size(1000, 720);
				host.Shown += delegate { doctor.ShowInFrame((uint)host.Handle); };
				Application.Run(host);
			}
			else
			{
				doctor.Show();
			}
		}

		/// <summary>
		/// The host's answers: the PDIST XML, a window handle and the current case; the rest is
		/// printed.
		/// </summary>
		public static void Attach(Doctor doctor, string pdistFile)
		{
			uint nextHandle = 100;
			doctor.GetPDIST += delegate(ref string xml)
			{
				xml = File.ReadAllText(pdistFile);
				Console.WriteLine("GetPDIST");
			};
			doctor.OpenSolutionStatusWindow += delegate(uint handleOld, out uint handleNew)
			{
				handleNew = handleOld != 0 ? handleOld : nextHandle++;
				Console.WriteLine("OpenSolutionStatusWindow " + handleOld + " -> " + handleNew);
			};
			doctor.OpenInfeasibilityWindow += delegate(uint handleOld, out uint handleNew)
			{
				handleNew = handleOld != 0 ? handleOld : nextHandle++;
				Console.WriteLine("OpenInfeasibilityWindow " + handleOld + " -> " + handleNew);
			};
			doctor.SetCurrentCase += delegate(ref uint currentCase) { Console.WriteLine("SetCurrentCase " + currentCase); };
			doctor.SetWindowHandle += delegate(uint handle) { Console.WriteLine("SetWindowHandle " + handle); };
			doctor.SetTitle += delegate(ref string title) { Console.WriteLine("SetTitle " + title); };
			doctor.CloseMe += delegate { Console.WriteLine("CloseMe"); Application.Exit(); };
			doctor.UIReady += delegate { Console.WriteLine("UIReady"); };
		}

		public static void WriteDatabase(string database, string sql)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
			{
				connection.Open();
				using (SqliteCommand command = new SqliteCommand(sql, connection))
				{
					command.ExecuteNonQuery();
				}
			}
		}

		private static string FindSampleFolder()
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(folder, "stubs", "sample")))
			{
				folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
			}
			return Path.Combine(folder, "stubs", "sample");
		}
	}
}
