/*
 * Sits between callers and the data layer: each method forwards one request to LoginDataManager or
 * UserRegister and hands back its DataSet or string. Login results become an EmployeeInfo, where a
 * first-cell message starting with a known error prefix sets an error flag instead of a role. Read
 * methods for users and server settings rethrow data-layer failures, while the Manage methods
 * catch them and return the exception text as their result string. No call order is needed, and
 * objLogin is the only state kept between calls.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.Common;
using Audio_DemoProject.ObjectLibrary;
using System.Transactions;
using Audio_DemoProject.DataLayer;

namespace Audio_DemoProject.Business
{
    /// <summary>
    /// Every method except ValidateUser and the audio getters creates its own UserRegister; only
    /// objLogin is shared per instance.
    /// </summary>
    public class BO
    {
        LoginDataManager objLogin = new LoginDataManager();
        /// <summary>
        /// Method to validate user
        /// </summary>
        public EmployeeInfo ValidateUser(EmployeeInfo userObj)
        {
            // A data-layer error is thrown by ValidateUser, before any error flag can be set.
            DataTable dt = objLogin.ValidateUser(userObj);
            // Returned unchanged when the table has no rows, so the caller gets an EmployeeInfo
            // whose HasError, ErrMessage and UserRole this method never set.
            EmployeeInfo resObj = new EmployeeInfo();
            if (dt.Rows.Count > 0)
            {
                // Only the first column of the first row is checked, and it is trimmed first, so a
                // cell holding " Invalid user " still matches the Invalid prefix.
                string message = dt.Rows[0][0].ToString().Trim();
                if (message.StartsWith("Enter Correct") || message.StartsWith("Invalid"))
                {
                    resObj.HasError = true;
                    resObj.ErrMessage = message;
                }
                else
                    resObj = (from x in dt.AsEnumerable()
                              select new EmployeeInfo()
                              {
                                  // Field<string> yields null for a DBNull role, and formatting
                                  // null with {0} gives an empty string, so UserRole is never null
                                  // on this path.
                                  UserRole = string.Format("{0}", x.Field<string>("UserRole")),
                                  HasError = false,
                                  ErrMessage = string.Empty
                              }).FirstOrDefault();
            }
            return resObj;
        }

        /// <summary>
        /// Both audio getters pass the data manager's DataSet straight through and let any
        /// exception reach the caller unchanged.
        /// </summary>
        public DataSet GetAudioData()
        {
            return objLogin.Get_Audio_Details();
        }

        public DataSet GetAudio_XmlData(string AudioId)
        {
            return objLogin.GetAudio_XmlData(AudioId);
        }

        public DataSet GetUserList()
        {
            DataSet ds = new DataSet();
            UserRegister objman = new DataLayer.UserRegister();
            try
            {
                ds = objman.GetUserList();
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the message, without the
                // original exception type or stack trace. The other DataSet getters below rethrow
                // the same way.
                throw new Exception(ex.Message);
            }
            return ds;
        }
        public string ManageUserRegistration(CommonEmployee objUser)
        {
            UserRegister objRegUser = new DataLayer.UserRegister();
            string msg = "";
            try
            {
                msg = objRegUser.ManageUserReg(objUser);
            }
            catch (Exception ex)
            {
                // A failure comes back in the same string as a normal result, so the caller can
                // only tell them apart by reading the text. ManageAudio and ManageServerSetting
                // follow the same pattern.
                msg = ex.Message;
            }
            return msg;
        }
        public DataSet GetUserList1(string userid)
        {
            DataSet ds = new DataSet();
            UserRegister objman = new DataLayer.UserRegister();
            try
            {
                ds = objman.GetUserList1(userid);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return ds;
        }
        
        public string ManageAudio(AudioEvents objaudio)
        {
            UserRegister objeventman = new DataLayer.UserRegister();
            string msg = "";
            try
            {
                msg = objeventman.ManageUserReg(objaudio);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }
        public DataSet GetServerSetting()
        {
            DataSet ds = new DataSet();
            UserRegister objman = new DataLayer.UserRegister();
            try
            {
                ds = objman.GetServerSetting();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return ds;
        }
        public string ManageServerSetting(CommonServerSetting objSetting)
        {
            UserRegister objRegUser = new DataLayer.UserRegister();
            string msg = "";
            try
            {
                msg = objRegUser.ManageServerSetting(objSetting);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }
        public DataSet GetServerSetting1(string serverId)
        {
            DataSet ds = new DataSet();
            UserRegister objman = new DataLayer.UserRegister();
            try
            {
                // serverId is forwarded as given, so a null or empty value reaches the data layer
                // without any check here.
                ds = objman.GetServerSetting1(serverId);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return ds;
        }
        public DataSet GetAllowReName(string Friendlyname)
        {
            DataSet ds = new DataSet();
            UserRegister objman = new DataLayer.UserRegister();
            try
            {
                // Friendlyname is passed through unchanged, and what the returned DataSet holds is
                // decided entirely by the data layer.
                ds = objman.GetAllowReName(Friendlyname);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return ds;
        }
        public DataSet GetFriendlyName()
        {
            DataSet ds = new DataSet();
            UserRegister objman = new DataLayer.UserRegister();
            try
            {
                ds = objman.GetFriendlyName();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return ds;
        }
    }
}
