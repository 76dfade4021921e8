/*
 * Hosts the solution diagnostics window: an MDI parent with a dockable diagnostic tree, a filter
 * panel (solution, node, period and case pickers) and a report grid of red error cells, plus menus
 * that drive the child windows. Loading is deferred: Load prepares the tree and calls Refresh,
 * whose first timer tick reads the KPI database, fills the solution combo and runs Apply. Choosing
 * a solution scans caches and log scanners for errors, highlights the offending tree nodes and
 * cases, and rebuilds the node, case, period and report views into the *_new arrays. Apply copies
 * those arrays into the committed selection that the Selected_* properties expose to child forms,
 * then invalidates cached data and refreshes every open child. Tree node text is the key that
 * links tree nodes, child forms and Window menu entries, and a host process reaches the form
 * through assignable callbacks.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using Crownwood.Magic.Common;
using Crownwood.Magic.Docking;
using Crownwood.Magic.Menus;
using Belnelia.SupplyChain.DotNet.Util;
using Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource;
using AspenPimsDataSource;
using Properties = PimsDoctor.Properties;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// The public Dispose() and Refresh() declared below hide the inherited members instead of
    /// overriding them, so calls made through a Form or Control reference reach the base versions.
    /// Each child window gets this form as its Subscriber, and child list views can report
    /// selection changes through OnKpiSelectionChanged.
    /// </summary>
    public class FormMain : FormCViewEmbed, IDisposable, IStatusSubscriber
    {
        /// <summary>
        /// Container that owns timer1; it is disposed in Dispose(bool).
        /// </summary>
        private IContainer components;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel2;
        private MenuControl menuControl1;
        private MenuCommand menuCommandFile;
        private MenuCommand menuCommandPrint;
        private MenuCommand menuCommandPrintPreview;
        private MenuCommand menuCommandPrintPageSetup;
        private MenuCommand menuCommandSeparator1;
        private MenuCommand menuCommandClose;
        private MenuCommand menuCommandEdit;
        private MenuCommand menuCommandCopy;
        private MenuCommand menuCommandSeparator2;
        private MenuCommand menuCommandSelectAll;
        private MenuCommand menuCommandView;
        private MenuCommand menuCommandDiagnosticTree;
        private MenuCommand menuCommandFilter;
        private MenuCommand menuCommandReport;
        private MenuCommand menuCommandSeparator3;
        private MenuCommand menuCommandMessage;
        private MenuCommand menuCommandRed;
        private MenuCommand menuCommandYellow;
        private MenuCommand menuCommandGreen;
        private MenuCommand menuCommandWindow;
        private MenuCommand menuCommandHelp;
        private MenuCommand menuCommandCascade;
        private MenuCommand menuCommandTileHorizontally;
        private MenuCommand menuCommandTileVertically;
        private MenuCommand menuCommandHelpTopics;
        private MenuCommand menuCommandCloseAll;
        private MenuCommand menuCommandSeparator4;
        /// <summary>
        /// One docking manager holds the three dockable contents below. The content references are
        /// compared by identity in dockingManager_ContentHidden/Shown to keep the View menu check
        /// marks in step.
        /// </summary>
        private DockingManager m_dockingManager;
        private Content m_contentDiagnosticTree;
        private Content m_contentFilter;
        private Content m_contentReport;
        /// <summary>
        /// 16x16 menu image strip. It must be loaded before SetupMenus runs, because the menu
        /// commands store this list and index into it with ImageIndex.
        /// </summary>
        private ImageList m_images;
        private FlickerFreeTreeView tvwDiagnostic;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.ComboBox cboPeriod;
        private System.Windows.Forms.ComboBox cboNode;
        private System.Windows.Forms.ComboBox cboSolution;
        private System.Windows.Forms.MdiClient mdiClient;
        /// <summary>
        /// Set by the public Dispose() before children are disposed, so childForm_Closed and
        /// childForm_Activated skip Window menu work while the form is being torn down. Inside
        /// Dispose(bool) the name refers to the parameter, not to this field.
        /// </summary>
        private bool disposing = false;

        //Private members for use win32 API.
        private BorderStyle borderStyle;
        /// <summary>
        /// Standard Win32 indices for GetWindowLong/SetWindowLong: -16 selects the window style
        /// bits and -20 selects the extended style bits.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_BORDER = 0x00800000; //window with border

        private const int WS_EX_CLIENTEDGE = 0x00000200; //border with a sunken edge
        /// <summary>
        /// P/Invoke into user32. The style words are read and written as 32-bit ints, so the setter
        /// masks bits in place instead of replacing the whole word.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowLong(IntPtr hWnd, int Index);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SetWindowLong(IntPtr hWnd, int Index, int Value);
        /// <summary>
        /// SetWindowPos flag bits. UpdateMdiClientStyles combines the no-move, no-size, no-z-order
        /// and no-activate flags with SWP_FRAMECHANGED, so the only effect is that Windows
        /// recomputes the non-client frame after a style change.
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOREDRAW = 0x0008;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_FRAMECHANGED = 0x0020;
        private const uint SWP_SHOWWINDOW = 0x0040;
        private const uint SWP_HIDEWINDOW = 0x0080;
        private const uint SWP_NOCOPYBITS = 0x0100;
        private const uint SWP_NOOWNERZORDER = 0x0200;
        private const uint SWP_NOSENDCHANGING = 0x0400;
        /// <summary>
        /// One-shot timer that defers data loading until after the form has been shown; it is
        /// started by Refresh and stopped on its first tick.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Panel pnlApply;
        private System.Windows.Forms.Label lblPeriod;
        private System.Windows.Forms.Label lblNode;
        private System.Windows.Forms.Label lblSolution;
        private System.Windows.Forms.Label lblCase;
        private FlickerFreeTreeView tvwCase;
        private System.Windows.Forms.Panel pnlCase;
        private System.Windows.Forms.Panel pnlCase1;
        private FlickerFreeListView lvwReport;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.CheckBox cboxShowStatistics;
        private const int WM_PAINT = 0xF;
        /// <summary>
        /// Current display mode. The DisplayType setter derives showStatistic from it whenever it
        /// changes.
        /// </summary>
        private KPIDisplayType kpiDisplayType;
        /// <summary>
        /// True only while DisplayType is Statistics. ApplyFilter reads it to disable the property
        /// min/max tree node.
        /// </summary>
        private bool showStatistic = false;
        private string modelPath;
        private string lpOptimizerLog;
        private string xslpControlLog;
        private string warnLog;
        /// <summary>
        /// Type of the applied solution's model. ApplyFilter resets it to Unknown for all
        /// solutions, or looks it up from the selected solution's ModelTypeID.
        /// </summary>
        private NodeType modelType = NodeType.Unknown;
        /// <summary>
        /// Fixed at construction. When true, the property min/max, error distribution and multipath
        /// nodes are disabled at startup and are never re-enabled by a solution change.
        /// </summary>
        private bool useXNLP;
        private bool useXSLP = false;
        /// <summary>
        /// Single connection shared by every data source and cache. Each read opens it with
        /// OpenDatabaseConnection and closes it straight after, so it is normally closed between
        /// operations.
        /// </summary>
        private IDbConnection dbConnection;
        private OleDbDataObjectFactory oleDbDataObjectFactory;
        private KPISolutionModelDataSrc kpiSoluModelDataSrc;
        private KPIPeriodDataSrc kpiPeriodDataSrc;
        private KPIModelDataSrc kpiModelDataSrc;
        private KPIDepotDataSrc kpiDepotDataSrc;
        private PimsCaseDataSrc pimsCaseDataSrc;
        /// <summary>
        /// These four public data sources are created together with the others in CreateDataSource,
        /// but they are not read there.
        /// </summary>
        public PimsSaleDataSrc pimsSaleDataSrc;
        public PimsBuyDataSrc pimsBuyDataSrc;
        public PimsCapacityDataSrc pimsCapacityDataSrc;
        public PimsPCapacityDataSrc pimsPCapacityDataSrc;
        private System.Windows.Forms.Panel pnlPeriod;
        private System.Windows.Forms.Panel pnlNode;
        private System.Windows.Forms.Panel pnlSolution;
        private System.Windows.Forms.Panel pnlFilter;
        /// <summary>
        /// Committed filter arrays, written only by ApplyFilter. The Selected_* getters and the log
        /// scanner constructors read these, so child forms see a new choice only after Apply.
        /// </summary>
        private int[] solutionIDArr;
        private string[] solutionDescrArr;
        private int[] nodeIDArr;
        private Node[] nodeArr;
        private int[] periodIDArr;
        private Period[] periodArr;
        private int[] caseIDArr;
        private string[] caseDescrArr;
        /// <summary>
        /// Pending filter arrays, rebuilt by the Populate* methods each time the solution or the
        /// checked cases change. Each pair is parallel: index i of an ID array matches index i of
        /// its description or object array.
        /// </summary>
        private int[] solutionIDArr_new;
        private string[] solutionDescrArr_new;
        private int[] nodeIDArr_new;
        private Node[] nodeArr_new;
        private int[] periodIDArr_new;
        private Period[] periodArr_new;
        private int[] caseIDArr_new;
        private string[] caseDescrArr_new;
        /// <summary>
        /// Case IDs checked at the last Apply; null when none were checked, in which case
        /// Selected_Cases returns null.
        /// </summary>
        private int[] selCaseIDs;
        /// <summary>
        /// Accumulator filled by GetSelectedCases during a tree traversal. It must be null before
        /// each traversal; both users reset it afterwards so the next traversal starts empty.
        /// </summary>
        private ArrayList selCases_new;
        /// <summary>
        /// Lazily built result of Selected_Solutions. ApplyFilter clears it so the next read
        /// rebuilds it from selSolutionID.
        /// </summary>
        private Hashtable selSolutions;
        /// <summary>
        /// Applied solution choice: a real ID, Constant.ALL, or Constant.UNKNOWN_VALUE when nothing
        /// is selected. The node and period IDs below follow the same rule.
        /// </summary>
        private int selSolutionID = Constant.UNKNOWN_VALUE;
        private Hashtable selNodes;
        private int selNodeID = Constant.UNKNOWN_VALUE;
        private Hashtable selPeriods;
        private int selPeriodID = Constant.UNKNOWN_VALUE;
        private Hashtable selCases;
        /// <summary>
        /// Both caches are created once in the constructor. ReadKpiThreadProc invalidates their
        /// data source and btnApply_Click invalidates their loaded data.
        /// </summary>
        private KpiDataSourceCache kpiDataSourceCache;
        private ErrorVectorDataSourceCache errorVectorDataSourceCache;
        /// <summary>
        /// Log scanners are created lazily the first time a tree node or solution change needs
        /// them, and stay null until then.
        /// </summary>
        private LpOptimizerLogScanner lpOptimizerLogScanner;
        private XslpControlLogScanner xslpControlLogScanner;
        private WarnLogScanner warnLogScanner;
        /// <summary>
        /// Loaded on first use of the PimsDoctorSettings property and written back in Dispose(bool)
        /// only if it was loaded.
        /// </summary>
        private PimsDoctorSettings pimsDoctorSettings;
        /// <summary>
        /// Handle of the window opened by the solution status callback. It is passed back on every
        /// call, so the host can reuse that window; it starts at 0.
        /// </summary>
        private uint solutionStatusWindowHandle = 0;
        /// <summary>
        /// Number of fixed Window menu commands (Close All, separator, Cascade, two Tile items)
        /// counted right after SetupMenus. Index windowsMenuCmdCountDef holds the separator added
        /// with the first child entry, and child entries follow it.
        /// </summary>
        private readonly int windowsMenuCmdCountDef;
        /// <summary>
        /// Case IDs as strings from all three error sources, deduplicated; TestErrorCase compares
        /// them with each case node's Tag text.
        /// </summary>
        private ArrayList errorCaseIDs;
        private ArrayList errorKpis;
        /// <summary>
        /// Set by SignifyErrorCases and cleared by TestErrorCase when any case has an error. If it
        /// is still true afterwards, every case gets checked instead.
        /// </summary>
        private bool selectRegularCase;
        /// <summary>
        /// Only touched in Dispose(bool), which aborts it if it is still alive.
        /// </summary>
        private Thread workThread;
        /// <summary>
        /// PDIST XML filled by the host through GetPDIST. It is cleared on every Apply so the next
        /// GetPDIST call fetches it again.
        /// </summary>
        private string modelPDISTXml = "";
        /// <summary>
        /// Bit flags for the Red/Yellow/Green message filters, handed to each new child form and
        /// pushed to open ones by PropagateColorChoice.
        /// </summary>
        private ColorChoice colorChoice = ColorChoice.AllColor;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="modelPath"></param>
        /// <param name="connectionString"></param>
        /// <param name="useXNLP"></param>
        public FormMain(IntPtr parent, String modelPath, String connectionString, bool useXNLP)
            : base(parent)
        {
            // The UI culture is switched to the regional culture before any resource is loaded, so
            // the menu texts and designer resources come from the same culture that formats dates
            // and numbers.
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The order matters: SetupMenus assigns m_images to menu items, and SetupDocking wraps
            // controls that InitializeComponent creates.
            LoadResources();

            InitializeComponent();
            SetupMenus();
            SetupDocking();

            // Captured before any child window exists, so the value counts only the fixed Window
            // menu items.
            windowsMenuCmdCountDef = menuCommandWindow.MenuCommands.Count;

            this.modelPath = modelPath;
            ConnectionString = connectionString;
            this.useXNLP = useXNLP;

            // If creating the connection fails, the error is shown and dbConnection stays null.
            // Later opens then fail in OpenDatabaseConnection and the first timer tick closes the
            // form.
            try
            {
                oleDbDataObjectFactory = new OleDbDataObjectFactory();
                dbConnection = oleDbDataObjectFactory.CreateDbConnection(ConnectionString);
            }
            catch (Exception e)
            {
                MessageBox.Show(Properties.Resources.Error + ": " + e.ToString());
            }
            // The caches are created even without a connection; they get a factory and connection
            // assigned just before each scan.
            kpiDataSourceCache = new KpiDataSourceCache();
            errorVectorDataSourceCache = new ErrorVectorDataSourceCache();
            LastDisplayType = KPIDisplayType.KpiData;
        }

        /// <summary>
        /// Keeps Edit/Copy enabled only while the given list view has at least one selected item.
        /// </summary>
        internal void OnKpiSelectionChanged (ListView sender)
        {
             menuCommandCopy.Enabled = sender.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Gets or sets the solution status window open request callback
        /// </summary>
        public OpenSolutionStatusWindowCallback OpenSolutionStatusWindowEvent
        {
            // This and the similar setters below assign the event field directly, so a new
            // callback replaces the previous one instead of being added to it.
            set { this.openSolutionStatusWindow = value; }
        }
        /// <summary>
        /// The host's open-solution-status callback. OpenSolutionStatusWindow calls it with the
        /// stored handle and receives the updated one.
        /// </summary>
        private event OpenSolutionStatusWindowCallback openSolutionStatusWindow;

        /// <summary>
        /// Gets or sets the infeasibility window open request callback
        /// </summary>
        public OpenInfeasibilityWindowCallback OpenInfeasibilityWindowEvent
        {
            // The only one of these callback properties that can also be read.
            get { return this.openInfeasibilityWindow; }
            set { this.openInfeasibilityWindow = value; }
        }
        private event OpenInfeasibilityWindowCallback openInfeasibilityWindow;

        /// <summary>
        /// Gets or sets the get Pdist callback
        /// </summary>
        public GetPDISTCallback GetPDISTEvent
        {
            set { this.getPDIST = value; }
        }
        /// <summary>
        /// Filled by the host: GetPDIST passes modelPDISTXml by ref so the callback can write the
        /// XML into it.
        /// </summary>
        private event GetPDISTCallback getPDIST;

        /// <summary>
        /// Gets or sets the set title callback
        /// </summary>
        public SetTitleCallback SetTitleEvent
        {
            set { this.setTitle = value; }
        }
        private event SetTitleCallback setTitle;

        /// <summary>
        /// Gets or sets the set current case callback
        /// </summary>
        public SetCurrentCaseCallback SetCurrentCaseEvent
        {
            set { this.setCurrentCase = value; }
        }
        private event SetCurrentCaseCallback setCurrentCase;

        /// <summary>
        /// Gets or sets the close me callback
        /// </summary>
        public CloseMeCallback CloseMeEvent
        {
            set { this.closeMe = value; }
        }
        private event CloseMeCallback closeMe;

        /// <summary>
        /// Gets or sets the UI ready callback.
        /// </summary>
        public UIReadyCallback UIReadyEvent
        {
            set { this.uiReady = value; }
        }
        private event UIReadyCallback uiReady;

        /// <summary>
        /// Gets or sets last display type
        /// </summary>
        public KPIDisplayType LastDisplayType
        {
            // Auto property set to KpiData in the constructor; nothing in this class reads it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the connection string
        /// </summary>
        public String ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Gets model path
        /// </summary>
        public String ModelPath
        {
            get { return modelPath; }
        }

        /// <summary>
        /// Gets or sets model type
        /// </summary>
        public NodeType ModelType
        {
            // Settable directly by callers; ApplyFilter and SetModelType also overwrite it.
            set { modelType = value; }
            get { return modelType; }
        }

        /// <summary>
        /// Sets model type based on type ID
        /// </summary>
        /// <param name="type"></param>
        public void SetModelType(int type)
        {
            // The raw type code goes through ToNodeType, so 0–3 map to the four model kinds and
            // any other value becomes Unknown.
            modelType = ToNodeType((short)type);
        }

        /// <summary>
        /// Gets or sets display type
        /// </summary>
        public KPIDisplayType DisplayType
        {
            get { return kpiDisplayType; }
            set
            {
                kpiDisplayType = value;
                // Example: setting Statistics makes showStatistic true, and the next ApplyFilter
                // disables the property min/max node.
                showStatistic = (kpiDisplayType == KPIDisplayType.Statistics);
            }
        }

        /// <summary>
        /// Sets whether to use XSLP
        /// </summary>
        public bool UseXSLP
        {
            set { useXSLP = value; }
        }

        /// <summary>
        /// Gets DB connection
        /// </summary>
        public IDbConnection DatabaseConnection
        {
            // The shared connection. It is normally closed between reads, so callers must open it
            // and close it themselves.
            get { return dbConnection; }
        }

        /// <summary>
        /// Gets OLE DB data object factory
        /// </summary>
        public OleDbDataObjectFactory OleDbFactory
        {
            get { return oleDbDataObjectFactory; }
        }

        /// <summary>
        /// Gets vector data source cache
        /// </summary>
        public KpiDataSourceCache KpiCache
        {
            get { return kpiDataSourceCache; }
        }

        /// <summary>
        /// Gets error vector data source cache
        /// </summary>
        public ErrorVectorDataSourceCache ErrorVectorCache
        {
            get { return errorVectorDataSourceCache; }
        }

        /// <summary>
        /// Gets model PDIST XML
        /// </summary>
        public string ModelPDISTXml
        {
            get { return modelPDISTXml; }
        }

        /// <summary>
        /// Sets lp_optimizer.log file
        /// </summary>
        public String LpOptimizerLog
        {
            set { lpOptimizerLog = value; }
        }

        /// <summary>
        /// Gets lp_optimizer.log file scanner
        /// </summary>
        public LpOptimizerLogScanner LpOptimizerLogScanner
        {
            get { return lpOptimizerLogScanner; }
        }

        /// <summary>
        /// Sets xslpControl.log file
        /// </summary>
        public String XslpControlLog
        {
            set { xslpControlLog = value; }
        }

        /// <summary>
        /// Gets xslpControl.log file scanner
        /// </summary>
        public XslpControlLogScanner XslpControlLogScanner
        {
            get { return xslpControlLogScanner; }
        }

        /// <summary>
        /// Sets warnReport.log file
        /// </summary>
        public String WarnLog
        {
            set { warnLog = value; }
        }

        /// <summary>
        /// Gets pDoctor.log file scanner
        /// </summary>
        public WarnLogScanner WarnLogScanner
        {
            get { return warnLogScanner; }
        }

        /// <summary>
        /// Gets pDoctor setting info
        /// </summary>
        public PimsDoctorSettings PimsDoctorSettings
        {
            get
            {
                // The first read loads settings stored under the model path and caches them.
                // Dispose(bool) serializes them only when this getter has run at least once.
                if (pimsDoctorSettings == null)
                {
                    // Read pDoctor setting file from current directory
                    // It will create a setting if it doesn't not exist and serialize it
                    pimsDoctorSettings = PimsDoctorSettings.Deserialize(modelPath);
                }
                return pimsDoctorSettings;
            }
        }

        /// <summary>
        /// Gets or sets selected solutions
        /// </summary>
        public Hashtable Selected_Solutions
        {
            set
            {
                selSolutions = value;
            }
            // Returns the cached table when there is one. Otherwise it builds it from
            // selSolutionID and the committed arrays, caches it and returns it, so repeated reads
            // share one Hashtable instance until ApplyFilter clears it.
            get
            {
                // Check if selected solutions has been cached
                if (selSolutions != null)
                {
                    return selSolutions;
                }

                // If A solution is not selected, that means nothing has been selected
                if (selSolutionID == Constant.UNKNOWN_VALUE)
                {
                    // Null means nothing has been applied yet, for example before the first Apply
                    // finishes.
                    return null;
                }

                // If all solutions, return all
                if (selSolutionID == Constant.ALL)
                {
                    // For ALL, every committed solution is added, keyed by ID with its date text
                    // as value.
                    selSolutions = new Hashtable();
                    for (int i = 0; i < solutionIDArr.Length; i++)
                    {
                        selSolutions.Add(solutionIDArr[i], solutionDescrArr[i]);
                    }
                    return selSolutions;
                }

                // Otherwise, return selected solution
                int index = Array.IndexOf(solutionIDArr, selSolutionID);
                // A single solution requires selSolutionID to be present in solutionIDArr.
                // Example: solutionIDArr {9,7,4} with selSolutionID 7 gives index 1, so the table
                // is {7: solutionDescrArr[1]}.
                selSolutions = new Hashtable();
                selSolutions.Add(selSolutionID, solutionDescrArr[index]);
                return selSolutions;
            }
        }

        /// <summary>
        /// Gets the latest solution date time
        /// </summary>
        public string Latest_Solution_DateTime
        {
            get
            {
                // The arrays are sorted by descending ID in PopulateSolutionCombobox, so element 0
                // is the date text of the largest solution ID; with no solutions the result is "".
                if (solutionDescrArr != null && solutionDescrArr.Length > 0)
                {
                    return solutionDescrArr[0];
                }
                return "";
            }
        }

        /// <summary>
        /// Gets or sets selected solution
        /// </summary>
        public int Selected_Solution
        {
            set
            {
                // Changes only the ID. The cached Selected_Solutions table is not cleared here, so
                // a table built earlier stays until ApplyFilter or the setter resets it.
                selSolutionID = value;
            }
            get
            {
                return selSolutionID;
            }
        }

        /// <summary>
        /// Gets or sets selected nodes
        /// </summary>
        public Hashtable Selected_Nodes
        {
            // Works like Selected_Solutions, but values are Node structs from nodeArr. The
            // single-node case requires selNodeID to exist in nodeIDArr.
            get
            {
                // Check if selected nodes has been cached
                if (selNodes != null)
                {
                    return selNodes;
                }

                // If nothing is selected, return null
                if (selNodeID == Constant.UNKNOWN_VALUE)
                {
                    return null;
                }

                // If all nodes, return all
                if (selNodeID == Constant.ALL)
                {
                    // Models and depots both appear here, because PopulateNodeCombobox merges them
                    // into one ID space.
                    selNodes = new Hashtable();
                    for (int i = 0; i < nodeIDArr.Length; i++)
                    {
                        selNodes.Add(nodeIDArr[i], nodeArr[i]);
                    }
                    return selNodes;
                }

                // Otherwise, return selected node
                int index = Array.IndexOf(nodeIDArr, selNodeID);
                // Example: nodeIDArr {2,5,11} with selNodeID 5 gives index 1, so the table is {5:
                // nodeArr[1]}.
                selNodes = new Hashtable();
                selNodes.Add(selNodeID, nodeArr[index]);
                return selNodes;
            }
            set
            {
                selNodes = value;
            }
        }

        /// <summary>
        /// Gets or sets selected periods
        /// </summary>
        public Hashtable Selected_Periods
        {
            // Works like Selected_Nodes, but values are Period structs from periodArr.
            get
            {
                // Check if selected periods has been cached
                if (selPeriods != null)
                {
                    return selPeriods;
                }

                // If nothing is selected, return null
                if (selPeriodID == Constant.UNKNOWN_VALUE)
                {
                    return null;
                }

                // If all periods, return all
                if (selPeriodID == Constant.ALL)
                {
                    selPeriods = new Hashtable();
                    for (int i = 0; i < periodIDArr.Length; i++)
                    {
                        selPeriods.Add(periodIDArr[i], periodArr[i]);
                    }
                    return selPeriods;
                }

                // Otherwise, return selected period
                int index = Array.IndexOf(periodIDArr, selPeriodID);
                // The single-period case requires selPeriodID to exist in periodIDArr; ApplyFilter
                // always takes it from that array.
                selPeriods = new Hashtable();
                selPeriods.Add(selPeriodID, periodArr[index]);
                return selPeriods;
            }
            set
            {
                selPeriods = value;
            }
        }

        /// <summary>
        /// Gets or sets selected cases
        /// </summary>
        public Hashtable Selected_Cases
        {
            // Unlike the other getters there is no ALL case: the table holds exactly the cases
            // checked at the last Apply, each mapped to its description.
            get
            {
                // Check if selected cases has been cached
                if (selCases != null)
                {
                    return selCases;
                }

                // If nothing is selected
                if (selCaseIDs == null)
                {
                    return null;
                }

                // Otherwise, put selected cases into a hash table
                selCases = new Hashtable();
                foreach (int caseID in selCaseIDs)
                {
                    // Every checked ID is in caseIDArr, because the case tree was built from the
                    // same arrays that ApplyFilter copied into caseIDArr.
                    int index = Array.IndexOf(caseIDArr, caseID);
                    selCases.Add(caseID, caseDescrArr[index]);
                }
                return selCases;
            }
            set
            {
                selCases = value;
            }
        }

        /// <summary>
        /// Gets or sets border style
        /// </summary>
        [DefaultValue(BorderStyle.Fixed3D)]
        [Category("Appearance")]
        [Description("Indicates whether the MDI area should have a border.")]
        public BorderStyle BorderStyle
        {
            get
            {
                return this.borderStyle;
            }
            // Validates the value, stores it, then rewrites the MDI client's window styles. Before
            // Load has found the MDI client, or in design mode, only the stored value changes.
            set
            {
                // Undefined enum values are rejected before anything is stored.
                if (!Enum.IsDefined(typeof(BorderStyle), value))
                {
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(BorderStyle));
                }

                this.borderStyle = value;

                if (this.mdiClient == null)
                {
                    return;
                }

                // The designer hosts the form without a live MDI client window, so styles are not
                // touched there.
                if ((this.Site != null) && this.Site.DesignMode)
                {
                    return;
                }

                // Both style words are read first so that only the border bits change and every
                // other style bit is kept.
                int cs = GetWindowLong(this.mdiClient.Handle, GWL_STYLE);
                int cex = GetWindowLong(this.mdiClient.Handle, GWL_EXSTYLE);

                switch (this.borderStyle)
                {
                    // 3D: sunken client edge on, thin border off.
                    case BorderStyle.Fixed3D:
                        cex |= WS_EX_CLIENTEDGE;
                        cs &= ~WS_BORDER;
                        break;

                    // Single: thin border on, sunken edge off.
                    case BorderStyle.FixedSingle:
                        cex &= ~WS_EX_CLIENTEDGE;
                        cs |= WS_BORDER;
                        break;

                    // None: both border bits off; FormMain_Load uses this to remove the MDI area's
                    // border.
                    case BorderStyle.None:
                        cs &= ~WS_BORDER;
                        cex &= ~WS_EX_CLIENTEDGE;
                        break;
                }
                SetWindowLong(this.mdiClient.Handle, GWL_STYLE, cs);
                SetWindowLong(this.mdiClient.Handle, GWL_EXSTYLE, cex);
                // New style bits only take visible effect after a frame-change notification, which
                // UpdateMdiClientStyles sends.
                UpdateMdiClientStyles();
            }
        }

        /// <summary>
        /// Gets PDIST part from model matrix
        /// </summary>
        public void GetPDIST()
        {
            // With no host callback assigned, the method does nothing and modelPDISTXml keeps its
            // value.
            if (getPDIST != null)
            {
                UpdateStatus(Properties.Resources.LoadingData);
                // The callback writes straight into the field, so ModelPDISTXml shows the result
                // as soon as this returns.
                getPDIST(ref modelPDISTXml);
                UpdateStatus(Properties.Resources.Ready);
            }
        }

        /// <summary>
        /// Zero position and size are ignored because of the no-move and no-size flags; only the
        /// frame is redrawn to pick up the new styles.
        /// </summary>
        private void UpdateMdiClientStyles()
        {
            SetWindowPos(mdiClient.Handle, IntPtr.Zero, 0, 0, 0, 0,
                                        SWP_NOACTIVATE | SWP_NOMOVE |
                                        SWP_NOSIZE | SWP_NOZORDER |
                                        SWP_NOOWNERZORDER | SWP_FRAMECHANGED);
        }

        /// <summary>
        /// When IsMdiContainer is true, Windows Forms adds an MdiClient control to Controls. The
        /// first one found is kept for the BorderStyle setter; if none exists, mdiClient stays
        /// null.
        /// </summary>
        private void InitializeMdiClient()
        {
            //Grab a reference to the MDI client area. When it is found we
            //can exit the loop.
            for (int i = 0; i < this.Controls.Count; i++)
            {
                if (this.Controls[i] is MdiClient)
                {
                    // Assign MDI client
                    this.mdiClient = this.Controls[i] as MdiClient;
                    return;
                }
            }
        }

        /// <summary>
        /// The ImageIndex values assigned in SetupMenus (for example 7 for Print and 10 for Copy)
        /// index into this strip, so its layout and those numbers must change together.
        /// </summary>
        private void LoadResources()
        {
            m_images = ResourceHelper.LoadBitmapStrip(this.GetType(),
                "PimsDoctor.MenuImages.bmp",
                new Size(16, 16), new Point(0, 0));
            m_images.ColorDepth = ColorDepth.Depth32Bit;
        }

        /// <summary>
        /// Builds the main menu in code. Handlers are wired here, and the initial enabled and
        /// checked states set here are later changed by the child-window and docking events.
        /// </summary>
        private void SetupMenus()
        {
            this.menuControl1 = new Crownwood.Magic.Menus.MenuControl();
            this.menuCommandFile = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandPrint = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandPrintPreview = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandPrintPageSetup = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandSeparator1 = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandClose = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandEdit = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandCopy = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandSeparator2 = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandSelectAll = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandView = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandDiagnosticTree = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandFilter = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandReport = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandSeparator3 = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandMessage = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandRed = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandYellow = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandGreen = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandWindow = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandCascade = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandTileHorizontally = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandTileVertically = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandHelp = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandHelpTopics = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandCloseAll = new Crownwood.Magic.Menus.MenuCommand();
            this.menuCommandSeparator4 = new Crownwood.Magic.Menus.MenuCommand();
            // 
            // menuControl1
            // 
            this.menuControl1.AnimateStyle = Crownwood.Magic.Menus.Animation.System;
            this.menuControl1.Style = Crownwood.Magic.Common.VisualStyle.IDE;
            this.menuControl1.AnimateTime = 100;
            this.menuControl1.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.menuControl1.Direction = Crownwood.Magic.Common.Direction.Horizontal;
            this.menuControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.menuControl1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
            this.menuControl1.HighlightTextColor = System.Drawing.SystemColors.MenuText;
            this.menuControl1.Location = new System.Drawing.Point(0, 0);
            // Setting the MDI container lets the menu control list and track this form's child
            // windows.
            this.menuControl1.MdiContainer = this;
            this.menuControl1.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
                    this.menuCommandFile,
                    this.menuCommandEdit,
                    this.menuCommandView,
                    this.menuCommandWindow,
                    this.menuCommandHelp});
            this.menuControl1.Name = "menuControl1";
            this.menuControl1.Size = new System.Drawing.Size(744, 25);
            this.menuControl1.Style = Crownwood.Magic.Common.VisualStyle.IDE;
            this.menuControl1.TabIndex = 10;
            this.menuControl1.TabStop = false;
            this.menuControl1.Text = "menuControl1";
            // 
            // menuCommandFile
            // 
            this.menuCommandFile.Description = "MenuItem";
            // The three print items start disabled; childForm_Activated enables them when a child
            // window gets focus, and childForm_Closed disables them again.
            this.menuCommandFile.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
                    this.menuCommandPrint,
                    this.menuCommandPrintPreview,
                    this.menuCommandPrintPageSetup,
                    this.menuCommandSeparator1,
                    this.menuCommandClose});
            this.menuCommandFile.Text = Properties.Resources.mFile;

            // 
            // menuCommandPrint
            // 
            this.menuCommandPrint.Enabled = false;
            this.menuCommandPrint.Description = "MenuItem";
            this.menuCommandPrint.Text = Properties.Resources.mPrint;
            this.menuCommandPrint.ImageList = this.m_images;
            this.menuCommandPrint.ImageIndex = 7;
            this.menuCommandPrint.Click += new System.EventHandler(this.menuCommandPrint_Click);
            // 
            // menuCommandPrintPreview
            // 
            this.menuCommandPrintPreview.Enabled = false;
            this.menuCommandPrintPreview.Description = "MenuItem";
            this.menuCommandPrintPreview.Text = Properties.Resources.mPrintPreview;
            this.menuCommandPrintPreview.ImageList = this.m_images;
            this.menuCommandPrintPreview.ImageIndex = 8;
            this.menuCommandPrintPreview.Click += new System.EventHandler(this.menuCommandPrintPreview_Click);
            // 
            // menuCommandPrintPageSetup
            // 
            this.menuCommandPrintPageSetup.Enabled = false;
            this.menuCommandPrintPageSetup.Description = "MenuItem";
            this.menuCommandPrintPageSetup.Text = Properties.Resources.mPageSetup;
            this.menuCommandPrintPageSetup.ImageList = this.m_images;
            this.menuCommandPrintPageSetup.ImageIndex = 9;
            this.menuCommandPrintPageSetup.Click += new System.EventHandler(this.menuCommandPrintPageSetup_Click);
            // 
            // menuCommandSeparator1
            // 
            this.menuCommandSeparator1.Description = "MenuItem";
            this.menuCommandSeparator1.Text = "-";
            // 
            // menuCommandClose
            // 
            this.menuCommandClose.Description = "MenuItem";
            this.menuCommandClose.Text = Properties.Resources.mClose;
            this.menuCommandClose.Click += new System.EventHandler(this.menuCommandClose_Click);
            // 
            // menuCommandEdit
            // 
            this.menuCommandEdit.Description = "MenuItem";
            // Copy and Select All start disabled; childForm_Activated enables them only when the
            // active child contains a list view, and Copy only when that list has a selection.
            this.menuCommandEdit.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
                    this.menuCommandCopy,
                    this.menuCommandSeparator2,
                    this.menuCommandSelectAll});
            this.menuCommandEdit.Text = Properties.Resources.mEdit;
            // 
            // menuCommandCopy
            // 
            this.menuCommandCopy.Enabled = false;
            this.menuCommandCopy.Description = "MenuItem";
            this.menuCommandCopy.Text = Properties.Resources.mCopy;
            this.menuCommandCopy.ImageList = this.m_images;
            this.menuCommandCopy.ImageIndex = 10;
            this.menuCommandCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.menuCommandCopy.Click += new System.EventHandler(this.menuCommandCopy_Click);
            // 
            // menuCommandSeparator2
            // 
            this.menuCommandSeparator2.Description = "MenuItem";
            this.menuCommandSeparator2.Text = "-";
            // 
            // menuCommandSelectAll
            // 
            this.menuCommandSelectAll.Enabled = false;
            this.menuCommandSelectAll.Description = "MenuItem";
            this.menuCommandSelectAll.Text = Properties.Resources.mSelectAll;
            this.menuCommandSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.menuCommandSelectAll.Click += new System.EventHandler(this.menuCommandSelectAll_Click);
            // 
            // menuCommandView
            // 
            this.menuCommandView.Description = "MenuItem";
            // The three View items start checked because all three contents are shown by
            // SetupDocking; the click handlers and the docking events keep the checks in step
            // afterwards.
            this.menuCommandView.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
                    this.menuCommandDiagnosticTree,
                    this.menuCommandFilter,
                    this.menuCommandReport,
                    this.menuCommandSeparator3,
                    this.menuCommandMessage});
            this.menuCommandView.Text = Properties.Resources.mView;
            // 
            // menuCommandDiagnosticTree
            // 
            this.menuCommandDiagnosticTree.Checked = true;
            this.menuCommandDiagnosticTree.Description = "MenuItem";
            this.menuCommandDiagnosticTree.Text = Properties.Resources.mDiagnosticTree;
            this.menuCommandDiagnosticTree.Click += new System.EventHandler(this.menuCommandDiagnosticTree_Click);
            // 
            // menuCommandFilter
            // 
            this.menuCommandFilter.Checked = true;
            this.menuCommandFilter.Description = "MenuItem";
            this.menuCommandFilter.Text = Properties.Resources.mFilter;
            this.menuCommandFilter.Click += new System.EventHandler(this.menuCommandFilter_Click);
            // 
            // menuCommandReport
            // 
            this.menuCommandReport.Checked = true;
            this.menuCommandReport.Description = "MenuItem";
            this.menuCommandReport.Text = Properties.Resources.mRedKPIReport;
            this.menuCommandReport.Click += new System.EventHandler(this.menuCommandReport_Click);
            // 
            // menuCommandSeparator3
            // 
            this.menuCommandSeparator3.Description = "MenuItem";
            this.menuCommandSeparator3.Text = "-";
            // 
            // menuCommandMessage
            // 
            this.menuCommandMessage.Description = "MenuItem";
            // Red, Yellow and Green start checked while colorChoice starts as AllColor; each click
            // flips one flag in colorChoice.
            this.menuCommandMessage.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
                    this.menuCommandRed,
                    this.menuCommandYellow,
                    this.menuCommandGreen});
            this.menuCommandMessage.Text = Properties.Resources.Message;
            // 
            // menuCommandRed
            // 
            this.menuCommandRed.Checked = true;
            this.menuCommandRed.Description = "MenuItem";
            this.menuCommandRed.ImageIndex = 0;
            this.menuCommandRed.Text = Properties.Resources.mRed;
            this.menuCommandRed.Click += new System.EventHandler(this.menuCommandRed_Click);
            // 
            // menuCommandYellow
            // 
            this.menuCommandYellow.Checked = true;
            this.menuCommandYellow.Description = "MenuItem";
            this.menuCommandYellow.ImageIndex = 1;
            this.menuCommandYellow.Text = Properties.Resources.mYellow;
            this.menuCommandYellow.Click += new System.EventHandler(this.menuCommandYellow_Click);
            // 
            // menuCommandGreen
            // 
            this.menuCommandGreen.Checked = true;
            this.menuCommandGreen.Description = "MenuItem";
            this.menuCommandGreen.ImageIndex = 2;
            this.menuCommandGreen.Text = Properties.Resources.mGreen;
            this.menuCommandGreen.Click += new System.EventHandler(this.menuCommandGreen_Click);
            // 
            // menuCommandWindow
            // 
            this.menuCommandWindow.Description = "MenuItem";
            // These five entries are what windowsMenuCmdCountDef counts. A separator and the
            // numbered child window entries are appended after them at run time.
            this.menuCommandWindow.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
                    this.menuCommandCloseAll,
                    this.menuCommandSeparator4,
                    this.menuCommandCascade,
                    this.menuCommandTileHorizontally,
                    this.menuCommandTileVertically});
            this.menuCommandWindow.Text = Properties.Resources.mWindow;
            // 
            // menuCommandCloseAll
            // 
            this.menuCommandCloseAll.Description = "MenuItem";
            this.menuCommandCloseAll.Text = Properties.Resources.mCloseAll;
            this.menuCommandCloseAll.ImageList = this.m_images;
            this.menuCommandCloseAll.ImageIndex = 1;
            this.menuCommandCloseAll.Click += new System.EventHandler(this.menuCommandCloseAll_Click);
            // 
            // menuCommandSeparator4
            // 
            this.menuCommandSeparator4.Description = "MenuItem";
            this.menuCommandSeparator4.Text = "-";
            // 
            // menuCommandCascade
            // 
            this.menuCommandCascade.Description = "MenuItem";
            this.menuCommandCascade.Text = Properties.Resources.mCascade;
            this.menuCommandCascade.ImageList = this.m_images;
            this.menuCommandCascade.ImageIndex = 4;
            this.menuCommandCascade.Click += new System.EventHandler(this.menuCommandCascade_Click);
            // 
            // menuCommandTileHorizontally
            // 
            this.menuCommandTileHorizontally.Description = "MenuItem";
            this.menuCommandTileHorizontally.Text = Properties.Resources.mTileHorizontally;
            this.menuCommandTileHorizontally.ImageList = this.m_images;
            this.menuCommandTileHorizontally.ImageIndex = 5;
            this.menuCommandTileHorizontally.Click += new System.EventHandler(this.menuCommandTileHorizontally_Click);
            // 
            // menuCommandTileVertically
            // 
            this.menuCommandTileVertically.Description = "MenuItem";
            this.menuCommandTileVertically.Text = Properties.Resources.mTileVertically;
            this.menuCommandTileVertically.ImageList = this.m_images;
            this.menuCommandTileVertically.ImageIndex = 6;
            this.menuCommandTileVertically.Click += new System.EventHandler(this.menuCommandTileVertically_Click);
            // 
            // menuCommandHelp
            // 
            this.menuCommandHelp.Description = "MenuItem";
            this.menuCommandHelp.MenuCommands.AddRange(new Crownwood.Magic.Menus.MenuCommand[] {
                    this.menuCommandHelpTopics});
            this.menuCommandHelp.Text = Properties.Resources.mHelp;
            // 
            // menuCommandHelpTopics
            // 
            this.menuCommandHelpTopics.Description = "MenuItem";
            this.menuCommandHelpTopics.Text = Properties.Resources.mHelpTopics;
            this.menuCommandHelpTopics.ImageList = this.m_images;
            this.menuCommandHelpTopics.ImageIndex = 11;
            this.menuCommandHelpTopics.Shortcut = System.Windows.Forms.Shortcut.F1;
            this.menuCommandHelpTopics.Click += new System.EventHandler(this.menuCommandHelpTopics_Click);
            // 
            // FormMain
            // 
            this.Controls.Add(this.menuControl1);
        }

        /// <summary>
        /// Selects every row of the first list view found inside the active child window.
        /// </summary>
        private void menuCommandSelectAll_Click(object sender, System.EventArgs e)
        {
            ListView lv = this.FindListView (this.ActiveMdiChild);
            if (lv != null) {
                foreach (ListViewItem item in lv.Items) {
                    item.Selected = true;
                }
            }
        }

        /// <summary>
        /// Copies the selection of the active child's first list view through
        /// FlickerFreeListView.CopyToClipboard.
        /// </summary>
        private void menuCommandCopy_Click(object sender, System.EventArgs e)
        {
            ListView lv = this.FindListView (this.ActiveMdiChild);
            if (lv != null) {
                FlickerFreeListView.CopyToClipboard (lv);
            }
        }

        /// <summary>
        /// Wraps the tree and report in one-pixel ControlBorders and registers them, with the
        /// filter panel, as dockable contents: the tree on the left, the filter below it in the
        /// same zone, and the report at the bottom.
        /// </summary>
        private void SetupDocking()
        {
            // Create a control border to manage each child control
            ControlBorder borderDiagnosticTree = new ControlBorder(this.tvwDiagnostic, 1);
            // The case tree is not a docking content; its border is placed inside pnlCase and
            // fills it, so it moves with the filter panel.
            ControlBorder borderCase = new ControlBorder(this.tvwCase, 1);
            pnlCase.Controls.Add(borderCase);
            borderCase.Dock = DockStyle.Fill;
            ControlBorder borderReport = new ControlBorder(this.lvwReport, 1);

            // Create the docking manager and specify which outer control wills will be its client
            m_dockingManager = new DockingManager(this, Crownwood.Magic.Common.VisualStyle.IDE);
            // Passing the status bar as outer control keeps docked windows inside it, so the
            // status bar stays at the form edge.
            m_dockingManager.OuterControl = statusBar1;
            m_dockingManager.ContentHidden += new DockingManager.ContentHandler(this.dockingManager_ContentHidden);
            m_dockingManager.ContentShown += new DockingManager.ContentHandler(this.dockingManager_ContentShown);

            // Create the contents for allow the user to dock
            m_contentDiagnosticTree = m_dockingManager.Contents.Add(borderDiagnosticTree,
                Properties.Resources.DiagnosticTree);
            // DisplaySize is copied, changed and written back because Size is a struct; changing
            // the copy alone would have no effect.
            Size size = m_contentDiagnosticTree.DisplaySize;
            size.Width = 224;
            m_contentDiagnosticTree.DisplaySize = size;
            WindowContent wc = m_dockingManager.AddContentWithState(
                m_contentDiagnosticTree, Crownwood.Magic.Docking.State.DockLeft);

            m_contentFilter = m_dockingManager.Contents.Add(pnlFilter, Properties.Resources.Filter);
            // Index 1 places the filter after the diagnostic tree inside the tree's own zone
            // rather than in a new docked area.
            m_dockingManager.AddContentToZone(m_contentFilter, wc.ParentZone, 1);

            m_contentReport = m_dockingManager.Contents.Add(borderReport,
                Properties.Resources.RedKPIReport);
            // The report docks at the bottom with a height of 230 pixels; only the height of the
            // copied size is changed.
            size = m_contentReport.DisplaySize;
            size.Height = 230;
            m_contentReport.DisplaySize = size;
            WindowContent wc2 = m_dockingManager.AddContentWithState(
                m_contentReport, Crownwood.Magic.Docking.State.DockBottom);
        }

        /// <summary>
        /// Must run after SetupTreeNode renames the tree nodes, because FindTreeNode looks them up
        /// by the new TreeViewNode texts.
        /// </summary>
        private void InitializeControls()
        {
            // Expanding both trees lets every node be seen, including those later highlighted or
            // disabled.
            SetupTreeNode();
            tvwDiagnostic.ExpandAll();
            tvwCase.ExpandAll();

            // Disable XSLP if it is not available
            if (!useXSLP)
            {
                // UseXSLP has to be set before the form loads, since this check runs once in
                // FormMain_Load.
                FlickerFreeTreeView.Disable(FindTreeNode(TreeViewNode.XSLP_TEXT));
            }
            
            // Disable PropMM and errorDistrib and multipathDetection if using XNLP
            if (useXNLP)
            {
                // With XNLP these three nodes are disabled here; cboSolution_SelectedIndexChanged
                // re-enables property min/max and error distribution only when XNLP is off, so
                // they stay disabled.
                FlickerFreeTreeView.Disable(FindTreeNode(TreeViewNode.PROPERTY_MINMAX_TEXT));
                FlickerFreeTreeView.Disable(FindTreeNode(TreeViewNode.ERROR_DISTRIBUTION_TEXT));
                FlickerFreeTreeView.Disable(FindTreeNode(TreeViewNode.MULTIPATH_DETECTION_TEXT));
            }
        }

        /// <summary>
        /// The tree nodes come from designer resources with fixed English texts. Each is renamed to
        /// its TreeViewNode constant, because all later matching (child form titles, error KPI
        /// highlighting, Window menu entries) compares against those constants.
        /// </summary>
        private void SetupTreeNode()
        {
            SetupTreeNode("Solution evaluation", TreeViewNode.SOLUTION_EVALUATION_TEXT);
            SetupTreeNode("System defined", TreeViewNode.SYSTEM_DEFINED_TEXT);
            SetupTreeNode("Properties at min/max", TreeViewNode.PROPERTY_MINMAX_TEXT);
            SetupTreeNode("Purchase at min/max", TreeViewNode.PURCHASE_MINMAX_TEXT);
            SetupTreeNode("Sale at min/max", TreeViewNode.SALE_MINMAX_TEXT);
            SetupTreeNode("Capacity at min/max", TreeViewNode.CAPACITY_MINMAX_TEXT);
            SetupTreeNode("Process Limit at min/max", TreeViewNode.PROCLIM_MINMAX_TEXT);
            SetupTreeNode("Error distributions", TreeViewNode.ERROR_DISTRIBUTION_TEXT);
            SetupTreeNode("Error vectors at bound", TreeViewNode.ERROR_VECTOR_AT_BOUND_TEXT);
            SetupTreeNode("Multipath detection", TreeViewNode.MULTIPATH_DETECTION_TEXT);
            SetupTreeNode("Solution status", TreeViewNode.SOLUTION_STATUS_TEXT);
            SetupTreeNode("Active penalties", TreeViewNode.ACTIVE_PENALTY_TEXT);
            SetupTreeNode("Streams out of balance", TreeViewNode.STREAM_OUT_OF_BALANCE_TEXT);
            SetupTreeNode("Utilities out of balance", TreeViewNode.UTILITY_OUT_OF_BALANCE_TEXT);
            SetupTreeNode("First pass infeasibilities", TreeViewNode.FIRST_PASS_INFEASIBILITY_TEXT);
            SetupTreeNode("Other pass infeasibilities", TreeViewNode.OTHER_PASS_INFEASIBILITY_TEXT);
            SetupTreeNode("XSLP", TreeViewNode.XSLP_TEXT);
            SetupTreeNode("User defined", TreeViewNode.USER_DEFINED_TEXT);
            SetupTreeNode("Marginal value analysis", TreeViewNode.MARGINAL_VALUE_ANALYSIS_TEXT);
            SetupTreeNode("PDIST table", TreeViewNode.PDIST_TABLE_TEXT);
        }

        /// <summary>
        /// A node that cannot be found under nodeName is skipped silently; the search covers every
        /// level of the diagnostic tree.
        /// </summary>
        private void SetupTreeNode(String nodeName, String nodeText)
        {
            TreeNode node = FindTreeNode(nodeName);
            if (node != null)
            {
                node.Text = nodeText;
            }
        }

        /// <summary>
        /// Only the managed path (disposing == true) closes the connection, stops the worker
        /// thread, saves settings and disposes components; the base class then finishes in both
        /// cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Close database connection
                CloseDatabaseConnection();

                // stop working thread
                if (workThread != null)
                {
                    // Abort is used only while the thread is alive, and the reference is cleared
                    // either way.
                    if (workThread.IsAlive)
                    {
                        workThread.Abort();
                    }
                    workThread = null;
                }

                // Save pDoctor settings
                if (pimsDoctorSettings != null)
                {
                    // Settings are written only if the lazy getter loaded them, so a session that
                    // never used settings writes nothing.
                    pimsDoctorSettings.Serialize();
                    pimsDoctorSettings = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Raised when the form is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormMain_Load(object sender, EventArgs e)
        {
            // The MDI client has to be located before BorderStyle is set, because the setter does
            // nothing while mdiClient is null.
            if (IsMdiContainer)
            {
                // Solution comparison
                InitializeMdiClient();
                BorderStyle = BorderStyle.None;               
                
            }
            // Tree setup happens before Refresh starts the timer, so the renamed nodes exist
            // before any data-driven highlighting.
            InitializeControls();
            Refresh();
        }

        /// <summary>
        /// Opens DB connection
        /// </summary>
        private bool OpenDatabaseConnection()
        {
            // Returns true only when the connection object exists and Open succeeds; any failure
            // shows a message and returns false, and callers skip their database work.
            if (dbConnection == null)
            {
                MessageBox.Show(Properties.Resources.DatabaseConnectionObjectIsNotSetToObject);
                return false;
            }

            try
            {
                // Callers must call CloseDatabaseConnection afterwards; they do so straight after
                // their reads.
                dbConnection.Open();
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(Properties.Resources.Error + ": " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Closes DB connection
        /// </summary>
        private void CloseDatabaseConnection()
        {
            // Closes only when the connection exists and is not already closed; any exception
            // during close is swallowed.
            try
            {
                if (dbConnection != null && dbConnection.State != ConnectionState.Closed)
                {
                    dbConnection.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads matrix data from DB
        /// </summary>
        private bool ReadKpiThreadProc()
        {
            // Called from timer1_Tick on the UI thread. The lock uses the same monitor as
            // Dispose() and tvwDiagnostic_AfterSelect; monitors are reentrant, so it only excludes
            // other threads.
            lock (this)
            {
                try
                {
                    using (new WaitCursor())
                    {
                        // Clean up cache first
                        if (kpiDataSourceCache != null)
                        {
                            // Both caches drop their data source so the next scan reads from the
                            // database again.
                            kpiDataSourceCache.InvalidateDataSource();
                        }

                        if (errorVectorDataSourceCache != null)
                        {
                            errorVectorDataSourceCache.InvalidateDataSource();
                        }

                        // Parse log files
                        if (lpOptimizerLogScanner != null)
                        {
                            // Each existing scanner drops its parsed state and rebuilds its file
                            // index now; scanners not yet created are left null and will index
                            // themselves when first created.
                            lpOptimizerLogScanner.InvalidateDataSource();
                            BuildLogIndex(lpOptimizerLogScanner);
                        }

                        if (xslpControlLogScanner != null)
                        {
                            xslpControlLogScanner.InvalidateDataSource();
                            BuildLogIndex(xslpControlLogScanner);
                        }

                        if (warnLogScanner != null)
                        {
                            warnLogScanner.InvalidateDataSource();
                            BuildLogIndex(warnLogScanner);
                        }

                        // Create data source
                        return CreateDataSource();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(Properties.Resources.Error + ": " + e.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates data sources
        /// </summary>
        private bool CreateDataSource()
        {
            // Opens the connection, creates every data source on the shared factory and
            // connection, and reads the five needed for the filter panel. The connection is closed
            // and the status reset in every case, and the result is true only if nothing failed.
            bool error = false;

            if (OpenDatabaseConnection())
            {
                UpdateStatus(Properties.Resources.ReadingKPIDatabase);
                try
                {
                    // Only the first five sources call ReadData here; the four created for the
                    // case tree view are not read in this method.
                    kpiSoluModelDataSrc = new KPISolutionModelDataSrc(oleDbDataObjectFactory, dbConnection);
                    kpiPeriodDataSrc = new KPIPeriodDataSrc(oleDbDataObjectFactory, dbConnection);
                    kpiModelDataSrc = new KPIModelDataSrc(oleDbDataObjectFactory, dbConnection);
                    kpiDepotDataSrc = new KPIDepotDataSrc(oleDbDataObjectFactory, dbConnection);
                    pimsCaseDataSrc = new PimsCaseDataSrc(oleDbDataObjectFactory, dbConnection);
                    // Create these for Case Tree View
                    pimsSaleDataSrc = new PimsSaleDataSrc(oleDbDataObjectFactory, dbConnection);
                    pimsBuyDataSrc = new PimsBuyDataSrc(oleDbDataObjectFactory, dbConnection);
                    pimsCapacityDataSrc = new PimsCapacityDataSrc(oleDbDataObjectFactory, dbConnection);
                    pimsPCapacityDataSrc = new PimsPCapacityDataSrc(oleDbDataObjectFactory, dbConnection);
                    // initialize
                    kpiSoluModelDataSrc.ReadData();
                    kpiPeriodDataSrc.ReadData();
                    kpiModelDataSrc.ReadData();
                    kpiDepotDataSrc.ReadData();
                    pimsCaseDataSrc.ReadData();
                }
                catch (Exception e)
                {
                    string errorMessage = Properties.Resources.FailedToReadDatabase + ": " + e.Message + "\n" + Properties.Resources.PleaseVerifyThatModelMatrixWasSolved;
                    MessageBox.Show(errorMessage);
                    error = true;
                }
                finally
                {
                    // Runs after success and after failure, so the connection is never left open
                    // by this method.
                    CloseDatabaseConnection();
                    UpdateStatus(Properties.Resources.Ready);
                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.FailedToOpenDatabase);
                UpdateStatus(Properties.Resources.Error + ": " + Properties.Resources.FailedToOpenDatabase);
                error = true;
            }
            return !error;
        }

        /// <summary>
        /// Disabled nodes are skipped so they keep their disabled look; other nodes are highlighted
        /// when their text is in errorKpis and restored otherwise.
        /// </summary>
        private void TestErrorKpi(TreeNode node)
        {
            if (FlickerFreeTreeView.IsDisabled(node))
            {
                return;
            }

            // Tree node texts are compared with KPI descriptions from Global.GetKpiDescription, so
            // a node is highlighted only when its text exactly equals a description.
            if (errorKpis.Contains(node.Text))
            {
                FlickerFreeTreeView.Highlight(node);
            }
            else
            {
                FlickerFreeTreeView.Restore(node);
            }
        }

        private void TestErrorCase(TreeNode node)
        {
            // Tag holds the int case ID and errorCaseIDs holds strings, so both are compared as
            // text; for example Tag 3 matches "3".
            if (errorCaseIDs.Contains(node.Tag.ToString()))
            {
                FlickerFreeTreeView.Highlight(node);
                node.Checked = true;
                selectRegularCase = false;
            }
        }

        /// <summary>
        /// Highlights and checks the error cases, or checks every case when there are none.
        /// AfterCheck is detached during this so each check does not rebuild the period combo, and
        /// it is run once at the end.
        /// </summary>
        private void SignifyErrorCases()
        {
            tvwCase.AfterCheck -= new TreeViewEventHandler(tvwCase_AfterCheck);
            selectRegularCase = true;
            TraverseTreeNodes(tvwCase, new TreeNodeTraverseAction(TestErrorCase));
            // If no case had an error, every case is checked, so the period list and a later Apply
            // cover all cases.
            if (selectRegularCase)
            {
                TraverseTreeNodes(tvwCase, new TreeNodeTraverseAction(SelectCase));
            }
            tvwCase.AfterCheck += new TreeViewEventHandler(tvwCase_AfterCheck);
            // The handler ignores its arguments, so nulls are fine; this single call rebuilds the
            // period combo from the final check states.
            tvwCase_AfterCheck(null, null);
        }

        /// <summary>
        /// errorKpis must already be rebuilt for the current solution;
        /// cboSolution_SelectedIndexChanged does that first.
        /// </summary>
        private void SignifyErrorKpis()
        {
            TraverseTreeNodes(tvwDiagnostic, new TreeNodeTraverseAction(TestErrorKpi));
        }

        /// <summary>
        /// Rebuilds the pending case arrays and the case tree for one solution, or for every
        /// solution with ALL. The first description seen for a case ID wins. Errors are shown in a
        /// message box and leave the tree partly built.
        /// </summary>
        private void PopulateCaseTree(int solutionID)
        {
            if (pimsCaseDataSrc == null)
            {
                return;
            }
            int caseID;
            string caseDescription;
            System.Data.DataTable pimsCaseDataTable;

            Hashtable hashtable = new Hashtable();
            try
            {
                pimsCaseDataTable = pimsCaseDataSrc.GetDataTable();
                foreach (System.Data.DataRow dataRow in pimsCaseDataTable.Rows)
                {
                    if (dataRow.IsNull("SolutionID"))
                        continue;

                    // Example: rows (case 3 "Base"), (case 1 "High"), (case 3 "Alt") give
                    // {1:"High", 3:"Base"}, and the tree shows "1 - High" and "3 - Base".
                    if (solutionID == Constant.ALL || solutionID == (int)dataRow["SolutionID"])
                    {
                        caseID = (int)dataRow["CaseID"];
                        caseDescription = dataRow["Description"].ToString();
                        if (!hashtable.ContainsKey(caseID))
                        {
                            hashtable.Add(caseID, caseDescription);
                        }
                    }
                }
                caseIDArr_new = new int[hashtable.Count];
                caseDescrArr_new = new string[hashtable.Count];
                // Hashtable guarantees that Keys and Values enumerate in matching order, so the
                // two copied arrays stay parallel.
                hashtable.Keys.CopyTo(caseIDArr_new, 0);
                hashtable.Values.CopyTo(caseDescrArr_new, 0);
                // Sorts the IDs ascending and moves the descriptions with them.
                Array.Sort(caseIDArr_new, caseDescrArr_new);

                // Change tree node for case
                tvwCase.Nodes.Clear();
                // The period list depends on which cases are checked, so it is emptied here and
                // rebuilt when SignifyErrorCases runs the AfterCheck handler.
                cboPeriod.Items.Clear();

                foreach (int cID in caseIDArr_new)
                {
                    // IDs are unique after the Hashtable step, so IndexOf gives the same position
                    // as the loop counter.
                    TreeNode treeNode = new TreeNode(cID.ToString() + " - " + caseDescrArr_new[Array.IndexOf(caseIDArr_new, cID)]);
                    treeNode.Tag = cID;
                    
                    // When the tree belongs to another thread the add is marshalled through
                    // Invoke; AddDelegate matches TreeNodeCollection.Add.
                    if (tvwCase.InvokeRequired)
                    {
                        tvwCase.Invoke(new AddDelegate(tvwCase.Nodes.Add), new object[] { treeNode });
                    }
                    else
                    {
                        tvwCase.Nodes.Add(treeNode);
                    }
                }


            }
            catch (Exception e)
            {
                MessageBox.Show(Properties.Resources.Error + ": " + e.ToString());
            }
        }

        /// <summary>
        /// Builds a case-by-KPI grid: one row per case ID text in errorCases[i][0], one column per
        /// KPI description of errorCases[i][1], with a red cell wherever that pair occurs. Only the
        /// first of several calls should pass refresh = true, so later calls merge into the same
        /// grid.
        /// </summary>
        private void PopulateReportView(bool refresh, string[][] errorCases)
        {
            string kpiDescr = "";
            bool newCase, newKpi;
            ListViewItem lvi = null;

            if (refresh)
            {
                // Clean up lvwReport
                lvwReport.Items.Clear();
                // All columns except the first (the case column from the designer) are removed.
                while (lvwReport.Columns.Count > 1)
                {
                    lvwReport.Columns.Remove(lvwReport.Columns[lvwReport.Columns.Count - 1]);
                }
            }

            if (errorCases != null)
            {
                foreach (string[] errorCase in errorCases)
                {
                    // Populate this case
                    newCase = true;
                    // Rows are matched by case text, so a case from a later error source reuses
                    // its existing row.
                    foreach (ListViewItem item in lvwReport.Items)
                    {
                        if (item.Text == errorCase[0])
                        {
                            lvi = item;
                            newCase = false;
                            break;
                        }
                    }
                    if (newCase)
                    {
                        lvi = lvwReport.Items.Add(errorCase[0]);
                        // Without this, sub-items would take the row's style and their BackColor
                        // would not show.
                        lvi.UseItemStyleForSubItems = false;
                    }

                    // Populate which KPIs this case violated
                    kpiDescr = Global.GetKpiDescription(errorCase[1]);
                    newKpi = true;
                    // The row may have fewer sub-items than the matching column's index, so it is
                    // padded with empty cells up to that index before the cell is colored.
                    for (int index = 0; index < lvwReport.Columns.Count; index++)
                    {
                        if (kpiDescr == lvwReport.Columns[index].Text)
                        {
                            // Example: the matching column is at index 3 and the row has 2
                            // sub-items; two empty cells are added so that sub-item 3 exists.
                            while (lvi.SubItems.Count - 1 < index)
                            {
                                lvi.SubItems.Add("");
                            }
                            lvi.SubItems[index].BackColor = Color.Red;
                            newKpi = false;
                            break;
                        }
                    }

                    if (newKpi)
                    {
                        // A new KPI adds a centered column 50 wide; the row is padded to the new
                        // column count and its last cell is colored.
                        lvwReport.Columns.Add(kpiDescr, 50, HorizontalAlignment.Center);
                        while (lvi.SubItems.Count < lvwReport.Columns.Count)
                        {
                            lvi.SubItems.Add("");
                        }
                        lvi.SubItems[lvi.SubItems.Count - 1].BackColor = Color.Red;
                    }
                }
                // Rows are sorted on the first column compared as integers, so case 10 comes after
                // case 9 instead of after case 1.
                lvwReport.ListViewItemSorter = new ListViewItemComparer(new Type[] { typeof(int) }, new bool[] { false }, 0);
                lvwReport.Sort();
            }
            FlickerFreeListView.AutoSizeListViewColumns(lvwReport);
        }

        /// <summary>
        /// Rebuilds the pending period arrays and the period combo from the rows matching the
        /// solution and the checked cases. Nothing changes when the solution's model type is
        /// Unknown (and it is not ALL); all exceptions are swallowed silently.
        /// </summary>
        private void PopulatePeriodCombobox(int solutionID, int[] selCaseIDs)
        {
            NodeType solutionType = NodeType.Unknown;
            bool mpModel = false;
            if (kpiPeriodDataSrc == null)
            {
                return;
            }
            int periodID;
            string periodName;
            string periodSort;

            //only when selecting specified(not all) solution or specified(not all) case
            //can extract the periods from database
            if (this.cboSolution.SelectedIndex >= 0)
                if (this.cboSolution.SelectedItem.ToString() == Properties.Resources.AllSolutions)
                {
                    solutionType = NodeType.Unknown;
                }
                else
                {
                    //find the process model type according to solution id
                    System.Data.DataTable kpiSolModDataTable = kpiSoluModelDataSrc.GetDataTable();
                    // Rows.Find looks up by primary key, so the solution table must be keyed on
                    // SolutionID and must contain this ID.
                    solutionType = ToNodeType((short)kpiSolModDataTable.Rows.Find(solutionID)["ModelTypeID"]);                
                }

            // A type is known only for a real, selected solution; ALL is handled separately and
            // always counts as multi-period.
            if (solutionType != NodeType.Unknown || solutionID == Constant.ALL)
            {
                if(solutionID == Constant.ALL)
                {
                    mpModel=true;
                }
                else
                {
                    //check if the combination of case IDs contain multiple periods
                    mpModel = Global.IsMultiPeriodModel(solutionType);
                }
                // The period picker is shown only for multi-period models; the list below is still
                // rebuilt either way.
                pnlPeriod.Visible = mpModel;

                Hashtable hashtable = new Hashtable();
            
                try
                {
                    System.Data.DataTable kpiPerDataTable = kpiPeriodDataSrc.GetDataTable();
                    // Only put those with selected cases
                    foreach (System.Data.DataRow dataRow in kpiPerDataTable.Rows)
                    {
                        if (dataRow.IsNull("SolutionID") || dataRow.IsNull("CaseID"))
                            continue;

                        // Only combobox content associated with selected solution
                        if (solutionID == Constant.ALL || solutionID == (int)dataRow["SolutionID"])
                        {
                            // With no checked cases selCaseIDs is null, no period qualifies, and
                            // the combo ends up empty.
                            if (selCaseIDs != null && Array.IndexOf(selCaseIDs, (int)dataRow["CaseID"]) >= 0)
                            {
                                periodID = (int)dataRow["PeriodID"];
                                periodName = dataRow["Description"].ToString();
                                periodSort = dataRow["Tag"].ToString();
                                if (!hashtable.ContainsKey(periodID))
                                {
                                    Period period;
                                    period.Description = periodName;
                                    period.Tag = periodSort;
                                    hashtable.Add(periodID, period);
                                }
                            }
                        }
                    }
                    periodIDArr_new = new int[hashtable.Count];
                    periodArr_new = new Period[hashtable.Count];
                    hashtable.Keys.CopyTo(periodIDArr_new, 0);
                    hashtable.Values.CopyTo(periodArr_new, 0);
                    // The period IDs are sorted ascending; Apply later maps combo index i to
                    // periodIDArr[i - 1] because "All periods" takes index 0.
                    Array.Sort(periodIDArr_new, periodArr_new);

                    // Change combobox for period
                    cboPeriod.Items.Clear();
                    if (periodArr_new.Length > 0)
                    {
                        cboPeriod.Items.Add(Properties.Resources.AllPeriods);
                    }
                    foreach (Period myPeriod in periodArr_new)
                    {
                        // Items read "Tag-Description", for example a period with Tag "01" and
                        // Description "Jan" is shown as "01-Jan".
                        cboPeriod.Items.Add(myPeriod.Tag + "-" + myPeriod.Description);
                    }
                    if (cboPeriod.Items.Count > 0)
                    {
                        cboPeriod.SelectedIndex = 0;
                    }

                }
                catch { }
            }
        }

        /// <summary>
        /// Maps the database model type code: 0 standard, 1 multi-period, 2 multi-plant, 3
        /// multi-period multi-plant; any other value is Unknown.
        /// </summary>
        private NodeType ToNodeType(short nodeID)
        {
            if (nodeID == 0)
            {
                return NodeType.StandardModel;
            }
            else if (nodeID == 1)
            {
                return NodeType.MultiPeriodModel;
            }
            else if (nodeID == 2)
            {
                return NodeType.MultiPlantModel;
            }
            else if (nodeID == 3)
            {
                return NodeType.MultiPeriodPlantModel;
            }
            return NodeType.Unknown;
        }

        /// <summary>
        /// Rebuilds the pending node arrays and the node combo from the model rows and the depot
        /// rows of the chosen solution. Models get their type from ModelTypeID and depots are typed
        /// Depot. Exceptions are swallowed silently.
        /// </summary>
        private void PopulateNodeCombobox(int solutionID)
        {
            if (kpiModelDataSrc == null || kpiDepotDataSrc == null)
            {
                return;
            }
            int modelID, depotID;
            short modelTypeID;
            string modelDescription, depotDescription;
            System.Data.DataTable kpiModelDataTable, kpiDepotDataTable;

            Hashtable hashtable = new Hashtable();
            try
            {
                kpiModelDataTable = kpiModelDataSrc.GetDataTable();
                kpiDepotDataTable = kpiDepotDataSrc.GetDataTable();
                
                foreach (System.Data.DataRow dataRow in kpiModelDataTable.Rows)
                {
                    if (dataRow.IsNull("ModelID") || dataRow.IsNull("SolutionID"))
                        continue;

                    if (solutionID == Constant.ALL || solutionID == (int)dataRow["SolutionID"])
                    {
                        modelID = (int)dataRow["ModelID"];
                        modelDescription = dataRow["ModelName"].ToString();
                        modelTypeID = (short)dataRow["ModelTypeID"];
                        // Models and depots share one Hashtable keyed by ID, so a depot whose ID
                        // equals a model's ID is not added; models are read first and win.
                        if (!hashtable.ContainsKey(modelID))
                        {
                            Node node = new Node();
                            node.Description = modelDescription;
                            node.Type = ToNodeType(modelTypeID);
                            hashtable.Add(modelID, node);                            
                        }
                    }
                }

                foreach (System.Data.DataRow dataRow in kpiDepotDataTable.Rows)
                {
                    if (dataRow.IsNull("DepotID") || dataRow.IsNull("SolutionID"))
                        continue;

                    if (solutionID == Constant.ALL || solutionID == (int)dataRow["SolutionID"])
                    {
                        depotID = (int)dataRow["DepotID"];
                        depotDescription = dataRow["Description"].ToString();
                        if (!hashtable.ContainsKey(depotID))
                        {
                            Node node = new Node();
                            node.Description = depotDescription;
                            node.Type = NodeType.Depot;
                            hashtable.Add(depotID, node);                            
                        }
                    }
                }

                nodeIDArr_new = new int[hashtable.Count];
                nodeArr_new = new Node[hashtable.Count];
                hashtable.Keys.CopyTo(nodeIDArr_new, 0);
                hashtable.Values.CopyTo(nodeArr_new, 0);
                // Sorted by ascending ID; combo index i maps to nodeIDArr[i - 1] because "All
                // nodes" occupies index 0.
                Array.Sort(nodeIDArr_new, nodeArr_new);

                // Change combobox for node
                cboNode.Items.Clear();
                if (nodeArr_new.Length > 0)
                {
                    cboNode.Items.Add(Properties.Resources.AllNodes);
                }
                foreach (Node node in nodeArr_new)
                {
                    cboNode.Items.Add(node.Description);
                }
                cboNode.SelectedIndex = 0;

            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the pending solution arrays and the solution combo. Selecting the first real
        /// solution fires cboSolution_SelectedIndexChanged, which rebuilds every dependent view.
        /// </summary>
        private void PopulateSolutionCombobox()
        {
            if (kpiSoluModelDataSrc == null)
            {
                return;
            }
            int solutionID;
            string description;
            System.Data.DataTable kpiSoluModelDataTable;

            Hashtable hashtable = new Hashtable();
            try
            {
                kpiSoluModelDataTable = kpiSoluModelDataSrc.GetDataTable();
                foreach (System.Data.DataRow dataRow in kpiSoluModelDataTable.Rows)
                {
                    // Rows without an ID or a date are skipped; the date text becomes the
                    // solution's description.
                    if (dataRow.IsNull("SolutionID") || dataRow["DateTime"] == DBNull.Value)
                        continue;
                    solutionID = (int)dataRow["SolutionID"];
                    // DateTime.ToString uses the current culture, which the constructor also made
                    // the UI culture.
                    description = ((DateTime)dataRow["DateTime"]).ToString();
                    if (!hashtable.ContainsKey(solutionID))
                    {
                        hashtable.Add(solutionID, description);
                    }
                }
                solutionIDArr_new = new int[hashtable.Count];
                solutionDescrArr_new = new string[hashtable.Count];
                hashtable.Keys.CopyTo(solutionIDArr_new, 0);
                hashtable.Values.CopyTo(solutionDescrArr_new, 0);
                // Sorting ascending and then reversing both arrays gives descending IDs. Example:
                // IDs {4, 9, 7} become {9, 7, 4}, so the combo reads All, then the dates for 9, 7
                // and 4.
                Array.Sort(solutionIDArr_new, solutionDescrArr_new);
                Array.Reverse(solutionDescrArr_new);
                Array.Reverse(solutionIDArr_new);

                // Change combobox for solution
                cboSolution.Items.Clear();
                // The node, case and period views all depend on the solution and are refilled by
                // the selection change that follows.
                cboNode.Items.Clear();
                tvwCase.Nodes.Clear();
                cboPeriod.Items.Clear();

                if (solutionDescrArr_new.Length > 0)
                {
                    cboSolution.Items.Add(Properties.Resources.AllSolutions);
                }
                foreach (string s in solutionDescrArr_new)
                {
                    cboSolution.Items.Add(s);
                }
                if (cboSolution.Items.Count > 0)
                {
                    // Index 1 is the largest solution ID, because index 0 is "All solutions".
                    cboSolution.SelectedIndex = 1;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Properties.Resources.Error + ": " + e.ToString());
            }
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer code. The three top-level diagnostic tree nodes come from resources with
		/// English texts that SetupTreeNode later renames. Setting IsMdiContainer creates the
		/// MdiClient that InitializeMdiClient finds, and timer1 ticks every 10 ms but stops itself
		/// on the first tick.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.pnlCase = new System.Windows.Forms.Panel();
            this.tvwCase = new FlickerFreeTreeView();
            this.pnlApply = new System.Windows.Forms.Panel();
            this.btnApply = new System.Windows.Forms.Button();
            this.pnlCase1 = new System.Windows.Forms.Panel();
            this.cboxShowStatistics = new System.Windows.Forms.CheckBox();
            this.lblCase = new System.Windows.Forms.Label();
            this.pnlPeriod = new System.Windows.Forms.Panel();
            this.lblPeriod = new System.Windows.Forms.Label();
            this.cboPeriod = new System.Windows.Forms.ComboBox();
            this.pnlNode = new System.Windows.Forms.Panel();
            this.cboNode = new System.Windows.Forms.ComboBox();
            this.lblNode = new System.Windows.Forms.Label();
            this.pnlSolution = new System.Windows.Forms.Panel();
            this.lblSolution = new System.Windows.Forms.Label();
            this.cboSolution = new System.Windows.Forms.ComboBox();
            this.tvwDiagnostic = new FlickerFreeTreeView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lvwReport = new FlickerFreeListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
            this.pnlFilter.SuspendLayout();
            this.pnlCase.SuspendLayout();
            this.pnlApply.SuspendLayout();
            this.pnlCase1.SuspendLayout();
            this.pnlPeriod.SuspendLayout();
            this.pnlNode.SuspendLayout();
            this.pnlSolution.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.statusBar1, "statusBar1");
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanel1,
            this.statusBarPanel2});
            this.statusBar1.ShowPanels = true;
            // 
            // statusBarPanel1
            // 
            this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            resources.ApplyResources(this.statusBarPanel1, "statusBarPanel1");
            // 
            // statusBarPanel2
            // 
            resources.ApplyResources(this.statusBarPanel2, "statusBarPanel2");
            this.statusBarPanel2.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            // 
            // pnlFilter
            // 
            resources.ApplyResources(this.pnlFilter, "pnlFilter");
            this.pnlFilter.Controls.Add(this.pnlCase);
            this.pnlFilter.Controls.Add(this.pnlApply);
            this.pnlFilter.Controls.Add(this.pnlCase1);
            this.pnlFilter.Controls.Add(this.pnlPeriod);
            this.pnlFilter.Controls.Add(this.pnlNode);
            this.pnlFilter.Controls.Add(this.pnlSolution);
            this.pnlFilter.Name = "pnlFilter";
            // 
            // pnlCase
            // 
            this.pnlCase.Controls.Add(this.tvwCase);
            resources.ApplyResources(this.pnlCase, "pnlCase");
            this.pnlCase.Name = "pnlCase";
            // 
            // tvwCase
            // 
            this.tvwCase.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvwCase.CheckBoxes = true;
            resources.ApplyResources(this.tvwCase, "tvwCase");
            this.tvwCase.Name = "tvwCase";
            this.tvwCase.ShowLines = false;
            this.tvwCase.ShowRootLines = false;
            this.tvwCase.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvwCase_AfterCheck);
            // 
            // pnlApply
            // 
            this.pnlApply.Controls.Add(this.btnApply);
            resources.ApplyResources(this.pnlApply, "pnlApply");
            this.pnlApply.Name = "pnlApply";
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // pnlCase1
            // 
            this.pnlCase1.Controls.Add(this.cboxShowStatistics);
            this.pnlCase1.Controls.Add(this.lblCase);
            resources.ApplyResources(this.pnlCase1, "pnlCase1");
            this.pnlCase1.Name = "pnlCase1";
            // 
            // cboxShowStatistics
            // 
            resources.ApplyResources(this.cboxShowStatistics, "cboxShowStatistics");
            this.cboxShowStatistics.Name = "cboxShowStatistics";
            this.cboxShowStatistics.UseVisualStyleBackColor = true;
            this.cboxShowStatistics.CheckedChanged += new System.EventHandler(this.cboxShowStatistics_CheckedChanged);
            // 
            // lblCase
            // 
            resources.ApplyResources(this.lblCase, "lblCase");
            this.lblCase.Name = "lblCase";
            // 
            // pnlPeriod
            // 
            this.pnlPeriod.Controls.Add(this.lblPeriod);
            this.pnlPeriod.Controls.Add(this.cboPeriod);
            resources.ApplyResources(this.pnlPeriod, "pnlPeriod");
            this.pnlPeriod.Name = "pnlPeriod";
            // 
            // lblPeriod
            // 
            resources.ApplyResources(this.lblPeriod, "lblPeriod");
            this.lblPeriod.Name = "lblPeriod";
            // 
            // cboPeriod
            // 
            resources.ApplyResources(this.cboPeriod, "cboPeriod");
            this.cboPeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPeriod.Name = "cboPeriod";
            this.cboPeriod.SelectedIndexChanged += new System.EventHandler(this.cboPeriod_SelectedIndexChanged);
            // 
            // pnlNode
            // 
            this.pnlNode.Controls.Add(this.cboNode);
            this.pnlNode.Controls.Add(this.lblNode);
            resources.ApplyResources(this.pnlNode, "pnlNode");
            this.pnlNode.Name = "pnlNode";
            // 
            // cboNode
            // 
            resources.ApplyResources(this.cboNode, "cboNode");
            this.cboNode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboNode.Name = "cboNode";
            this.cboNode.SelectedIndexChanged += new System.EventHandler(this.cboNode_SelectedIndexChanged);
            // 
            // lblNode
            // 
            resources.ApplyResources(this.lblNode, "lblNode");
            this.lblNode.Name = "lblNode";
            // 
            // pnlSolution
            // 
            this.pnlSolution.Controls.Add(this.lblSolution);
            this.pnlSolution.Controls.Add(this.cboSolution);
            resources.ApplyResources(this.pnlSolution, "pnlSolution");
            this.pnlSolution.Name = "pnlSolution";
            // 
            // lblSolution
            // 
            resources.ApplyResources(this.lblSolution, "lblSolution");
            this.lblSolution.Name = "lblSolution";
            // 
            // cboSolution
            // 
            resources.ApplyResources(this.cboSolution, "cboSolution");
            this.cboSolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSolution.Name = "cboSolution";
            this.cboSolution.SelectedIndexChanged += new System.EventHandler(this.cboSolution_SelectedIndexChanged);
            // 
            // tvwDiagnostic
            // 
            this.tvwDiagnostic.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvwDiagnostic.HideSelection = false;
            resources.ApplyResources(this.tvwDiagnostic, "tvwDiagnostic");
            this.tvwDiagnostic.Name = "tvwDiagnostic";
            this.tvwDiagnostic.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ((System.Windows.Forms.TreeNode)(resources.GetObject("tvwDiagnostic.Nodes"))),
            ((System.Windows.Forms.TreeNode)(resources.GetObject("tvwDiagnostic.Nodes1"))),
            ((System.Windows.Forms.TreeNode)(resources.GetObject("tvwDiagnostic.Nodes2")))});
            this.tvwDiagnostic.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwDiagnostic_AfterSelect);
            this.tvwDiagnostic.DoubleClick += new System.EventHandler(this.tvwDiagnostic_DoubleClick);
            // 
            // timer1
            // 
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lvwReport
            // 
            this.lvwReport.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvwReport.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvwReport.DrawSortingIndicator = true;
            this.lvwReport.GridLines = true;
            this.lvwReport.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            resources.ApplyResources(this.lvwReport, "lvwReport");
            this.lvwReport.Name = "lvwReport";
            this.lvwReport.UseCompatibleStateImageBehavior = false;
            this.lvwReport.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // FormMain
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lvwReport);
            this.Controls.Add(this.tvwDiagnostic);
            this.Controls.Add(this.pnlFilter);
            this.Controls.Add(this.statusBar1);
            this.IsMdiContainer = true;
            this.Name = "FormMain";
            this.Load += new System.EventHandler(this.FormMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
            this.pnlFilter.ResumeLayout(false);
            this.pnlCase.ResumeLayout(false);
            this.pnlApply.ResumeLayout(false);
            this.pnlCase1.ResumeLayout(false);
            this.pnlCase1.PerformLayout();
            this.pnlPeriod.ResumeLayout(false);
            this.pnlNode.ResumeLayout(false);
            this.pnlSolution.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Opens or focuses the child window for the selected diagnostic node. Disabled nodes do
        /// nothing. Log-based nodes first make sure their scanner exists and register the data they
        /// need. A node whose Tag holds a live form just activates it; otherwise a new form is
        /// chosen by node text, wired up and shown.
        /// </summary>
        private void tvwDiagnostic_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (FlickerFreeTreeView.IsDisabled(e.Node))
            {
                return;
            }

            // Monitors are reentrant, so this never blocks the UI thread on itself. It only gives
            // up when another thread holds the form's lock, and then the selection is ignored
            // rather than waited on.
            if (!Monitor.TryEnter(this))
            {
                return;
            }

            FormChild childForm = null;

            Cursor save = Cursor;
            Cursor = Cursors.WaitCursor;
            this.SuspendLayout();
            try
            {
                cboSolution.Enabled = true;
                // Scanners are created on demand for the nodes that read log files.
                if (e.Node.Text == TreeViewNode.MULTIPATH_DETECTION_TEXT)
                {
                    if (warnLogScanner == null)
                    {
                        CreateWarnLogScanner();
                    }
                }
                else if (e.Node.Text == TreeViewNode.PROPERTY_MINMAX_TEXT)
                {
                    if (lpOptimizerLogScanner == null)
                    {
                        CreateLpOptimizerLogScanner();
                    }
                    // Creation can leave the scanner null when there are no solutions, so it is
                    // checked again before the target type is added.
                    if (lpOptimizerLogScanner != null)
                    {
                        lpOptimizerLogScanner.AddTargetType(LpOptimizerLogScanner.TargetType.PropMM);
                    }
                }
                else if (e.Node.Text == TreeViewNode.ERROR_DISTRIBUTION_TEXT)
                {
                    if (lpOptimizerLogScanner == null)
                    {
                        CreateLpOptimizerLogScanner();
                    }
                    if (lpOptimizerLogScanner != null)
                    {
                        lpOptimizerLogScanner.AddTargetType(LpOptimizerLogScanner.TargetType.ErrDistrib);
                    }
                }
                else if (e.Node.Text == TreeViewNode.XSLP_TEXT)
                {
                    if (lpOptimizerLogScanner == null)
                    {
                        CreateLpOptimizerLogScanner();
                    }
                    if (lpOptimizerLogScanner != null)
                    {
                        lpOptimizerLogScanner.AddTargetType(LpOptimizerLogScanner.TargetType.MaxInfeas);
                    }
                }

                // Tag links the node to its open form; a disposed form is treated as absent, and a
                // new one replaces it.
                childForm = e.Node.Tag as FormChild;
                if (childForm != null && !childForm.IsDisposed)
                {
                    childForm.BringToFront();
                    childForm.Activate();
                }
                else
                {
                    // These four min/max views need one concrete solution. With ALL applied a
                    // message is shown, and the return still runs the finally block, which
                    // releases the monitor and restores the cursor.
                    if(Selected_Solution == Constant.ALL)
                    {
                        if(e.Node.Text.Equals(TreeViewNode.SALE_MINMAX_TEXT) ||
                            e.Node.Text.Equals(TreeViewNode.PURCHASE_MINMAX_TEXT) ||
                            e.Node.Text.Equals(TreeViewNode.CAPACITY_MINMAX_TEXT) ||
                            e.Node.Text.Equals(TreeViewNode.PROCLIM_MINMAX_TEXT))
                        {
                            MessageBox.Show(Properties.Resources.PleaseSelectSolutionFirstThenPressApplyButton, Properties.Resources.Information);
                            return;
                        }
                    }
                    if (e.Node.Text.Equals(TreeViewNode.PROPERTY_MINMAX_TEXT))
                    {
                        childForm = new FormPropMinMax();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.SALE_MINMAX_TEXT))
                    {
                        childForm = new FormSaleMinMax();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.PURCHASE_MINMAX_TEXT))
                    {
                        childForm = new FormBuyMinMax();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.CAPACITY_MINMAX_TEXT))
                    {
                        childForm = new FormCapacityMinMax();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.PROCLIM_MINMAX_TEXT))
                    {
                        childForm = new FormPCapacityMinMax();
                    }                    
                    else if (e.Node.Text.Equals(TreeViewNode.ERROR_VECTOR_AT_BOUND_TEXT))
                    {
                        childForm = new FormErrorVector();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.FIRST_PASS_INFEASIBILITY_TEXT))
                    {
                        childForm = new FormInfeasibility(true);
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.OTHER_PASS_INFEASIBILITY_TEXT))
                    {
                        childForm = new FormInfeasibility(false);
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.SOLUTION_STATUS_TEXT))
                    {
                        // Five nodes share FormKpiLegacy; each instance is told apart only by the
                        // Text set from the node below.
                        childForm = new FormKpiLegacy();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.ACTIVE_PENALTY_TEXT))
                    {
                        childForm = new FormKpiLegacy();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.STREAM_OUT_OF_BALANCE_TEXT))
                    {
                        childForm = new FormKpiLegacy();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.UTILITY_OUT_OF_BALANCE_TEXT))
                    {
                        childForm = new FormKpiLegacy();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.USER_DEFINED_TEXT))
                    {
                        childForm = new FormKpiLegacy();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.XSLP_TEXT))
                    {
                        childForm = new FormXSLP();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.ERROR_DISTRIBUTION_TEXT))
                    {
                        childForm = new FormErrorDistribution();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.MULTIPATH_DETECTION_TEXT))
                    {
                        childForm = new FormMultiPath();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.MARGINAL_VALUE_ANALYSIS_TEXT))
                    {
                        // This node opens an external window through the host callback instead of
                        // creating a child form, so childForm stays null.
                        OpenSolutionStatusWindow();
                    }
                    else if (e.Node.Text.Equals(TreeViewNode.PDIST_TABLE_TEXT))
                    {
                        childForm = new FormPDIST();
                    }
                    if (childForm != null)
                    {
                        // The child's Text is set to the node text, which is the key used later by
                        // FindTreeNode, the Window menu and windowsMenu_Click.
                        childForm.MdiParent = this;
                        childForm.Text = e.Node.Text;
                        childForm.Subscriber = this;
                        childForm.ColorChoice = colorChoice;
                        childForm.Closed += new EventHandler(childForm_Closed);
                        childForm.Activated += new EventHandler(childForm_Activated);
                        childForm.WindowMaximizedChanged += new WindowMaximizeChanged(childForm_WindowMaximizedChanged);
                        // The two-way link lets this method reuse the form and lets RefreshForm
                        // find the form's node.
                        e.Node.Tag = childForm;
                        childForm.Tag = e.Node;
                        childForm.Show();
                        // Show fires Activated first, which adds the Window menu entry; the stored
                        // maximized state is applied afterwards.
                        if(this.PimsDoctorSettings.MdiChildMaximized)
                        {
                            childForm.WindowState = FormWindowState.Maximized;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
               MessageBox.Show(Properties.Resources.Error + ": " + ex.ToString());
            }
            finally
            {
                this.ResumeLayout(true);
                Cursor = save;
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Stored in the settings object, which Dispose(bool) serializes, so the next session opens
        /// children maximized or not to match.
        /// </summary>
        private void childForm_WindowMaximizedChanged(bool maximized)
        {
            this.PimsDoctorSettings.MdiChildMaximized = maximized;
        }

        /// <summary>
        /// Status messages surround the host call; an exception is shown in a message box and the
        /// stored handle keeps its last value.
        /// </summary>
        private void OpenSolutionStatusWindow()
        {
            if (openSolutionStatusWindow != null)
            {
                try
                {
                    UpdateStatus(Properties.Resources.LoadingData);
                    // The previous handle goes in and the new one comes out in the same field, so
                    // repeated requests can target the same window.
                    openSolutionStatusWindow(solutionStatusWindowHandle, out solutionStatusWindowHandle);
                    UpdateStatus(Properties.Resources.Ready);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Properties.Resources.Error + ": " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Update window menu after moving (and only)that window to front(inactive->active)
        /// </summary>
        private void UpdateWindowMenu()
        {
            // Renumbers the child window entries after the separator as &1 to &9 and then 1&0,
            // stores each bare window name in the entry's Tag, and removes entries past the tenth.
            // Example: windowsMenuCmdCountDef 5 and 9 commands give childCount 3, so entries 6, 7
            // and 8 become "&1 A", "&2 B", "&3 C".
            int childCount = menuCommandWindow.MenuCommands.Count - (windowsMenuCmdCountDef + 1);
            // At most ten entries are numbered; the tenth uses "1&0" so its mnemonic is the 0.
            for (int i = 1; i <= (10 < childCount ? 10 : childCount); i++)
            {
                string index;
                if (i == 10)
                    index ="1&0";
                else
                    index = "&" + i.ToString();
                
                // A space within the first four characters marks an existing index prefix such as
                // "&3 " or "1&0 "; without one the whole text is taken as the bare window name.
                int pos = menuCommandWindow.MenuCommands[windowsMenuCmdCountDef + i].Text.IndexOf(" ", 0, 4);
                //if already " newindex",like " oldindex"
                //replace the first 0~2 with " newindex"
                if (pos>= 0)
                {
                    String oldIndex;
                    // Example: text "&3 XSLP" at position 1 has prefix "&3" and becomes "&1 XSLP";
                    // a prefix that is already correct is left alone.
                    oldIndex = menuCommandWindow.MenuCommands[windowsMenuCmdCountDef + i].Text.Substring(0, pos);
                    //skip if the child window is at the right index
                    if (oldIndex != index)
                    {
                        String windowName;
                        // Tag keeps the name without the prefix, because RemoveWindowMenu and
                        // windowsMenu_Click match on Tag, not on Text.
                        windowName = menuCommandWindow.MenuCommands[windowsMenuCmdCountDef + i].Text.Substring(pos + 1);
                        //save the original window name in menu's TAG
                        menuCommandWindow.MenuCommands[windowsMenuCmdCountDef + i].Tag = windowName;
                        //change the index in the front of the window name
                        menuCommandWindow.MenuCommands[windowsMenuCmdCountDef + i].Text = index + " " + windowName;
                    }
                }
                //if not, ignore its TAG with " newindex"
                else
                {
                    // A fresh entry (inserted by AddWindowMenu with the plain name) gets its Tag
                    // here for the first time, so this renumbering must follow every insert.
                    menuCommandWindow.MenuCommands[windowsMenuCmdCountDef + i].Tag = menuCommandWindow.MenuCommands[windowsMenuCmdCountDef + i].Text;
                    menuCommandWindow.MenuCommands[windowsMenuCmdCountDef + i].Text = index + " " + menuCommandWindow.MenuCommands[windowsMenuCmdCountDef + i].Text;
                }
            }

            // Entries after the tenth are removed from the end; those windows remain open but no
            // longer appear in the menu.
            for (int i = childCount; i >= 11; i--)
            {
                menuCommandWindow.MenuCommands.RemoveAt(windowsMenuCmdCountDef + i);
            }
        }

        /// <summary>
        /// Inserts the window at the top of the child list, adding the separator first when there
        /// are no child entries yet, then moves the check mark to it and renumbers.
        /// </summary>
        private void AddWindowMenu(string windowName)
        {
            // The separator is only present while at least one child entry exists;
            // RemoveWindowMenu removes it again when the last one goes.
            if (menuCommandWindow.MenuCommands.Count == windowsMenuCmdCountDef)
            {
                menuCommandWindow.MenuCommands.Insert(windowsMenuCmdCountDef, new MenuCommand("-"));
            }
            MenuCommand newMenuCmd = new MenuCommand(windowName);
            // Inserting at windowsMenuCmdCountDef + 1 puts the most recently activated window
            // first, which therefore gets number &1.
            menuCommandWindow.MenuCommands.Insert(windowsMenuCmdCountDef + 1, newMenuCmd);
            newMenuCmd.Click += new EventHandler(windowsMenu_Click);
            
            // Only one entry is checked at a time, so the loop stops at the first checked one it
            // clears.
            for (int i = windowsMenuCmdCountDef + 1; i < menuCommandWindow.MenuCommands.Count; i++)
            {
                if (menuCommandWindow.MenuCommands[i].Checked)
                {
                    menuCommandWindow.MenuCommands[i].Checked = false;
                    break;
                }
            }
            newMenuCmd.Checked = true;

            // Renumbering also sets the new entry's Tag, which later removals depend on.
            UpdateWindowMenu();                       
        }

        /// <summary>
        /// Removes the first entry whose Tag equals the bare window name, removes the separator if
        /// no entries remain, then renumbers. A name with no entry changes nothing but the
        /// numbering.
        /// </summary>
        private void RemoveWindowMenu(string windowName)
        {
            for (int i = windowsMenuCmdCountDef + 1; i < menuCommandWindow.MenuCommands.Count; i++)
            {
                // Matching on Tag rather than Text means the number prefix does not need to be
                // stripped here.
                if (menuCommandWindow.MenuCommands[i].Tag.ToString() == windowName)
                {
                    menuCommandWindow.MenuCommands.RemoveAt(i);
                    break;
                }
            }
            // Count equal to the fixed count plus one means only the separator is left.
            if (menuCommandWindow.MenuCommands.Count == windowsMenuCmdCountDef + 1)
            {
                menuCommandWindow.MenuCommands.RemoveAt(windowsMenuCmdCountDef);
            }

            UpdateWindowMenu();
        }

        /// <summary>
        /// Arguments are not used, which lets SignifyErrorCases call it with nulls; any check
        /// change rebuilds the period list and marks the filter as not applied.
        /// </summary>
        private void tvwCase_AfterCheck(object sender, TreeViewEventArgs e)
        {
            UpdatePeriodCombo();
            btnApply.Enabled = true;
        }

        /// <summary>
        /// Recomputes everything that depends on the solution: enables or disables the log-based
        /// nodes, collects errors from the KPI cache, the error vector cache and, when allowed, the
        /// optimizer log, then rebuilds the nodes, highlights, case tree, periods and report.
        /// Nothing is committed until Apply.
        /// </summary>
        private void cboSolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            string[][] idBasedErrors = null;
            string[][] errorVectorBasedErrors = null;
            string[][] distributionBasedErrors = null;

            int targetSolutionID = Constant.UNKNOWN_VALUE;

            // Get selected solution
            if (cboSolution.SelectedIndex >= 0)
            {
                if (cboSolution.SelectedItem.ToString() == Properties.Resources.AllSolutions)
                {
                    targetSolutionID = Constant.ALL;
                }
                else
                {
                    // Combo index i maps to solutionIDArr_new[i - 1] because "All solutions"
                    // occupies index 0.
                    targetSolutionID = solutionIDArr_new[cboSolution.SelectedIndex - 1];
                }

                // If the connection cannot be opened a message is shown, both database scans are
                // skipped and their error lists stay null.
                if (OpenDatabaseConnection())
                {
                    kpiDataSourceCache.DataObjectFactory = oleDbDataObjectFactory;
                    kpiDataSourceCache.Connection = dbConnection;
                    // The caches get the factory and connection assigned before every scan because
                    // they open no connection of their own here.
                    idBasedErrors = kpiDataSourceCache.ScanForError(targetSolutionID);

                    errorVectorDataSourceCache.DataObjectFactory = oleDbDataObjectFactory;
                    errorVectorDataSourceCache.Connection = dbConnection;
                    errorVectorDataSourceCache.DjFilter = PimsDoctorSettings.DjFilter;
                    errorVectorBasedErrors = errorVectorDataSourceCache.ScanForError(targetSolutionID);

                    CloseDatabaseConnection();
                }

                // Index 1 is the largest solution ID. Only it, or ALL, has the log-based nodes
                // enabled and the optimizer log scanned; any other solution disables them.
                if (targetSolutionID == Constant.ALL || cboSolution.SelectedIndex == 1)
                {
                    if (!useXNLP)
                    {
                        // Enable PropMM and errorDistrib if not using XNLP                    
                        FlickerFreeTreeView.Restore(FindTreeNode(TreeViewNode.PROPERTY_MINMAX_TEXT));
                        FlickerFreeTreeView.Restore(FindTreeNode(TreeViewNode.ERROR_DISTRIBUTION_TEXT));
                    }

                    if (useXSLP)
                    {
                        // Enable XSLP only if XSLP applicable and the selected model is newest
                        FlickerFreeTreeView.Restore(FindTreeNode(TreeViewNode.XSLP_TEXT));
                    }
                    
                    if (lpOptimizerLogScanner == null)
                    {
                        CreateLpOptimizerLogScanner();
                    }

                    if (lpOptimizerLogScanner != null)
                    {
                        lpOptimizerLogScanner.ErrDistribFilter = PimsDoctorSettings.ErrDistribFilter;
                        // The optimizer log scan reads its filter from settings just before
                        // scanning.
                        distributionBasedErrors = lpOptimizerLogScanner.ScanForError(0);
                    }

                }
                else
                {
                    // Disable PropMM and errorDistrib
                    FlickerFreeTreeView.Disable(FindTreeNode(TreeViewNode.PROPERTY_MINMAX_TEXT));
                    FlickerFreeTreeView.Disable(FindTreeNode(TreeViewNode.ERROR_DISTRIBUTION_TEXT));

                    // Disable XSLP
                    FlickerFreeTreeView.Disable(FindTreeNode(TreeViewNode.XSLP_TEXT));
                }

                // The two lists are rebuilt from scratch for each solution change; entries are
                // deduplicated, and KPIs are stored as descriptions so they match tree node texts.
                errorCaseIDs = new ArrayList();
                errorKpis = new ArrayList();

                if (idBasedErrors != null)
                {
                    foreach (string[] sa in idBasedErrors)
                    {
                        if (!errorCaseIDs.Contains(sa[0]))
                        {
                            errorCaseIDs.Add(sa[0]);
                        }

                        if (!errorKpis.Contains(Global.GetKpiDescription(sa[1])))
                        {
                            errorKpis.Add(Global.GetKpiDescription(sa[1]));
                        }
                    }
                }

                if (errorVectorBasedErrors != null)
                {
                    foreach (string[] sa in errorVectorBasedErrors)
                    {
                        if (!errorCaseIDs.Contains(sa[0]))
                        {
                            errorCaseIDs.Add(sa[0]);
                        }

                        if (!errorKpis.Contains(Global.GetKpiDescription(sa[1])))
                        {
                            errorKpis.Add(Global.GetKpiDescription(sa[1]));
                        }
                    }
                }

                if (distributionBasedErrors != null)
                {
                    foreach (string[] sa in distributionBasedErrors)
                    {
                        if (!errorCaseIDs.Contains(sa[0]))
                        {
                            errorCaseIDs.Add(sa[0]);
                        }

                        if (!errorKpis.Contains(Global.GetKpiDescription(sa[1])))
                        {
                            errorKpis.Add(Global.GetKpiDescription(sa[1]));
                        }
                    }
                }
            
                // The node combo and KPI highlights depend only on the solution and the error
                // lists.
                PopulateNodeCombobox(targetSolutionID);
                SignifyErrorKpis();

                // SignifyErrorCases needs the freshly built case nodes and errorCaseIDs, and it
                // triggers the period rebuild through the AfterCheck handler.
                PopulateCaseTree(targetSolutionID);
                SignifyErrorCases();

                // Must populate report after populate cases
                PopulateReportView(true, idBasedErrors);
                // Only the first report call clears the grid, so the three error sources end up
                // merged into one grid.
                PopulateReportView(false, errorVectorBasedErrors);
                PopulateReportView(false, distributionBasedErrors);

                // The second status panel shows the selected combo text, a date or the "All
                // solutions" label.
                statusBarPanel2.Text = cboSolution.Items[cboSolution.SelectedIndex].ToString();
            }

            // Any solution change, even to an empty selection, marks the filter as not applied.
            btnApply.Enabled = true;
        }

        /// <summary>
        /// Finds the pending solution ID and the checked case IDs and rebuilds the period combo
        /// from them; with nothing checked the case IDs stay null.
        /// </summary>
        private void UpdatePeriodCombo()
        {
            int targetSolutionID = Constant.UNKNOWN_VALUE;
            int[] selCaseIDs = null;

            if (cboSolution.SelectedIndex >= 0)
            {
                if (cboSolution.SelectedItem.ToString() == Properties.Resources.AllSolutions)
                {
                    targetSolutionID = Constant.ALL;
                }
                else
                {
                    targetSolutionID = solutionIDArr_new[cboSolution.SelectedIndex - 1];
                }
            }
            // Collects the Tags of checked nodes into selCases_new in post-order.
            TraverseTreeNodes(tvwCase, new TreeNodeTraverseAction(GetSelectedCases));
            if (selCases_new != null && selCases_new.Count > 0)
            {
                selCaseIDs = (int[])selCases_new.ToArray(typeof(int));
            }
            // Reset so that the next traversal, here or in ApplyFilter, starts from an empty list.
            selCases_new = null;

            PopulatePeriodCombobox(targetSolutionID, selCaseIDs);

        }

        /// <summary>
        /// A node choice only takes effect on Apply, so the button is re-enabled.
        /// </summary>
        private void cboNode_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnApply.Enabled = true;
        }

        private void cboPeriod_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnApply.Enabled = true;
        }

        /// <summary>
        /// Idempotent: a second call returns at once. The disposing flag is raised first, so the
        /// Closed and Activated events that children raise while being disposed skip menu updates.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (IsDisposed)
                {
                    return;
                }

                disposing = true;

                // Children are disposed before this form, while MdiChildren still lists them.
                foreach (Form childForm in MdiChildren)
                {
                    if (childForm is FormChild && !childForm.IsDisposed)
                    {
                        ((FormChild)childForm).Dispose();
                    }
                }

                // Runs the cleanup in Dispose(bool) and then the base disposal; finalization is
                // suppressed because cleanup is already done.
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Hides Control.Refresh: it tells the host the UI is ready and starts the one-shot timer,
        /// so the database load in timer1_Tick happens after the form has been shown.
        /// </summary>
        public void Refresh()
        {
            if (uiReady != null)
            {
                uiReady();
            }
            timer1.Start();
        }

        /// <summary>
        /// When the form has no parent window it closes itself; when embedded it asks the host
        /// through the closeMe callback and does nothing if none is assigned.
        /// </summary>
        private void menuCommandClose_Click(object sender, EventArgs e)
        {
            if (parent == IntPtr.Zero)
            {
                this.Close();
            }
            else
            {
                if (closeMe != null)
                {
                    closeMe();
                }
            }
        }

        /// <summary>
        /// These three handlers arrange the MDI children.
        /// </summary>
        private void menuCommandTileHorizontally_Click(object sender, EventArgs e)
        {
            LayoutMdi(MdiLayout.TileHorizontal);
        }

        private void menuCommandTileVertically_Click(object sender, EventArgs e)
        {
            LayoutMdi(MdiLayout.TileVertical);
        }

        private void menuCommandCascade_Click(object sender, EventArgs e)
        {
            LayoutMdi(MdiLayout.Cascade);
        }

        /// <summary>
        /// Updates status bar
        /// </summary>
        /// <param name="status"></param>
        public void UpdateStatus(string status)
        {
            // Writes to the first status panel, which springs to fill the spare width.
            statusBarPanel1.Text = status;
        }

        /// <summary>
        /// Creates warn log scanner
        /// </summary>
        private void CreateWarnLogScanner()
        {
            // Built with the committed case list caseIDArr; the index is built immediately, with
            // status messages around it.
            warnLogScanner = new WarnLogScanner(modelPath, warnLog, caseIDArr);
            BuildLogIndex(warnLogScanner);
        }

        /// <summary>
        /// Creates xslpControl log scanner
        /// </summary>
        private void CreateXslpControlLogScanner()
        {
            // Follows the same pattern as the warn log scanner, using the XSLP control log path.
            xslpControlLogScanner = new XslpControlLogScanner(modelPath, xslpControlLog, caseIDArr);
            BuildLogIndex(xslpControlLogScanner);
        }

        /// <summary>
        /// Creates lp_optimizer.log scanner
        /// </summary>
        private void CreateLpOptimizerLogScanner()
        {
            // Needs at least one solution; otherwise the scanner stays null, which every caller
            // checks after calling this.
            if (solutionIDArr_new != null && solutionIDArr_new.Length >= 1) 
            {
                NodeType solutionType;
                System.Data.DataTable kpiSolModDataTable = kpiSoluModelDataSrc.GetDataTable();
                // The model type comes from solutionIDArr_new[0], the largest solution ID, the
                // same one the log-based nodes are enabled for.
                solutionType = ToNodeType((short)kpiSolModDataTable.Rows.Find(solutionIDArr_new[0])["ModelTypeID"]);
                lpOptimizerLogScanner = new LpOptimizerLogScanner(modelPath, lpOptimizerLog, solutionType, useXNLP);
                if (useXNLP)
                {
                    // Determine whether to show xslp solutions
                    lpOptimizerLogScanner.UseXSLP = useXSLP;
                }
                // Indexed straight away, so the first scan does not pay for it.
                BuildLogIndex(lpOptimizerLogScanner);
            }
        }

        /// <summary>
        /// Builds index with a scanner
        /// </summary>
        /// <param name="scanner"></param>
        private void BuildLogIndex(FileScanner scanner)
        {
            // Indexing shows a status message while it runs and sets Ready when it ends.
            UpdateStatus(Properties.Resources.BuildingLogFileIndex);
            scanner.BuildIndex();
            UpdateStatus(Properties.Resources.Ready);
        }

        /// <summary>
        /// Commits the pending filter: copies every *_new array into the applied arrays, clears the
        /// Selected_* caches, resolves each combo to an ID (index i maps to array index i - 1 after
        /// the leading All entry), records the checked cases and reports the current case to the
        /// host.
        /// </summary>
        private void ApplyFilter()
        {
            // The arrays are shared, not copied; the next Populate* call allocates new *_new
            // arrays, so the committed ones are not changed later.
            solutionIDArr = solutionIDArr_new;
            solutionDescrArr = solutionDescrArr_new;
            nodeIDArr = nodeIDArr_new;
            nodeArr = nodeArr_new;
            periodIDArr = periodIDArr_new;
            periodArr = periodArr_new;
            caseIDArr = caseIDArr_new;
            caseDescrArr = caseDescrArr_new;

            selSolutions = null;
            selSolutionID = Constant.UNKNOWN_VALUE;
            if (cboSolution.SelectedIndex >= 0)
            {
                if (cboSolution.SelectedItem.ToString() == Properties.Resources.AllSolutions)
                {
                    selSolutionID = Constant.ALL;
                    modelType = NodeType.Unknown;
                }
                else
                {
                    // The model type follows the committed solution; Rows.Find requires SolutionID
                    // to be the table's primary key.
                    selSolutionID = solutionIDArr[cboSolution.SelectedIndex - 1];
                    System.Data.DataTable kpiSolModDataTable = kpiSoluModelDataSrc.GetDataTable();
                    modelType = ToNodeType((short)kpiSolModDataTable.Rows.Find(selSolutionID)["ModelTypeID"]);
                }
            }

            selPeriods = null;
            selPeriodID = Constant.UNKNOWN_VALUE;
            if (cboPeriod.SelectedIndex >= 0)
            {
                if (cboPeriod.SelectedItem.ToString() == Properties.Resources.AllPeriods)
                {
                    selPeriodID = Constant.ALL;
                }
                else
                {
                    // Example: combo items "All periods", "01-Jan", "02-Feb" with "02-Feb"
                    // selected give index 2, which maps to periodIDArr[1].
                    selPeriodID = periodIDArr[cboPeriod.SelectedIndex - 1];
                }
            }

            selNodes = null;
            selNodeID = Constant.UNKNOWN_VALUE;
            if (cboNode.SelectedIndex >= 0)
            {
                if (cboNode.SelectedItem.ToString() == Properties.Resources.AllNodes)
                {
                    selNodeID = Constant.ALL;
                }
                else
                {
                    // Node combo index i maps to nodeIDArr[i - 1], the same offset as the other
                    // combos.
                    selNodeID = nodeIDArr[cboNode.SelectedIndex - 1];
                }
            }

            selCases = null;
            selCaseIDs = null;
            // Collects checked case Tags; with nothing checked selCaseIDs stays null and
            // Selected_Cases returns null.
            TraverseTreeNodes(tvwCase, new TreeNodeTraverseAction(GetSelectedCases));
            if (selCases_new != null)
            {
                if (selCases_new.Count > 0)
                {
                    selCaseIDs = (int[])selCases_new.ToArray(typeof(int));
                }
                selCases_new = null;
            }

            if (setCurrentCase != null)
            {
                // The host receives the position of the first checked top-level case node, or 0
                // when none is checked.
                uint caseID = 0;
                foreach (TreeNode node in tvwCase.Nodes)
                {
                    if (node.Checked)
                    {
                        caseID = (uint)node.Index;
                        break;
                    }
                }
                setCurrentCase(ref caseID);
            }

            // Disable PropMMNoteForm if Statistics 
            if (showStatistic)
            {
                // Statistics mode disables the property min/max node; switching back restores it.
                FlickerFreeTreeView.Disable(FindTreeNode(TreeViewNode.PROPERTY_MINMAX_TEXT));
            }
            else
            {
                FlickerFreeTreeView.Restore(FindTreeNode(TreeViewNode.PROPERTY_MINMAX_TEXT));
            }

            btnApply.Enabled = false;
        }

        /// <summary>
        /// Creates the accumulator lazily on the first visited node, so it exists, possibly empty,
        /// after any traversal of a non-empty tree.
        /// </summary>
        private void GetSelectedCases(TreeNode node)
        {
            if (selCases_new == null)
            {
                selCases_new = new ArrayList();
            }
            if (node.Checked)
            {                
                selCases_new.Add(node.Tag);
            }
        }

        /// <summary>
        /// Used when no case has errors, so that every case ends up checked.
        /// </summary>
        private void SelectCase(TreeNode node)
        {
            node.Checked = true;
        }

        /// <summary>
        /// Applies the filter, then invalidates the loaded data in every cache and scanner and
        /// refreshes each child window. timer1_Tick also calls it with null arguments, which the
        /// handler does not use.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            try
            {
                using (new WaitCursor())
                {
                    ApplyFilter();

                    if (kpiDataSourceCache != null)
                    {
                        // This drops loaded data for the new selection; the data source itself,
                        // invalidated in ReadKpiThreadProc, is kept.
                        kpiDataSourceCache.InvalidateLoadData();
                    }
                    if (errorVectorDataSourceCache != null)
                    {
                        errorVectorDataSourceCache.InvalidateLoadData();
                    }
                    if (lpOptimizerLogScanner != null)
                    {
                        lpOptimizerLogScanner.InvalidateLoadData();
                    }
                    if (xslpControlLogScanner != null)
                    {
                        xslpControlLogScanner.InvalidateLoadData();
                    }
                    if (warnLogScanner != null)
                    {
                        warnLogScanner.InvalidateLoadData();
                    }
                    // Clearing the XML makes the next GetPDIST call fetch it for the new
                    // selection.
                    modelPDISTXml = "";

                    ChildFormsTraverseAction action = new ChildFormsTraverseAction(RefreshForm);
                    // Every open child either reloads for the new filter or, if its node is now
                    // disabled, is closed by RefreshForm.
                    TraverseChildForms(action);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.Error + ": " + ex.ToString());
            }
        }

        /// <summary>
        /// After this, the next Apply closes any open process limit min/max window in RefreshForm.
        /// </summary>
        public void DisablePCapacityNote()
        {
            FlickerFreeTreeView.Disable(FindTreeNode(TreeViewNode.PROCLIM_MINMAX_TEXT));
        }

        /// <summary>
        /// Closes a child whose tree node has become disabled, then tells any child still alive to
        /// reload its data.
        /// </summary>
        private void RefreshForm(FormChild form)
        {
            // Special handling for PCapacityMinMax
            if (FlickerFreeTreeView.IsDisabled(form.Tag as TreeNode))
            {
                form.Close();
            }
            // Close can dispose the form, so it is checked again before its data is invalidated.
            if (!form.IsDisposed)
            {
                form.InvalidateFormData();
            }
        }

        /// <summary>
        /// Only FormChild windows get the action; other MDI children are skipped.
        /// </summary>
        private void TraverseChildForms(ChildFormsTraverseAction functionPtr)
        {
            foreach (Form form in MdiChildren)
            {
                if (form is FormChild)
                {
                    functionPtr(form as FormChild);
                }
            }
        }

        /// <summary>
        /// Visits every node of the tree, starting from each root.
        /// </summary>
        private void TraverseTreeNodes(TreeView tree, TreeNodeTraverseAction functionPtr)
        {
            foreach (TreeNode node in tree.Nodes)
            {
                TraverseTreeNodes(node, functionPtr);
            }
        }

        /// <summary>
        /// Post-order: children first, then the node itself. Example: root A with children B and C
        /// is visited B, C, A.
        /// </summary>
        private void TraverseTreeNodes(TreeNode node, TreeNodeTraverseAction functionPtr)
        {
            foreach (TreeNode cNode in node.Nodes)
            {
                TraverseTreeNodes(cNode, functionPtr);
            }
            functionPtr(node);
        }

        /// <summary>
        /// The print, preview and page setup handlers forward to the active child when it is a
        /// FormChild and do nothing otherwise.
        /// </summary>
        private void menuCommandPrint_Click(object sender, EventArgs e)
        {
            FormChild child = this.ActiveMdiChild as FormChild;
            if (child != null)
            {
                child.Print();
            }
        }

        private void menuCommandPrintPreview_Click(object sender, EventArgs e)
        {
            FormChild child = this.ActiveMdiChild as FormChild;
            if (child != null)
            {
                child.PrintPreview();
            }
        }

        private void menuCommandPrintPageSetup_Click(object sender, EventArgs e)
        {
            FormChild child = this.ActiveMdiChild as FormChild;
            if (child != null)
            {
                child.PageSetup();
            }
        }

        /// <summary>
        /// Re-running AfterSelect on double-click reopens a closed window even though the selection
        /// did not change, since AfterSelect does not fire again for the same node.
        /// </summary>
        private void tvwDiagnostic_DoubleClick(object sender, EventArgs e)
        {
            TreeNode node;

            node = tvwDiagnostic.SelectedNode;
            if (node == null)
            {
                return;
            }

            TreeViewEventArgs arg = new TreeViewEventArgs(node);
            tvwDiagnostic_AfterSelect(this, arg);
        }

        /// <summary>
        /// The mode change reaches ApplyFilter, and so the child forms, only after Apply.
        /// </summary>
        private void cboxShowStatistics_CheckedChanged(object sender, EventArgs e)
        {
            DisplayType = (cboxShowStatistics.Checked) ? KPIDisplayType.Statistics : KPIDisplayType.KpiData;
            btnApply.Enabled = true;
        }

        /// <summary>
        /// Each color item flips its check and sets or clears its bit; for example unchecking Red
        /// from AllColor leaves the other flags set.
        /// </summary>
        private void menuCommandRed_Click(object sender, EventArgs e)
        {
            menuCommandRed.Checked = !menuCommandRed.Checked;
            if (menuCommandRed.Checked)
            {
                colorChoice |= ColorChoice.Red;
            }
            else
            {
                colorChoice &= ~(ColorChoice.Red);
            }
            PropagateColorChoice();
        }

        private void menuCommandYellow_Click(object sender, EventArgs e)
        {
            menuCommandYellow.Checked = !menuCommandYellow.Checked;
            if (menuCommandYellow.Checked)
            {
                colorChoice |= ColorChoice.Yellow;
            }
            else
            {
                colorChoice &= ~(ColorChoice.Yellow);
            }
            PropagateColorChoice();
        }

        private void menuCommandGreen_Click(object sender, EventArgs e)
        {
            menuCommandGreen.Checked = !menuCommandGreen.Checked;
            if (menuCommandGreen.Checked)
            {
                colorChoice |= ColorChoice.Green;
            }
            else
            {
                colorChoice &= ~(ColorChoice.Green);
            }
            PropagateColorChoice();
        }

        /// <summary>
        /// Changes color choice and all child form needs to refresh
        /// </summary>
        private void PropagateColorChoice()
        {
            // Pushes the new color flags to every open child under a wait cursor; an exception is
            // shown in a message box.
            try
            {
                using (new WaitCursor())
                {
                    ChildFormsTraverseAction action = new ChildFormsTraverseAction(UpdateColorChoice);
                    TraverseChildForms(action);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.Error + ": " + ex.ToString());
            }
        }

        /// <summary>
        /// Updates color choice
        /// </summary>
        /// <param name="form"></param>
        private void UpdateColorChoice(FormChild form)
        {
            // Only children whose flags differ are updated and redrawn, so repeated calls cost
            // nothing.
            if (!form.IsDisposed && form.ColorChoice != colorChoice)
            {
                form.ColorChoice = colorChoice;
                form.Refresh();
            }
        }

        /// <summary>
        /// Flips the check mark. With the docking manager as sender only the mark changes;
        /// otherwise the content is shown or hidden to match the new mark. The Filter and Report
        /// handlers follow the same rule.
        /// </summary>
        private void menuCommandDiagnosticTree_Click(object sender, EventArgs e)
        {
            this.menuCommandDiagnosticTree.Checked = !this.menuCommandDiagnosticTree.Checked;
            if (sender == m_dockingManager)
            {
                return;
            }
            if (this.menuCommandDiagnosticTree.Checked == true)
            {
                m_dockingManager.ShowContent(m_contentDiagnosticTree);
            }
            else
            {
                m_dockingManager.HideContent(m_contentDiagnosticTree);
            }
        }

        private void menuCommandFilter_Click(object sender, EventArgs e)
        {
            this.menuCommandFilter.Checked = !this.menuCommandFilter.Checked;
            if (sender == m_dockingManager)
            {
                return;
            }
            if (this.menuCommandFilter.Checked == true)
            {
                m_dockingManager.ShowContent(m_contentFilter);
            }
            else
            {
                m_dockingManager.HideContent(m_contentFilter);
            }
        }

        /// <summary>
        /// Runs when the user closes a docked window directly, so the View menu check marks follow.
        /// </summary>
        private void dockingManager_ContentHidden(Crownwood.Magic.Docking.Content c, System.EventArgs cea)
        {
            if (c == m_contentDiagnosticTree)
            {
                this.menuCommandDiagnosticTree.Checked = false;
            }
            else if (c == m_contentFilter)
            {
                this.menuCommandFilter.Checked = false;
            }
            else if (c == m_contentReport)
            {
                this.menuCommandReport.Checked = false;
            }
        }

        /// <summary>
        /// Mirror of ContentHidden for content that becomes visible again.
        /// </summary>
        private void dockingManager_ContentShown(Crownwood.Magic.Docking.Content c, System.EventArgs cea)
        {
            if (c == m_contentDiagnosticTree)
            {
                this.menuCommandDiagnosticTree.Checked = true;
            }
            else if (c == m_contentFilter)
            {
                this.menuCommandFilter.Checked = true;
            }
            else if (c == m_contentReport)
            {
                this.menuCommandReport.Checked = true;
            }
        }

        /// <summary>
        /// Brings selected window to the front and update window menu order
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void windowsMenu_Click(object sender, EventArgs e)
        {
            // Entries get a Tag in UpdateWindowMenu, which holds the bare window name matched here
            // and in RemoveWindowMenu.
            if (sender is MenuCommand)
            {
                string windowName;
                MenuCommand mcSender = (MenuCommand)sender;
                // The entry is moved to the top (Remove then Add, which also re-checks and
                // renumbers), and the MDI child with the same Text is then brought to the front.
                windowName = mcSender.Tag.ToString();

                //change the menu format: remove the check on the previous front menu
                for (int i = windowsMenuCmdCountDef + 1; i < menuCommandWindow.MenuCommands.Count; i++)
                {
                    if (menuCommandWindow.MenuCommands[i].Checked)
                    {
                        menuCommandWindow.MenuCommands[i].Checked = false;
                        break;
                    }
                }

                //change the menu format: remove the selected menu then reinsert it to the end
                //  and recalculate the index number for them
                //and then bring the selected window to the front(which will be detected by
                //      'childForm_Activated' event automatically changing the format)
                RemoveWindowMenu(windowName);
                AddWindowMenu(windowName);

                //bring that window to the front
                foreach (Form form in MdiChildren)
                {
                    // Child Text equals the bare name, so the first child with that text is
                    // raised.
                    if (form.Text == windowName)
                    {
                        form.BringToFront();
                        return;
                    }
                }
            }
        }

        private void childForm_Closed(object sender, System.EventArgs e)
        {
            //somehow this event was triggered after the closed session(which should be dangling),
            //but while exiting the solutionEvaluation
            //in this case the winodwCmd list has been cleaned, the mdi child list is empty, and checking null will crash the 
            //pDoctor
            if (disposing)
                return;

            //when closing child form by the ways like double clicks on 'Refiner Yield'
            //the winodw menu item will not be able to remove automatically(its own design)
            //anyway,this patch is for this scenario:

            if (sender is System.Windows.Forms.Form)
            {
                // The closed window's menu entry is removed and the form-only commands are
                // disabled; the next child to be activated turns them back on.
                RemoveWindowMenu(((System.Windows.Forms.Form)sender).Text);

                //when the last child form is gone, the right-click for other forms(such as 
                //'Diagnostic Tree') is needed to disable the items that only works for forms
                menuCommandPrint.Enabled = false;
                menuCommandPrintPreview.Enabled = false;
                menuCommandPrintPageSetup.Enabled = false;
                menuCommandCopy.Enabled = false;
                menuCommandSelectAll.Enabled = false;
            }

            // Embedded case: when no other live child remains, the host title falls back to the
            // plain solution evaluation title.
            if (parent != IntPtr.Zero)
            {
                //find the number of existing child forms, if just 1, it is the current sender ending it
                foreach (Form form in MdiChildren)
                {
                    // The closing form can still be listed in MdiChildren, so it is skipped when
                    // looking for survivors.
                    if (sender == form)
                        continue;

                    if (!form.IsDisposed)
                        return;
                }

                if (setTitle != null)
                {
                    string title = Properties.Resources.SolutionEvaluationTitle;
                    setTitle(ref title);
                }
            }
        }

        /// <summary>
        /// Supports adding and updating menu for new and activate existing (but not front) forms
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void childForm_Activated(object sender, System.EventArgs e)
        {
            //somehow this event was triggered after the closed session(which should be dangling),
            //but while exiting the solutionEvaluation
            //in this case the winodwCmd list has been cleaned, the mdi child list is empty, and checking null will crash the 
            //pDoctor
            if (disposing)
                return;

            // Moves the activated window to the top of the Window menu, selects its tree node,
            // updates the host title and sets which print and clipboard commands are available.
            if (sender is System.Windows.Forms.Form)
            {
                //change the menu format: remove the checkmark on the previous menu
                for (int i = windowsMenuCmdCountDef + 1; i < menuCommandWindow.MenuCommands.Count; i++)
                {
                    if (menuCommandWindow.MenuCommands[i].Checked)
                    {
                        menuCommandWindow.MenuCommands[i].Checked = false;
                        break;
                    }
                }

                // The window's Text is its node text, which ties together the menu entry and the
                // tree node found below.
                string windowName = ((System.Windows.Forms.Form)sender).Text;
                //change the menu format: remove the selected menu then reinsert it to the end
                //and recalculate the index number for them
                RemoveWindowMenu(windowName);
                AddWindowMenu(windowName);
                //no need to add checkmark for the selected menu because 'AddWindowMenu' will help to do so

                //select corresponding node
                TreeNode node = FindTreeNode(windowName);
                // FindTreeNode returns null when no node has that text, and then the tree
                // selection is cleared.
                tvwDiagnostic.SelectedNode = node;

                // Only an embedded form with a title callback updates the host title, as "window -
                // solution evaluation title".
                if (parent != IntPtr.Zero && setTitle != null)
                {
                    string title = windowName + " - " + Properties.Resources.SolutionEvaluationTitle;
                    setTitle(ref title);
                }

                //when entering a child form, the right-click for other forms(such as 
                //'Diagnostic Tree') is needed disabled from the items that only works for forms
                menuCommandPrint.Enabled = true;
                menuCommandPrintPreview.Enabled = true;
                menuCommandPrintPageSetup.Enabled = true;
                menuCommandCopy.Enabled = false;
                menuCommandSelectAll.Enabled = false;
                Form f = sender as Form;
                // Copy needs a selected row and Select All needs only a list view; both stay
                // disabled when the child has no list view.
                ListView lv = FindListView(f);
                if (lv != null) {
                    menuCommandCopy.Enabled = lv.SelectedItems.Count > 0;
                    menuCommandSelectAll.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the control itself if it is a ListView, else the first
        /// ListView among its descendants, else null.
        /// </summary>
        private ListView FindListView (Control ctrl)
        {
            if (ctrl is ListView) {
                return ctrl as ListView;
            }

            foreach (Control child in ctrl.Controls) {
                Control found = this.FindListView (child);
                if (found is ListView) {
                    return found as ListView;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds tree node with text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private TreeNode FindTreeNode(string text)
        {
            // Searches the diagnostic tree in pre-order by exact text and returns the first match,
            // or null when no node matches.
            foreach (TreeNode node in tvwDiagnostic.Nodes)
            {
                if (node.Text == text)
                {
                    return node;
                }
                else
                {
                    TreeNode found = FindTreeNode(node, text);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds tree node with text
        /// </summary>
        /// <param name="node"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private TreeNode FindTreeNode(TreeNode node, string text)
        {
            // Recursive helper for the search: checks each child, then that child's subtree,
            // before moving to the next sibling.
            foreach (TreeNode childNode in node.Nodes)
            {
                if (childNode.Text == text)
                {
                    return childNode;
                }
                else
                {
                    TreeNode found = FindTreeNode(childNode, text);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Closes all child forms
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuCommandCloseAll_Click(object sender, EventArgs e)
        {         
            // Each Close raises the child's Closed event, which removes its Window menu entry.
            foreach (Form form in MdiChildren)
            {
                if (!form.IsDisposed)
                {
                    form.Close();
                }
            }
        }

        /// <summary>
        /// Loads the data once the UI has been shown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopped first so the 10 ms timer cannot fire again during the long load.
            timer1.Stop();
            // On success the solution combo is filled, which cascades through the selection
            // handler, and Apply then commits the first filter.
            if (ReadKpiThreadProc())
            {
                PopulateSolutionCombobox();
                btnApply_Click(this, null);
            }
            else
            {
                // A failed load closes the form, or asks the host to close it when embedded.
                menuCommandClose_Click(this, null);
            }
        }

        private void menuCommandHelpTopics_Click(object sender, EventArgs e)
        {
            // open help file
            String pimsHelp = "\\PIMSWIN.chm";
            // The help file is expected beside the executable, and the topic is given as a path
            // inside the compiled help file.
            String currentPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            String helpFile = currentPath + pimsHelp;
            String chmFileName = "Solution_Evaluation_Overview";
            String chmFileLink = "html/" + chmFileName + ".htm";
            System.Windows.Forms.Help.ShowHelp(this, helpFile, HelpNavigator.Topic, chmFileLink);
        }

        /// <summary>
        /// Same rule as the Diagnostic Tree and Filter handlers, applied to the report content.
        /// </summary>
        private void menuCommandReport_Click(object sender, EventArgs e)
        {
            this.menuCommandReport.Checked = !this.menuCommandReport.Checked;
            if (sender == m_dockingManager)
            {
                return;
            }
            if (this.menuCommandReport.Checked == true)
            {
                m_dockingManager.ShowContent(m_contentReport);
            }
            else
            {
                m_dockingManager.HideContent(m_contentReport);
            }
        }

        #region Data Members

        /// <summary>
        /// Matches TreeNodeCollection.Add(TreeNode), which returns the new node's index, so
        /// PopulateCaseTree can call it through Control.Invoke.
        /// </summary>
        private delegate int AddDelegate(TreeNode treeNode);

        /// <summary>
        /// Action run on each node by TraverseTreeNodes.
        /// </summary>
        private delegate void TreeNodeTraverseAction(TreeNode node);

        /// <summary>
        /// Action run on each FormChild by TraverseChildForms.
        /// </summary>
        private delegate void ChildFormsTraverseAction(FormChild form);

		#endregion
    }
}
