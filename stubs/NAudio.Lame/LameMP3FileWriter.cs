// Stand-in for NAudio.Lame's LameMP3FileWriter (which wraps a bundled Windows libmp3lame.dll): a write-only
// Stream that encodes 16-bit PCM or 32-bit float WAV audio to an MP3 file with the system's libmp3lame
// (Debian package libmp3lame0).
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame
{
    public class LameMP3FileWriter : Stream
    {
        const string Lib = "libmp3lame.so.0";
        [DllImport(Lib)] static extern IntPtr lame_init();
        [DllImport(Lib)] static extern int lame_set_in_samplerate(IntPtr gf, int rate);
        [DllImport(Lib)] static extern int lame_set_num_channels(IntPtr gf, int channels);
        [DllImport(Lib)] static extern int lame_set_brate(IntPtr gf, int kbps);
        [DllImport(Lib)] static extern int lame_set_mode(IntPtr gf, int mode);
        [DllImport(Lib)] static extern int lame_set_bWriteVbrTag(IntPtr gf, int on);
        [DllImport(Lib)] static extern int lame_init_params(IntPtr gf);
        [DllImport(Lib)] static extern int lame_encode_buffer_ieee_float(IntPtr gf, float[] left, float[] right, int samples, byte[] mp3, int size);
        [DllImport(Lib)] static extern int lame_encode_flush(IntPtr gf, byte[] mp3, int size);
        [DllImport(Lib)] static extern int lame_close(IntPtr gf);

        readonly Stream output;
        readonly WaveFormat format;
        IntPtr lame;
        byte[] pending = new byte[0];
        byte[] mp3 = new byte[8192];

        /// <summary>
        /// Only this constructor exists here; NAudio.Lame's writer also takes an output Stream, a
        /// LAMEPreset instead of a bit rate, and ID3 tag data.
        /// </summary>
        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate)
        {
            bool pcm16 = format.Encoding == WaveFormatEncoding.Pcm && format.BitsPerSample == 16;
            bool float32 = format.Encoding == WaveFormatEncoding.IeeeFloat && format.BitsPerSample == 32;
            if (!(pcm16 || float32) || format.Channels > 2)
                throw new ArgumentException("Only 16-bit PCM or 32-bit float WAV, mono or stereo, can be encoded to MP3", nameof(format));
            this.format = format;
            lame = lame_init();
            lame_set_in_samplerate(lame, format.SampleRate);
            lame_set_num_channels(lame, format.Channels);
            lame_set_mode(lame, format.Channels == 1 ? 3 : 1);
            lame_set_brate(lame, bitRate);
            lame_set_bWriteVbrTag(lame, 0);
            if (lame_init_params(lame) < 0) { lame_close(lame); throw new ArgumentException("libmp3lame refuses this format or bit rate"); }
            output = File.Create(outFileName);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var bytes = new byte[pending.Length + count];
            Buffer.BlockCopy(pending, 0, bytes, 0, pending.Length);
            Buffer.BlockCopy(buffer, offset, bytes, pending.Length, count);
            int frames = bytes.Length / format.BlockAlign;
            pending = new byte[bytes.Length - frames * format.BlockAlign];
            Buffer.BlockCopy(bytes, frames * format.BlockAlign, pending, 0, pending.Length);

            var left = new float[frames];
            var right = new float[frames];
            int size = format.BitsPerSample / 8;
            for (int i = 0; i < frames; i++)
                for (int c = 0; c < format.Channels; c++)
                {
                    int at = i * format.BlockAlign + c * size;
                    float v = size == 4 ? BitConverter.ToSingle(bytes, at) : BitConverter.ToInt16(bytes, at) / 32768f;
                    if (c == 0) left[i] = v; else right[i] = v;
                }
            if (format.Channels == 1) right = left;
            int need = frames * 5 / 4 + 7200;
            if (mp3.Length < need) mp3 = new byte[need];
            int n = lame_encode_buffer_ieee_float(lame, left, right, frames, mp3, mp3.Length);
            if (n < 0) throw new IOException("libmp3lame failed to encode (" + n + ")");
            output.Write(mp3, 0, n);
        }

        protected override void Dispose(bool disposing)
        {
            if (lame != IntPtr.Zero)
            {
                int n = lame_encode_flush(lame, mp3, mp3.Length);
                if (n > 0) output.Write(mp3, 0, n);
                lame_close(lame);
                lame = IntPtr.Zero;
                output.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => output.Length;
        public override long Position { get => output.Position; set => throw new NotSupportedException(); }
        public override void Flush() => output.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
