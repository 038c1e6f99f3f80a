/*
 * Pairs a list of tblEmployee records with a free-form mode string.
 */
using System.Collections.Generic;

namespace Audio_DemoProject.ObjectLibrary
{
    public class CommonEmployee
    {
        public List<tblEmployee> tblEmployeeList { get; set; }
        public string mode { get; set; }
    }
}
