#region using....
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Permissions;
using System.Configuration;
using System.Xml;
#endregion

namespace Audio_DemoProject.DataAccess
{
    /// <summary>
    ///  Objec that creates a database connection and provides standard data access functionality
    /// </summary>
    public class DAO : IDisposable
    {
        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public DAO()
        {
            // Only the connection string is read here; no database connection is opened until a
            // method calls Connect.
            InitClass();
        }
        #endregion

        #region Member Fields
        private SqlConnection _mainConnection;
        private SqlTransaction _trans;
        private string _connectionString;
        private bool _isDisposed;
        #endregion

        #region protected properties
        protected SqlConnection MainConnection
        {
            get { return _mainConnection; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Every command starts as a stored-procedure call bound to the current connection. That
        /// connection may be a closed placeholder, so the execute methods rebind it after Connect.
        /// </summary>
        protected SqlCommand GetNewCommand()
        {
            try
            {
                SqlCommand command = new SqlCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.Connection = _mainConnection;
                return command;
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in GetNewCommand", sqlEx);
            }
        }

        /// <summary>
        /// The method creates a SQLCommand object and executes that command
        /// </summary>
        ///  <param name="command">SQLCommand object containing SP or SQL query to be executed</param>
        protected void ExecuteNonQuery(SqlCommand command)
        {
            try
            {
                if (Connect())
                {
                    // The command is rebound here because Connect may have replaced
                    // _mainConnection since the command was created.
                    command.Connection = _mainConnection;
                    command.Transaction = _trans;
                    command.ExecuteNonQuery();
                }
                else
                    throw new Exception("Failed to connect to database");
            }
            catch (SqlException sqlEx)
            {
                // SQL errors leave as a plain Exception with the SqlException inside, not as
                // DAOException, so callers that catch DAOException miss them here.
                throw new Exception(sqlEx.Message, sqlEx);
            }
            finally
            {
                Disconnect();
            }
        }
        public string ExecuteNonQueryString(SqlCommand sqlCmd)
        {
            try
            {
                if (Connect())
                {
                    sqlCmd.Connection = _mainConnection;
                    sqlCmd.Transaction = _trans;
                    int result = 0;
                    // ExecuteNonQuery returns -1 when SET NOCOUNT ON is in effect or for
                    // statements that report no row count; SQL errors arrive as SqlException.
                    result = sqlCmd.ExecuteNonQuery();
                    // Result strings use "&^" to separate the message from its status word, so
                    // callers can split on that marker. Success means one or more rows affected,
                    // or a procedure that ran without error and reported no row count.
                    if (result > 0 || result == -1)
                        return "Saved Successfully! &^ Success";
                    else
                        return "Data was not saved &^ Error";
                }
                else
                    return "Failed to connect to database &^ Error";
            }
            catch (SqlException)
            {
                // SQL errors are swallowed and reported only as a string here. The SqlException
                // details are lost.
                return "Exception in ExecuteQuery &^ Error";
            }
            finally
            {
                Disconnect();
            }
        }
        public string ExecuteScalar(SqlCommand sqlCmd)
        {
            try
            {
                if (Connect())
                {
                    sqlCmd.Connection = _mainConnection;
                    sqlCmd.Transaction = _trans;
                    // A query that returns no rows (null) or a DBNull result gives an empty string.
                    return Convert.ToString(sqlCmd.ExecuteScalar());
                }
                else
                    return "Failed to connect to database &^ Error";
            }
            catch (SqlException sqlEx)
            {
                // Only the message text survives. The inner SqlException and its error collection
                // are dropped.
                throw new Exception(sqlEx.Message);
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// The method creates a SQLCommand object and executes that command as a dataset
        /// </summary>
        ///  <param name="command">SQLCommand object containing SP or SQL query to be executed</param>
        protected DataSet ExecuteQuery(SqlCommand command)
        {
            try
            {
                if (Connect())
                {
                    command.Connection = _mainConnection;
                    command.Transaction = _trans;
                    // The timeout is in seconds: 200 here against the SqlCommand default of 30.
                    command.CommandTimeout = 200;
                    SqlDataAdapter mySqlDataAdapter = new SqlDataAdapter(command);
                    DataSet myDataSet = new DataSet();
                    // Fill adds one DataTable per result set, named Table, Table1 and so on,
                    // because no mappings are given.
                    mySqlDataAdapter.Fill(myDataSet);
                    return myDataSet;
                }
                else
                    throw new Exception("Failed to connect to database");
            }
            catch (SqlException sqlEx)
            {
                throw new Exception("Exception in ExecuteQuery", sqlEx);
            }
            finally
            {
                Disconnect();
            }
        }

        protected DataSet ExecuteQuery_WithTimOut(SqlCommand command)
        {
            try
            {
                if (Connect())
                {
                    command.Connection = _mainConnection;
                    command.Transaction = _trans;
                    // Same as ExecuteQuery, but waits up to 600 seconds (ten minutes) before
                    // timing out.
                    command.CommandTimeout = 600;
                    SqlDataAdapter mySqlDataAdapter = new SqlDataAdapter(command);
                    DataSet myDataSet = new DataSet();
                    mySqlDataAdapter.Fill(myDataSet);
                    return myDataSet;
                }
                else
                    throw new Exception("Failed to connect to database");
            }
            catch (SqlException sqlEx)
            {
                throw new Exception("Exception in ExecuteQuery", sqlEx);
            }
            finally
            {
                Disconnect();
            }
        }


        /// <summary>
        /// The method creates a SQLCommand object and executes that command typed dataset
        /// </summary>
        /// <param name="command">SQLCommand object containing SP or SQL query to be executed</param>
        /// <param name="ds">Dataset that the query results will fill</param>
        /// <param name="tableMappings">A SqlDataAdapter.TableMappings.</param>
        protected void ExecuteQuery(SqlCommand command, DataSet ds, System.Data.Common.DataTableMappingCollection tableMappings)
        {
            try
            {
                if (Connect())
                {
                    command.Connection = _mainConnection;
                    command.Transaction = _trans;
                    SqlDataAdapter mySqlDataAdapter = new SqlDataAdapter(command);
                    // Each mapping is moved, not copied, because a DataTableMapping can belong to
                    // only one collection. The caller's collection is empty afterwards.
                    while (tableMappings.Count > 0)
                    {
                        System.Data.Common.DataTableMapping mapping = tableMappings[0];
                        tableMappings.Remove(mapping);
                        mySqlDataAdapter.TableMappings.Add(mapping);
                    }
                    // Fills the caller's typed DataSet in place. Existing rows are merged by
                    // primary key where one is defined.
                    mySqlDataAdapter.Fill(ds);
                }
                else
                    throw new Exception("Failed to connect to database");
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in ExecuteQuery", sqlEx);
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Executes the given SqlCommand object that is expected to have ExecuteXmlReader functionality.
        /// </summary>
        /// <param name="command">The SqlCommand object to be executed.  Calls SqlCommand.ExecuteXmlQuery()</param>
        /// <returns>The XmlReader object containing the return values.</returns>
        protected XmlReader ExecuteXmlQuery(SqlCommand command)
        {
            XmlReader xr = null;
            try
            {
                if (Connect())
                {
                    command.Connection = _mainConnection;
                    command.Transaction = _trans;
                    // The connection stays open for the returned XmlReader; the next Disconnect or
                    // Dispose closes it. It is closed here only when no reader is returned.
                    xr = command.ExecuteXmlReader();
                }
                else
                    throw new Exception("Failed to connect to database");
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in ExecuteXmlQuery", sqlEx);
            }
            finally
            {
                if (xr == null)
                    Disconnect();
            }
            return xr;
        }

        /// <summary>
        /// Executes the given SqlCommand object that is expected to return a SqlDataReader.
        /// Additional notes: C# requires adding a using block around the DataReader to guarantee
        /// it is closed and disposed.  VB does not have this as an option.
        /// </summary>
        /// <param name="command">The SqlCommand object to be executed.  Calls SqlCommand.ExecuteReader()</param>
        /// <returns>The SqlDataReader object containing the results.</returns>
        /// <remarks>Remember to call the datareader's Close() method and use Dispose() as well
        /// when done processing.  This will guarantee the database connection pool does not quickly
        /// run out of connections.</remarks>
        protected SqlDataReader ExecuteReader(SqlCommand command)
        {
            SqlDataReader reader = null;
            try
            {
                // The connection stays open for the returned reader; the next Disconnect or Dispose
                // closes it. It is closed here only when no reader is returned.
                if (Connect())
                {
                    command.Connection = _mainConnection;
                    command.Transaction = _trans;
                    reader = command.ExecuteReader();
                }
                else
                    throw new Exception("Failed to connect to database");
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in ExecuteReader", sqlEx);
            }
            finally
            {
                if (reader == null)
                    Disconnect();
            }
            return reader;
        }

        /// <summary>
        /// The method adds a standard string parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddStringParameter(SqlCommand command, string paramName, string paramValue)
        {
            AddStringParameter(command, paramName, paramValue, false);
        }

        protected void AddStringInputOutputParameter(SqlCommand command, string paramName, string paramValue)
        {
            AddStringInputOutputParameter(command, paramName, paramValue, false);
        }

        /// <summary>
        /// The method adds a standard string parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        /// <param name="emptyStringIsNull">Should empty strings be null.</param>
        protected void AddStringParameter(SqlCommand command, string paramName, string paramValue, bool emptyStringIsNull)
        {
            try
            {
                // An input parameter with DbType.String maps to nvarchar, and its size is inferred
                // from the value.
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.String;
                if (paramValue == null)
                    myParam.Value = DBNull.Value;
                else
                {
                    // Only an exact empty string counts as empty here. Whitespace is sent as it
                    // is.
                    if (emptyStringIsNull && paramValue == String.Empty)
                        myParam.Value = DBNull.Value;
                    else
                        myParam.Value = paramValue;
                }
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddStringParameter", sqlEx);
            }
        }

        protected void AddStringInputOutputParameter(SqlCommand command, string paramName, string paramValue, bool emptyStringIsNull)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.String;
                myParam.Size = 100;
                // The value set below is sent to the procedure, and the result written back is
                // kept, limited to 100 characters.
                myParam.Direction = ParameterDirection.InputOutput;
                if (paramValue == null)
                    myParam.Value = DBNull.Value;
                else
                {
                    if (emptyStringIsNull && paramValue == String.Empty)
                        myParam.Value = DBNull.Value;
                    else
                        myParam.Value = paramValue;
                }
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddStringParameter", sqlEx);
            }
        }

        protected void AddStringParameter(SqlCommand command, string paramName, System.Guid paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.String;
                // Guid.Empty is sent as SQL NULL. Any other Guid is sent as its 36-character "D"
                // format string, for example "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx".
                if (paramValue.Equals(Guid.Empty))
                    myParam.Value = DBNull.Value;
                else
                    myParam.Value = paramValue.ToString();
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddStringParameter", sqlEx);
            }
        }



        /// <summary>
        /// The method creates an output string parameter object with 100 chars and adds it to the SQLCommadn object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        protected void AddStringOutputParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.String;
                // Output strings must have a Size. Values longer than 100 characters are cut to
                // 100 when read back.
                myParam.Value = String.Empty;
                myParam.Size = 100;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddStringOutputParameter", sqlEx);
            }
        }

        protected void AddStringOutputParameter(SqlCommand command, string paramName, int size)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.String;
                myParam.Value = String.Empty;
                myParam.Size = size;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddStringOutputParameter", sqlEx);
            }
        }

        protected void AddStringInputOutputParameter(SqlCommand command, string paramName, int size)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                // The direction is Output, so the empty initial value is not passed in despite the
                // method name.
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.String;
                myParam.Value = String.Empty;
                myParam.Size = size;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddStringOutputParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds a standard integer parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddIntParameter(SqlCommand command, string paramName, int? paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.Int32;
                // A null int? is sent as DBNull.Value, so the procedure receives NULL; a null
                // reference would leave the parameter unsupplied.
                myParam.Value = (object)paramValue ?? DBNull.Value;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddIntParameter", sqlEx);
            }
        }
        protected void AddIntInputOutputParameter(SqlCommand command, string paramName, int? paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                // A null input value is sent as NULL, as in AddIntParameter.
                myParam.Direction = ParameterDirection.InputOutput;
                myParam.DbType = DbType.Int32;
                myParam.Value = (object)paramValue ?? DBNull.Value;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddIntOutputParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds an output integer parameter to the command object
        /// On return that paramter will hold the value
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        protected void AddIntOutputParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.Int32;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddIntOutputParameter", sqlEx);
            }
        }

        protected void AddReturnParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                // A stored procedure's return value is always an int, so reading this parameter
                // gives a boxed int even though its type is declared as String.
                myParam.Direction = ParameterDirection.ReturnValue;
                myParam.DbType = DbType.String;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddIntOutputParameter", sqlEx);
            }
        }
        protected void AddIntReturnParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.ReturnValue;
                myParam.DbType = DbType.Int32;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddIntReturnParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds a standard uint parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddUIntParameter(SqlCommand command, string paramName, uint paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                // Int64 holds every uint value, for example 4294967295, which would overflow
                // Int32.
                myParam.DbType = DbType.Int64;
                myParam.Value = paramValue;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddUIntParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds an output uint parameter to the command object
        /// On return that paramter will hold the value
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        protected void AddUIntOutputParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.Int64;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddUIntOutputParameter", sqlEx);
            }
        }


        /// <summary>
        /// The method adds a standard long parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddLongParameter(SqlCommand command, string paramName, long? paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.Int64;
                // A null long? is sent as NULL, as in AddIntParameter.
                myParam.Value = (object)paramValue ?? DBNull.Value;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddLongParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds an output long parameter to the command object
        /// On return that paramter will hold the value
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        protected void AddLongOutputParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.Int64;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddLongOutputParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds a standard Bool parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddBoolParameter(SqlCommand command, string paramName, bool paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.Boolean;
                myParam.Value = paramValue;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddBoolParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds a standard Bool parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddBoolParameter(SqlCommand command, string paramName, bool? paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.Boolean;
                // A null bool? is sent as NULL, as in AddIntParameter.
                myParam.Value = (object)paramValue ?? DBNull.Value;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddBoolParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds an output bool parameter to the command object
        /// On return that paramter will hold the value
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        protected void AddBoolOuputParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.Boolean;
                // Output parameters ignore the value set on them, so true is not passed to the
                // procedure.
                myParam.Value = true;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddBoolOuputParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds a standard decimal parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddDecimalParameter(SqlCommand command, string paramName, decimal? paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.Decimal;
                // Precision and scale are inferred from the value, so the fractional digits sent
                // depend on the decimal given. A null decimal? is sent as NULL.
                myParam.Value = (object)paramValue ?? DBNull.Value;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddDecimalParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds an output decimal parameter to the command object
        /// On return that paramter will hold the value
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        protected void AddDecimalOutputParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.Decimal;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddDecimalOutputParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds a decimal return parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        protected void AddDecimalReturnParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.ReturnValue;
                myParam.DbType = DbType.Decimal;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddDecimalReturnParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds a standard DateTime parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddDateTimeParameter(SqlCommand command, string paramName, DateTime? paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.DateTime;
                // A null DateTime? is sent as NULL, as in AddIntParameter. The SQL datetime type
                // accepts nothing earlier than 1753-01-01, so DateTime.MinValue fails.
                myParam.Value = (object)paramValue ?? DBNull.Value;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddDateTimeParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds an output DateTime parameter to the command object
        /// On return that paramter will hold the value
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        protected void AddDateTimeOutputParameter(SqlCommand command, string paramName, System.DateTime paramValue)
        {
            try
            {
                // paramValue is not used. The parameter only receives a value back from the
                // procedure.
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.DateTime;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddDateTimeOutputParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds a standard Guid parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddGuidParameter(SqlCommand command, string paramName, System.Guid paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.Guid;
                // Guid.Empty is sent as SQL NULL, so an all-zero Guid can never be stored through
                // this method.
                if (paramValue.Equals(Guid.Empty))
                    myParam.Value = DBNull.Value;
                else
                    myParam.Value = paramValue;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddGuidParameter", sqlEx);
            }
        }

        protected void AddGuidOutputParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.Guid;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddGuidOutputParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method adds a standard XML parameter to the command object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        /// <param name="paramValue">Value of the parameter</param>
        protected void AddXmlParameter(SqlCommand command, string paramName, string paramValue)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.DbType = DbType.Xml;
                myParam.Value = paramValue;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddXmlParameter", sqlEx);
            }
        }

        /// <summary>
        /// The method creates an output XML parameter object and adds it to the SQLCommadn object
        /// </summary>
        /// <param name="command">SQLCommand object to which the parameter will be added</param>
        /// <param name="paramName">Name of the parameter as it will appear in the DB</param>
        protected void AddXmlOutputParameter(SqlCommand command, string paramName)
        {
            try
            {
                IDbDataParameter myParam = command.CreateParameter();
                myParam.ParameterName = paramName;
                myParam.Direction = ParameterDirection.Output;
                myParam.DbType = DbType.Xml;
                command.Parameters.Add(myParam);
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in AddXmlOutputParameter", sqlEx);
            }
        }
        #endregion

        #region Transaction Methods
        /// <summary>
        /// Begins a new database transaction.
        /// </summary>
        public void BeginTransaction()
        {
            // Only one transaction per DAO instance at a time; CommitTransaction and
            // RollbackTransaction reset _trans to null.
            if (_trans != null)
                throw new Exception("Trying to create trnascation when one already exists");
            else
            {
                if (Connect())
                {
                    // The execute methods attach the pending transaction to each command, as a
                    // SqlCommand run on a connection with a pending transaction must have its
                    // Transaction property set.
                    _trans = _mainConnection.BeginTransaction();
                    return;
                }
                else
                    throw new Exception("Failed to connect to database");
            }

        }


        /// <summary>
        /// Commits the current database transaction.
        /// </summary>
        public void CommitTransaction()
        {
            // Does nothing when no transaction was begun. The finished transaction is cleared and
            // the connection it kept open is closed.
            if (_trans != null)
            {
                _trans.Commit();
                _trans = null;
                Disconnect();
            }
        }


        /// <summary>
        /// Rolls back a transaction from a pending state.
        /// </summary>
        public void RollbackTransaction()
        {
            if (_trans != null)
            {
                _trans.Rollback();
                _trans = null;
                Disconnect();
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The method establishes a connection with a given connection string
        /// If true, that method calls connect for creating a connection object
        /// </summary>
        /// <returns>
        ///  true if the connection succeeds
        /// </returns>
        protected bool Connect()
        {
            try
            {
                // This assert lasts only until RevertAssert in the finally block below, so the
                // elevated permission covers just the open attempt.
                new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Assert();
                bool bCreateConnection = false;
                // Only a Closed or Broken connection is rebuilt. Open, Connecting, Executing and
                // Fetching states reuse the existing object, so a call made while a reader is
                // still open gets the busy connection.
                if (_mainConnection != null)
                {
                    ConnectionState currentState = _mainConnection.State;
                    switch (currentState)
                    {
                        case ConnectionState.Closed:
                        case ConnectionState.Broken:
                            bCreateConnection = true;
                            break;
                        default:
                            bCreateConnection = false;
                            break;
                    }
                }

                // Disconnect runs before the reference is dropped. It leaves a connection that a
                // pending transaction holds as it is.
                if (bCreateConnection)
                {
                    Disconnect();
                    _mainConnection = null;
                }

                if (_mainConnection == null)
                {
                    _mainConnection = new SqlConnection(_connectionString);
                    _mainConnection.Open();
                }

            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in Connect", sqlEx);
            }
            finally
            {
                System.Security.CodeAccessPermission.RevertAssert();
            }

            // Returns false instead of throwing when Open finished without leaving the connection
            // Open. Every caller turns false into a plain Exception.
            if (_mainConnection != null)
                return (_mainConnection.State == ConnectionState.Open);
            else
                return false;
        }


        /// <summary>
        /// Terminates the database connection and cleans up connection resources.
        /// </summary>
        protected void Disconnect()
        {
            try
            {
                // Each Execute method calls Disconnect in its finally block, so a pending
                // transaction keeps its connection open until CommitTransaction or
                // RollbackTransaction ends it and closes the connection.
                if (_trans != null)
                    return;
                if (_mainConnection != null)
                    _mainConnection.Close();
            }
            catch (SqlException sqlEx)
            {
                throw new DAOException("Exception in Disconnect", sqlEx);
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Private routine for setting all members to their defaults.
        /// </summary>
        private void InitClass()
        {
            // Requires a live HttpContext, so building a DAO outside an ASP.NET request throws a
            // NullReferenceException. Both branches read the same "DBCon" app setting, so the host
            // name does not change which database is used.
            _mainConnection = new System.Data.SqlClient.SqlConnection();
            if (System.Web.HttpContext.Current.Request.Url.ToString().Contains("localhost"))
            {
                //LOCALHOST
                _connectionString = System.Configuration.ConfigurationManager.AppSettings["DBCon"];
            }
            else
            {
                //LIVE
                _connectionString = System.Configuration.ConfigurationManager.AppSettings["DBCon"];
            }
            // The placeholder connection made here has no connection string and is never opened.
            // Connect replaces it on first use because its state is Closed.
            _isDisposed = false;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer, so this call has no effect beyond the usual pattern.
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool bIsDisposing)
        {
            // _mainConnection is not null-checked. The field is only set to null inside this
            // block, so repeated calls are guarded by _isDisposed.
            if (!_isDisposed)
            {
                if (bIsDisposing)
                {
                    //Clean up managed resources.
                    _mainConnection.Dispose();
                    _mainConnection = null;
                }
            }
            _isDisposed = true;
        }

        #endregion

        #region Utility Methods
        /// <summary>
        /// Iterates through a DataReader's column names, doing a string comparison (case ignored)
        /// on the specified columnName to see if that column is in the DataReader.
        /// </summary>
        /// <param name="reader">IDataReader to check for the specified columnName.</param>
        /// <param name="columnName">Name of column to look for in the DataReader.</param>
        /// <returns>True if the specified column is found.</returns>
        public bool ColumnExists(System.Data.IDataReader reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                if (reader.GetName(i).ToLower() == columnName.ToLower())
                    return true;

            return false;
        }
        #endregion

    }
}
