using System.Resources;

namespace pu_PrijsUpdater.My.Resources
{
    /// <summary>
    /// The strings of Resources.resx. Updates is the SQL script in Updates.sql that runs on every
    /// database, one statement a line.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager mResourceManager;
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (mResourceManager == null)
                {
                    mResourceManager = new ResourceManager("pu_PrijsUpdater.My.Resources", typeof(Resources).Assembly);
                }
                return mResourceManager;
            }
        }

        internal static string Updates
        {
            get
            {
                return ResourceManager.GetString("Updates");
            }
        }
    }
}
