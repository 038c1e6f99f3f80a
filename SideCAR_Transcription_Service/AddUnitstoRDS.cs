/*
 * Records billed usage by inserting one row into dbo.RequestTable per call. Each row holds the
 * client ID from application settings, the local time, a feature type and a unit count.
 */
using System;
using System.Data.SqlClient;

namespace SideCAR_Transcription_Service
{
    class AddUnitstoRDS
    {
        private static string DBServer = "licenses-db.example";
        private static string DataBase = "clientBilling";
        private static string UserName = "<db-user>";
        private static string Password = "<db-password>";

        /// <summary>
        /// Built before the type is first used; conStr exposes the same string to other code.
        /// </summary>
        private static string strConnection = "data source=" + DBServer + "; initial catalog=" + DataBase + "; User ID =" + UserName + "; password=" + Password;
        public static string conStr = strConnection;
       
        /// <summary>
        /// Opens a new connection on every call and has no try, so a failed connection or insert
        /// throws to the caller. The units value is logged before the insert, but the "Added to
        /// RDS" line is written only after the insert succeeds.
        /// </summary>
        public static void Add(String featureType, decimal units)
        {
            String ClientID = SideCAR_Transcription_Service.Properties.Settings.Default.ClientID;
            #region - Writing Data to RDS -

            string command = "INSERT INTO dbo.RequestTable (DateTime, ClientID, FeatureType, UnitsRequested) VALUES(@DateTime, @ClientID, @FeatureType, @Units)";
            using (SqlConnection constr = new SqlConnection(conStr))
            {
                using (SqlCommand cmd = constr.CreateCommand())
                {
                    cmd.Parameters.AddWithValue("@ClientID", ClientID);
                    // Local time, not UTC.
                    cmd.Parameters.AddWithValue("@DateTime", DateTime.Now);
                    cmd.Parameters.AddWithValue("@FeatureType", featureType);
                    cmd.Parameters.AddWithValue("@Units", units);

                    cmd.CommandText = command;
                    Service1.AppendLog(units.ToString());
                    constr.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            #endregion
            Service1.AppendLog("Added to RDS: "+ featureType + " UNITS: "+ units.ToString());
        }

    }
}
