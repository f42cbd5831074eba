/*
 * Parses the bytes of a RIFF/WAVE file into a Unity AudioClip. It walks the chunks after the
 * 12-byte header, keeps the format fields from "fmt " and the position of "data", and checks that
 * the encoding is one it can convert. It then turns every sample into a float of about -1 to 1 and
 * hands them to AudioClip.Create and SetData. Malformed or unsupported input throws an exception
 * instead of returning a clip.
 */
using System;
using System.Text;
using UnityEngine;

// Turns the bytes of a .wav file (RIFF/WAVE: integer PCM of 8, 16, 24 or 32 bits, or 32/64-bit float) into an AudioClip.
public static class WavUtility
{
    const int FormatPcm = 1, FormatFloat = 3, FormatExtensible = 0xFFFE;

    public static AudioClip ToAudioClip(byte[] fileBytes, int offsetSamples = 0, string name = "wav")
    {
        // The RIFF size field between the two tags is never read; the chunk walk relies on the
        // array length instead.
        if (fileBytes.Length < 12 || Tag(fileBytes, 0) != "RIFF" || Tag(fileBytes, 8) != "WAVE")
        {
            throw new ArgumentException(name + ": not a RIFF/WAVE file");
        }

        int format = 0, channels = 0, sampleRate = 0, bits = 0;
        int dataStart = -1, dataLength = 0;
        int pos = 12;
        // Each chunk is a 4-byte ASCII id and a 4-byte size, followed by its body; the walk stops
        // once fewer than 8 bytes remain for a header, and a later chunk with the same id
        // overrides an earlier one.
        while (pos + 8 <= fileBytes.Length)
        {
            string id = Tag(fileBytes, pos);
            int size = BitConverter.ToInt32(fileBytes, pos + 4);
            int body = pos + 8;
            if (size < 0 || size > fileBytes.Length - body)
            {
                size = fileBytes.Length - body; // a truncated last chunk keeps what is there
            }
            if (id == "fmt " && size >= 16)
            {
                // Fields at their fixed fmt offsets: format tag at 0, channels at 2, sample rate
                // at 4, bits per sample at 14; an fmt chunk shorter than 16 bytes is ignored.
                format = BitConverter.ToUInt16(fileBytes, body);
                channels = BitConverter.ToUInt16(fileBytes, body + 2);
                sampleRate = BitConverter.ToInt32(fileBytes, body + 4);
                bits = BitConverter.ToUInt16(fileBytes, body + 14);
                if (format == FormatExtensible && size >= 26)
                {
                    format = BitConverter.ToUInt16(fileBytes, body + 24); // first two bytes of the sub-format GUID
                }
            }
            else if (id == "data")
            {
                dataStart = body;
                dataLength = size;
            }
            // Chunk bodies are padded to an even length, so an odd size skips one extra byte; for
            // example, size 7 with its body at 20 puts the next header at 28.
            pos = body + size + (size & 1);
        }

        if (channels <= 0 || sampleRate <= 0 || dataStart < 0)
        {
            throw new ArgumentException(name + ": no fmt or data chunk");
        }
        int bytesPerSample = bits / 8;
        bool supported = format == FormatPcm ? bits == 8 || bits == 16 || bits == 24 || bits == 32
            : format == FormatFloat && (bits == 32 || bits == 64);
        if (!supported)
        {
            throw new NotSupportedException(name + ": wav format " + format + " with " + bits + " bits per sample");
        }

        // Only whole frames are kept; for example, 1001 data bytes of 16-bit stereo give 1001 / 4
        // = 250 frames, and the last byte is dropped.
        int frames = dataLength / (bytesPerSample * channels);
        float[] samples = new float[frames * channels];
        for (int i = 0; i < samples.Length; i++)
        {
            int at = dataStart + i * bytesPerSample;
            if (format == FormatFloat)
            {
                samples[i] = bits == 32 ? BitConverter.ToSingle(fileBytes, at) : (float)BitConverter.ToDouble(fileBytes, at);
                continue;
            }
            switch (bits)
            {
                case 8:
                    samples[i] = (fileBytes[at] - 128) / 128f; // 8-bit wav is unsigned
                    break;
                case 16:
                    samples[i] = BitConverter.ToInt16(fileBytes, at) / 32768f;
                    break;
                case 24:
                    // The three bytes are placed in the top 24 bits of an int and shifted right
                    // arithmetically, which sign-extends them; bytes 00 00 80 become -8388608, so
                    // -1.0.
                    samples[i] = ((fileBytes[at] << 8 | fileBytes[at + 1] << 16 | fileBytes[at + 2] << 24) >> 8) / 8388608f;
                    break;
                default:
                    samples[i] = BitConverter.ToInt32(fileBytes, at) / 2147483648f;
                    break;
            }
        }

        AudioClip clip = AudioClip.Create(name, frames, channels, sampleRate, false);
        // offsetSamples shifts where SetData writes inside a clip that is only as long as the
        // frames read.
        clip.SetData(samples, offsetSamples);
        return clip;
    }

    static string Tag(byte[] b, int at)
    {
        return Encoding.ASCII.GetString(b, at, 4);
    }
}
