/*
 * Defines a record of settings for connecting to a server, and a wrapper that pairs a list of
 * those records with a mode string.
 */
using System.Collections.Generic;

namespace Audio_DemoProject.ObjectLibrary
{
    public class tblServerSetting
    {
        public int Id { get; set; }
        public string FriendlyName { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Port is held as text rather than as a number.
        /// </summary>
        public string Port { get; set; }
        public bool ActiveMode { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string StartingDirectory { get; set; }
        public bool AllowRename { get; set; }
        public int LoginUser { get; set; }
    }

    public class CommonServerSetting
    {
        /// <summary>
        /// Null until assigned, since the property has no initializer.
        /// </summary>
        public List<tblServerSetting> tblServerSettingList { get; set; }
        public string mode { get; set; }
    }
}
