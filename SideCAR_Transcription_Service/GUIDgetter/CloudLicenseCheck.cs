/*
 * Loads this client's license row from a SQL Server table into static fields and stamps a check-in
 * time on that row. RetVal then returns a field only when the stored machine GUID equals this
 * machine's. Initialize must run before RetVal, because RetVal only reads the fields that
 * Initialize fills.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace GUIDgetter
{
    class CloudLicenseCheck
    {
        public static string CheckSum;
        public static string Channels;
        public static string StoredGUID;
        public static string MachineGUID;
        public static string Expiration;
        public static string Demo;



        private static string DBServer = "licenses-db.example";
        private static string DataBase = "activeLicenses";
        private static string UserName = "<db-user>";
        private static string Password = "<db-password>";

        private static string strConnection = "data source=" + DBServer + "; initial catalog=" + DataBase + "; User ID =" + UserName + "; password=" + Password;
        public static string conStr = strConnection;
        /// <summary>
        /// Read from settings once, when the static fields initialize, so later changes to the
        /// setting are not seen here.
        /// </summary>
        public static string ClientID = SideCAR_Transcription_Service.Properties.Settings.Default.ClientID;

        #region - Getting Information from DB -
        public static void Initialize()
        {
            // Reads the Windows machine GUID from the 64-bit registry view. If the Cryptography
            // key is missing, OpenSubKey returns null and this line throws out of Initialize.
            MachineGUID = (string)Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography").GetValue("MachineGuid");

            string command = "SELECT CheckSum, Channels, MachineGUID, Expiration, Demo FROM dbo.ActiveLicenses WHERE ClientID = @ClientID";
            using (SqlConnection constr = new SqlConnection(conStr))
            {
                using (SqlCommand cmd = constr.CreateCommand())
                {
                    cmd.Parameters.AddWithValue("@ClientID", ClientID);

                    cmd.CommandText = command;
                    constr.Open();
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        // If several rows match the client ID, the last one read wins. If none
                        // match, the fields keep their earlier values, which are null on the first
                        // run.
                        while (rdr.Read())
                        {
                            CheckSum = rdr["CheckSum"].ToString();
                            Channels = rdr["Channels"].ToString();
                            StoredGUID = rdr["MachineGUID"].ToString();
                            Expiration = rdr["Expiration"].ToString();
                            Demo = rdr["Demo"].ToString();
                        }
                    }
                }
            }

            DateTime dt = DateTime.Now;
            string format = "MM-dd-yyyy HH:mm:ss";

            // Stamps the check-in as a month-day-year string with 24-hour time, over a second
            // connection. This runs even when no license row was found, in which case the update
            // changes no row.
            string command2 = "Update dbo.ActiveLicenses set LatestCheckin=@LatestCheckin where ClientID = @ClientID ";
            using (SqlConnection constr = new SqlConnection(conStr))
            {
                using (SqlCommand cmd = constr.CreateCommand())
                {
                    cmd.Parameters.AddWithValue("@ClientID", ClientID);
                    cmd.Parameters.AddWithValue("@LatestCheckin", dt.ToString(format));

                    cmd.CommandText = command2;
                    constr.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            Console.WriteLine("LatestCheckin updated to: " + dt.ToString(format));
        }
        #endregion
        #region - Delivering Information to csharp file -
        /// <summary>
        /// Returns the named field, or Channels and CheckSum joined by a dash for
        /// "Channels-CheckSum" (Channels "4" and CheckSum "abc" give "4-abc"). An unknown name, or
        /// a stored GUID that differs from the machine GUID in any character including letter case,
        /// gets the not-licensed message. Before Initialize both GUIDs are null and therefore
        /// equal, so the field's null comes back instead of the message.
        /// </summary>
        public static string RetVal(string val)
        {
            if (StoredGUID == MachineGUID && val == "Channels-CheckSum")
            {
                
                return Channels + "-" + CheckSum;
            }
            if (StoredGUID == MachineGUID && val == "Channels")
            {
                return Channels;
            }
            if (StoredGUID == MachineGUID && val == "CheckSum")
            {
                return CheckSum;
            }
         
            if (StoredGUID == MachineGUID && val == "Expiration")
            {
               
                return Expiration;
            }
            if (StoredGUID == MachineGUID && val == "Demo")
            {
               
                return Demo;
            }
            if (StoredGUID == MachineGUID && val == "StoredGUID")
            {
                return StoredGUID;
            }
            return "Product not licensed or license expired.";
        }
        #endregion
    }
}
