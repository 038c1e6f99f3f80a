/*
 * Plain data holder for an FTP server's address, login credentials and starting directory.
 */
namespace Audio_DemoProject.ObjectLibrary
{
    public class FTPServerAddress
    {
        public string Address { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string StartingDirectory { get; set; }
    }
}
