namespace DorraBex.DataModel
{
    /// <summary>
    /// The logged-in doctor's settings, shared by the whole client; the fields stay empty until
    /// the host program sets them.
    /// </summary>
    public class PersonalCfg
    {
        private static PersonalCfg cfg;
        public string docid = "";
        public string hospitaljid = "";

        /// <summary>
        /// Lazily created with no locking.
        /// </summary>
        public static PersonalCfg getPersonalCfg()
        {
            if (cfg == null)
            {
                cfg = new PersonalCfg();
            }
            return cfg;
        }

        private PersonalCfg()
        {
        }
    }
}
