/*
 * Static helpers that run a command against the database named by the AudioServiceDevCon
 * connection string in the config file, using CommandTimeOut from appSettings as the timeout in
 * seconds. Each call opens its own connection, runs one command, and on success closes the
 * connection. On failure each call closes the connection if it is still open and rethrows.
 * GetDataSet and ExecuteDataSet also dispose the adapter and clear the pool for that connection
 * string. ExecuteDatatable and ExecuteDataSet pass a DataTable as @UDTable; the first runs it as a
 * non-query and the second returns its result sets.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;

namespace AudioRecordingWinService.Code
{
    public class GetQuery
    {
        /// <summary>
        /// cmdtype decides whether ProcedureName is read as a procedure name or as SQL text;
        /// LoadRecodingDetails passes a bracketed procedure name with StoredProcedure.
        /// </summary>
        public static DataSet GetDataSet(String ProcedureName, CommandType cmdtype)
        {
            SqlDataAdapter DA = new SqlDataAdapter();
            DataSet DS = new DataSet();
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn = new SqlConnection();
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["AudioServiceDevCon"].ToString();
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                cmd.Connection = conn;
                cmd.CommandType = cmdtype;
                cmd.CommandText = ProcedureName;
                // A missing CommandTimeOut key makes ToString throw NullReferenceException before
                // the query runs.
                cmd.CommandTimeout = Convert.ToInt32(ConfigurationManager.AppSettings["CommandTimeOut"].ToString());
                DA.SelectCommand = cmd;
                DS = new DataSet();
                // Fill adds one DataTable per result set, named Table, Table1 and so on; a
                // procedure that returns no result set leaves DS with no tables.
                DA.Fill(DS);
                DA.Dispose();
                cmd.Dispose();
                conn.Close();
                conn.Dispose();
            }
            catch (Exception Ex)
            {
                if (DA != null)
                {
                    DA.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                // ClearPool discards the pooled connections for this connection string, so the
                // next call opens a fresh one after a failure.
                SqlConnection.ClearPool(conn);
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
                throw Ex;
            }
            return DS;
        }
        /// <summary>
        /// Pairs ParamName[i] with ParamValue[i] and sends each value in its string form.
        /// </summary>
        public static DataSet GetDataSet(String ProcedureName, CommandType cmdtype, Array ParamName, Array ParamValue)
        {
            SqlDataAdapter DA = new SqlDataAdapter();
            DataSet DS = new DataSet();
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // Read before the try, so a null ParamName throws before any connection is made.
            Int32 n_Params = ParamName.Length;
            try
            {
                conn.ConnectionString = ConfigurationManager.ConnectionStrings["AudioServiceDevCon"].ToString();
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    cmd.Dispose();
                }
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                cmd.Connection = conn;
                cmd.CommandType = cmdtype;
                cmd.CommandText = ProcedureName;
                cmd.CommandTimeout = Convert.ToInt32(ConfigurationManager.AppSettings["CommandTimeOut"].ToString());
                cmd.Parameters.Clear();
                for (int i = 0; i < n_Params; i++)
                {
                    // The first pair with a null name or value ends the list. For names @A, @B, @C
                    // and values 1, null, 3, only @A is sent, with the value "1". A ParamValue
                    // shorter than ParamName throws IndexOutOfRangeException.
                    if (ParamName.GetValue(i) == null || ParamValue.GetValue(i) == null)
                    {
                        break;
                    }
                    // AddWithValue with a string infers nvarchar, so the procedure receives every
                    // value as text.
                    cmd.Parameters.AddWithValue(ParamName.GetValue(i).ToString(), ParamValue.GetValue(i).ToString());
                }
                DA.SelectCommand = cmd;
                DS = new DataSet();
                DA.Fill(DS);
                DA.Dispose();
                cmd.Dispose();
                conn.Close();
                conn.Dispose();
            }
            catch (Exception Ex)
            {
                if (DA != null)
                {
                    DA.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                SqlConnection.ClearPool(conn);
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
                throw Ex;
            }
            return DS;
        }
        public static void ExecuteDatatable(String ProcedureName, Array ParamName, Array ParamValue, DataTable dt)
        {
            SqlDataAdapter DA = new SqlDataAdapter();
            DataSet DS = new DataSet();
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            conn.ConnectionString = ConfigurationManager.ConnectionStrings["AudioServiceDevCon"].ToString();
            try
            {
                int paramCount = ParamName.Length;

                // One extra slot holds @UDTable, which is always added last.
                var parameters = new SqlParameter[paramCount + 1];
                for (int i = 0; i < ParamName.Length; i++)
                {
                    // Only @UpdatePlayListId may have a null value, which is sent as DBNull; a
                    // null value under any other name makes ToString throw NullReferenceException.
                    // For names @Id, @UpdatePlayListId and values 7, null, the procedure gets @Id
                    // = "7" and @UpdatePlayListId = NULL.
                    if ((ParamName.GetValue(i).ToString()) == "@UpdatePlayListId" && (ParamValue.GetValue(i) == null))
                    {
                        parameters[i] = new SqlParameter(ParamName.GetValue(i).ToString(), DBNull.Value);
                    }
                    else
                    {
                        parameters[i] = new SqlParameter(ParamName.GetValue(i).ToString(), ParamValue.GetValue(i).ToString());
                    }
                }
                
                // A SqlParameter whose value is a DataTable is inferred as a table-valued
                // parameter.
                parameters[paramCount] = new SqlParameter("@UDTable", dt);
                using (SqlCommand command = new SqlCommand(ProcedureName))
                {
                    command.Connection = conn;
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    command.Parameters.AddRange(parameters);
                    command.CommandTimeout = Convert.ToInt32(ConfigurationManager.AppSettings["CommandTimeOut"].ToString());
                    command.CommandType = CommandType.StoredProcedure;
                    command.ExecuteNonQuery();
                    conn.Close();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
                throw e;
            }
        }
        /// <summary>
        /// Builds the same parameters as ExecuteDatatable but fills a DataSet through an adapter,
        /// so the procedure's result sets are returned.
        /// </summary>
        public static DataSet ExecuteDataSet(String ProcedureName, Array ParamName, Array ParamValue, DataTable dt)
        {
            SqlDataAdapter DA = new SqlDataAdapter();
            DataSet DS = new DataSet();
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = ConfigurationManager.ConnectionStrings["AudioServiceDevCon"].ToString();
            try
            {
                int paramCount = ParamName.Length;

                var parameters = new SqlParameter[paramCount + 1];
                for (int i = 0; i < ParamName.Length; i++)
                {
                    if ((ParamName.GetValue(i).ToString()) == "@UpdatePlayListId" && (ParamValue.GetValue(i) == null))
                    {
                        parameters[i] = new SqlParameter(ParamName.GetValue(i).ToString(), DBNull.Value);
                    }
                    else
                    {
                        parameters[i] = new SqlParameter(ParamName.GetValue(i).ToString(), ParamValue.GetValue(i).ToString());
                    }
                }

                parameters[paramCount] = new SqlParameter("@UDTable", dt);
                using (SqlCommand command = new SqlCommand(ProcedureName))
                {
                    command.Connection = conn;
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    command.Parameters.AddRange(parameters);
                    command.CommandTimeout = Convert.ToInt32(ConfigurationManager.AppSettings["CommandTimeOut"].ToString());
                    command.CommandType = CommandType.StoredProcedure;


                    DA.SelectCommand = command;
                    DS = new DataSet();
                    // Fill uses the connection already opened above and leaves it open, which is
                    // why it is closed explicitly afterwards.
                    DA.Fill(DS);
                    DA.Dispose();
                    command.Dispose();
                    conn.Close();
                    conn.Dispose();

                    return DS;
                }
            }
            catch (Exception e)
            {
                if (DA != null)
                {
                    DA.Dispose();
                }
                SqlConnection.ClearPool(conn);
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
                throw e;
            }
        }
    }
}
