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
    /// A progress bar that keeps moving while its form is open. Mono draws no marquee without
    /// visual styles, so the bar fills again and again instead.
    /// </summary>
    public class MarqueeProgressBarControl : ProgressBar, ISupportInitialize
    {
        private readonly Timer marqueeTimer = new Timer { Interval = 50 };

        public MarqueeProgressBarControl()
        {
            marqueeTimer.Tick += (sender, e) => Value = (Value + 5) % (Maximum + 1);
            marqueeTimer.Start();
        }

        public ISupportInitialize Properties { get { return this; } }

        public object EditValue { get; set; }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                marqueeTimer.Dispose();
            base.Dispose(disposing);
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
