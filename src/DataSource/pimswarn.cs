/*
 * Turns solver log text into per-case DataTables of messages graded by KPILevel, then exposes
 * DataViews filtered by the selected cases. WarnLogScanner reads one file per case ID and adds a
 * Yellow row for each multi-path message, or one Green row if a case has none.
 * XslpControlLogScanner splits a single log into case sections and iteration spans, then records
 * maximum-infeasibility messages: Yellow for earlier iterations, Red for a case's last iteration.
 * Through IDataCache, CreateDataSource builds the table and LoadData builds the view over it; the
 * Invalidate methods drop them.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using System.Collections;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	//
	// PIMS .warn file scanner
	//
	// Scan for multi path messages (Fixed Multi-Path (...) & (...) for Distribution (...) to (...))
	//

	public class WarnLogScanner : FileScanner, IDataCache
	{
		/// <summary>
		/// Each path token is 7 to 81 non-space characters and each distribution endpoint 3 to 20;
		/// the whole matched text becomes the Message column.
		/// </summary>
		const string PATTERN_MULTIPATH = @"Fixed Multi-Path (\S{7,81}) & (\S{7,81}) for Distribution (\S{3,20}) to (\S{3,20})";

		DataTable multiPathTable;
		DataView multiPathView;
		
		/// <summary>
		/// caseIndex is shared with LoadFile, which picks the file name from caseIDs[caseIndex], so
		/// it must point at the current case before the buffer is loaded.
		/// </summary>
		int[] caseIDs;
		int caseIndex = 0;

		public WarnLogScanner(string modelPath, string fileName, int[] caseIDs) : base(modelPath, fileName)
		{ 
			this.caseIDs = caseIDs;
		}
		
		public override void BuildIndex()
		{
		}

		public string[][] ScanForError(int solutionID)
		{
			//No failure rows
			return null;
		}
		protected override void LoadFile()
		{
			buffer = null;
			string filePathLocal = filePath;
			string fileNameLocal = fileName;
			if ( caseIDs != null )
			{
				string[] parts = fileName.Split('.');
				// For fileName "run.warn" and case ID 5 this gives "run05.warn"; only the first
				// two dot-separated parts are used.
				fileNameLocal = parts[0]+"0"+caseIDs[caseIndex].ToString()+"."+parts[1];
			}

			if ( modelPath.EndsWith(dirSeparatorChar) )
				filePathLocal = modelPath+fileNameLocal;
			else
				filePathLocal = modelPath+dirSeparatorChar+fileNameLocal;

			if ( File.Exists(filePathLocal) )
			{
				FileStream fileStream = File.OpenRead(filePathLocal);
				StreamReader sr = new StreamReader(fileStream);
				buffer = sr.ReadToEnd();
				sr.Close();
			}
			else
				base.LoadFile();
		}

		//
		// IDataCache implementation
		//
		public void CreateDataSource()
		{
			// With caseIDs null the loop body never runs and multiPathTable stays null, so
			// LoadData leaves the view unchanged.
			for ( caseIndex = 0; caseIDs != null && caseIndex < caseIDs.Length; caseIndex++ )
			{
				weakRef = null;
				GetBuffer();
				// A case whose file yields no buffer ends the loop, so later cases get no rows.
				if ( buffer == null )
					return;

				if ( multiPathTable == null )
				{
					multiPathTable = new DataTable();
					multiPathTable.Columns.Add("CaseID", typeof(string));
					multiPathTable.Columns.Add("Message", typeof(string));
					multiPathTable.Columns.Add("Result", typeof(int));
				}
			
				Regex regex = new Regex(PATTERN_MULTIPATH);

				Match match = regex.Match(buffer);
				bool found = false;
				while ( match.Success )
				{
					found = true;

					multiPathTable.Rows.Add( new object[] { caseIDs[caseIndex].ToString(), match.ToString(), KPILevel.Yellow } );

					match = match.NextMatch();
				}

				// One Green row with an empty message for a case without matches, so every scanned
				// case appears at least once in the table.
				if ( !found )
					multiPathTable.Rows.Add( new object[] { caseIDs[caseIndex].ToString(), "", KPILevel.Green } );

				buffer = null;
			}
		}

		public void InvalidateDataSource()
		{
			multiPathTable = null; 
			weakRef = null;
		}

		public void LoadData(Hashtable selSolutions, Hashtable selNodes, Hashtable selPeriods, Hashtable selCases)
		{
			if ( multiPathTable == null )
				return;

			string filter = BuildCaseFilter(selCases);
			try
			{
				// A filter the DataView rejects sets the view to null, which makes IsLoadDataValid
				// false instead of throwing.
				multiPathView = new DataView(multiPathTable, filter, "", DataViewRowState.CurrentRows);
			}
			catch
			{
				multiPathView = null;
			}
		}

		public void InvalidateLoadData()
		{
			multiPathView = null;
		}

		public bool IsDataSourceValid
		{
			get 
			{ 
				//The file can become very big, fail the data source each time to read it again
				multiPathTable = null;
				// Reading this property discards the table, so a following LoadData returns early
				// until CreateDataSource runs again.
				return false; 
			}
		}

		public bool IsLoadDataValid
		{
			get { return multiPathView != null; }
		}

		public DataView MultiPathView
		{
			get { return multiPathView; }
		}
	}

	public class XslpControlLogScanner : FileScanner, IDataCache
	{
		private DataTable xslpTable;
		private DataView xslpView;

		private int[] caseIDs;

		public enum TargetType
		{
			MaxInfeas	= 0x01,
		}
		/// <summary>
		/// Bit set of TargetType flags built up by AddTargetType; with no flags set, no table is
		/// built and both validity properties report true.
		/// </summary>
		private int targetType;

		//
		// Max. infeasibility patterns
		//
		const string PATTERN_MAX_INFEAS = @"Infeasibility is \S+\s+Maximum infeasibility in equation \S+";

		class IterationDelimiter
		{
			/// <summary>
			/// Group 1 is the iteration number, followed by four values with three-digit exponents
			/// and a last number, e.g. "3  1.0E-003 2.0E-003 3.0E-003 4.0E-003 12.5".
			/// </summary>
			public const string PATTERN =
				@"(\d+)[ \f\t\v]+([-+]?[0-9]+\.[0-9]+[eE][-+][0-9]{3}[ \f\t\v]+){4}[-+]?[0-9]+\.?[0-9]*([eE][-+][0-9]{3})?";

			public int iterationID;

			public int startPos;
			public int endPos;
		}

		class CaseDelimiter
		{
			/// <summary>
			/// Each match of this column header starts a new case section.
			/// </summary>
			public const string PATTERN = 
				@"Major[ \f\t\v]+Convergence[ \f\t\v]+Convergence[ \f\t\v]+Convergence[ \f\t\v]+Function[ \f\t\v]+Linearity";

			public int caseID;

			public int startPos;
			public int endPos;

			public ArrayList iterationDelimiters;
		}

		ArrayList caseDelimiters;

		public XslpControlLogScanner(string modelPath, string fileName, int[] caseIDs) : base(modelPath, fileName)
		{ 
			this.caseIDs = caseIDs;
		}

		public override void BuildIndex()
		{
			GetBuffer();

			if ( buffer == null )
				return;

			caseDelimiters = new ArrayList();
			int nCase = 0;
			for ( Match m1 = Regex.Match(buffer, CaseDelimiter.PATTERN); m1.Success; m1 = m1.NextMatch() )
			{
				CaseDelimiter cd = new CaseDelimiter();
				cd.iterationDelimiters = new ArrayList();
				// IDs are assigned in header order; headers beyond caseIDs keep caseID 0.
				if ( caseIDs != null && nCase < caseIDs.Length)
				    cd.caseID = caseIDs[nCase++];
				cd.startPos = m1.Index;
				cd.endPos = buffer.Length - 1;

				// The previous section is closed just before this header: with headers at 100 and
				// 500 in a 900-character buffer the sections are [100,499] and [500,899].
				if ( caseDelimiters.Count > 0 )
					((CaseDelimiter)caseDelimiters[caseDelimiters.Count-1]).endPos = m1.Index - 1;

				caseDelimiters.Add(cd);
			}

			foreach ( CaseDelimiter cd in caseDelimiters )
			{
				int startPos = cd.startPos;
				int length = cd.endPos-cd.startPos+1;

				Regex regex = new Regex(IterationDelimiter.PATTERN);
				// The search is limited to this case's section, so iteration lines are never
				// attributed to another case.
				for ( Match m2 = regex.Match(buffer, startPos, length); m2.Success; m2 = m2.NextMatch() )
				{
					IterationDelimiter id = new IterationDelimiter();

					Group g = m2.Groups[1];
					id.iterationID = Convert.ToInt32(g.ToString());

					// An iteration span runs from just after the previous iteration line (or the
					// section start) to the end of its own line, so messages printed before an
					// iteration line belong to that iteration.
					id.startPos = cd.iterationDelimiters.Count>0 ? ((IterationDelimiter)cd.iterationDelimiters[cd.iterationDelimiters.Count-1]).endPos+1 : cd.startPos;
					id.endPos = m2.Index+m2.Length-1;

					cd.iterationDelimiters.Add(id);
				}
			}
		}

		public string[][] ScanForError(int solutionID)
		{
			return null;
		}

		//
		// IDataCache implementation
		//
		public void CreateDataSource()
		{
			// BuildIndex must have filled caseDelimiters beforehand, because LoadXSLPTable walks
			// those sections over this buffer.
			GetBuffer();

			if ( buffer == null )
				return;
			
			if ( ScanMaxInfeas && xslpTable == null )
				LoadXSLPTable();
			buffer = null;
		}

		public void InvalidateDataSource()
		{
			if ( ScanMaxInfeas )
				xslpTable = null;
			weakRef = null;
		}

		public void LoadData(Hashtable selSolutions, Hashtable selNodes, Hashtable selPeriods, Hashtable selCases)
		{
			if ( ScanMaxInfeas && xslpTable != null )
			{
				string filter = BuildCaseFilter(selCases);
				xslpView = new DataView(xslpTable, filter, "", DataViewRowState.CurrentRows);
			} 

		}

		public void InvalidateLoadData()
		{
			if ( ScanMaxInfeas )
			{
				xslpView = null;
			}
		}

		public bool IsDataSourceValid
		{
			get
			{ 
				bool valid = true;
				
				if ( ScanMaxInfeas )
				{
					valid = valid && xslpTable != null;
				} 

				return valid; 
			}
		}

		public bool IsLoadDataValid
		{
			get 
			{ 
				bool valid = true;
				
				if ( ScanMaxInfeas )
				{
					valid = valid && xslpView != null;
				} 

				return valid; 
			}
		}

		private void LoadXSLPTable()
		{
			if ( xslpTable == null )
			{
				xslpTable = new DataTable();
				xslpTable.Columns.Add("CaseID", typeof(int));
				xslpTable.Columns.Add("Iteration", typeof(string));
				xslpTable.Columns.Add("Message", typeof(string));
				xslpTable.Columns.Add("Result", typeof(int));
			}
			else xslpTable.Clear();

			int startPos = 0;
			int length = 0;

			foreach ( CaseDelimiter cd in caseDelimiters )
			{
				Regex regexMaxInfeas = new Regex(PATTERN_MAX_INFEAS);
				Match matchMaxInfeas;
				bool noMessageFound = true;

				for ( int i = 0; i < cd.iterationDelimiters.Count; ++i )
				{
					IterationDelimiter id = (IterationDelimiter)cd.iterationDelimiters[i];

					startPos = id.startPos;
					length = id.endPos-id.startPos+1;

					// Only text within this iteration's span is searched, so each message is tied
					// to exactly one iteration.
					for ( matchMaxInfeas = regexMaxInfeas.Match(buffer, startPos, length); matchMaxInfeas.Success; matchMaxInfeas = matchMaxInfeas.NextMatch() )
					{
						// A match clears the flag and so suppresses the Green row.
						noMessageFound = false;

						// Line breaks are removed because the \s+ in the pattern can span them,
						// keeping the message on one line.
						xslpTable.Rows.Add( new object[] { cd.caseID, 
								id.iterationID.ToString(), 
								matchMaxInfeas.ToString().Replace("\r\n", ""), 
								i < cd.iterationDelimiters.Count-1 ? KPILevel.Yellow : KPILevel.Red } );
					}
				}

				if ( noMessageFound )
					xslpTable.Rows.Add( new object[] { cd.caseID, "", "", KPILevel.Green } );
			}

		}

		public DataView XSLPView
		{
			get 
			{ 
				return xslpView; 
			}
		}

		public void AddTargetType(XslpControlLogScanner.TargetType targetType)
		{
			// Flags are OR-ed, so repeated or combined calls only add targets and never remove
			// any.
			this.targetType |= (int)targetType;
		}

		private bool ScanMaxInfeas
		{
			get { return (targetType & (int)TargetType.MaxInfeas) != 0; }
		}
	}
}
