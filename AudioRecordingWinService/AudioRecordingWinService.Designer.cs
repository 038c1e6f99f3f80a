namespace AudioRecordingWinService
{
    partial class AudioRecordingWinService
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.NotifyIcon licenseNotifier;
        
    }
}
