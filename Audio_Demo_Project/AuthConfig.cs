/*
 * RegisterOpenAuth has an empty body, so calling it configures nothing.
 */
namespace Audio_Demo_Project
{
    internal static class AuthConfig
    {
        public static void RegisterOpenAuth()
        {
        }
    }
}
