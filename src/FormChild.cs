using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// Base for report windows. It hosts lvwMM, printing and page setup, and runs either as an MDI
    /// child or embedded as a control when IsControlForm is true. Refresh is declared new virtual,
    /// so a call through a plain Control reference reaches Control.Refresh, not the override.
    /// </summary>
    public class FormChild : System.Windows.Forms.Form, IDisposable
    {
        public event System.EventHandler FormDataChanged;

        public event System.EventHandler<EventArgs> SelectedIndexChanged;

        public event System.EventHandler<EventArgs> Click;

        public event System.EventHandler<EventArgs> DoubleClick;

        public event WindowMaximizeChanged WindowMaximizedChanged;

        /// <summary>
        /// Attribute: IsControlForm
        /// Description:
        ///     Get/set if the formChild is a control
        /// </summary>
        public bool IsControlForm { get; set; } = false;

        /// <summary>
        /// Created in a field initializer so it exists before derived constructors run their
        /// InitializeComponent.
        /// </summary>
        protected FlickerFreeListView lvwMM = new FlickerFreeListView();
        private PrintDocument printDocument;
        /// <summary>
        /// A cloned copy, so this form can change number formatting without touching the thread's
        /// culture.
        /// </summary>
        protected NumberFormatInfo numberFormat = (NumberFormatInfo)Thread.CurrentThread.CurrentCulture.NumberFormat.Clone();
        protected IStatusSubscriber subscriber;

        /// <summary>
        /// Member: colorChoice
        /// Description:
        ///     What colors will be shown.
        /// </summary>
        protected ColorChoice colorChoice = ColorChoice.AllColor;

        /// <summary>
        /// PrintPage is wired to the virtual Print, so each derived form draws its own pages. The
        /// list events are forwarded only in control mode.
        /// </summary>
        protected FormChild()
        {
            printDocument = new PrintDocument();
            printDocument.PrintPage += new PrintPageEventHandler(this.Print);

            this.lvwMM.SelectedIndexChanged += new System.EventHandler(this.lvwMM_SelectedIndexChanged);
            this.lvwMM.DoubleClick += new System.EventHandler(this.lvwMM_DoubleClick);
            this.lvwMM.Click += new System.EventHandler(this.lvwMM_Click);

            // default   
            IsControlForm = false;
        }

        private void lvwMM_Click(object sender, EventArgs e)
        {
            // List clicks are re-raised to the host only when the form is embedded as a control.
            if (IsControlForm && Click != null) Click(sender, e);
        }

        private void lvwMM_DoubleClick(object sender, EventArgs e)
        {
            if (IsControlForm && DoubleClick != null) DoubleClick(sender, e);
        }

        private void lvwMM_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsControlForm && SelectedIndexChanged != null) SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Attribute: ColorChoice
        /// Description:
        ///     Get/set what colors can be shown.
        /// </summary>
        public ColorChoice ColorChoice
        {
            get
            {
                return this.colorChoice;
            }
            set
            {
                this.colorChoice = value;
            }
        }

        /// <summary>
        /// Notifies that the form data changed and refreshes the form.
        /// </summary>
        public void InvalidateFormData()
        {
            // Raises FormDataChanged and then refreshes the form.
            OnFormDataChanged();
        }

        public IStatusSubscriber Subscriber
        {
            set
            {
                subscriber = value;
            }
        }

        #region IPrint methods

        /// <summary>
        /// Method: Print()
        /// Description:
        /// Print the form
        ///
        /// Parameters:
        ///     none
        /// Returns:
        ///     none
        /// </summary>
        public void Print()
        {
            // The document's PrintPage handler is the virtual Print, so nothing prints unless a
            // derived form overrides it.
            PrintDialog printDialog = new PrintDialog();
            printDialog.Document = printDocument;

            if (printDialog.ShowDialog() == DialogResult.OK)
            {
                printDocument.PrintController = new PrintControllerWithStatusDialog(new StandardPrintController());
                printDocument.Print();
            }
        }

        /// <summary>
        /// Method: PrintPreview()
        /// Description:
        /// Displays the print preview wndow for the form
        ///
        /// Parameters:
        ///     none
        /// Returns:
        ///     none
        /// </summary>
        public void PrintPreview()
        {
            // Preview renders through the same document and handler as printing.
            PrintPreviewDialog printPreviewDialog = new PrintPreviewDialog();
            printPreviewDialog.Document = printDocument;
            printDocument.PrintController = null;
            printPreviewDialog.WindowState = FormWindowState.Maximized;
            printPreviewDialog.ShowDialog();
            printPreviewDialog.Dispose();
        }

        /// <summary>
        /// Method: PageSetup()
        /// Description:
        /// Displays the page setup dialog so the user may set the page
        /// properties of what will be printed.
        ///
        /// Parameters:
        ///     none
        /// Returns:
        ///     none
        /// </summary>
        public void PageSetup()
        {
            // Printer settings are copied back only when the dialog is confirmed.
            PageSetupDialog pageSetupDialog = new PageSetupDialog();
            pageSetupDialog.Document = printDocument;

            if (pageSetupDialog.ShowDialog() == DialogResult.OK)
            {
                printDocument.PrinterSettings = pageSetupDialog.PrinterSettings;
            }
        }

        /// <summary>
        /// Method: Refresh()
        /// Description:
        /// Refresh it's contents
        ///
        /// Parameters:
        /// Returns:
        /// 	none
        /// </summary>
        public virtual new void Refresh()
        {
        }

        /// <summary>
        /// Method: CreateDataSource()
        /// Description:
        ///     Create a datasource for this form.
        ///
        /// Parameters:
        ///     none
        /// Returns:
        ///     none
        /// </summary>
        protected virtual void CreateDataSource()
        {
        }

        /// <summary>
        /// Method: Print()
        /// Description:
        /// This method will be called when the form is required to print itself.
        ///
        /// Parameters:
        ///     object sender - The sender of the message; not used.
        ///     PrintPageEventArgs e - Contains info about the print page, and used for printing.
        /// Returns:
        ///     none
        /// </summary>
        protected virtual void Print(object sender, PrintPageEventArgs e)
        {

        }

        /// <summary>
        /// send form data experienced an change
        /// </summary>
        protected virtual void OnFormDataChanged()
        {
            // Control.Invoke runs the handlers on the UI thread with this form as sender and
            // EventArgs.Empty. They finish before Refresh runs.
            if (FormDataChanged != null)
            {
                Invoke(FormDataChanged);
            }

            Refresh();
        }

        /// <summary>
        /// Draws a centered title and then labeled lines for solutions, the model (single-plant
        /// only), cases and periods (multi-period only). Each line is as tall as the taller of its
        /// label and value. Returns the margin bounds shifted below the header.
        /// </summary>
        protected static Rectangle PrintHeader(string title,
            PrintPageEventArgs e, FormChild form)
        {
            Graphics g = e.Graphics;

            FontFamily family = FontFamily.GenericSansSerif;

            Font titleFont = new Font(family, 10, FontStyle.Bold);
            Font printFont = new Font(family, 8, FontStyle.Regular);

            StringFormat format = new StringFormat();

            // measure the prefixes and the title
            SizeF size;

            SizeF caseWidth = g.MeasureString("Case(s): ", printFont, e.MarginBounds.Width,
                format);
            SizeF solutionWidth = g.MeasureString("Solution(s): ", printFont, e.MarginBounds.Width,
                format);
            SizeF titleHeight = g.MeasureString(title, titleFont,
                e.MarginBounds.Width, format);

            //
            // Title
            //
            RectangleF titleRect = new RectangleF(e.MarginBounds.Location.X,
                e.MarginBounds.Location.Y, e.MarginBounds.Width, titleHeight.Height);
            // The title spans the full margin width. The first line below it starts 2 units lower,
            // after the title height.
            format.Alignment = StringAlignment.Center;
            g.DrawString(title, titleFont, Brushes.Black, titleRect, format);

            // increment the size for drawing the margin header
            size = new SizeF(e.MarginBounds.Width, titleHeight.Height + 2);

            //
            // Solutions
            //
            PointF solutionPoint = new PointF(e.MarginBounds.Location.X,
                e.MarginBounds.Location.Y + titleRect.Height);
            // Each label is drawn at the left margin. Its value starts one unit past the label's
            // measured width and wraps within the width that is left.
            RectangleF solutionPrefixRect = new RectangleF(solutionPoint, solutionWidth);
            format.Alignment = StringAlignment.Near;
            g.DrawString("Solution(s): ", printFont,
                Brushes.Black, solutionPrefixRect, format);

            // now print the solutions
            // increment the x point by the width of Solutions
            string solutionsStr = "";
            Hashtable solutions = form.MdiParent.Selected_Solutions;
            if (solutions != null)
            {
                int[] keys = new int[solutions.Count];
                string[] values = new string[solutions.Count];

                solutions.Keys.CopyTo(keys, 0);
                solutions.Values.CopyTo(values, 0);

                // Sorting the keys with the values attached lists the entries in key order.
                Array.Sort(keys, values);

                foreach (string value in values)
                {
                    if (solutionsStr != "") solutionsStr += ", ";
                    solutionsStr += value;
                }
            }

            // the remainder of the width should be for the solutions string
            SizeF solutionSize = g.MeasureString(
                solutionsStr, printFont, e.MarginBounds.Width - (int)(solutionWidth.Width + 1), format);
            PointF solutionStrPoint = new PointF(e.MarginBounds.Location.X + (int)(solutionWidth.Width + 1),
                solutionPoint.Y);
            RectangleF solutionRect = new RectangleF(solutionStrPoint, solutionSize);
            format.Alignment = StringAlignment.Near;
            g.DrawString(solutionsStr, printFont, Brushes.Black, solutionRect, format);

            // increment the size for drawing the margin header
            size = new SizeF(size.Width, size.Height +
                (solutionPrefixRect.Height <= solutionRect.Height ? solutionRect.Height : solutionPrefixRect.Height));

            // Multi-plant models skip the model line.
            if (!Global.IsMultiPlantModel(form.MdiParent.ModelType))
            {
                //
                // Node Selections / Model
                //
                SizeF modelWidth = g.MeasureString("Model: ", printFont, e.MarginBounds.Width,
                    format);

                PointF modelPoint = new PointF(e.MarginBounds.Location.X, e.MarginBounds.Location.Y+size.Height);
                RectangleF nodeSelectionsPrefixRect = new RectangleF(modelPoint, modelWidth);

                format.Alignment = StringAlignment.Near;
                g.DrawString("Model: ", printFont,
                    Brushes.Black, nodeSelectionsPrefixRect, format);

                //      print the node selections
                //      increment the x point by the width of Model
                string nodeSelectionsStr = "";
                Hashtable nodes = form.MdiParent.Selected_Nodes;
                if (nodes != null)
                {
                    int[] keys = new int[nodes.Count];
                    Node[] values = new Node[nodes.Count];

                    nodes.Keys.CopyTo(keys, 0);
                    nodes.Values.CopyTo(values, 0);

                    Array.Sort(keys, values);

                    foreach (Node value in values)
                    {
                        if (nodeSelectionsStr != "") nodeSelectionsStr += ", ";
                        nodeSelectionsStr += value.Description;
                    }
                }

                //      the remainder of the width should be for the node selections string
                SizeF nodeSelectionsSize = g.MeasureString(
                    nodeSelectionsStr, printFont, e.MarginBounds.Width - (int)(modelWidth.Width + 1), format);
                PointF nodeSelectionsStrPoint = new PointF(e.MarginBounds.Location.X + (int)(modelWidth.Width + 1),
                    modelPoint.Y);
                RectangleF nodeSelectionsRect = new RectangleF(nodeSelectionsStrPoint, nodeSelectionsSize);
                format.Alignment = StringAlignment.Near;
                g.DrawString(nodeSelectionsStr, printFont, Brushes.Black, nodeSelectionsRect, format);

                // increment the size for drawing the margin header
                size = new SizeF(size.Width, size.Height +
                    (nodeSelectionsPrefixRect.Height <= nodeSelectionsRect.Height ? nodeSelectionsRect.Height : nodeSelectionsPrefixRect.Height));
            }

            //
            // Cases
            //
            PointF casePoint = new PointF(e.MarginBounds.Location.X, e.MarginBounds.Location.Y + size.Height);
            RectangleF caseRect = new RectangleF(casePoint, caseWidth);
            format.Alignment = StringAlignment.Near;
            g.DrawString("Case(s): ", printFont,
                Brushes.Black, caseRect, format);

            // now print the cases
            // increment the x point by the width of Cases
            string caseStr = "";
            Hashtable cases = form.MdiParent.Selected_Cases;
            if (cases != null)
            {
                int[] keys = new int[cases.Count];
                string[] values = new string[cases.Count];

                cases.Keys.CopyTo(keys, 0);
                cases.Values.CopyTo(values, 0);

                Array.Sort(keys, values);

                for (int i = 0; i < values.Length; i++)
                {
                    if (caseStr != "") caseStr += ", ";
                    // Each case is printed as its key, a dash and its name, for example "3 -
                    // Base".
                    caseStr += keys[i] + " - " + values[i];
                }
            }

            // the remainder of the width should be for the cases string
            SizeF caseSize = g.MeasureString(
                caseStr, printFont, e.MarginBounds.Width - (int)(caseWidth.Width + 1), format);
            PointF caseStrPoint = new PointF(e.MarginBounds.Location.X + (int)(caseWidth.Width + 1),
                casePoint.Y);
            RectangleF caseValuesRect = new RectangleF(caseStrPoint, caseSize);
            format.Alignment = StringAlignment.Near;
            g.DrawString(caseStr, printFont, Brushes.Black, caseValuesRect, format);

            // increment the size for drawing the margin header
            size = new SizeF(size.Width, size.Height +
                (caseRect.Height <= caseValuesRect.Height ? caseValuesRect.Height : caseRect.Height));

            if (Global.IsMultiPeriodModel(form.MdiParent.ModelType))
            {

                SizeF periodWidth = g.MeasureString("Periods(s): ", printFont, e.MarginBounds.Width,
                    format);

                PointF periodPoint = new PointF(e.MarginBounds.Location.X, e.MarginBounds.Location.Y + size.Height);
                RectangleF periodSelectionsPrefixRect = new RectangleF(periodPoint, periodWidth);

                format.Alignment = StringAlignment.Near;
                g.DrawString("Periods(s): ", printFont,
                    Brushes.Black, periodSelectionsPrefixRect, format);

                //      print the period selections
                //      increment the x point by the width of Periods
                string periodSelectionsStr = "";
                Hashtable periods = form.MdiParent.Selected_Periods;
                if (periods != null)
                {
                    int[] keys = new int[periods.Count];
                    Period[] values = new Period[periods.Count];

                    periods.Keys.CopyTo(keys, 0);
                    periods.Values.CopyTo(values, 0);

                    Array.Sort(keys, values);

                    foreach (Period value in values)
                    {
                        if (periodSelectionsStr != "") periodSelectionsStr += ", ";
                        periodSelectionsStr += value.Tag + " - " + value.Description;
                    }
                }

                //      the remainder of the width should be for the period selections string
                SizeF periodSelectionsSize = g.MeasureString(
                    periodSelectionsStr, printFont,
                    e.MarginBounds.Width - (int)(periodWidth.Width + 1), format);
                PointF periodSelectionsStrPoint = new PointF(e.MarginBounds.Location.X + (int)(periodWidth.Width + 1),
                    periodPoint.Y);
                RectangleF periodSelectionsRect = new RectangleF(periodSelectionsStrPoint, periodSelectionsSize);
                format.Alignment = StringAlignment.Near;
                g.DrawString(periodSelectionsStr, printFont, Brushes.Black, periodSelectionsRect, format);

                // increment the size for drawing the margin header
                size = new SizeF(size.Width, size.Height +
                    (periodSelectionsPrefixRect.Height <= periodSelectionsRect.Height ? periodSelectionsRect.Height : periodSelectionsPrefixRect.Height));
            }

            //
            // shift the print area below the header so the form
            // is printed without clobbering the header
            //
            Rectangle rect = e.MarginBounds;
            // Leaves 4 units below the header. Example: a 60-unit header moves the top down by 64
            // and shrinks the height by 64.
            rect.Y += (int)size.Height + 4;
            rect.Height -= (int)size.Height + 4;

            titleFont.Dispose();
            printFont.Dispose();
            format.Dispose();
            return rect;
        }

        #endregion IPrint methods

        /// <summary>
        /// Attribute: MdiParent
        /// Description:
        ///     Database containing information to be displayed
        /// </summary>
        public FormMain MdiParent
        {
            // Hides Form.MdiParent. A standalone window returns its real MDI parent cast to
            // FormMain, and an embedded one returns the stored controlMain. IsControlForm must be
            // set before this is assigned, since the setter picks its target by that flag.
            get
            {
                if (!IsControlForm) return (FormMain)base.MdiParent;
                else return controlMain;
            }

            set
            {
                if (IsControlForm) controlMain = value;
                else base.MdiParent = value;
            }
        }

        FormMain controlMain;

        protected override void OnSizeChanged(EventArgs e)
        {
            // Fires on every size change, not only on maximize or restore, so handlers can receive
            // the same state repeatedly.
            if (WindowMaximizedChanged != null)
                WindowMaximizedChanged(WindowState == FormWindowState.Maximized);

            base.OnSizeChanged(e);
        }

        /// <summary>
        /// clean up the selections
        /// </summary>
        public void ClearSelections()
        {
            lvwMM.SelectedItems.Clear();
        }

        public virtual void Dispose()
        {
            base.Dispose(true);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormChild));
            this.SuspendLayout();
            // 
            // FormChild
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "FormChild";
            this.ResumeLayout(false);

        }
    }
}
