/*
 * Asks the database whether any tasks are tied to a given audio device, using a stored procedure
 * that returns the answer in a bit output parameter. The repository holds only a connection string
 * and opens a new connection for each call.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace SideCAR.Data.Repositories.Audio
{
    public class AudioDeviceRepository
    {
        protected string ConnectionString { get; private set; }

        public AudioDeviceRepository(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public bool TasksExistForAudioDevice(string id)
        {
            bool tasksExist = false;

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlCommand cmd = new SqlCommand("GetTasksByAudioDeviceId", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(new SqlParameter("@deviceID", id));
                // The procedure writes its yes/no answer into this output parameter instead of
                // returning rows, so the command is run with ExecuteNonQuery.
                SqlParameter tasksExistParameter = new SqlParameter
                {
                    Direction = ParameterDirection.Output,
                    SqlDbType = SqlDbType.Bit,
                    ParameterName = "@tasksExist"
                };

                cmd.Parameters.Add(tasksExistParameter);

                try
                {
                    cmd.Connection.Open();
                    // Get Data
                    cmd.ExecuteNonQuery();
                    // The output value can only be read after execution finishes. If the procedure
                    // leaves it unset, the value is DBNull, the cast throws, and the catch below
                    // rethrows it.
                    tasksExist = (bool)cmd.Parameters["@tasksExist"].Value;
                }
                catch (SqlException sqlEx)
                {
                    throw sqlEx;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (cmd.Connection.State != ConnectionState.Closed)
                    {
                        cmd.Connection.Close();
                        cmd.Connection.Dispose();
                    }
                }

                return tasksExist;
            }
        }
    }
}
