/*
 * Persists the app's settings through ApplicationSettingsBase. User-scoped values are read and
 * written through the indexer and saved per user. The database connection values are
 * application-scoped and read-only, and come from the exe's config or their defaults. Callers
 * share the one Default instance and persist changes with Save.
 */
using System.Configuration;

namespace SideCARMultiChannel.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its settings are accessed under a lock from any
        /// thread.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        // Mono writes a user setting that was not assigned in this run as an empty value.
        public override void Save()
        {
            // Reading and reassigning each user-scoped value, stored or default, marks it as set
            // in this run, so base.Save writes all of them; application-scoped entries are left
            // out because Save does not write them.
            foreach (SettingsProperty p in Properties)
                if (p.Attributes[typeof(UserScopedSettingAttribute)] != null)
                    this[p.Name] = this[p.Name];
            base.Save();
        }

        [UserScopedSetting, DefaultSettingValue("local")]
        public string LicensingMethod { get { return (string)this["LicensingMethod"]; } set { this["LicensingMethod"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool displayTL { get { return (bool)this["displayTL"]; } set { this["displayTL"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool useDefPort { get { return (bool)this["useDefPort"]; } set { this["useDefPort"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int language_index { get { return (int)this["language_index"]; } set { this["language_index"] = value; } }

        [UserScopedSetting, DefaultSettingValue("DeviceDetails")]
        public string UseforTL { get { return (string)this["UseforTL"]; } set { this["UseforTL"] = value; } }

        [ApplicationScopedSetting, DefaultSettingValue("localhost")]
        public string SQLipaddress { get { return (string)this["SQLipaddress"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("sql2012")]
        public string SQLdatabaseName { get { return (string)this["SQLdatabaseName"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("AudioService")]
        public string InitialCatalog { get { return (string)this["InitialCatalog"]; } }

        // The database account is given in the exe's config (applicationSettings), not in the code.
        [ApplicationScopedSetting]
        public string SQLuser { get { return (string)this["SQLuser"]; } }

        [ApplicationScopedSetting]
        public string SQLpassword { get { return (string)this["SQLpassword"]; } }
    }
}
