/*
 * Holds one recorded event: a sequence index, an event type, two free-text fields, a wall-clock
 * time and start and end offsets. ToString joins these as pipe-separated Name:value pairs for
 * logging.
 */
using System;

namespace XMLWcfService
{
    public class ProgramAssociatedData
    {
        public int Index { get; set; }
        public string EventType { get; set; }
        public string Pad1 { get; set; }
        public string Pad2 { get; set; }
        public DateTime Time { get; set; }
        public long StartOffset { get; set; }
        public long EndOffset { get; set; }

        /// <summary>
        /// Null strings format as empty text, so an unset Pad2 produces "|Pad2:|"; Time uses the
        /// current culture's default format.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                    "Index:{0}" +
                    "|EventType:{1}" +
                    "|Pad1:{2}" +
                    "|Pad2:{3}" +
                    "|Time:{4}" +
                    "|StartOffset:{5}" +
                    "|EndOffset:{6}",
                    Index,
                    EventType,
                    Pad1,
                    Pad2,
                    Time,
                    StartOffset,
                    EndOffset);
        }
    }
}
