// Stand-in for DevExpress skinning (DevExpress.LookAndFeel, DevExpress.Skins), which no registry
// serves. It keeps the skin names of registered assemblies and which one a look and feel uses;
// it draws nothing.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Skins
{
    public class SkinManager
    {
        private readonly HashSet<string> skinNames = new HashSet<string>();

        public static SkinManager Default { get; } = new SkinManager();

        /// <summary>
        /// Each public class of a skin assembly in DevExpress.UserSkins names a skin.
        /// </summary>
        public void RegisterAssembly(Assembly assembly)
        {
            lock (skinNames)
                skinNames.UnionWith(assembly.GetExportedTypes().Where(t => t.Namespace == "DevExpress.UserSkins").Select(t => t.Name));
        }

        internal bool IsRegistered(string skinName)
        {
            lock (skinNames)
                return skinNames.Contains(skinName);
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        private const string DefaultSkinName = "DevExpress Style";

        private string skinName = DefaultSkinName;

        public UserLookAndFeel(object ownerControl)
        {
        }

        public static UserLookAndFeel Default { get; } = new UserLookAndFeel(null);

        /// <summary>
        /// A skin that no registered assembly holds is not found, and the default skin stays.
        /// </summary>
        public string SkinName
        {
            get { return skinName; }
            set { skinName = Skins.SkinManager.Default.IsRegistered(value) ? value : DefaultSkinName; }
        }

        public void Assign(UserLookAndFeel source)
        {
            skinName = source.skinName;
        }
    }
}
