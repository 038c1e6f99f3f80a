/*
 * Runs three stored-procedure reads through the inherited DAO helpers: checking a user's name and
 * password, listing audio entries, and loading one audio item's XML data by id. Each method calls
 * Connect, builds a command with GetNewCommand, adds any string parameters, sets the procedure
 * name and passes the command to ExecuteQuery. A MyException is rewrapped in a plain Exception
 * whose message is the CallError text, with the original kept as the inner exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Audio_DemoProject.DataAccess;
using Audio_DemoProject.ObjectLibrary;

namespace Audio_DemoProject.DataLayer
{
   public class LoginDataManager : DAO
    {
        /// <summary>
        /// A MyException is passed on with its formatted error text.
        /// </summary>
        public DataTable ValidateUser(EmployeeInfo userObj)
        {
            DataTable Loginuser = null;
            DataSet user = null;
            try
            {
                Connect();
                using (SqlCommand cmd = GetNewCommand())
                {
                    AddStringParameter(cmd, "@UserName", userObj.Username);
                    AddStringParameter(cmd, "@Password", userObj.Password);
                    cmd.CommandText = "Qry_ValidateUser";
                    user = ExecuteQuery(cmd);
                }
                // Only the first result table is handed back. If the query returns a DataSet with
                // no tables, this index throws, and that exception is not rewrapped because only
                // MyException is caught.
                Loginuser = user.Tables[0];


            }
            catch (MyException myex)
            {
                throw new Exception(myex.CallError(myex.Message), myex);
            }

            return Loginuser;
        }
        /// <summary>
        /// A MyException is passed on with its formatted error text, as are other exceptions.
        /// </summary>
        public DataSet Get_Audio_Details()
        {
            DataSet audioData = null;
            try
            {
                Connect();
                using (SqlCommand cmd = GetNewCommand())
                {                    
                    cmd.CommandText = "Qry_GetAudio_WebList";
                    audioData = ExecuteQuery(cmd);
                }
            }
            catch (MyException myex)
            {
                // Any exception other than MyException is not caught here and reaches the caller
                // as it was thrown.
                throw new Exception(myex.CallError(myex.Message), myex);
            }
            return audioData;
        }
        public DataSet GetAudio_XmlData(string Audio_Id)
        {
            DataSet audioData = null;
            try
            {
                Connect();
                using (SqlCommand cmd = GetNewCommand())
                {   
                    AddStringParameter(cmd, "@AudioId", Audio_Id);                    
                    cmd.CommandText = "QRY_LoadAudioXml_ByAudioId";
                    audioData = ExecuteQuery(cmd);
                }
            }
            catch (MyException myex)
            {
                throw new Exception(myex.CallError(myex.Message), myex);
            }
            return audioData;
        }



    }
}
