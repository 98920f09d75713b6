// Stand-in for DevExpress WinForms controls (DevExpress.XtraEditors), which no registry serves.
// Plain Windows Forms underneath; only the members the wait dialog uses are here.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    /// <summary>
    /// A progress bar that runs a marquee until it is removed.
    /// </summary>
    public class MarqueeProgressBarControl : ProgressBar, ISupportInitialize
    {
        public MarqueeProgressBarControl()
        {
            Style = ProgressBarStyle.Marquee;
        }

        public ISupportInitialize Properties { get { return this; } }

        public object EditValue { get; set; }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>
    /// Placeholder: the wait dialog names this namespace but uses nothing from it.
    /// </summary>
    public class DXErrorProvider : Component
    {
    }
}
