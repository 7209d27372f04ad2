// Stand-in for the Kinect asset (com.rfilkov.kinect, com.rfilkov.components) and its depth camera,
// a device that can't be had here. The stand-in sensor delivers small frames, their bytes changing
// with time, about 30 a second, with device timestamps in 100 ns ticks. It reports each start
// through VFXCaptureRecorderPlayer.SendDebugStr; with cameraAttached off it starts as though no
// camera were plugged in, and StartDepthSensors then opens it, as when one has been plugged in.
using System.Diagnostics;
using UnityEngine;

namespace com.rfilkov.components { }

namespace com.rfilkov.kinect
{
    public class KinectManager : MonoBehaviour
    {
        public static KinectManager Instance { get; private set; }
        public bool cameraAttached = true;
        readonly KinectInterop.SensorData sensorData = new KinectInterop.SensorData();

        void Awake()
        {
            Instance = this;
        }

        /// <summary>The startup report, once the scene is up.</summary>
        void Start()
        {
            StartSensor();
        }

        public bool IsInitialized() => sensorData.isOpen;
        public KinectInterop.SensorData GetSensorData(int sensorIndex) => sensorData;
        public int GetColorImageWidth(int sensorIndex = 0) => KinectInterop.ColorWidth;
        public int GetColorImageHeight(int sensorIndex = 0) => KinectInterop.ColorHeight;
        public int GetDepthImageWidth(int sensorIndex = 0) => KinectInterop.DepthWidth;
        public int GetDepthImageHeight(int sensorIndex = 0) => KinectInterop.DepthHeight;

        /// <summary>Starts the sensor again, finding a camera plugged in meanwhile.</summary>
        public void StartDepthSensors()
        {
            cameraAttached = true;
            StartSensor();
        }

        void StartSensor()
        {
            if (!cameraAttached)
            {
                VFXCaptureRecorderPlayer.SendDebugStr(false, "No depth camera found, plug one in and reopen it");
                return;
            }
            sensorData.Open();
            VFXCaptureRecorderPlayer.SendDebugStr(true, "Depth camera started");
        }
    }

    public static class KinectInterop
    {
        internal const int ColorWidth = 40, ColorHeight = 30, DepthWidth = 40, DepthHeight = 30;
        const long FrameTicks = 333333;

        public class SensorData
        {
            readonly Stopwatch clock = new Stopwatch();
            long lastFrame = -1;
            public bool isOpen { get; private set; }
            /// <summary>The current images, as the last processed frame made them.</summary>
            public byte[] colorImage, depthImage;
            public int colorImageWidth, colorImageHeight, depthImageWidth, depthImageHeight;

            internal void Open()
            {
                if (!isOpen)
                {
                    clock.Restart();
                    isOpen = true;
                }
            }

            internal RawFrameData NextFrame()
            {
                long frame = clock.Elapsed.Ticks / FrameTicks;
                if (!isOpen || frame == lastFrame)
                {
                    return null;
                }
                lastFrame = frame;
                return new RawFrameData
                {
                    timestamp = frame * FrameTicks,
                    colorBytes = Pattern(ColorWidth * ColorHeight * 4, frame),
                    depthBytes = Pattern(DepthWidth * DepthHeight * 2, frame)
                };
            }

            static byte[] Pattern(int length, long frame)
            {
                var bytes = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    bytes[i] = (byte)(i + frame);
                }
                return bytes;
            }
        }

        /// <summary>The device's newest frame, or null when no new one is due.</summary>
        public static RawFrameData PollSensorRawFrames(SensorData sensorData) => sensorData.NextFrame();

        /// <summary>Makes the frame the sensor's current images, sized by configArray (colour width, height, depth width, height).</summary>
        public static void ProcessCameraRawFrames(SensorData sensorData, RawFrameData rawData, int[] configArray)
        {
            sensorData.colorImage = rawData.colorBytes;
            sensorData.depthImage = rawData.depthBytes;
            sensorData.colorImageWidth = configArray[0];
            sensorData.colorImageHeight = configArray[1];
            sensorData.depthImageWidth = configArray[2];
            sensorData.depthImageHeight = configArray[3];
        }

        /// <summary>In the asset this hands the current images to the effects' textures; nothing is drawn here.</summary>
        public static void UpdateSensorData(SensorData sensorData, KinectManager kinectManager) { }
    }
}
