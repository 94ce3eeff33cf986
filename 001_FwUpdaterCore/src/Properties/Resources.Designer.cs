namespace FwUpdaterCore.Properties
{
    /// <summary>
    /// Strongly-typed access to the strings in Resources.resx.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("FwUpdaterCore.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static string UtilityForHpSystemUsesOnly
        {
            get { return ResourceManager.GetString("UtilityForHpSystemUsesOnly"); }
        }
    }
}
