/*
 * Plain employee record with a numeric Id, user name, password and role, and no logic.
 */
namespace Audio_DemoProject.ObjectLibrary
{
    public class tblEmployee
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserRole { get; set; }
    }
}
