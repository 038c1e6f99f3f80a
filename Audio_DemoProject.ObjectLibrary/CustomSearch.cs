/*
 * Two plain string search parameters, param1 and param2, with no logic.
 */
namespace Audio_DemoProject.ObjectLibrary
{
    public class CustomSearch
    {
        public string param1 { get; set; }
        public string param2 { get; set; }
    }
}
