/*
 * Converts WAV files to 16-bit mono 48 kHz samples and writes such samples back out. ReadMono48k
 * walks the RIFF chunks to find the format and audio data, decodes each sample through Sample into
 * a float near -1..1, averages the channels, then linearly interpolates to 48 kHz and scales to
 * short. Write emits a fixed 44-byte PCM header followed by the samples, a layout ReadMono48k
 * accepts.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

static class Wave {
    // Reads a WAV file, mixes it down to mono and resamples it to 48 kHz.
    public static short[] ReadMono48k(string path) {
        byte[] d = File.ReadAllBytes(path);
        if (d.Length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE") throw new InvalidDataException("not a WAV file");
        int fmt = 0, ch = 0, rate = 0, bits = 0, dataPos = -1, dataLen = 0, p = 12;
        while (p + 8 <= d.Length) {
            string id = Encoding.ASCII.GetString(d, p, 4);
            int size = BitConverter.ToInt32(d, p + 4);
            // A negative size or one running past the end is clamped to the remaining bytes, so
            // truncated files still parse.
            if (size < 0 || (long)p + 8 + size > d.Length) size = d.Length - p - 8;
            if (id == "fmt " && size >= 16) {
                fmt = BitConverter.ToUInt16(d, p + 8);
                ch = BitConverter.ToUInt16(d, p + 10);
                rate = BitConverter.ToInt32(d, p + 12);
                bits = BitConverter.ToUInt16(d, p + 22);
                // For WAVE_FORMAT_EXTENSIBLE the real format code is the start of the sub-format
                // GUID, 24 bytes into the chunk body.
                if (fmt == 0xFFFE && size >= 26) fmt = BitConverter.ToUInt16(d, p + 32);
            } else if (id == "data") {
                // Parsing stops at the data chunk, so a fmt chunk placed after it is never read
                // and ch stays 0, which makes the check below throw.
                dataPos = p + 8; dataLen = size; break;
            }
            // Chunk bodies are padded to an even length.
            p += 8 + size + (size & 1);
        }
        if (dataPos < 0 || ch < 1 || rate < 1000) throw new InvalidDataException("no audio data");
        bool ok = (fmt == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32)) || (fmt == 3 && bits == 32);
        if (!ok) throw new InvalidDataException(string.Format("unsupported format ({0}, {1}-bit); save it as PCM WAV", fmt, bits));
        int bps = bits / 8 * ch;
        // A trailing partial frame is dropped; 24-bit stereo gives bps 6.
        int frames = dataLen / bps;
        float[] mono = new float[frames];
        for (int i = 0; i < frames; i++) {
            float m = 0;
            for (int c = 0; c < ch; c++) m += Sample(d, dataPos + i * bps + c * (bits / 8), fmt, bits);
            mono[i] = m / ch;
        }
        // For example, 44100 frames at 44100 Hz give 48000 output samples.
        int outLen = (int)((long)frames * 48000 / rate);
        short[] o = new short[outLen];
        for (int i = 0; i < outLen; i++) {
            double src = (double)i * rate / 48000.0;
            int a = (int)src;
            double f = src - a;
            // Past the last frame, s1 falls back to s0, so the final samples hold the last value.
            float s0 = a < frames ? mono[a] : 0, s1 = a + 1 < frames ? mono[a + 1] : s0;
            double v = (s0 + (s1 - s0) * f) * 32767.0;
            if (v > 32767) v = 32767;
            if (v < -32768) v = -32768;
            o[i] = (short)Math.Round(v);
        }
        return o;
    }

    static float Sample(byte[] data, int at, int format, int bits) {
        if (format == 3) return BitConverter.ToSingle(data, at);
        switch (bits) {
            // 8-bit PCM is unsigned and centred on 128.
            case 8: return (data[at] - 128) / 128f;
            case 16: return BitConverter.ToInt16(data, at) / 32768f;
            // The three bytes fill the top of an int, and the arithmetic shift right by 8
            // sign-extends them.
            case 24: return ((data[at] << 8 | data[at + 1] << 16 | data[at + 2] << 24) >> 8) / 8388608f;
            default: return BitConverter.ToInt32(data, at) / 2147483648f;
        }
    }

    // Writes 16-bit mono 48 kHz PCM.
    public static void Write(string path, short[] pcm) {
        // CreateNew throws if the file already exists.
        using (FileStream fs = new FileStream(path, FileMode.CreateNew)) {
            using (BinaryWriter w = new BinaryWriter(fs)) {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size excludes its first 8 bytes: 36 header bytes plus the data.
                w.Write(36 + pcm.Length * 2);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(48000);
                w.Write(96000);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(pcm.Length * 2);
                foreach (short s in pcm) w.Write(s);
            }
        }
    }
}
