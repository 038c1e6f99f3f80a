/*
 * Checks AudioDeviceService against the AudioService database. One test seeds a machine and a
 * recording task for a fresh device id through Run, asks about that id and about an id never
 * inserted, and deletes its rows in finally. A theory shows that server errors from the procedure
 * reach the caller unchanged as SqlException.
 */
using System;
using System.Data.SqlClient;
using SideCAR.Business.Services.Audio;
using Xunit;

namespace AudioSuite.Tests
{
    /// <summary>Job I1 through AudioDeviceService and AudioDeviceRepository against the AudioService
    /// database (started by .ci/start.d/10-sqlserver.sh).</summary>
    public class AudioDeviceServiceTests
    {
        /// <summary>
        /// The theory below swaps only the catalog name inside this string.
        /// </summary>
        const string ConStr = @"data source=localhost\sql2012; initial catalog=AudioService; User ID=sa; password=sa";

        [Fact]
        public void AudioDeviceHasAssignedTasks_IsTrueOnlyForADeviceWithARecordingTask()
        {
            // Random ids keep rows left by other runs from matching either name.
            string withTask = "test-device-" + Guid.NewGuid().ToString("N");
            string withoutTask = "test-device-" + Guid.NewGuid().ToString("N");
            // One batch: RETURNING hands the new machine Id to ExecuteScalar, and the second
            // insert links a task to that machine by taking max(Id) for the name. withoutTask gets
            // no rows at all.
            object machineId = Run("INSERT INTO dbo.\"tbl_MachineDetails\" (\"Machine_Name\", \"Service_Url\") VALUES (@device, 'http://127.0.0.1:8011/AudioService.svc?wsdl') RETURNING \"Id\";"
                + " INSERT INTO dbo.\"tbl_RecordingDetails\" (\"Task_Name\", \"Audio_Device_GUID\", \"Machine_Id\") SELECT 'Test', @device, max(\"Id\") FROM dbo.\"tbl_MachineDetails\" WHERE \"Machine_Name\" = @device",
                "@device", withTask);
            try
            {
                var service = new AudioDeviceService(ConStr);
                Assert.True(service.AudioDeviceHasAssignedTasks(withTask));
                Assert.False(service.AudioDeviceHasAssignedTasks(withoutTask));
            }
            finally
            {
                // Removes the task rows first, then the machine row they point to through
                // Machine_Id, using the Id returned by the seeding batch.
                Run("DELETE FROM dbo.\"tbl_RecordingDetails\" WHERE \"Machine_Id\" = @id; DELETE FROM dbo.\"tbl_MachineDetails\" WHERE \"Id\" = @id", "@id", machineId);
            }
        }

        // A procedure error reaches the caller as SqlException with the server's message: a null
        // channel id leaves @deviceID unsupplied; a database without the procedure cannot find it.
        [Theory]
        [InlineData(null, "AudioService", "Procedure or function 'GetTasksByAudioDeviceId' expects parameter '@deviceID', which was not supplied.")]
        [InlineData("any-device", "postgres", "Could not find stored procedure 'GetTasksByAudioDeviceId'.")]
        public void AudioDeviceHasAssignedTasks_ProcedureErrorReachesTheCallerAsSqlException(string channelId, string catalog, string message)
        {
            // For example, catalog "postgres" yields the same server with a database that has no
            // such procedure.
            var service = new AudioDeviceService(ConStr.Replace("AudioService", catalog));
            var e = Assert.Throws<SqlException>(() => service.AudioDeviceHasAssignedTasks(channelId));
            Assert.Contains(message, e.Message);
        }

        /// <summary>
        /// Opens a fresh connection for one statement with a single parameter and returns the first
        /// column of the first row, or null when there is none.
        /// </summary>
        static object Run(string sql, string name, object value)
        {
            using (var con = new SqlConnection(ConStr))
            using (var cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddWithValue(name, value);
                con.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
