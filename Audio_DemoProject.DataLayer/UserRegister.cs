/*
 * Reads and saves user registrations and FTP server settings by calling named stored procedures
 * through the inherited DAO helpers Connect, ExecuteQuery, ExecuteScalar and Disconnect. Each read
 * method builds a stored-procedure command, sometimes with one parameter, and returns the DataSet
 * it produces. The save methods first turn a list of items into a DataTable with
 * GetDataTableFromXML. They then send that table with a mode value as a table-valued parameter and
 * return the procedure's scalar result as a string, calling Disconnect in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using Audio_DemoProject.ObjectLibrary;
using System.Xml;
using Audio_DemoProject.DataAccess;

namespace Audio_DemoProject.DataLayer
{
    public class UserRegister:DAO
    {
        public DataSet GetUserList()
        {
            DataSet ds = new DataSet();
            try
            {

                Connect();

                using (SqlCommand Sqlcmd = new SqlCommand("Qry_Get_UserList"))
                {
                    Sqlcmd.CommandType = CommandType.StoredProcedure;

                    ds = ExecuteQuery(Sqlcmd);
                }

            }

            catch (Exception)
            {
                // The bare throw rethrows the original exception with its stack trace intact, so
                // the caller sees exactly what ExecuteQuery raised.
                throw;
            }
            return ds;
        }
        public string ManageUserReg(CommonEmployee objUser)
        {
            string result = "";
            try
            {
                DataTable xmlUserData;
                // The conversion runs inside the try, so the finally still calls Disconnect if
                // serialization fails.
                xmlUserData = GetDataTableFromXML(objUser.tblEmployeeList);
                // When Connect returns false, no command runs and the method returns an empty
                // string.
                if (Connect())
                {
                   
                    SqlParameter[] parameters = new SqlParameter[2];
                     // A DataTable value makes this a structured (table-valued) parameter, so the
                     // columns inferred from the serialized items are what the procedure's table
                     // input receives.
                     parameters[0] = new SqlParameter("@tblUser", xmlUserData);
                    parameters[1] = new SqlParameter("@mode", objUser.mode);

                    string StrStoreProceduree = "Qry_Save_UserRegistration";
                    using (SqlCommand sqlcmnd = new SqlCommand(StrStoreProceduree))
                    {
                        sqlcmnd.Parameters.AddRange(parameters);
                        sqlcmnd.CommandType = CommandType.StoredProcedure;

                        result = ExecuteScalar(sqlcmnd);
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
            finally
            {
                Disconnect();
            }
            return result;
        }

        /// <summary>
        /// Round-trips the list through XML. XmlSerializer writes a root element with one child
        /// element per item, and DataSet.ReadXml infers a table from those repeated elements, with
        /// one row per item and a column for each simple-valued member. The first inferred table is
        /// returned; if the XML yields no table, an empty table with no columns comes back instead.
        /// </summary>
        public DataTable GetDataTableFromXML<T>(List<T> data)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            DataTable table = new DataTable();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<T>));
            xmlSerializer.Serialize(xw, data);
            StringReader sr = new StringReader(sw.ToString());
            DataSet ds = new DataSet();
            ds.ReadXml(sr);
            if (ds != null && ds.Tables.Count > 0)
            {
                table = ds.Tables[0];
            }
            return table;
        }

        public DataSet GetUserList1(string userid)
        {
            DataSet ds = new DataSet();
            try
            {

                Connect();

                using (SqlCommand Sqlcmd = new SqlCommand("Qry_Get_UserEdit"))
                {
                    SqlParameter[] parameters = new SqlParameter[1];
                    // Convert.ToInt32 turns "12" into 12 and null into 0, and throws
                    // FormatException for text such as "abc" before any database call is made.
                    parameters[0] = new SqlParameter("@id", Convert.ToInt32(userid));

                    Sqlcmd.Parameters.AddRange(parameters);
                    Sqlcmd.CommandType = CommandType.StoredProcedure;

                    ds = ExecuteQuery(Sqlcmd);
                }

            }

            catch (Exception)
            {
                throw;
            }
            return ds;
        }

        public string ManageUserReg(AudioEvents objaudio)
        {
            string result = "";
            try
            {
            }
            finally
            {
                Disconnect();
            }
            return result;
        }

        public DataSet GetServerSetting()
        {
            DataSet ds = new DataSet();
            try
            {

                Connect();

                // Follows the same pattern as GetUserList and returns the procedure's result sets
                // as they come back.
                using (SqlCommand Sqlcmd = new SqlCommand("Qry_FTP_ServerList"))
                {
                    Sqlcmd.CommandType = CommandType.StoredProcedure;

                    ds = ExecuteQuery(Sqlcmd);
                }

            }

            catch (Exception)
            {
                throw;
            }
            return ds;
        }

        public string ManageServerSetting(CommonServerSetting objSetting)
        {
            string result = "";
            DataTable xmlSettingData;
            // Unlike ManageUserReg, this conversion sits outside the try, so an exception here
            // leaves the method without reaching the finally's Disconnect.
            xmlSettingData = GetDataTableFromXML<tblServerSetting>(objSetting.tblServerSettingList);
            try
            {
                if (Connect())
                {

                    SqlParameter[] parameters = new SqlParameter[2];
                    parameters[0] = new SqlParameter("@tblFTPServerSettings", xmlSettingData);
                    // The mode is forwarded unchanged, and its meaning is decided by the stored
                    // procedure.
                    parameters[1] = new SqlParameter("@mode", objSetting.mode);

                    string StrStoreProceduree = "Qry_Save_FTPSettings";
                    using (SqlCommand sqlcmnd = new SqlCommand(StrStoreProceduree))
                    {
                        sqlcmnd.Parameters.AddRange(parameters);
                        sqlcmnd.CommandType = CommandType.StoredProcedure;

                        result = ExecuteScalar(sqlcmnd);
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
            finally
            {
                Disconnect();
            }
            return result;
        }

        public DataSet GetServerSetting1(string serverId)
        {
            DataSet ds = new DataSet();
            try
            {

                Connect();

                using (SqlCommand Sqlcmd = new SqlCommand("Qry_Get_FTPServer_Edit"))
                {
                    SqlParameter[] parameters = new SqlParameter[1];
                    // Uses the same conversion as GetUserList1: the text id must parse as an int,
                    // and null gives 0.
                    parameters[0] = new SqlParameter("@id", Convert.ToInt32(serverId));

                    Sqlcmd.Parameters.AddRange(parameters);
                    Sqlcmd.CommandType = CommandType.StoredProcedure;

                    ds = ExecuteQuery(Sqlcmd);
                }

            }

            catch (Exception)
            {
                throw;
            }
            return ds;
        }

        public DataSet GetAllowReName(string Friendlyname)
        {
            DataSet ds = new DataSet();
            try
            {

                Connect();

                using (SqlCommand Sqlcmd = new SqlCommand("Qry_Get_AllowReName"))
                {
                    SqlParameter[] parameters = new SqlParameter[1];
                    // The friendly name is passed as given, with its SQL type inferred from the
                    // string value.
                    parameters[0] = new SqlParameter("@FriendlyName", Friendlyname);

                    Sqlcmd.Parameters.AddRange(parameters);
                    Sqlcmd.CommandType = CommandType.StoredProcedure;

                    ds = ExecuteQuery(Sqlcmd);
                }

            }

            catch (Exception)
            {
                throw;
            }
            return ds;
        }

        public DataSet GetFriendlyName()
        {
            DataSet ds = new DataSet();
            try
            {

                Connect();

                // Takes no parameters, and whatever the procedure returns is passed back as the
                // DataSet.
                using (SqlCommand Sqlcmd = new SqlCommand("Qry_Get_FTPFriendlyName"))
                {
                    Sqlcmd.CommandType = CommandType.StoredProcedure;

                    ds = ExecuteQuery(Sqlcmd);
                }

            }

            catch (Exception)
            {
                throw;
            }
            return ds;
        }
    }
}
