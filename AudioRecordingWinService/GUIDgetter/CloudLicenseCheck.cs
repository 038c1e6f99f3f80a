/*
 * Reads this machine's license row from a separate license database and hands back one field of
 * it, but only when the row's stored machine GUID matches the MachineGuid value in the local
 * registry. RetVal does the whole lookup on every call and leaves the row in static fields shared
 * by all callers. A mismatch or an unknown field name returns a fixed not-licensed message instead
 * of a value.
 */
using System.Data.SqlClient;

namespace GUIDgetter
{
    class CloudLicenseCheck
    {

        public static string CheckSum;
        public static string Channels;
        public static string StoredGUID;
        public static string Expiration;


        private static string DBServer = "license-db.example";
        private static string DataBase = "activeLicenses";
        private static string UserName = "<USERNAME>";
        private static string Password = "<PASSWORD>";
        
        private static string strConnection = "data source=" + DBServer + "; initial catalog=" +
                       DataBase + "; User ID =" + UserName + "; password=" + Password;

        public static string conStr = strConnection;
        /// <summary>
        /// Comes from a user-scoped setting and selects the row queried below.
        /// </summary>
        public static string ClientID = AudioRecordingWinService.Properties.Settings.Default.ClientID;
        public static string MachineGUID;

        public static string RetVal(string val)
        {
            // Opening the 64-bit registry view reads the same MachineGuid whether the process runs
            // as 32-bit or 64-bit.
            Microsoft.Win32.RegistryKey localMachineHive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            Microsoft.Win32.RegistryKey cryptographyKey = localMachineHive.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");

            MachineGUID = (string)cryptographyKey.GetValue("MachineGuid");

            string sql = "SELECT CheckSum, Channels, MachineGUID, Expiration FROM dbo.ActiveLicenses WHERE ClientID = @ClientID";

            using (var con = new SqlConnection(conStr))
            {
                using (var cmd = con.CreateCommand())
                {
                    cmd.Parameters.AddWithValue("@ClientID", ClientID);
                    cmd.CommandText = sql;
                    con.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        // When several rows share the ClientID, the fields end up holding the last
                        // row read; when none match, they keep whatever an earlier call stored.
                        while (reader.Read())
                        {
                            CheckSum = reader["CheckSum"].ToString();
                            Channels = reader["Channels"].ToString();
                            StoredGUID = reader["MachineGUID"].ToString();
                            Expiration = reader["Expiration"].ToString();
                        }
                    }
                }
            }

            if(StoredGUID == MachineGUID)
            {
                // For example, Channels 4 with CheckSum X returns "4-X".
                if(val == "Channels-CheckSum")
                {
                    return Channels + "-" + CheckSum;
                }
                else if (val == "Channels")
                {
                    return Channels;
                }
                else if (val == "CheckSum")
                {
                    return CheckSum;
                }
                else if (val == "StoredGUID")
                {
                    return StoredGUID;
                }
                else if(val == "Expiration")
                {
                    return Expiration;
                }
            }
            return "Product not licensed or license expired.";
        }
    }
}
