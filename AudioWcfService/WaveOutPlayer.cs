/*
 * Pairs an output device GUID with the WaveOutEvent playing on it.
 */
using NAudio.Wave;

namespace AudioWcfService
{
    public class WaveOutPlayer
    {
        public string ID { get; set; }
        public WaveOutEvent WaveOut_evnt { get; set; }
        public WaveOutPlayer() { }
    }
}
