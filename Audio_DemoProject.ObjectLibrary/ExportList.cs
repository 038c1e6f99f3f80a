/*
 * Flat record for one exported event row; every field, including times and offsets, is a string.
 */
namespace Audio_DemoProject.ObjectLibrary
{
    public class ExportList
    {
        public string EventId { get; set; }
        public string EventType { get; set; }
        public string Pad { get; set; }
        public string StartTime { get; set; }
        public string StartOffset { get; set; }
        public string EndOffset { get; set; }
    }
}
