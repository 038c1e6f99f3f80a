// Stand-in for NAudio.Wave.Mp3FileReader (NAudio.WinMM, which decodes MP3 frames with Windows' ACM codec):
// NAudio.Core's Mp3FileReaderBase with MP3 frames decoded by the NLayer package, giving 16-bit PCM.
using System;
using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : Mp3FileReaderBase
    {
        /// <summary>
        /// Only the file-name constructor exists here; NAudio's Mp3FileReader also opens a Stream
        /// and accepts a custom frame-decompressor builder.
        /// </summary>
        public Mp3FileReader(string mp3FileName) : base(mp3FileName, format => new NLayerFrameDecompressor(format)) { }
    }

    /// <summary>Decodes one NAudio Mp3Frame after another with NLayer's MpegFrameDecoder.</summary>
    class NLayerFrameDecompressor : IMp3FrameDecompressor
    {
        readonly MpegFrameDecoder decoder = new MpegFrameDecoder();
        readonly float[] samples = new float[1152 * 2];

        public NLayerFrameDecompressor(WaveFormat mp3Format)
        {
            OutputFormat = new WaveFormat(mp3Format.SampleRate, 16, mp3Format.Channels);
        }

        public WaveFormat OutputFormat { get; }

        public int DecompressFrame(Mp3Frame frame, byte[] dest, int destOffset)
        {
            int n = decoder.DecodeFrame(new FrameBits(frame), samples, 0);
            for (int i = 0; i < n; i++)
            {
                short s = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(samples[i] * 32767)));
                dest[destOffset + 2 * i] = (byte)s;
                dest[destOffset + 2 * i + 1] = (byte)(s >> 8);
            }
            return n * 2;
        }

        public void Reset() => decoder.Reset();

        public void Dispose() { }
    }

    /// <summary>An NAudio Mp3Frame as NLayer reads a frame: header fields, then the bits after the header (and CRC).</summary>
    class FrameBits : IMpegFrame
    {
        readonly Mp3Frame frame;
        readonly byte[] data;
        int bit;

        public FrameBits(Mp3Frame frame)
        {
            this.frame = frame;
            data = frame.RawData;
            Reset();
        }

        public int SampleRate => frame.SampleRate;
        public int SampleRateIndex => (data[2] >> 2) & 3;
        public int FrameLength => frame.FrameLength;
        public int BitRate => frame.BitRate;
        public int BitRateIndex => frame.BitRateIndex;
        public NLayer.MpegVersion Version => new[] { NLayer.MpegVersion.Version25, NLayer.MpegVersion.Unknown, NLayer.MpegVersion.Version2, NLayer.MpegVersion.Version1 }[(data[1] >> 3) & 3];
        public NLayer.MpegLayer Layer => new[] { NLayer.MpegLayer.Unknown, NLayer.MpegLayer.LayerIII, NLayer.MpegLayer.LayerII, NLayer.MpegLayer.LayerI }[(data[1] >> 1) & 3];
        public MpegChannelMode ChannelMode => (MpegChannelMode)(data[3] >> 6);
        public int ChannelModeExtension => (data[3] >> 4) & 3;
        public int SampleCount => frame.SampleCount;
        public bool IsCopyrighted => frame.Copyright;
        public bool HasCrc => frame.CrcPresent;
        public bool IsCorrupted => false;

        public void Reset() => bit = (HasCrc ? 6 : 4) * 8;

        public int ReadBits(int bitCount)
        {
            int value = 0;
            for (int i = 0; i < bitCount; i++, bit++)
            {
                int b = bit >> 3 < data.Length ? (data[bit >> 3] >> (7 - (bit & 7))) & 1 : 0;
                value = (value << 1) | b;
            }
            return value;
        }
    }
}
