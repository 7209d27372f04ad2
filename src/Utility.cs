/*
 * Moves recorded depth-camera frames between files and memory. Frame bytes are written as they are
 * or after Compress, read back by GetRawDataByTimeStamp, and made into a Capture whose colour and
 * depth Images are sized from configArray. Transform lists go to JSON through a wrapper object and
 * come back as lists. The isCompress flag given on reading must match whether Compress was applied
 * before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Microsoft.Azure.Kinect.Sensor;
using UnityEngine;

/// <summary>
/// File helpers for recorded frames and transforms.
/// </summary>
public static class Utility
{
    /// <summary>
    /// These give each image's row stride: a 40-pixel-wide colour image has 160-byte rows and a
    /// 40-pixel-wide depth image 80-byte rows.
    /// </summary>
    const int COLOR_BYTES_PER_PIXEL = 4;
    const int DEPTH_BYTES_PER_PIXEL = 2;

    /// <summary>
    /// JsonUtility can't write a list on its own, so the list is wrapped.
    /// </summary>
    [Serializable]
    class TransRecord
    {
        public List<TransJson> list;
    }

    public static void ByteArrayToFile(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    public static byte[] Compress(byte[] bytes)
    {
        using (var output = new MemoryStream())
        {
            // The gzip stream is disposed before ToArray, so its last block and footer are already
            // in output.
            using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            return output.ToArray();
        }
    }

    static byte[] Decompress(byte[] bytes)
    {
        using (var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
        using (var output = new MemoryStream())
        {
            gzip.CopyTo(output);
            return output.ToArray();
        }
    }

    static byte[] ReadFrameFile(string path, bool isCompress)
    {
        byte[] bytes = File.ReadAllBytes(path);
        return isCompress ? Decompress(bytes) : bytes;
    }

    /// <summary>
    /// Returns null when either frame file is missing.
    /// </summary>
    public static RawFrameData GetRawDataByTimeStamp(long timestamp, string colorPath, string depthPath, bool isCompress)
    {
        // Both files must exist; a frame with only one of them gives null.
        if (!File.Exists(colorPath) || !File.Exists(depthPath))
        {
            return null;
        }
        return new RawFrameData
        {
            timestamp = timestamp,
            colorBytes = ReadFrameFile(colorPath, isCompress),
            depthBytes = ReadFrameFile(depthPath, isCompress)
        };
    }

    /// <summary>
    /// configArray holds colour width, colour height, depth width and depth height, in that order.
    /// </summary>
    public static Capture GetCaptureByTimeStamp(long timestamp, string colorPath, string depthPath, int[] configArray, bool isCompress)
    {
        RawFrameData rawData = GetRawDataByTimeStamp(timestamp, colorPath, depthPath, isCompress);
        if (rawData == null)
        {
            return null;
        }
        var capture = new Capture();
        // configArray order: colour width, colour height, depth width, depth height.
        capture.Color = ToImage(ImageFormat.ColorBGRA32, configArray[0], configArray[1], COLOR_BYTES_PER_PIXEL, rawData.colorBytes, timestamp);
        capture.Depth = ToImage(ImageFormat.Depth16, configArray[2], configArray[3], DEPTH_BYTES_PER_PIXEL, rawData.depthBytes, timestamp);
        return capture;
    }

    static Image ToImage(ImageFormat format, int width, int height, int bytesPerPixel, byte[] bytes, long timestamp)
    {
        var image = new Image(format, width, height, width * bytesPerPixel);
        // Copies the smaller of the file's length and the image's size, so a longer file is cut to
        // fit the image.
        image.CopyBytesFrom(bytes, 0, 0, (int)Math.Min(bytes.Length, image.Size));
        // The timestamp is taken as 100 ns ticks, so 333333 gives about 33.3 ms.
        image.DeviceTimestamp = TimeSpan.FromTicks(timestamp);
        return image;
    }

    public static bool WriteTransRecord(List<TransJson> list, string path)
    {
        try
        {
            File.WriteAllText(path, JsonUtility.ToJson(new TransRecord { list = list }));
            return true;
        }
        catch (IOException e)
        {
            Debug.LogWarning(e.Message);
            return false;
        }
    }

    /// <summary>
    /// A missing file gives an empty list.
    /// </summary>
    public static List<TransJson> ReadTransJson(string path)
    {
        if (!File.Exists(path))
        {
            return new List<TransJson>();
        }
        // JSON with no list gives an empty list rather than null.
        return JsonUtility.FromJson<TransRecord>(File.ReadAllText(path)).list ?? new List<TransJson>();
    }
}
