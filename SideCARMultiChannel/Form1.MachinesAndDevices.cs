/*
 * Manages recording instances (machines) and audio devices for the admin console. Machine rows are
 * read and written through stored procedures on conStr. Grid link clicks load a row into the edit
 * fields and set the shared id and transMode fields and the Save button text; btnSave_Click and
 * DeleteMachineDetail read these, and ClearScr resets them. A remote instance's input devices are
 * fetched by compiling a WCF proxy from its WSDL at run time. The code also fills the device
 * combo, colours a storage meter from drive usage on a timer, and starts or stops Windows
 * services. Most failures appear in message boxes or on the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using File = System.IO.File;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Drawing;
using SideCAR.Business.Data.Audio;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.Globalization;
using MetroFramework.Controls;
using System.Reflection;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using System.Data;
using System.ServiceProcess;
using AWSCore = Amazon;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Amazon.Runtime;
using MetroFramework;
using MetroFramework.Forms;


namespace SideCARMultiChannel
{
    public partial class Form1 : MetroForm
    {
        #region ML Code

        /// <summary>
        /// Reloads the machine grid from Qry_MachineDetails and appends Edit and Delete link
        /// columns after the data columns. Clearing the columns first drops the link pair added by
        /// the previous bind, so each reload ends with exactly one pair. btnSave_Click and
        /// DeleteMachineDetail call this after every change, and btnSave_Click compares the grid's
        /// row count with the licence limit.
        /// </summary>
        private void BindMachineDetails()
        {
            dgvMachineDetails.Columns.Clear();

            try
            {

                using (SqlConnection con = new SqlConnection(conStr))
                {

                    con.Open();
                    using (SqlCommand SqlComm = new SqlCommand("[Qry_MachineDetails]", con))
                    {
                        SqlComm.CommandType = CommandType.StoredProcedure;

                        SqlDataAdapter da = new SqlDataAdapter(SqlComm);
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        SqlComm.Dispose();
                        da.Dispose();

                        dgvMachineDetails.DataSource = dt;
                        // Columns are addressed by position, so these indexes follow the order of
                        // the procedure's result set. Hidden columns keep their values, which lets
                        // the click handler read the Id cell by name whether or not it is shown.
                        dgvMachineDetails.Columns[0].Visible = false;
                        dgvMachineDetails.Columns[4].Visible = false;
                        dgvMachineDetails.Columns[6].Visible = false;
                        dgvMachineDetails.Columns[1].Width = 150;
                        dgvMachineDetails.Columns[2].Width = 350;
                        dgvMachineDetails.Columns[3].Width = 60;
                        dgvMachineDetails.Columns[4].Width = 150;
                        dgvMachineDetails.AllowUserToAddRows = false;

                        // UseColumnTextForLinkValue makes every cell in the column show the
                        // column's Text, so each row gets an Edit link without any value in the
                        // data.
                        DataGridViewLinkColumn editCol = new DataGridViewLinkColumn();
                        // Mono's link column takes its settings only once it is in a grid.
                        dgvMachineDetails.Columns.Add(editCol);
                        editCol.UseColumnTextForLinkValue = true;
                        editCol.LinkBehavior = LinkBehavior.SystemDefault;
                        editCol.LinkColor = Color.Blue;
                        editCol.TrackVisitedState = true;
                        editCol.Text = "Edit";
                        editCol.Width = 60;
                        editCol.UseColumnTextForLinkValue = true;

                        // Delete is added after Edit, so when both follow the data columns Delete
                        // has the next index.
                        DataGridViewLinkColumn deleteCol = new DataGridViewLinkColumn();
                        dgvMachineDetails.Columns.Add(deleteCol);
                        deleteCol.UseColumnTextForLinkValue = true;
                        deleteCol.LinkBehavior = LinkBehavior.SystemDefault;
                        deleteCol.LinkColor = Color.Blue;
                        deleteCol.TrackVisitedState = true;
                        deleteCol.Text = "Delete";

                        deleteCol.UseColumnTextForLinkValue = true;
                        deleteCol.Width = 60;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the message is shown in an information box and no exception
                // leaves the method.
                MessageBox.Show(ex.Message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Loads one machine by id through Qry_GetMachineDetailsById into the edit fields and
        /// focuses the name box. When no row matches, ClearScr empties the form instead, which also
        /// resets transMode and the Save button. The grid click handler therefore sets those after
        /// calling this method.
        /// </summary>
        private void ShowMachineDetails(int id)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(conStr))
                {
                    con.Open();
                    using (SqlCommand SqlComm = new SqlCommand("[Qry_GetMachineDetailsById]", con))
                    {
                        SqlComm.CommandType = CommandType.StoredProcedure;
                        SqlComm.Parameters.AddWithValue("@Id", id);

                        SqlDataAdapter da = new SqlDataAdapter(SqlComm);
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        SqlComm.Dispose();
                        da.Dispose();

                        if (dt.Rows.Count > 0)
                        {
                            // Only the first row is used. ToString turns a DBNull column into an
                            // empty string, so missing values leave blank boxes.
                            txtMachineName.Text = dt.Rows[0]["Machine_Name"].ToString();
                            txtServiceURL.Text = dt.Rows[0]["Service_Url"].ToString();
                            txtPortNumber.Text = dt.Rows[0]["PortNumber"].ToString();
                            txtRemarks.Text = dt.Rows[0]["Remarks"].ToString();
                            metadataServiceUrlTxt.Text = dt.Rows[0]["Metadata_Url"].ToString();
                            txtMachineName.Focus();
                        }
                        else
                        {
                            ClearScr();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Returns the form to its add state: empty fields, no message, empty transMode, and the
        /// button visible and labelled Save, so the next btnSave_Click sends the mode Add.
        /// </summary>
        private void ClearScr()
        {
            txtMachineName.Clear();
            txtServiceURL.Clear();
            txtPortNumber.Clear();
            metadataServiceUrlTxt.Clear();
            txtRemarks.Clear();
            transMode = string.Empty;
            lblErrMsg.Text = string.Empty;
            btnSave.Visible = true;
            btnSave.Text = "Save";
            txtMachineName.Focus();
        }

        /// <summary>
        /// Adds or updates a machine through SP_SaveMachineDetails, then reloads the grid and
        /// clears the form. The licence limit is checked first. With validatedLicensedChannels of 4
        /// and four machines in the grid (which has no new-row line), 4 &lt; 4 is false and only
        /// the upgrade message appears; with three machines the save goes ahead.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if(dgvMachineDetails.Rows.Count<validatedLicensedChannels)
            {
                // When the default-port setting is on, the port box is overwritten before
                // validation, so whatever was typed is replaced by defPort.
                if (Properties.Settings.Default.useDefPort == true)
                {
                    txtPortNumber.Text = defPort.ToString();
                }

                bool isVerified = ValidateForm();
                string transtype = String.Empty;
                if (isVerified)
                {
                    try
                    {
                        // The mode comes from the button text: Save (set by ClearScr) becomes Add,
                        // and any other text is sent as it is, such as Update after an Edit link
                        // click.
                        string btnStatus = btnSave.Text.Trim();

                        if (btnStatus == "Save")
                        {
                            transtype = "Add";
                        }
                        else
                        {
                            transtype = btnStatus;
                        }



                        using (SqlConnection con = new SqlConnection(conStr))
                        {
                            con.Open();
                            using (SqlCommand SqlComm = new SqlCommand("[SP_SaveMachineDetails]", con))
                            {
                                SqlComm.CommandType = CommandType.StoredProcedure;

                                SqlComm.Parameters.AddWithValue("@mode", transtype);
                                // id is the form-level field last set by a link click in the
                                // machine grid or a click in the selected-devices grid; for an
                                // add, the procedure receives whatever that last value was.
                                SqlComm.Parameters.AddWithValue("@Id", id);
                                SqlComm.Parameters.AddWithValue("@Machine_Name", txtMachineName.Text.Trim());
                                SqlComm.Parameters.AddWithValue("@Metadata_Url", metadataServiceUrlTxt.Text.Trim());
                                SqlComm.Parameters.AddWithValue("@Service_Url", txtServiceURL.Text.Trim());
                                SqlComm.Parameters.AddWithValue("@PortNumber", txtPortNumber.Text.Trim());
                                SqlComm.Parameters.AddWithValue("@Remarks", txtRemarks.Text.Trim());
                                SqlComm.Parameters.AddWithValue("@CreatedBy", "Admin");
                                SqlComm.Parameters.AddWithValue("@CreatedOn", DateTime.Now);

                                SqlDataAdapter da = new SqlDataAdapter(SqlComm);
                                DataTable dt = new DataTable();
                                da.Fill(dt);
                                SqlComm.Dispose();
                                da.Dispose();

                                // The procedure may answer with a Result column. Any value other
                                // than Success is shown in lblErrMsg, and the method returns with
                                // the form still filled for correction. No rows at all counts as
                                // success.
                                if (dt.Rows.Count > 0)
                                {
                                    if (dt.Rows[0]["Result"].ToString() != "Success")
                                    {
                                        lblErrMsg.Text = dt.Rows[0]["Result"].ToString();
                                        return;
                                    }
                                }

                                // The grid is reloaded before the form is cleared, so the grid,
                                // and with it the row count used by the licence check, reflects
                                // the saved machine.
                                BindMachineDetails();
                                ClearScr();

                            }

                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        // Database errors get a warning icon, and every other exception falls to
                        // the information box below. Neither path reloads or clears the form.
                        MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }

            }
            else
            {
                // The count in the message is validatedLicensedChannels itself, the same value the
                // row count was compared with.
                MessageBox.Show("This SideCAR is only licensed for " + validatedLicensedChannels + 
                    " instances. Please contact our sales team to upgrade the license. Click on the Help and Support tab for more information.");
            }
        }

        private bool ValidateForm()
        {
            bool isVerified = true;

            if (string.IsNullOrEmpty(txtMachineName.Text))
            {
                isVerified = false;
                lblErrMsg.Text = "Please enter machine name!";
                return isVerified;
            }
            if (string.IsNullOrEmpty(txtServiceURL.Text))
            {
                isVerified = false;
                lblErrMsg.Text = "Please enter Service URL!";
                return isVerified;
            }

            Uri uriResult;
            bool result = true;
            // TryCreate alone accepts any absolute URI. The suffix test limits it to WSDL
            // addresses, the kind getRemDevs_Click and RemoteService read.
            if ((!Uri.TryCreate(txtServiceURL.Text, UriKind.Absolute, out uriResult) || uriResult == null) || txtServiceURL.Text.Trim().EndsWith("wsdl") == false)
            {
                result = false;
            }
            else
            {
                result = true;
            }

            if (result == false)
            {
                isVerified = false;
                lblErrMsg.Text = "Please enter valide Service URL!";
                return isVerified;
            }

            // The port only has to be present; it is not parsed as a number here.
            if (string.IsNullOrEmpty(txtPortNumber.Text))
            {
                isVerified = false;
                lblErrMsg.Text = "Please enter Port number!";
                return isVerified;
            }


            return isVerified;
        }

        /// <summary>
        /// Deletes a machine through SP_SaveMachineDetails after an OK/Cancel confirmation, sending
        /// transMode as the mode; the grid click handler sets it to Delete just before calling. OK
        /// runs the procedure, reloads the grid and clears the form. Cancel only clears the form.
        /// Both paths end with Save shown again.
        /// </summary>
        private void DeleteMachineDetail(int id)
        {
            try
            {
                DialogResult dr = MessageBox.Show("Are you sure to delete this machine?", "Confirmation",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                if (dr == DialogResult.OK)
                {
                    using (SqlConnection con = new SqlConnection(conStr))
                    {
                        con.Open();
                        using (SqlCommand SqlComm = new SqlCommand("[SP_SaveMachineDetails]", con))
                        {
                            SqlComm.CommandType = CommandType.StoredProcedure;

                            // The field values come from the boxes that ShowMachineDetails filled
                            // from the same row just before.
                            SqlComm.Parameters.AddWithValue("@mode", transMode);
                            SqlComm.Parameters.AddWithValue("@Id", id);
                            SqlComm.Parameters.AddWithValue("@Machine_Name", txtMachineName.Text.Trim());
                            SqlComm.Parameters.AddWithValue("@Service_Url", txtServiceURL.Text.Trim());
                            SqlComm.Parameters.AddWithValue("@PortNumber", txtPortNumber.Text.Trim());
                            SqlComm.Parameters.AddWithValue("@Remarks", txtRemarks.Text.Trim());
                            SqlComm.Parameters.AddWithValue("@CreatedBy", "Admin");
                            SqlComm.Parameters.AddWithValue("@CreatedOn", DateTime.Now);
                            SqlComm.ExecuteNonQuery();
                            SqlComm.Dispose();
                            BindMachineDetails();
                            ClearScr();
                        }
                    }
                }
                else
                {
                    ClearScr();
                    btnSave.Visible = true;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Cancel discards the edits and returns the form to add mode through ClearScr.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            ClearScr();
        }

        /// <summary>
        /// Fills the task form's machine combo with every machine, showing Machine_Name and
        /// carrying Id as the value. The command keeps the default text type; SQL Server runs a
        /// batch whose first statement is a procedure name as a call to that procedure. This runs
        /// each time the task list tab is selected.
        /// </summary>
        public void LoadMachineDevices()
        {
            try
            {
                using (SqlConnection Conn = new SqlConnection(conStr))
                {
                    using (SqlCommand Cmd = new SqlCommand("[Qry_MachineDetails]", Conn))
                    {
                        Conn.Open();
                        DataTable dt = new DataTable();
                        dt.Load(Cmd.ExecuteReader());
                        cmbMachine.DisplayMember = "Machine_Name";
                        cmbMachine.ValueMember = "Id";
                        // DisplayMember and ValueMember are set before DataSource, so the binding
                        // uses them from the start.
                        cmbMachine.DataSource = dt;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fetches the audio input devices of the instance whose WSDL address is in the service URL
        /// box, and lists each one as device name, friendly name and channel count.
        /// </summary>
        private async void getRemDevs_Click(object sender, EventArgs e)
        {
            // Clearing first means a failed fetch leaves the list empty rather than showing the
            // previous instance's devices.
            remoteDeviceList.Items.Clear();
            // RemoteService blocks on network calls and on the compile, so it runs on a pool
            // thread to keep the form responsive. The URL text is read here, on the form's thread.
            string wsdlURI = this.txtServiceURL.Text;
            // RemoteService already returns a Task<string>, so StartNew yields a
            // Task<Task<string>>; that is why the results are read as Result.Result.
            var getRemoteDevicesTask = Task.Factory.StartNew(() => RemoteService(wsdlURI));
            await getRemoteDevicesTask.ContinueWith((ei) =>
               {
                   // A faulted task counts as completed too, and its Result throws.
                   if (getRemoteDevicesTask.Status == TaskStatus.RanToCompletion)
                   {
                       Console.WriteLine(getRemoteDevicesTask.Result.Result);
                   }
               });
            // Back on the form's thread, the devices' JSON fills the list ("Error" means no proxy
            // was built).
            if (getRemoteDevicesTask.Status == TaskStatus.RanToCompletion && getRemoteDevicesTask.Result.Result != "Error")
                foreach (JToken aD in JObject.Parse(getRemoteDevicesTask.Result.Result)["AudioIN"])
                    remoteDeviceList.Items.Add(new ListViewItem(new[] { (string)aD["DeviceFriendlyName"], (string)aD["FriendlyName"], (string)aD["Channels"] }));

        }

        /// <summary>
        /// Builds a client for a remote audio service from its WSDL at run time and returns its
        /// device list as JSON, or Error when the generated code does not compile. It reads the
        /// WSDL, imports the contracts and endpoints, generates C# for every contract and compiles
        /// it in memory. It then finds the proxy class for IAudioService, constructs it with that
        /// contract's first endpoint, calls GetAllAudioDevices with no arguments and serialises the
        /// reply. Exceptions such as an unreachable URL are not caught here; they fault the
        /// caller's task.
        /// </summary>
        public static Task<string> RemoteService(string wsdlURI)
        {
            // new Uri throws on text that is not a valid absolute URI.
            Uri address = new Uri(wsdlURI);
            var mode = MetadataExchangeClientMode.HttpGet;
            var contractName = "IAudioService";
            var methodName = "GetAllAudioDevices";
            var parameters = new object[] { };

            // MetadataExchangeClient ignores HttpGet mode on Mono, so the WSDL is read with a GET, without
            // the import of the XML Schema namespace itself that Mono's WSDL carries.
            var wsdl = System.Web.Services.Description.ServiceDescription.Read(new System.Net.WebClient().OpenRead(address));
            foreach (System.Xml.Schema.XmlSchema schema in wsdl.Types.Schemas)
                foreach (var import in schema.Includes.OfType<System.Xml.Schema.XmlSchemaImport>().Where(i => i.Namespace == "http://www.w3.org/2001/XMLSchema").ToList())
                    schema.Includes.Remove(import);
            // The edited description is wrapped as the only metadata section, so the importer sees
            // exactly this WSDL and its schemas.
            MetadataSet metaSet = new MetadataSet(new[] { MetadataSection.CreateFromServiceDescription(wsdl) });
            WsdlImporter importer = new WsdlImporter(metaSet);

            Collection<ContractDescription> contracts = importer.ImportAllContracts();
            ServiceEndpointCollection allEndpoints = importer.ImportAllEndpoints();

            ServiceContractGenerator generator = new ServiceContractGenerator();
            var endpointsForContracts = new Dictionary<string, IEnumerable<ServiceEndpoint>>();
            foreach (ContractDescription contract in contracts)
            {
                generator.GenerateServiceContractType(contract);

                // Each contract name maps to the endpoints declared for it. The lookup below takes
                // the first one for IAudioService, so its binding and address come from the WSDL,
                // not from the URL typed in the form.
                endpointsForContracts[contract.Name] = allEndpoints.Where(se => se.Contract.Name == contract.Name).ToList();
            }
            // Generator errors are only reported. The code is still compiled, and the compile
            // result decides between Error and a proxy.
            if (generator.Errors.Count != 0)
                MessageBox.Show("An unexpected error has occured. Contact support for assistance.");

            CodeGeneratorOptions options = new CodeGeneratorOptions();
            options.BracingStyle = "C";
            CodeDomProvider codeDomProvider = CodeDomProvider.CreateProvider("C#");
            // The generated code is compiled against these three framework assemblies only.
            // GenerateInMemory keeps the assembly in this process instead of writing it to disk.
            var parms = new System.CodeDom.Compiler.CompilerParameters(new[] { "System.dll", "System.ServiceModel.dll", "System.Runtime.Serialization.dll" });
            parms.GenerateInMemory = true;
            CompilerResults results = codeDomProvider.CompileAssemblyFromDom(parms, generator.TargetCompileUnit);

            // Errors also lists warnings (mcs warns on the Task types Mono's WSDL describes).
            if (results.Errors.HasErrors)
            {
                MessageBox.Show("An unexpected error has occured. Contact support for assistance.");
                return Task.FromResult("Error");
            }
            else
            {
                // Of the compiled types, the proxy is the class that implements both the
                // IAudioService interface and ICommunicationObject, as a generated ClientBase
                // client does. First throws if there is no such class.
                var proxyType = results.CompiledAssembly.GetTypes().First(t => t.IsClass &&
                t.GetInterface(contractName) != null
                && t.GetInterface(typeof(ICommunicationObject).Name) != null);

                var endpointType = endpointsForContracts[contractName].First();

                // The proxy is constructed with a (Binding, EndpointAddress) pair, matching the
                // generated client constructor of that signature.
                var instance = results.CompiledAssembly.CreateInstance(proxyType.Name, false,
                    BindingFlags.CreateInstance, null, new object[] { endpointType.Binding, endpointType.Address },
                     CultureInfo.CurrentCulture, null);

                // The invocation is synchronous. Task.FromResult only wraps a value that has
                // already been computed: the devices as JSON. The proxy is closed after the call.
                var result = JsonConvert.SerializeObject(instance.GetType().GetMethod(methodName).Invoke(instance, parameters));
                ((ICommunicationObject)instance).Close();
                return Task.FromResult(result);
            }
        }

        /// <summary>
        /// Remembers the FriendlyName of the clicked row in the friendlyName field on any cell
        /// click. A click in column 6 also marks the current row: all its cells turn light cyan and
        /// every other row turns white, with matching selection colours.
        /// </summary>
        private void dgvInputDevices_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            friendlyName = dgvInputDevices.Rows[e.RowIndex].Cells["FriendlyName"].Value.ToString();
            DataGridViewRow row = this.dgvInputDevices.CurrentRow;
            if (e.ColumnIndex == 6)
            {

                row.Selected = true;
                dgvInputDevices.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.LightCyan;
                dgvInputDevices.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
                foreach (DataGridViewRow rw in dgvInputDevices.Rows)
                {
                    foreach (DataGridViewCell cell in rw.Cells)
                    {
                        if (rw == row)
                        {
                            cell.Style.BackColor = System.Drawing.Color.LightCyan;
                        }
                        else
                        {
                            cell.Style.BackColor = System.Drawing.Color.White;
                        }
                    }
                }
            }
        }

        private void dgvSelectedDevices_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {            
            // Convert.ToInt16 parses the Id text and throws OverflowException for values outside
            // -32768 to 32767.
            id = Convert.ToInt16(dgvSelectedDevices.Rows[e.RowIndex].Cells["Id"].Value.ToString());

            if (e.ColumnIndex == 7)
            {
                DataGridViewRow row = this.dgvSelectedDevices.CurrentRow;
                row.Selected = true;
                dgvSelectedDevices.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.LightCyan;
                dgvSelectedDevices.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
                foreach (DataGridViewRow rw in dgvSelectedDevices.Rows)
                {

                    foreach (DataGridViewCell cell in rw.Cells)
                    {



                        if (rw == row)
                        {
                            cell.Style.BackColor = System.Drawing.Color.LightCyan;
                        }
                        else
                        {
                            cell.Style.BackColor = System.Drawing.Color.White;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies DeSelectRow to the input device grid and then to the selected device grid.
        /// </summary>
        private void lst_refresh()
        {
            DeSelectRow(dgvInputDevices);
            DeSelectRow(dgvSelectedDevices);
        }

        /// <summary>
        /// Copies the default-port checkbox into the port box: checked writes defPort, unchecked
        /// empties it. The checkbox is also bound to the useDefPort setting, which btnSave_Click
        /// reads again at save time.
        /// </summary>
        private void defPortbox_CheckedChanged(object sender, EventArgs e)
        {
            if (defPortbox.Checked)
            {
                txtPortNumber.Text = defPort.ToString();
            }
            else
            {
                txtPortNumber.Clear();
            }
        }
        /// <summary>
        /// Handles the Edit and Delete links of the machine grid; clicks in any other cell are
        /// ignored.
        /// </summary>
        private void dgvMachineDetails_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

            // Columns 8/9 and 0/1 are both handled as the Edit/Delete pair when they are the link
            // columns. The added link columns may take either position in the grid's column order.
            if (dgvMachineDetails.Columns[e.ColumnIndex] is DataGridViewLinkColumn && (e.ColumnIndex == 8 || e.ColumnIndex == 9 || e.ColumnIndex == 0 || e.ColumnIndex == 1))
            {
                // The Id is captured only on the link columns, so a click on another row's data
                // keeps the machine being edited. Both btnSave_Click and DeleteMachineDetail use
                // this field.
                id = Convert.ToInt16(dgvMachineDetails.Rows[e.RowIndex].Cells["Id"].Value.ToString());

                // ShowMachineDetails runs before the mode is set because, when the row is no
                // longer in the database, its ClearScr resets transMode and the Save button;
                // setting them afterwards keeps the chosen mode. For example, clicking Edit on
                // machine 5 loads its fields, sets Edit and labels the button Update, so the next
                // Save sends mode Update with @Id 5.
                ShowMachineDetails(id);
                switch (e.ColumnIndex)
                {
                    case 8: //Edit
                        transMode = "Edit";
                        btnSave.Visible = true;
                        btnSave.Text = "Update";
                        break;

                    case 9:  //Delete
                        transMode = "Delete";
                        btnSave.Visible = false;
                        // Delete hides Save first; DeleteMachineDetail shows it again whatever the
                        // user answers.
                        DeleteMachineDetail(id);
                        break;
                    case 0: //Edit
                        transMode = "Edit";
                        btnSave.Visible = true;
                        btnSave.Text = "Update";
                        break;

                    case 1:  //Delete                      
                        transMode = "Delete";
                        btnSave.Visible = false;
                        DeleteMachineDetail(id);
                        break;
                }
            }
        }

        /// <summary>
        /// Refills the shared dtDevices table from Qry_GetAudioInputDeviceDetails and binds the
        /// task form's device combo to it, carrying ProductGuid as each item's value. The combo is
        /// only rebound when at least one device exists. With none, the table is left empty and the
        /// combo's display settings are not touched.
        /// </summary>
        public void LoadAudioDevices()
        {
            try
            {
                using (SqlConnection Conn = new SqlConnection(conStr))
                {
                    Conn.Open();
                    using (SqlCommand SqlComm = new SqlCommand("[Qry_GetAudioInputDeviceDetails]", Conn))
                    {
                        SqlComm.CommandType = CommandType.StoredProcedure;

                        SqlDataAdapter da = new SqlDataAdapter(SqlComm);
                        // Rows.Clear keeps the columns, so Fill adds fresh rows to the existing
                        // schema instead of appending them to the previous load.
                        dtDevices.Rows.Clear();
                        da.Fill(dtDevices);
                        SqlComm.Dispose();
                        da.Dispose();

                        if (dtDevices.Rows.Count > 0)
                        {
                            audioDevice_combo.DataSource = dtDevices;

                            
                            // The UseforTL setting picks what the list shows: DeviceDetails shows
                            // FriendlyName, DeviceName shows DeviceFriendlyName, and any other
                            // value keeps the previous DisplayMember.
                            if (Properties.Settings.Default.UseforTL== "DeviceDetails")
                            {
                                audioDevice_combo.DisplayMember = "FriendlyName";
                            } else if (Properties.Settings.Default.UseforTL == "DeviceName")
                            {
                                audioDevice_combo.DisplayMember = "DeviceFriendlyName";
                            }
                            
                            audioDevice_combo.ValueMember = "ProductGuid";

                            // Index 0 selects the first device; if this changes the index,
                            // audioDevice_combo_SelectedIndexChanged runs for it.
                            audioDevice_combo.SelectedIndex = 0;
                            Console.WriteLine("dtDevices.Rows.Count: " + dtDevices.Rows.Count);

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets the dashboard storage meter to the percentage of space used across every ready
        /// drive, summed over all drives rather than per drive. For example, a 500 GB drive with
        /// 300 GB used and another with 200 GB used give 500 of 1000, so 50 and blue; 850 of 1000
        /// would be 85 and red.
        /// </summary>
        public void getTotalCapacity()
        {
            // Store 0 to get the sum of all drives in the system
            double totalCapacity = 0;
            double capacityFree = 0;
            double capacityUsed = 0;
            int pc = 0;
            //use the DriveInfo object to obatin hard drive
            //space availabity
            foreach (DriveInfo hardDrive in DriveInfo.GetDrives())
            {
                // IsReady is false for drives without media, whose TotalSize would throw, so those
                // drives are skipped.
                if (hardDrive.IsReady == true)
                {
                    //storage capacity (in bytes)
                    double totalSize = hardDrive.TotalSize;
                    //Total free space (in bytes)
                    double freeSpace = hardDrive.TotalFreeSpace;
                    //Used space in bytes
                    double usedSpace = totalSize - freeSpace;
                    totalCapacity += totalSize;
                    capacityFree += freeSpace;
                    capacityUsed += usedSpace;

                }
            }
            // Convert.ToInt32 rounds half to even, so 62.5 becomes 62. The thresholds then colour
            // 0 to 50 blue, 51 to 80 yellow and 81 to 100 red.
            pc = Convert.ToInt32((capacityUsed / totalCapacity) * 100);
            storageMeter.Maximum = 100;
            storageMeter.Value = pc;
            if (pc >= 0 && pc <= 50)
                storageMeter.ProgressColor = System.Drawing.Color.Blue;
            if (pc > 50 && pc <= 80)
                storageMeter.ProgressColor = System.Drawing.Color.Yellow;
            if (pc > 80 && pc <= 100)
                storageMeter.ProgressColor = System.Drawing.Color.Red;
        }

        /// <summary>
        /// Runs on the storageMeterCalc timer, which the form's setup fires every 60000 ms, so the
        /// meter refreshes once a minute.
        /// </summary>
        private void storageMeterCalc_Tick(object sender, EventArgs e)
        {
            getTotalCapacity();
        }

        /// <summary>
        /// Starts the Windows service named by the serviceName field, but only when it is Stopped;
        /// any other status is left as it is. InvalidOperationException from Start or from the wait
        /// is caught and written to the console.
        /// </summary>
        public void startWinSvc()
        {

            ServiceController sc = new ServiceController();
            sc.ServiceName = serviceName;

            Console.WriteLine("The TimerWinService service status is currently set to {0}",
                                sc.Status.ToString());


            // Start the service if the current status is stopped.
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                Console.WriteLine("Starting the TimerWinService service...");
                try
                {
                    // Start the service, and wait until its status is "Running".
                    sc.Start();
                    // With no timeout, WaitForStatus keeps polling until Running is reached, so a
                    // service stuck while starting blocks the calling thread here.
                    sc.WaitForStatus(ServiceControllerStatus.Running);

                    // Display the current service status.
                    Console.WriteLine("The TimerWinService service status is now set to {0}.",
                                       sc.Status.ToString());
                }
                catch (InvalidOperationException)
                {
                    Console.WriteLine("Could not start the TimerWinService service.");
                }
            }

        }

        /// <summary>
        /// Stops the serviceName service only when it is Running, then waits without a time limit
        /// until it reports Stopped. InvalidOperationException is caught and logged, as in
        /// startWinSvc.
        /// </summary>
        public void stopWinSvc()
        {
            ServiceController sc = new ServiceController();
            sc.ServiceName = serviceName;

            Console.WriteLine("The TimerWinService service status is currently set to {0}",
                                sc.Status.ToString());


            // Stop the service if its status is "Running".
            if (sc.Status == ServiceControllerStatus.Running)
            {
                Console.WriteLine("Stopping the TimerWinService service...");
                try
                {
                    // Stop the service, and wait until its status is "Stopped".
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);

                    // Display the current service status.
                    Console.WriteLine("The TimerWinService service status is now set to {0}.",
                                        sc.Status.ToString());
                }
                catch (InvalidOperationException)
                {
                    Console.WriteLine("Could not stop the TimerWinService service.");

                }
            }

        }

        /// <summary>
        /// The Start button uses the static StartService with a fixed service name and a one-second
        /// wait, not startWinSvc.
        /// </summary>
        private void strtsvc_Click(object sender, EventArgs e)
        {
            StartService("SideCAR Scheduling Service", 1000);
        }

        /// <summary>
        /// Asks the named service to start and waits up to timeoutMilliseconds for Running. Every
        /// exception, including the wait timing out or Start failing on a service that is already
        /// running, is written to the console and swallowed, so the caller sees no error. The
        /// parameter hides the serviceName field.
        /// </summary>
        public static void StartService(string serviceName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
        }

        /// <summary>
        /// The Stop button uses StopService with the same fixed name and a one-second wait.
        /// </summary>
        private void stopsvc_Click(object sender, EventArgs e)
        {
            StopService("SideCAR Scheduling Service", 1000);
        }

        /// <summary>
        /// Asks the named service to stop and waits up to timeoutMilliseconds for Stopped. As in
        /// StartService, every exception is only written to the console.
        /// </summary>
        public static void StopService(string serviceName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
        }

        /// <summary>
        /// Looks up the dtDevices row whose FriendlyName equals the combo's displayed text and
        /// builds an InputDevice from it, turning the integer Channels column into text.
        /// FirstOrDefault gives null when no row matches. Lookup errors, such as a column of the
        /// wrong type, are shown in an error box.
        /// </summary>
        private void audioDevice_combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                  
                string selected_inputdevice = this.audioDevice_combo.Text;
                if (dtDevices.Rows.Count > 0)
                {
                    InputDevice idevice = dtDevices
                    .AsEnumerable().Where(x => x.Field<string>("FriendlyName") == selected_inputdevice)
                    .Select(x => new InputDevice
                    {
                        ID = x.Field<string>("ProductGuid"),
                        FriendlyName = x.Field<string>("FriendlyName"),
                        DeviceFriendlyName = x.Field<string>("DeviceFriendlyName"),
                        State = x.Field<string>("DeviceState"),
                        SampleRate = x.Field<string>("SampleRate"),
                        Channels = x.Field<int>("Channels").ToString()
                    }).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }


        /// <summary>
        /// Refreshes the machine combo from the database each time the Task List page is chosen,
        /// matching the page by the Name set when the form is built.
        /// </summary>
        private void mainTabControl_Selected(object sender, TabControlEventArgs e)
        {
            if (e.TabPage.Name == "taskListPage")
            {
                LoadMachineDevices();
            }
        }

        #endregion

        /// <summary>
        /// Disposes the components container, which owns the storage meter timer, before the base
        /// form releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
