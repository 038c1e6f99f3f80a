/*
 * Holds one audio event's id and its start and end offsets, all as strings.
 */
namespace Audio_DemoProject.ObjectLibrary
{
    public class AudioEvents
    {
        public string EventId { get; set; }
        public string Startoffset { get; set; }
        public string Endoffset { get; set; }
    }
}
