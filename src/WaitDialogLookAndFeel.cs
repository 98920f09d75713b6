using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.UserSkins;
using System;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    public static class WaitDialogLookAndFeel
    {
        #region Private Fields

        /// <summary>
        /// One look-and-feel per thread, so each UI thread builds and skins its own instance on
        /// first use.
        /// </summary>
        [ThreadStatic]
        private static UserLookAndFeel lookAndFeelInternal;

        #endregion Private Fields

        #region Private Properties and Indexers

        private static UserLookAndFeel LookAndFeel
        {
            get
            {
                if (lookAndFeelInternal == null)
                {
                    // The skin assembly must be registered before the skin name is set, or
                    // "VlmSkin" would not be found.
                    SkinManager.Default.RegisterAssembly(typeof(VlmSkin).Assembly);
                    lookAndFeelInternal = new UserLookAndFeel(null);
                    lookAndFeelInternal.SkinName = "VlmSkin";
                }
                return lookAndFeelInternal;
            }
        }

        #endregion Private Properties and Indexers

        #region Public Methods

        /// <summary>
        /// Sets the theme for the default DevExpress look and feel component. The form-level user look and feel
        /// component will inherit its parameters from the default look and feel component at runtime if no settings
        /// are configured for this user look and feel component.
        /// </summary>
        public static void SetDefaultLookAndFeel()
        {
            // Copies the skin settings onto the default look and feel, which form-level look and
            // feel components without their own settings inherit.
            UserLookAndFeel.Default.Assign(LookAndFeel);
        }

        #endregion Public Methods
    }
}
