using System;
using System.Data.SqlClient;
using SideCAR.Business.Services.Audio;

namespace SideCAR.Business.Services.Example
{
    /// <summary>
    /// Asks AudioDeviceService whether recording tasks are assigned to two audio devices, one
    /// given a recording task here (removed again at the end) and one without. Optional argument: the
    /// connection string (default: the admin console's).
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string conStr = args.Length > 0 ? args[0] : @"data source=localhost\sql2012; initial catalog=AudioService; User ID=sa; password=sa";
            string withTask = "example-device-" + Guid.NewGuid().ToString("N");
            string withoutTask = "example-device-" + Guid.NewGuid().ToString("N");
            int machineId = AddTask(conStr, withTask);
            try
            {
                var service = new AudioDeviceService(conStr);
                Console.WriteLine("Device with a recording task    " + withTask + ": AudioDeviceHasAssignedTasks = " + service.AudioDeviceHasAssignedTasks(withTask));
                Console.WriteLine("Device without a recording task " + withoutTask + ": AudioDeviceHasAssignedTasks = " + service.AudioDeviceHasAssignedTasks(withoutTask));
            }
            finally
            {
                Run(conStr, "DELETE FROM dbo.\"tbl_RecordingDetails\" WHERE \"Machine_Id\" = @id; DELETE FROM dbo.\"tbl_MachineDetails\" WHERE \"Id\" = @id", "@id", machineId);
            }
            return 0;
        }

        /// <summary>Adds a recording instance and one recording task on the device; returns the instance's id.</summary>
        static int AddTask(string conStr, string device)
        {
            return Convert.ToInt32(Run(conStr, "INSERT INTO dbo.\"tbl_MachineDetails\" (\"Machine_Name\", \"Service_Url\", \"PortNumber\") VALUES (@device, 'http://127.0.0.1:8011/AudioService.svc?wsdl', 9050) RETURNING \"Id\";"
                + " INSERT INTO dbo.\"tbl_RecordingDetails\" (\"Task_Name\", \"Audio_Device_GUID\", \"Machine_Id\") SELECT 'Example', @device, max(\"Id\") FROM dbo.\"tbl_MachineDetails\" WHERE \"Machine_Name\" = @device",
                "@device", device));
        }

        static object Run(string conStr, string sql, string name, object value)
        {
            using (var con = new SqlConnection(conStr))
            using (var cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddWithValue(name, value);
                con.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
