/*
 * Exception type whose CallError prefixes a message with "Error", so "timeout" becomes
 * "Errortimeout".
 */
using System;

namespace Audio_DemoProject.DataLayer
{
    public class MyException : Exception
    {
        public string CallError(string message)
        {
            return "Error" + message;
        }
    }
}
