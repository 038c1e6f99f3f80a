/*
 * Wraps a list of AudioEvents in one object; the list stays null until assigned.
 */
using System.Collections.Generic;

namespace Audio_DemoProject.ObjectLibrary
{
    public class CommonAudioList
    {
        public List<AudioEvents> LstAudioEvents { get; set; }
    }
}
