// Stand-in for NAudio.Wave.AudioFileReader (NAudio, Windows package): opens a WAV file with NAudio.Core's
// WaveFileReader or an MP3 file with Mp3FileReader and gives its audio as 32-bit float samples.
using System;
using System.IO;

namespace NAudio.Wave
{
    public class AudioFileReader : WaveStream, ISampleProvider
    {
        readonly WaveStream reader;
        readonly ISampleProvider samples;

        public AudioFileReader(string fileName)
        {
            FileName = fileName;
            // Any name not ending in .mp3 opens as WAV here; NAudio's reader also opens AIFF and,
            // through Media Foundation, other formats, and it offers a Volume property.
            reader = Path.GetExtension(fileName).Equals(".mp3", StringComparison.OrdinalIgnoreCase)
                ? new Mp3FileReader(fileName) : (WaveStream)new WaveFileReader(fileName);
            samples = reader.ToSampleProvider();
        }

        public string FileName { get; }
        public override WaveFormat WaveFormat => samples.WaveFormat;
        public override long Length => reader.Length / reader.BlockAlign * WaveFormat.BlockAlign;

        public override long Position
        {
            get => reader.Position / reader.BlockAlign * WaveFormat.BlockAlign;
            set => reader.Position = value / WaveFormat.BlockAlign * reader.BlockAlign;
        }

        public int Read(float[] buffer, int offset, int count) => samples.Read(buffer, offset, count);

        public override int Read(byte[] buffer, int offset, int count)
        {
            var floats = new float[count / 4];
            int n = samples.Read(floats, 0, floats.Length);
            Buffer.BlockCopy(floats, 0, buffer, offset, n * 4);
            return n * 4;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) reader.Dispose();
            base.Dispose(disposing);
        }
    }
}
