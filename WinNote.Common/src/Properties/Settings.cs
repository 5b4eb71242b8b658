/*
 * Exposes one read-only application-scoped setting, the Jet OLE DB connection string, through a
 * single synchronized shared instance.
 */
using System.Configuration;

namespace WinNote.Common.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The default keeps a {0} format item where the database path goes.
        /// </summary>
        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.ConnectionString)]
        [DefaultSettingValue("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}")]
        public string storeConnUser
        {
            get { return (string)this["storeConnUser"]; }
        }
    }
}
