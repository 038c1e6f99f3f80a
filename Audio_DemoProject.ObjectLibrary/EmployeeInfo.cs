/*
 * Plain data holder for an employee's login details and role, plus an error flag and its message.
 */
namespace Audio_DemoProject.ObjectLibrary
{
    public class EmployeeInfo
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string UserRole { get; set; }
        public bool HasError { get; set; }
        public string ErrMessage { get; set; }
    }
}
