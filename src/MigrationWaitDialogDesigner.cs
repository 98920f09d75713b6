/*
 * Shows a wait form with a message and a marquee bar, and closes it only when a caller-supplied
 * callback says so. On load it applies the caption and message, starts a polling timer, and
 * centres itself over the main window of a NIPackageManager process if one is running. Each timer
 * tick pauses the timer, asks the callback, and then either closes the form or restarts the timer.
 * Alt+F4 is marked handled, and the control box is hidden, so the callback is the intended way to
 * close.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    public partial class MigrationWaitDialogDesigner : XtraForm
    {
        #region Private Fields

        private readonly string text;
        private readonly string caption;
        /// <summary>
        /// Polled on every timer tick; a true result closes the form.
        /// </summary>
        private readonly QueryForClose queryForClose;

        #endregion Private Fields

        #region Delegates

        public delegate bool QueryForClose();

        #endregion Delegates

        #region Public Constructors

        public MigrationWaitDialogDesigner(string text, string caption, QueryForClose queryForClose)
            : this(text, caption, queryForClose, null)
        {
        }

        public MigrationWaitDialogDesigner(string text, string caption, QueryForClose queryForClose, Form owner)
        {
            // Checked before InitializeComponent, so a null callback throws before any controls
            // are built.
            this.queryForClose = queryForClose ?? throw new ArgumentNullException("queryForClose");
            InitializeComponent();
            this.text = text;
            this.caption = caption;
            StartPosition = FormStartPosition.WindowsDefaultLocation;
            Owner = owner;
        }

        #endregion Public Constructors

        #region Private Constructors

        /// <summary>
        /// Builds only the controls, leaving text, caption and callback unset.
        /// </summary>
        private MigrationWaitDialogDesigner()
        {
            InitializeComponent();
        }

        #endregion Private Constructors

        #region Private Methods

        private void WaitDialogDesigner_Load(object sender, EventArgs e)
        {
            // A null or empty caption keeps the title set in InitializeComponent.
            if (!string.IsNullOrEmpty(caption))
            {
                Text = caption;
            }
            lblText.Text = text;
            // Polling starts only once the form has loaded, so the first query runs after the
            // dialog exists on screen.
            tmrCloseQuery.Enabled = true;

            var processes = Process.GetProcessesByName("NIPackageManager");
            if (processes.Any())
            {
                var hWnd = processes[0].MainWindowHandle;
                NativeMethods.Rect lpRect = default(NativeMethods.Rect);
                NativeMethods.GetWindowRect(hWnd, ref lpRect);
                // Centres on the first matching process's window, e.g. Left 100, Right 900 and
                // width 394 give X = (100 + 900 - 394) / 2 = 303.
                Location = new System.Drawing.Point((lpRect.Left + lpRect.Right - this.Width) / 2, (lpRect.Top + lpRect.Bottom - this.Height) / 2);
            }
        }

        private void WaitDialogDesigner_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 is marked handled, leaving closing to the callback.
            if (e.Alt && e.KeyCode == Keys.F4)
            {
                e.Handled = true;
            }
        }

        private void TmrCloseQuery_Tick(object sender, EventArgs e)
        {
            // Disabled first so no further tick runs while the callback is being evaluated; it is
            // re-enabled only if the form stays open.
            tmrCloseQuery.Enabled = false;
            if (queryForClose())
            {
                Close();
            }
            else
            {
                tmrCloseQuery.Enabled = true;
            }
        }

        #endregion Private Methods
    }
}
