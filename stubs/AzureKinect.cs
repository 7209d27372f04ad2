// Stand-in for the depth camera's SDK (Microsoft.Azure.Kinect.Sensor), which no registry here
// serves: a capture's colour and depth images as bytes in memory.
using System;

namespace Microsoft.Azure.Kinect.Sensor
{
    public enum ImageFormat
    {
        ColorBGRA32,
        Depth16
    }

    public class Image
    {
        readonly byte[] buffer;

        /// <summary>
        /// The format argument is ignored here, unlike the SDK's Image, which keeps it as its
        /// Format.
        /// </summary>
        public Image(ImageFormat format, int widthPixels, int heightPixels, int strideBytes)
        {
            WidthPixels = widthPixels;
            HeightPixels = heightPixels;
            buffer = new byte[strideBytes * heightPixels];
        }

        public int WidthPixels { get; }
        public int HeightPixels { get; }
        public long Size => buffer.Length;
        public TimeSpan DeviceTimestamp { get; set; }

        public void CopyBytesTo(byte[] destination, int destinationOffset, int sourceOffset, int count) =>
            Array.Copy(buffer, sourceOffset, destination, destinationOffset, count);

        public void CopyBytesFrom(byte[] source, int sourceOffset, int destinationOffset, int count) =>
            Array.Copy(source, sourceOffset, buffer, destinationOffset, count);
    }

    public class Capture
    {
        public Image Color { get; set; }
        public Image Depth { get; set; }
    }
}
