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

            // Throws NullReferenceException when InnerException is null, because a null
            // SqlException can be passed to the constructor. The null check in the else branch is
            // therefore never reached with null.
            if (InnerException.GetType() == typeof(SqlException))
            {
                StringBuilder buffer = new StringBuilder(InnerException.ToString());
                buffer.Append("\r\nErrors Collection:\r\n");
                SqlException ex = (SqlException)InnerException;

                // Enumerate through the error collection, pulling off the information specified above.
                for (int index = 0; index < ex.Errors.Count; index++)
                {
                    SqlError err = ex.Errors[index];
                    // err.Number is printed twice, once as the error code and once after the
                    // procedure name.
                    buffer.AppendFormat("Index: #{0} ErrorCode: {1}, Proc: {2}:{3}, {4}\r\n",
                        index, err.Number, err.Procedure, err.Number, err.ToString());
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
            // Throws NullReferenceException when the exception was built with a null SqlException.
            // A SqlException subclass would also give null here, because the type check is exact.
            if (InnerException.GetType() == typeof(SqlException))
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
            // An exception without a SqlException makes errors null and this line throws. The
            // method is true only when the matching error is the sole error.
            if (errors.Count == 1)
            {
                result = (errors[0].Number == errorNumber);
            }
            return result;
        }
    }

}
