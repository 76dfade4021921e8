/*
 * Scans a solver log for recursion-run problems and reports them either as failed cases or as
 * tables that can be filtered. BuildIndex records character ranges in the log buffer: model
 * pieces, recursion blocks and period blocks in the standard mode, or cases, log-file sections and
 * iteration sections in XSLP mode. ScanForError, CreateDataSource and NoErrDistribWarning run
 * regular expressions over those ranges only, so BuildIndex must run first. CreateDataSource fills
 * DataTables for the targets enabled through AddTargetType. LoadData then wraps those tables in
 * filtered DataViews. Each method that loads the buffer sets it back to null before returning.
 */
using System;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;

using Belnelia.SupplyChain.DotNet.Util;
using Belnelia.SupplyChain.PIMS.PimsDoctor;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Call order: construct, set UseXSLP, ErrDistribFilter and the targets, call BuildIndex, then
	/// call ScanForError or CreateDataSource followed by LoadData. The index fields built by
	/// BuildIndex are shared by every later scan.
	/// </summary>
	public class LpOptimizerLogScanner : FileScanner, IDataCache
	{
		#region Public Fields
		/// <summary>
		/// Bit flags that AddTargetType ORs into targetType. The values are distinct powers of two,
		/// so any combination can be stored in one int.
		/// </summary>
		public enum TargetType
		{
			PropMM    = 0x01,
			ErrDistrib  = 0x02,
			MaxInfeas   = 0x04
		}

		#endregion  // Public Fields


		#region Private Fields
		private NodeType modelType;
		private bool isMultiPlantModel;
		private bool isMultiPeriodModel;
		private bool isModel;
		/// <summary>
		/// useXNLP is fixed by the constructor and picks the mode; useXSLP stays false until the
		/// UseXSLP setter changes it. With useXNLP on and useXSLP off, no scan or load does any
		/// work.
		/// </summary>
		private bool useXNLP, useXSLP;

		/// <summary>
		/// Bitmask of enabled TargetType values. It starts at 0, which enables no target until
		/// AddTargetType is called.
		/// </summary>
		private int targetType;

		#region Patterns
		/// <summary>
		/// These three patterns are assigned only in the constructor's non-XNLP branch, so they
		/// stay null in XNLP mode.
		/// </summary>
		private readonly string PATTERN_DR_RUN_DELIMITER;
		private readonly string PATTERN_PROP_MM;
		private readonly string PATTERN_ERR_DISTRIB;
		#endregion  // Patterns

		#region DataTables for DataSource
		private DataTable propMMTable;
		private DataTable errDistribTable;
		#endregion  // DataTables for Datasource

		#region DataViews for LoadData
		private DataView propMMView;
		private DataView errDistribView;
		#endregion  // DataViews for LoadData

		#region Filters
		/// <summary>
		/// Threshold used only by ScanForError: a distribution value must be strictly greater than
		/// this to fail a case. LoadErrDistribTable keeps every match whatever its value.
		/// </summary>
		private double errDistribFilter = 1.0;
		#endregion  // Filters

		#region XSLP lp_optimizer.log
		/// <summary>
		/// Matches an infeasibility report together with the equation named on the following line.
		/// The two parts are joined by \s+, so the match may span a line break; LoadXSLPTable
		/// strips CRLF from the matched text.
		/// </summary>
		private const string PATTERN_XSLP1 = @"Infeasibility is \S+\s+" +
			@"Maximum infeasibility in equation \S+";
								
		private DataTable xslpTable;
		private DataView xslpView;
		#endregion  // XSLP lp_optimizer.log

		#region Delimiters
		/// <summary>
		/// XSLP-mode index: a CaseDelimiter for each case header, in log order, each holding its
		/// log-file ranges.
		/// </summary>
		private ArrayList caseDelimiters;
		/// <summary>
		/// Standard-mode index keyed by model name. A model that is not multi-plant gets a single
		/// entry under the empty key "". Hashtable enumeration order is not defined, so table rows
		/// are not grouped by model in any fixed order.
		/// </summary>
		private Hashtable modelDelimiterHT;
		#endregion  // Delimiters

		#endregion  // Private Fields

		/// <summary>
		/// Works out the model kind from modelType and picks patterns whose capture-group numbers
		/// the scanning code depends on. Renumbering a group here breaks the matching Groups[n]
		/// reads in BuildIndex and the loaders.
		/// </summary>
		public LpOptimizerLogScanner(string modelPath, string fileName, NodeType modelType, bool useXNLP) : base(modelPath, fileName)
		{
			this.modelType = modelType;
			this.useXNLP = useXNLP;
			isMultiPlantModel = Global.IsMultiPlantModel(modelType);
			isMultiPeriodModel = Global.IsMultiPeriodModel(modelType);
			isModel = Global.IsModel(modelType);
			targetType = 0;

			if (!useXNLP)
			{
				// Multi-plant is tested first, so a model type that is both multi-plant and a
				// model takes the RECURSION PASS form.
				if (isMultiPlantModel)
				{
					// Groups: 1 is the pass number, 3 is the case number and 5 is the period
					// number. BuildIndex's multi-plant branch reads exactly these indices.
					PATTERN_DR_RUN_DELIMITER =
						@"RECURSION PASS:[ \f\t\v]*(\d+)[ \f\t\v]+" + // Required
						@"(CASE:[ \f\t\v]*(\d+))?[ \f\t\v]+" +        // Optional
						@"(PERIOD[ \f\t\v]+(\d+))?";                  // Optional
				}
				else if (isModel)
				{
					// Groups: 1 is the recursion number, 3 is the period number and 5 is the case
					// number. The period and case groups are in the opposite order from the
					// multi-plant pattern.
					PATTERN_DR_RUN_DELIMITER =
						@"RECURSION NO\.[ \f\t\v]*(\d+)[ \f\t\v]+" +  // Required
						@"(FOR PERIOD[ \f\t\v]+(\d+))?[ \f\t\v]+" +   // Optional
						@"(CASE:[ \f\t\v]*(\d+))?";                   // Optional
				}

				if (isMultiPeriodModel)
				{
					// Groups: 1 is read as the stream tag, 2 as the property tag, 3 as the period
					// and 4 as MIN or MAX. The loader stores group 4 in the Condition column.
					PATTERN_PROP_MM =
						@"CHANGE TO (\S{3,20}) IN (\S{3,20}) " +      // Required
						@"PERIOD (\d+) LIMITED BY (MIN|MAX) " +       // Required
						@"PROPERTY VALUE";                            // Required
					// Groups: 1 is read as the property tag, 2 as the stream tag, 3 as the numeric
					// value and 4 as the period. For example, "VALUE 1.25 EXCEEDS 1.00 IN PERIOD
					// 2" captures 1.25 and 2.
					PATTERN_ERR_DISTRIB =
						@"DISTRIBUTION (\S{3,20}) TO (\S{3,20}) " +   // Required
						@"VALUE[ \f\t\v]+([0-9]*\.?[0-9]+) " +        // Required
						@"EXCEEDS 1.00 IN PERIOD[ \f\t\v]+(\d+)";     // Required
				}
				else if (isModel)
				{
					// Same as the multi-period form but with no period group, so MIN or MAX moves
					// to group 3.
					PATTERN_PROP_MM =
						@"CHANGE TO (\S{3,20}) IN (\S{3,20}) " +      // Required
						@"LIMITED BY (MIN|MAX) " +                    // Required
						@"PROPERTY VALUE";                            // Required
					PATTERN_ERR_DISTRIB =
						@"DISTRIBUTION (\S{3,20}) TO (\S{3,20}) " +   // Required
						@"VALUE[ \f\t\v]+([0-9]*\.?[0-9]+) " +        // Required
						@"EXCEEDS 1.00";                              // Required
				}
			}
		}

		#region Target Type Functions
		/// <summary>
		/// Each of these tests one flag with a bitwise AND. For example, with targetType 0x05,
		/// ScanPropMM and ScanMaxInfeas are true and ScanErrDistrib is false.
		/// </summary>
		private bool ScanPropMM
		{
			get
			{
				return ((targetType & (int)TargetType.PropMM) > 0);
			}
		}

		private bool ScanErrDistrib
		{
			get
			{
				return ((targetType & (int)TargetType.ErrDistrib) > 0);
			}
		}

		private bool ScanMaxInfeas
		{
			get
			{
				return ((targetType & (int)TargetType.MaxInfeas) > 0);
			}
		}
		#endregion  // Target Type Functions

		#region Public Properties
		public double ErrDistribFilter
		{
			set
			{
				errDistribFilter = value;
			}
		}
		#endregion  // Public Properties

		#region Public Function
		/// <summary>
		/// Adds a flag and never clears one, so calling it again with the same value changes
		/// nothing. Calling it with PropMM and then MaxInfeas gives targetType 0x05.
		/// </summary>
		public void AddTargetType(TargetType targetType)
		{
			this.targetType |= (int)targetType;
		}
		#endregion Public Function


		#region Public View
		/// <summary>
		/// The three views stay null until LoadData runs for the matching target, and
		/// InvalidateLoadData sets them back to null.
		/// </summary>
		public DataView PropMMView
		{
			get
			{
				return propMMView;
			}
		}

		public DataView ErrDistribView
		{
			get
			{
				return errDistribView;
			}
		}

		public DataView XSLPView
		{
			get
			{
				return xslpView;
			}
		}
		#endregion Public View

		#region Public Function
		/// <summary>
		/// Builds the range index over the whole log. Every later scan depends on this index, and a
		/// second call replaces it. Non-models and a null buffer leave the index unset.
		/// </summary>
		public override void BuildIndex()
		{
			int startPos, lengthToScan;

			if (!isModel) return;

			GetBuffer();
			if (buffer == null) return;

			if (!useXNLP)
			{
				// Returns before creating modelDelimiterHT, which stays null in this case.
				if (PATTERN_DR_RUN_DELIMITER == null) return;
				modelDelimiterHT = new Hashtable();

				ModelDelimiter modelDelimiter;
				// Each model header starts a piece that runs until just before the next header of
				// any model. The same model can own several pieces. For example, headers A at 0, B
				// at 500 and A at 900 give A the pieces [0,499] and [900,end], and give B the
				// piece [500,899].
				if (isMultiPlantModel)
				{
					Piece lastPiece = null;
					Regex regex = new Regex(ModelDelimiter.PATTERN);
					for (Match match = regex.Match(buffer); match.Success; match = match.NextMatch())
					{
						string modelName = match.Groups[1].ToString();
						if (!modelDelimiterHT.ContainsKey(modelName))
						{
							modelDelimiter = new ModelDelimiter();
							modelDelimiter.model = modelName;
							modelDelimiter.pieces = new ArrayList();
							modelDelimiter.recursionDelimiters = new ArrayList();
							modelDelimiterHT.Add(modelName, modelDelimiter);
						}
						else
						{
							modelDelimiter = (ModelDelimiter)modelDelimiterHT[modelName];
						}

						Piece piece = new Piece();
						piece.startPos = match.Index;
						piece.endPos = buffer.Length - 1;
						modelDelimiter.pieces.Add(piece);

						if (lastPiece != null)
						{
							lastPiece.endPos = match.Index - 1;
						}
						lastPiece = piece;
					}
				}
				else
				{
					// Without plant headers the whole buffer is one piece. It is keyed by the
					// default model name "", which also appears in the ModelName column.
					modelDelimiter = new ModelDelimiter();
					modelDelimiter.pieces = new ArrayList();
					modelDelimiter.recursionDelimiters = new ArrayList();
					Piece piece = new Piece();
					piece.startPos = 0;
					piece.endPos = buffer.Length - 1;
					modelDelimiter.pieces.Add(piece);

					modelDelimiterHT.Add(modelDelimiter.model, modelDelimiter);
				}

				// Recursion blocks are collected across all pieces of a model in order, so one
				// model's list can link blocks from pieces that are far apart.
				foreach (ModelDelimiter md in modelDelimiterHT.Values)
				{
					foreach (Piece piece in md.pieces)
					{
						startPos = piece.startPos;
						// endPos is inclusive, which is why 1 is added. For example, the range
						// [900,1499] gives 600 characters.
						lengthToScan = piece.endPos - piece.startPos + 1;
						Regex regex = new Regex(RecursionDelimiter.PATTERN);
						for (Match match = regex.Match(buffer, startPos, lengthToScan); match.Success;
							match = match.NextMatch())
						{
							RecursionDelimiter recursionDelimiter = new RecursionDelimiter();

							recursionDelimiter.startPos = match.Index;
							recursionDelimiter.endPos = piece.endPos;
							recursionDelimiter.periodDelimiters = new ArrayList();

							// Each block is first given the piece end. It is cut back when the
							// next recursion header is found, so blocks never overlap within a
							// model.
							if (md.recursionDelimiters.Count > 0)
							{
								RecursionDelimiter prev = (RecursionDelimiter)md.recursionDelimiters[
									md.recursionDelimiters.Count - 1];

								// Only shrinks the previous range, so a recursion that started in
								// an earlier piece keeps the tighter end it already had from that
								// piece.
								if (prev.endPos > match.Index - 1)
									prev.endPos = match.Index - 1;

								recursionDelimiter.prev = prev;
							}
							md.recursionDelimiters.Add(recursionDelimiter);
						}
					}
				}

				// Reads the recursion-run lines inside each block to fill in the pass, the case
				// and the period ranges.
				foreach (ModelDelimiter md in modelDelimiterHT.Values)
				{
					foreach (RecursionDelimiter dr in md.recursionDelimiters)
					{
						startPos = dr.startPos;
						lengthToScan = dr.endPos - dr.startPos + 1;
						Regex regex = new Regex(PATTERN_DR_RUN_DELIMITER);
						for (Match match = regex.Match(buffer, startPos, lengthToScan); match.Success;
							match = match.NextMatch())
						{
							Group group;
							if (isMultiPlantModel)
							{
								// A passID of 0 means "not yet read", so only the first run line
								// of a block sets it, along with the previous block's isLastPass.
								if (dr.passID == 0)
								{
									group = match.Groups[1];
									dr.passID = Convert.ToInt32(group.ToString());

									if (dr.prev != null)
									{
										// The previous block stays the last pass unless this pass
										// number follows it directly. For example, passes 1, 2, 3,
										// 1 leave pass 3 marked last, because 1 is not 3+1.
										dr.prev.isLastPass = dr.passID == (1 + dr.prev.passID) ?
											false : true;
									}
								}

								group = match.Groups[3];
								// The first run line that carries a case number fixes caseID.
								// Later lines cannot change it.
								if (group.Captures.Count > 0 && dr.caseID == 0)
								{
									dr.caseID = Convert.ToInt32(group.ToString());
								}

								group = match.Groups[5];
								if (group.Captures.Count > 0)
								{
									// A new period range opens only when the period tag differs
									// from the last one, and the range before it is cut to end
									// just before this line. Repeated lines for the same period
									// extend the current range.
									if (!(dr.periodDelimiters.Count > 0 && 
										((PeriodDelimiter)dr.periodDelimiters[dr.periodDelimiters.Count - 1]).
										periodTag == group.ToString()))
									{
										PeriodDelimiter pd = new PeriodDelimiter();
										pd.periodTag = group.ToString();
										pd.startPos = match.Index;
										pd.endPos = dr.endPos;
										if (dr.periodDelimiters.Count > 0)
											((PeriodDelimiter)dr.periodDelimiters[dr.periodDelimiters.Count - 1]).endPos = 
												match.Index - 1;
										dr.periodDelimiters.Add(pd);
									}
								}
								else
								{
									// A run line without a period creates one untagged range, and
									// only if the block has none yet.
									if (dr.periodDelimiters.Count == 0)
									{
										PeriodDelimiter pd = new PeriodDelimiter();
										pd.startPos = match.Index;
										pd.endPos = dr.endPos;
										dr.periodDelimiters.Add(pd);
									}
								}
							}
							else
							{
								if (dr.passID == 0)
								{
									group = match.Groups[1];
									dr.passID = Convert.ToInt32(group.ToString());

									if (dr.prev != null)
									{
										dr.prev.isLastPass = dr.passID == (1 + dr.prev.passID) ?
											false : true;
									}
								}

								group = match.Groups[3];
								if (group.Captures.Count > 0)
								{
									// The continue also skips the case-number read below, so in
									// this layout caseID comes only from lines that open a new
									// period range.
									if (dr.periodDelimiters.Count > 0 &&
										((PeriodDelimiter)dr.periodDelimiters[dr.periodDelimiters.Count - 1]).
										periodTag == group.ToString())
									{
										continue;
									}

									PeriodDelimiter pd = new PeriodDelimiter();
									pd.periodTag = group.ToString();
									pd.startPos = match.Index;
									pd.endPos = dr.endPos;
									if (dr.periodDelimiters.Count > 0)
										((PeriodDelimiter)dr.periodDelimiters[dr.periodDelimiters.Count - 1]).endPos = 
											match.Index - 1;
									dr.periodDelimiters.Add(pd);
								}
								else
								{
									// Same skip as above: once any range exists, untagged lines
									// add nothing and their case number is not read.
									if (dr.periodDelimiters.Count > 0)
									{
										continue;
									}

									PeriodDelimiter pd = new PeriodDelimiter();
									pd.startPos = match.Index;
									pd.endPos = dr.endPos;
									dr.periodDelimiters.Add(pd);
								}

								group = match.Groups[5];
								if (group.Captures.Count > 0 && dr.caseID == 0)
								{
									dr.caseID = Convert.ToInt32(group.ToString());
								}
							}
						}
					}
				}
			}
			else if (useXSLP)
			{
				// Case ranges run from each case header to just before the next one. The last case
				// runs to the end of the buffer.
				caseDelimiters = new ArrayList();
				CaseDelimiter caseDelimiter;
				for (Match match = Regex.Match(buffer, CaseDelimiter.PATTERN); match.Success;
					match = match.NextMatch())
				{
					caseDelimiter = new CaseDelimiter();
					caseDelimiter.logFileDelimiters = new ArrayList();
					Group group = match.Groups[1];
					caseDelimiter.caseID = Convert.ToInt32(group.ToString());
					caseDelimiter.startPos = match.Index;
					caseDelimiter.endPos = buffer.Length - 1;
					if (caseDelimiters.Count > 0)
					{
						((CaseDelimiter)caseDelimiters[caseDelimiters.Count - 1]).endPos =
							match.Index - 1;
					}
					caseDelimiters.Add(caseDelimiter);
				}

				foreach (CaseDelimiter cd in caseDelimiters)
				{
					startPos = cd.startPos;
					lengthToScan = cd.endPos - cd.startPos + 1;
					LogFileDelimiter logFileDelimiter;
					// Within a case, each "Log File:" line starts a range named by the file's base
					// name. The range runs until the next such line or the end of the case.
					Regex regex = new Regex(LogFileDelimiter.PATTERN);
					for (Match match = regex.Match(buffer, startPos, lengthToScan); match.Success;
						match = match.NextMatch())
					{
						logFileDelimiter = new LogFileDelimiter();
						Group group = match.Groups[1];
						logFileDelimiter.fileName = group.ToString();
						logFileDelimiter.startPos = match.Index;
						logFileDelimiter.endPos = cd.endPos;
						if (cd.logFileDelimiters.Count > 0)
						{
							((LogFileDelimiter)cd.logFileDelimiters[cd.logFileDelimiters.Count - 1]).endPos =
								match.Index - 1;
						}
						cd.logFileDelimiters.Add(logFileDelimiter);
					}

					foreach (LogFileDelimiter ld in cd.logFileDelimiters)
					{
						// Only XSLP_Control ranges are split into iteration sections.
						if (ld.fileName == "XSLP_Control")
						{
							ld.sections = new ArrayList();
							startPos = ld.startPos;
							lengthToScan = ld.endPos - ld.startPos + 1;
							IterationDelimiter iterationDelimiter;
							Regex regex2 = new Regex(IterationDelimiter.PATTERN);
							for (Match match = regex2.Match(buffer, startPos, lengthToScan); match.Success;
								match = match.NextMatch())
							{
								iterationDelimiter = new IterationDelimiter();
								Group group = match.Groups[1];
								iterationDelimiter.iterationID = Convert.ToInt32(group.ToString());
								// Sections are contiguous. Each one starts just after the previous
								// section's end and ends at the end of its iteration line. For
								// example, iteration lines ending at 199 and 349 give [start,199]
								// and [200,349]. Text after the last iteration line belongs to no
								// section.
								iterationDelimiter.startPos = ld.sections.Count > 0 ? 
									((IterationDelimiter)ld.sections[ld.sections.Count - 1]).endPos + 1 : ld.startPos;
								iterationDelimiter.endPos = match.Index + match.Length - 1;
								// Iteration 0 restarts the list. Its startPos was already taken
								// from the previous section, so the new first section begins just
								// after the last discarded line.
								if (iterationDelimiter.iterationID == 0)
								{
									ld.sections.Clear();
								}
								ld.sections.Add(iterationDelimiter);
							}
						}
					}
				}
			}

			// The index keeps only positions, so the text is released here and loaded again by
			// later scans.
			buffer = null;
		}

		/// <summary>
		/// Returns one string array per failed case, holding the case number and
		/// the error name: PROPERTYATMINMAX, ERRORDISTRIBUTION or MAXINFEASIBILITY.
		/// </summary>
		public string[][] ScanForError(int solutionID)
		{
			// Uses the index that BuildIndex built. Without it, the loops over modelDelimiterHT or
			// caseDelimiters have nothing to walk. The result stays null when XNLP is on but XSLP
			// is off.
			int startPos, lengthToScan;
			string[][] errForSolutions = null;

			GetBuffer();
			if (buffer == null) return errForSolutions;

			if (!useXNLP)
			{
				Group group;
				ArrayList propMMFailedCases = new ArrayList();
				ArrayList errDistribFailedCases = new ArrayList();
				
				// Check property value at boundaries using the last pass of each case
				Regex regexPropMMReal = new Regex(PATTERN_PROP_MM);
				foreach (ModelDelimiter md in modelDelimiterHT.Values)
				{
					foreach (RecursionDelimiter dr in md.recursionDelimiters)
					{
						// Only blocks marked as the last pass are checked, and each case is added
						// to the list at most once.
						if (dr.isLastPass && !propMMFailedCases.Contains(dr.caseID))
						{
							startPos = dr.startPos;
							// The search covers only the text between the recursion header and the
							// first run line. For example, a block starting at 1000 whose first
							// period starts at 1500 is scanned over [1000,1499]. A block with no
							// run line is scanned over its whole range.
							lengthToScan = (dr.periodDelimiters.Count > 0) ?
								(((PeriodDelimiter)dr.periodDelimiters[0]).startPos - dr.startPos) :
								(dr.endPos - dr.startPos + 1);		

							Match match = regexPropMMReal.Match(buffer, startPos, lengthToScan);
							if (match.Success)
							{
								propMMFailedCases.Add(dr.caseID);
							}
						}
					}
				}

				// Check error distribution using all passes of each case
				Regex regexErrDistribReal = new Regex(PATTERN_ERR_DISTRIB);
				using (TempLocale templocale = new TempLocale())
				{
					foreach (ModelDelimiter md in modelDelimiterHT.Values)
					{
						foreach (RecursionDelimiter dr in md.recursionDelimiters)
						{
							if (!errDistribFailedCases.Contains(dr.caseID))
							{
								startPos = dr.startPos;
								lengthToScan = (dr.periodDelimiters.Count > 0) ?
									(((PeriodDelimiter)dr.periodDelimiters[0]).startPos - dr.startPos) :
									(dr.endPos - dr.startPos + 1);		

								for (Match match = regexErrDistribReal.Match(buffer, startPos, lengthToScan);
									match.Success; match = match.NextMatch())
								{
									group = match.Groups[3];
									// The value is parsed with en-US rules, so "1.25" is read with
									// a dot as the decimal separator whatever the current culture.
									float val = Convert.ToSingle(group.ToString(), System.Globalization.CultureInfo.GetCultureInfo("en-US"));
									// The first value in a block above the threshold fails the
									// case and stops that block's scan. For example, 1.25 against
									// the default 1.0 fails, and 1.00 does not.
									if (val > errDistribFilter)
									{
										errDistribFailedCases.Add(dr.caseID);
										break;
									}
								}
							}
						}
					}
				}

				// Property failures come first and distribution failures follow. A case can appear
				// once in each group, so the array can hold two entries for the same case.
				errForSolutions = new string[propMMFailedCases.Count + errDistribFailedCases.Count][];
				for (int i = 0; i < propMMFailedCases.Count; i++)
				{
					errForSolutions[i] = new string[2];
					errForSolutions[i][0] = propMMFailedCases[i].ToString();
					errForSolutions[i][1] = Constant.KPI_PROP_MM;
				}
				for (int i = 0; i < errDistribFailedCases.Count; i++)
				{
					errForSolutions[propMMFailedCases.Count+i] = new string[2];
					errForSolutions[propMMFailedCases.Count+i][0] = errDistribFailedCases[i].ToString();
					errForSolutions[propMMFailedCases.Count+i][1] = Constant.KPI_ERROR_DIST;
				}
			}
			else
			{
				if (useXSLP)
				{
					ArrayList failedCases = new ArrayList();

					Regex regexXSLPReal1 = new Regex(PATTERN_XSLP1);
					foreach (CaseDelimiter cd in caseDelimiters)
					{
						// Skips a case ID that has already failed, so a case whose header appears
						// again is reported once.
						if (!failedCases.Contains(cd.caseID))
						{
							foreach (LogFileDelimiter ld in cd.logFileDelimiters)
							{
								if (ld.fileName == "XSLP_Control")
								{
									// Only the last iteration section is checked. An infeasibility
									// reported in an earlier iteration does not fail the case.
									if (ld.sections.Count > 0)
									{
										IterationDelimiter iteration = (IterationDelimiter)
											ld.sections[ld.sections.Count - 1];

										startPos = iteration.startPos;
										lengthToScan = iteration.endPos - iteration.startPos + 1;

										Match match = regexXSLPReal1.Match(buffer, startPos, lengthToScan);
										if (match.Success)
										{
											failedCases.Add(cd.caseID);
											// One failing XSLP_Control range is enough, so the
											// remaining log files of this case are skipped.
											break;
										}
									}
								}
							}
						}
					}

					errForSolutions = new string[failedCases.Count][];
					for (int i = 0; i < failedCases.Count; ++i)
					{
						errForSolutions[i] = new string[2];
						errForSolutions[i][0] = failedCases[i].ToString();
						errForSolutions[i][1] = Constant.KPI_XSLP;
					}
				}
			}

			buffer = null;
			return errForSolutions;
		}
		#endregion  // Public Function

		#region Data Source Functions
		/// <summary>
		/// Builds one row for each property message found in every recursion block, colour-coded by
		/// whether the block is the case's last pass. The table is created once and cleared on
		/// later calls, so its column layout stays fixed.
		/// </summary>
		private void LoadPropMMTable()
		{
			int startPos, lengthToScan;
			string periodTag, propertyTag, streamTag, value;

			if (propMMTable == null)
			{
				propMMTable = new DataTable();
				propMMTable.Columns.Add("ModelName", typeof(string));
				propMMTable.Columns.Add("PassID", typeof(int));
				propMMTable.Columns.Add("CaseID", typeof(int));
				propMMTable.Columns.Add("PeriodTag", typeof(string));
				propMMTable.Columns.Add("PropertyTag", typeof(string));
				propMMTable.Columns.Add("StreamTag", typeof(string));
				propMMTable.Columns.Add("Result", typeof(int));
				propMMTable.Columns.Add("Condition", typeof(string));
			}
			else
			{
				propMMTable.Clear();
			}

			Regex regexPropMMReal = new Regex(PATTERN_PROP_MM);
			foreach (ModelDelimiter md in modelDelimiterHT.Values)
			{
				foreach (RecursionDelimiter dr in md.recursionDelimiters)
				{
					startPos = dr.startPos;
					lengthToScan = (dr.periodDelimiters.Count > 0) ?
						(((PeriodDelimiter)dr.periodDelimiters[0]).startPos - dr.startPos) :
						(dr.endPos - dr.startPos + 1);		

					// In the last pass, messages are red and periods without a message get a green
					// row. Earlier passes get yellow rows only.
					if (dr.isLastPass)
					{
						int firstFailureRow = -1;

						for (Match match = regexPropMMReal.Match(buffer, startPos, lengthToScan);
							match.Success; match = match.NextMatch())
						{
							periodTag = ""; propertyTag = "";
							streamTag = ""; value = "";

							Group group = match.Groups[1];
							streamTag = group.ToString();
							group = match.Groups[2];
							propertyTag = group.ToString();
							if (isMultiPeriodModel)
							{
								group = match.Groups[3];
								periodTag = group.ToString();
								group = match.Groups[4];
								value = group.ToString();
							}
							else
							{
								group = match.Groups[3];
								value = group.ToString();
							}
							// Marks where this block's rows begin, so the green check below looks
							// only at rows added for this block.
							if (firstFailureRow < 0)
								firstFailureRow = propMMTable.Rows.Count;

							propMMTable.Rows.Add(new object[] { md.model, dr.passID, dr.caseID, periodTag,
																propertyTag, streamTag, KPILevel.Red, value });
						}
						// With no message in the block, every period range gets a green row. An
						// untagged range gets a row with an empty PeriodTag.
						if (firstFailureRow < 0)
						{
							foreach (PeriodDelimiter pd in dr.periodDelimiters)
							{
								propMMTable.Rows.Add(new object[] { md.model, dr.passID, dr.caseID, pd.periodTag,
																  "", "", KPILevel.Green, "" });
							}
						}
						else
						{
							foreach (PeriodDelimiter pd in dr.periodDelimiters)
							{
								bool found = false;

								// A period is green only if none of this block's red rows has the
								// same tag. In a model that is not multi-period, red rows carry an
								// empty tag, so only an untagged range counts as found.
								for (int i = firstFailureRow; i < propMMTable.Rows.Count; ++i)
								{
									if (propMMTable.Rows[i]["PeriodTag"].ToString() == pd.periodTag)
									{
										found = true;
										break;
									}
								}

								if (!found)
								{
									propMMTable.Rows.Add(new object[] { md.model, dr.passID, dr.caseID, pd.periodTag,
																	   "", "", KPILevel.Green, "" });
								}
							}
						}
					}
					else
					{
						// Earlier passes can show messages that later passes resolve, so they are
						// flagged yellow and get no green rows.
						for (Match match = regexPropMMReal.Match(buffer, startPos, lengthToScan);
							match.Success; match = match.NextMatch())
						{
							periodTag = ""; propertyTag = "";
							streamTag = ""; value = "";

							Group group = match.Groups[1];
							streamTag = group.ToString();
							group = match.Groups[2];
							propertyTag = group.ToString();
							if (isMultiPeriodModel)
							{
								group = match.Groups[3];
								periodTag = group.ToString();
								group = match.Groups[4];
								value = group.ToString();
							}
							else
							{
								group = match.Groups[3];
								value = group.ToString();
							}
							propMMTable.Rows.Add(new object[]{md.model, dr.passID, dr.caseID, periodTag,
							 propertyTag, streamTag, KPILevel.Yellow, value});
						}
					}
				}
			}
		}

		/// <summary>
		/// Records every distribution message in every pass as a row with its parsed value. No
		/// threshold is applied here.
		/// </summary>
		private void LoadErrDistribTable()
		{
			int startPos, lengthToScan;
			string periodTag, propertyTag, streamTag;
			float val;

			if (errDistribTable == null)
			{
				errDistribTable = new DataTable();
				errDistribTable.Columns.Add("ModelName", typeof(string));
				errDistribTable.Columns.Add("PassID", typeof(int));
				errDistribTable.Columns.Add("CaseID", typeof(int));
				errDistribTable.Columns.Add("PeriodTag", typeof(string));
				errDistribTable.Columns.Add("PropertyTag", typeof(string));
				errDistribTable.Columns.Add("StreamTag", typeof(string));
				errDistribTable.Columns.Add("Value", typeof(float));
			}
			else
			{
				errDistribTable.Clear();
			}

			Regex regexErrDistribReal = new Regex(PATTERN_ERR_DISTRIB);
			foreach (ModelDelimiter md in modelDelimiterHT.Values)
			{
				foreach (RecursionDelimiter dr in md.recursionDelimiters)
				{
					startPos = dr.startPos;
					lengthToScan = (dr.periodDelimiters.Count > 0) ?
						(((PeriodDelimiter)dr.periodDelimiters[0]).startPos - dr.startPos) :
						(dr.endPos - dr.startPos + 1);		

					for (Match match = regexErrDistribReal.Match(buffer, startPos, lengthToScan);
						match.Success; match = match.NextMatch())
					{
						periodTag = ""; propertyTag = ""; streamTag = "";
						val = 0.0F;

						Group group = match.Groups[1];
						propertyTag = group.ToString();
						group = match.Groups[2];
						streamTag = group.ToString();
						group = match.Groups[3];
						val = Convert.ToSingle(group.ToString(), System.Globalization.CultureInfo.GetCultureInfo("en-US"));
						if (isMultiPeriodModel)
						{
							group = match.Groups[4];
							periodTag = group.ToString();
						}
				
						errDistribTable.Rows.Add(new object[] { md.model, dr.passID, dr.caseID, periodTag,
							propertyTag, streamTag, val});
					}
				}
			}
		}

		/// <summary>
		/// Gives each XSLP_Control range either one row per infeasibility match, taken from every
		/// iteration section, or a single green row if there is no match.
		/// </summary>
		private void LoadXSLPTable()
		{
			int startPos, lengthToScan;

			Regex regexXSLPReal1 = new Regex(PATTERN_XSLP1);
			Match match1;

			// For lp_optimizer.log for XSLP
			if (xslpTable == null)
			{
				xslpTable = new DataTable();
				xslpTable.Columns.Add("CaseID", typeof(int));
				xslpTable.Columns.Add("Iteration", typeof(string));
				xslpTable.Columns.Add("Message", typeof(string));
				xslpTable.Columns.Add("Result", typeof(int));
			}
			else
			{
				xslpTable.Clear();
			}

			foreach (CaseDelimiter cd in caseDelimiters)
			{
				foreach (LogFileDelimiter ld in cd.logFileDelimiters)
				{
					if (ld.fileName == "XSLP_Control")
					{
						bool succeed = true;
						// A range with no sections never sets succeed to false, so it gets a green
						// row.
						for (int i = 0; i < ld.sections.Count; ++i)
						{
							IterationDelimiter iteration = (IterationDelimiter)ld.sections[i];

							startPos = iteration.startPos;
							lengthToScan = iteration.endPos - iteration.startPos + 1;

							for (match1 = regexXSLPReal1.Match(buffer, startPos, lengthToScan);
								match1.Success; match1 = match1.NextMatch())
							{
								succeed = false;
								// Matches in the final section are red because that is the state
								// the solve ended in. Matches in earlier sections are yellow.
								xslpTable.Rows.Add(new object[] { cd.caseID, iteration.iterationID.ToString(),
									match1.ToString().Replace("\r\n",""), 
									i < ld.sections.Count - 1 ? KPILevel.Yellow : KPILevel.Red }); // last section
							}
						}
						if (succeed)
						{
							xslpTable.Rows.Add(new object[] { cd.caseID, "", "", KPILevel.Green });
						}
					}
				}
			}
		}
		#endregion  // Data Source Functions

		#region IDataCache Interface Members
		/// <summary>
		/// Loads only the tables that are enabled and not yet built, so calling it twice does no
		/// extra work. It relies on the index from BuildIndex.
		/// </summary>
		public void CreateDataSource()
		{
			if (!isModel) return;

			GetBuffer();
			if (buffer == null) return;

			if (!useXNLP)
			{
				if (ScanPropMM)
				{
					if (propMMTable == null)
					{
						LoadPropMMTable();
					}
				}
				if (ScanErrDistrib)
				{
					if (errDistribTable == null)
					{
						LoadErrDistribTable();
					}
				}
			}
			else if (useXSLP)
			{
				// For lp_optimizer.log for XSLP
				if (ScanMaxInfeas)
				{
					if (xslpTable == null)
					{
						LoadXSLPTable();
					}
				} 
			}

			buffer = null;
		}

		/// <summary>
		/// Drops the cached tables for the enabled targets so the next CreateDataSource rebuilds
		/// them. It also clears the inherited weakRef.
		/// </summary>
		public void InvalidateDataSource()
		{
			if (ScanPropMM) propMMTable = null;
			if (ScanErrDistrib) errDistribTable = null;
			if (ScanMaxInfeas) xslpTable = null;
			weakRef = null;
		}

		#region LoadData
		/// <summary>
		/// Doubles single quotes so a tag can sit inside a DataView filter literal. For example,
		/// A'B becomes A''B.
		/// </summary>
		private static string EscapeFilterValue(object value)
		{
			return Convert.ToString(value).Replace("'", "''");
		}

		/// <summary>
		/// Joins the selected tags with OR. For example, two periods give "PeriodTag='1' OR
		/// PeriodTag='2'". A null table gives a filter that matches nothing, while an empty table
		/// gives "", which adds no period condition.
		/// </summary>
		private string BuildPeriodFilter(Hashtable selPeriods)
		{
			string periodFilter = "";
			if (selPeriods != null)
			{
				foreach (int key in selPeriods.Keys)
				{
					if (periodFilter == "")
					{
						periodFilter = "PeriodTag='" + EscapeFilterValue(((Period)selPeriods[key]).Tag) + "'";
					}
					else
					{
						periodFilter = periodFilter + " OR PeriodTag='" + EscapeFilterValue(((Period)selPeriods[key]).Tag) + "'";
					}
				}
			}
			else  // No filter
			{
				// UNKNOWN_VALUE is the only value compared, so no row that lacks that tag can
				// pass.
				periodFilter = "PeriodTag='" + Constant.UNKNOWN_VALUE.ToString() + "'"; // Show nothing
			}
			return periodFilter;
		}

		/// <summary>
		/// Same construction as BuildPeriodFilter, but it matches node descriptions against
		/// ModelName.
		/// </summary>
		private string BuildNodeFilter(Hashtable selNodes)
		{
			string nodeFilter = "";
			if (selNodes != null)
			{
				foreach (int key in selNodes.Keys)
				{
					if (nodeFilter == "")
					{
						nodeFilter = "ModelName='" + EscapeFilterValue(((Node)selNodes[key]).Description) + "'";
					}
					else
					{
						nodeFilter = nodeFilter + " OR ModelName='" + EscapeFilterValue(((Node)selNodes[key]).Description) + "'";
					}
				}
			}
			else  // No filter
			{
				nodeFilter = "ModelName='" +  Constant.UNKNOWN_VALUE.ToString() + "'"; // Show nothing
			}
			return nodeFilter;
		}

		/// <summary>
		/// Wraps each non-empty part in parentheses and joins the parts with AND, for example
		/// "(case) AND (ModelName='A' OR ModelName='B') AND (PeriodTag='1')". The node part is used
		/// only for multi-plant models and the period part only for multi-period models.
		/// </summary>
		private string BuildFilter(Hashtable selNodes, Hashtable selPeriods, Hashtable selCases)
		{
			string nodeFilter = "";
			string periodFilter = "";
			string caseFilter = "";
			string filter = "";

			caseFilter = BuildCaseFilter(selCases);
			if (isMultiPlantModel)
			{
				nodeFilter = BuildNodeFilter(selNodes);
			}
			if (isMultiPeriodModel)
			{
				periodFilter = BuildPeriodFilter(selPeriods);
			}

			if (caseFilter != "") filter = "(" + caseFilter + ")";
			if (nodeFilter != "")
			{
				if (filter == "") filter = "(" + nodeFilter + ")";
				else filter = filter + " AND (" + nodeFilter + ")";
			}
			if (periodFilter != "")
			{
				if (filter == "") filter = "(" + periodFilter + ")";
				else filter = filter + " AND (" + periodFilter + ")";
			}

			return filter;
		}

		/// <summary>
		/// Builds a new view for each enabled target that has a table, replacing any earlier view.
		/// Views over tables that do not exist stay as they were.
		/// </summary>
		public void LoadData(Hashtable selSolutions, Hashtable selNodes, Hashtable selPeriods, Hashtable selCases)
		{
			string filter;
			if (ScanPropMM)
			{
				if (propMMTable != null)
				{
					filter = BuildFilter(selNodes, selPeriods, selCases);

					propMMView = new DataView(propMMTable, filter,
						"ModelName ASC",
						DataViewRowState.CurrentRows);

				}
			}
			if (ScanErrDistrib)
			{
				if (errDistribTable != null)
				{
					filter = BuildFilter(selNodes, selPeriods, selCases);

					errDistribView = new DataView(errDistribTable, filter,
						"ModelName ASC", DataViewRowState.CurrentRows);
				}
			}
			if (ScanMaxInfeas)
			{
				if (xslpTable != null)
				{
					// The XSLP table has only a CaseID column among the filterable ones, so only
					// the case filter applies, and the view is left unsorted.
					filter = BuildCaseFilter(selCases);

					xslpView = new DataView(xslpTable, filter,
						"", DataViewRowState.CurrentRows);
				}
			}
		}

		public void InvalidateLoadData()
		{
			if (ScanPropMM) propMMView = null;
			if (ScanErrDistrib) errDistribView = null;
			if (ScanMaxInfeas) xslpView = null;
		}
		#endregion  // LoadData

		/// <summary>
		/// True when every enabled target of the current mode has its table. It is also true when
		/// XNLP is on without XSLP, or when no target is enabled.
		/// </summary>
		public bool IsDataSourceValid
		{
			get
			{
				bool valid = true;
				if (!useXNLP)
				{
					if (ScanPropMM) valid &= (propMMTable != null);
					if (ScanErrDistrib) valid &= (errDistribTable != null);
				}
				else if (useXSLP)
				{
					if (ScanMaxInfeas) valid &= (xslpTable != null);
				}
				return valid;
			}
		}

		/// <summary>
		/// Same rule as IsDataSourceValid, applied to the views.
		/// </summary>
		public bool IsLoadDataValid
		{
			get
			{
				bool valid = true;
				if (!useXNLP)
				{
					if (ScanPropMM) valid &= (propMMView != null);
					if (ScanErrDistrib) valid &= (errDistribView != null);
				}
				else if (useXSLP)
				{
					if (ScanMaxInfeas) valid &= (xslpView != null);
				}
				return valid;
			}
		}
		#endregion  // IDataCache Interface Members

		#region Public Properties
		/// <summary>
		/// Must be set before BuildIndex, because BuildIndex builds the XSLP index only when this
		/// flag is on.
		/// </summary>
		public bool UseXSLP { set { useXSLP = value; } }
		/// <summary>
		/// Builds the distribution table on demand if it is missing, then reports whether it has no
		/// rows. That load needs the index from BuildIndex. It is true whenever the distribution
		/// target is off or XNLP is on.
		/// </summary>
		public bool NoErrDistribWarning
		{
			get
			{
				if (!useXNLP)
				{
					if (ScanErrDistrib)
					{
						if (errDistribTable == null)
						{
							GetBuffer();
							LoadErrDistribTable();
							buffer = null;
						}
						return errDistribTable.Rows.Count == 0;
					}
					else return true;
				}
				else return true;
			}
		}
		#endregion  // Public Properties

		#region Private classes
		/// <summary>
		/// Inclusive character range of one model's stretch of the log.
		/// </summary>
		private class Piece
		{
			public int startPos;
			public int endPos;
		}
		/// <summary>
		/// Inclusive range of one period's run lines inside a recursion block. periodTag stays ""
		/// for untagged ranges.
		/// </summary>
		private class PeriodDelimiter
		{
			public int startPos;
			public int endPos;
			public string periodTag = "";
		}

		private class RecursionDelimiter
		{
			/// <summary>
			/// Group 1 captures the rest of the header line. Only the match position is used.
			/// </summary>
			public const string PATTERN = @"BUILDING RECURSION DATA[ \f\t\v]+([^\r\n]+)\r\n";
			public int passID;
			public int caseID;
			public int startPos;
			public int endPos;
			public RecursionDelimiter prev;
			public ArrayList periodDelimiters;
			/// <summary>
			/// Starts true, so a block is treated as the last pass unless the next block's pass
			/// number shows it continued.
			/// </summary>
			public bool isLastPass=true;
		}

		private class ModelDelimiter
		{
			/// <summary>
			/// Group 1 is the model name up to the CRLF. It is used as the index key and as the
			/// ModelName column.
			/// </summary>
			public const string PATTERN = @"COMMENCE PROCESSING MODEL[ \f\t\v]+([^\r\n]+)\r\n";
			public string model = "";
			public ArrayList pieces;
			public ArrayList recursionDelimiters;
		}

		private class IterationDelimiter
		{
			/// <summary>
			/// Matches an iteration line: group 1 is the integer iteration number, followed by four
			/// numbers in exponent form with three-digit exponents and a fifth number.
			/// </summary>
			public const string PATTERN = @"(\d+)[ \f\t\v]+([-+]?[0-9]+\.[0-9]+" +
				@"[eE][-+][0-9]{3}[ \f\t\v]+){4}" +
				@"[-+]?[0-9]+\.?[0-9]*([eE][-+][0-9]{3})?";
			public int iterationID;
			public int startPos;
			public int endPos;
		}

		private class CaseDelimiter
		{
			/// <summary>
			/// Group 1 is the case number, stored as caseID.
			/// </summary>
			public const string PATTERN = @"COMMENCE PROCESSING CASE[ \f\t\v]+(\d+)";
			public int caseID;
			public int startPos;
			public int endPos;
			public ArrayList logFileDelimiters;
		}

		private class LogFileDelimiter
		{
			public static readonly string PATTERN;
			/// <summary>
			/// A backslash separator is doubled so the regex treats it literally. For example, "Log
			/// File: C:\run\XSLP_Control.log" captures XSLP_Control.
			/// </summary>
			static LogFileDelimiter()
			{
				string separator = FileScanner.dirSeparatorChar;
				if (separator == @"\") separator = @"\\";

				// Group 1 takes the text after the last separator up to ".log", so only the base
				// file name is captured.
				PATTERN = @"Log File: [^\r\n]+" + separator + @"([^\r\n" + separator + @"]+).log";
			}
			
			public string fileName;
			public int startPos;
			public int endPos;
			public ArrayList sections;
		}
		#endregion  // Private classes
	}
}
