namespace SideCAR_Transcription_Service.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("G:\\\\TELTAVAN\\\\")]
        public string ScanDir {
            get {
                return ((string)(this["ScanDir"]));
            }
            set {
                this["ScanDir"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("G:\\\\TELTAVAN\\\\Download")]
        public string ProcessingDir {
            get {
                return ((string)(this["ProcessingDir"]));
            }
            set {
                this["ProcessingDir"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int TranscriptProcessTime {
            get {
                return ((int)(this["TranscriptProcessTime"]));
            }
            set {
                this["TranscriptProcessTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("G:\\\\TELTAVAN\\\\")]
        public string ReturnDir {
            get {
                return ((string)(this["ReturnDir"]));
            }
            set {
                this["ReturnDir"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3600000")]
        public int ScanInterval {
            get {
                return ((int)(this["ScanInterval"]));
            }
            set {
                this["ScanInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int StartOffsetCol {
            get {
                return ((int)(this["StartOffsetCol"]));
            }
            set {
                this["StartOffsetCol"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15000")]
        public string S3TRANSCRIBEJOBTIMERDURATION {
            get {
                return ((string)(this["S3TRANSCRIBEJOBTIMERDURATION"]));
            }
            set {
                this["S3TRANSCRIBEJOBTIMERDURATION"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("aws")]
        public string TranscriptionMode {
            get {
                return ((string)(this["TranscriptionMode"]));
            }
            set {
                this["TranscriptionMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("summit-demo-transcription")]
        public string s3TranscribeBucketName {
            get {
                return ((string)(this["s3TranscribeBucketName"]));
            }
            set {
                this["s3TranscribeBucketName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("local")]
        public string LicenseMethod {
            get {
                return ((string)(this["LicenseMethod"]));
            }
            set {
                this["LicenseMethod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEMO0002")]
        public string ClientID {
            get {
                return ((string)(this["ClientID"]));
            }
            set {
                this["ClientID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SideCAR_license_function")]
        public string awslambdafunctionname {
            get {
                return ((string)(this["awslambdafunctionname"]));
            }
            set {
                this["awslambdafunctionname"] = value;
            }
        }
    }
}
