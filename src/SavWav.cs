/*
 * Writes an audio clip as a WAV file: the name gets ".wav" if missing, the folder is created,
 * every interleaved sample is read from the clip, then a 44-byte RIFF/WAVE header is written,
 * followed by each sample as a 16-bit integer.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Writes an AudioClip as a 16-bit PCM WAV file.
/// </summary>
public static class SavWav
{
    const int HEADER_SIZE = 44;

    /// <summary>
    /// Adds ".wav" to filename when missing and returns the full path of the written file.
    /// </summary>
    public static string Save(string filename, AudioClip clip, string folder)
    {
        // The check ignores case, so "take.WAV" is kept as it is.
        if (!filename.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
        {
            filename += ".wav";
        }
        string path = Path.GetFullPath(Path.Combine(folder, filename));
        Directory.CreateDirectory(folder);

        // One second of mono at 44100 Hz gives 44100 floats, so the data is 88200 bytes and the
        // RIFF size 88236.
        var samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);

        using (var writer = new BinaryWriter(File.Create(path)))
        {
            int dataSize = samples.Length * 2;
            writer.Write("RIFF".ToCharArray());
            // Counts the whole file minus the 8 bytes of "RIFF" and this size field.
            writer.Write(HEADER_SIZE - 8 + dataSize);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)clip.channels);
            writer.Write(clip.frequency);
            writer.Write(clip.frequency * clip.channels * 2);
            writer.Write((short)(clip.channels * 2));
            writer.Write((short)16);
            writer.Write("data".ToCharArray());
            writer.Write(dataSize);
            foreach (float sample in samples)
            {
                // Clamped to [-1, 1] and then scaled by 32767, so 1.0 becomes 32767 and -1.0
                // becomes -32767.
                writer.Write((short)(Math.Clamp(sample, -1f, 1f) * short.MaxValue));
            }
        }
        return path;
    }
}
