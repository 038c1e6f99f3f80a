#region using....
using System;
using System.Text;
using System.Xml.Serialization;
using System.Data.SqlClient;
#endregion

namespace Audio_DemoProject.DataAccess
{
    /// <summary>
    /// This class exclusively handles the exceptions for DAO and its dirived classes
    /// </summary>
    public class DAOException : System.Exception
    {
        /// <summary>
        /// Constructor that maps exception dependencies
        /// </summary>
        /// <param name="message">Message of exception</param>
        /// <param name="sqlEx">SQL Server error message</param>
        public DAOException(String message, SqlException sqlEx)
            : base(message, sqlEx)
        {
        }

        /// <summary>
        /// Public method returning error messages.
        /// </summary>
        /// <returns>String containing message or message list.</returns>
        public override string ToString()
        {
            string result = null;

            // A null SqlException can be passed to the constructor; base.ToString() then gives the
            // message alone.
            if (InnerException is SqlException)
            {
                StringBuilder buffer = new StringBuilder(InnerException.ToString());
                buffer.Append("\r\nErrors Collection:\r\n");
                SqlException ex = (SqlException)InnerException;

                // Enumerate through the error collection, pulling off the information specified above.
                for (int index = 0; index < ex.Errors.Count; index++)
                {
                    SqlError err = ex.Errors[index];
                    // The line number follows the procedure name.
                    buffer.AppendFormat("Index: #{0} ErrorCode: {1}, Proc: {2}:{3}, {4}\r\n",
                        index, err.Number, err.Procedure, err.LineNumber, err.ToString());
                }
                result = buffer.ToString();
            }
            else if (InnerException != null)
            {
                result = InnerException.ToString();
            }
            else
            {
                result = base.ToString();
            }
            return result;
        }

        /// <summary>
        /// The method fetches errors sent from SQL Server
        /// </summary>
        /// <returns>error messages</returns>
        public SqlErrorCollection GetSqlErrors()
        {
            // Gives null when the exception was built with a null SqlException.
            if (InnerException is SqlException)
            {
                return ((SqlException)InnerException).Errors;
            }
            return null;
        }


        /// <summary>
        /// The method checks for the error message from a SQL Server
        /// </summary>
        /// <param name="errorNumber">Error code is sent by SQL Server</param>
        /// <returns>true if an error message is received from the SQL Server</returns>
        public bool CheckForErrorNumber(int errorNumber)
        {
            bool result = false;
            SqlErrorCollection errors = GetSqlErrors();
            if (errors != null)
            {

                // Returns true if any error in the collection matches, even when several errors
                // were raised.
                foreach (SqlError error in errors)
                {
                    if (error.Number == errorNumber)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The method checks for the specific error code from a SQL Server
        /// </summary>
        /// <param name="errorNumber">Error code sent by the SQL Server</param>
        /// <returns>true if the error message returned is as same as errorCode</returns>
        public bool CheckForSingleErrorNumber(int errorNumber)
        {
            bool result = false;
            SqlErrorCollection errors = GetSqlErrors();
            // An exception without a SqlException has no errors and gives false. The method is
            // true only when the matching error is the sole error.
            if (errors != null && errors.Count == 1)
            {
                result = (errors[0].Number == errorNumber);
            }
            return result;
        }
    }

}
