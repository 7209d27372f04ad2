// Stand-in for the holographic display maker's SDK (LookingGlass, LookingGlass.ProWorkstation),
// which may not be had here. Holoplay is the capture that the display renders, HoloplayRecorder
// the quilt video encoder: both render, so they are plain stand-ins, and the recorder writes a
// placeholder file for its video. ProWorkstationBaseIPC joins the two screens through an in-memory
// channel: the example runs both screens in one process.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LookingGlass
{
    public struct Quilt
    {
        public enum Preset
        {
            SuperHighQuality
        }
    }

    public class Holoplay : MonoBehaviour
    {
        public static Holoplay Instance { get; private set; }
        /// <summary>Size of the captured volume in scene units.</summary>
        public float size = 5f;
        public Quilt.Preset quiltPreset;

        void Awake()
        {
            Instance = this;
        }
    }

    public class HoloplayRecorder : MonoBehaviour
    {
        public int frameRate = 30;
        string folder;
        int framesRecorded;
        bool recording;

        public void StartRecordWithFoldername(string folderName)
        {
            folder = folderName;
            framesRecorded = 0;
            recording = true;
        }

        /// <summary>Called once a frame while recording: takes the current quilt as a video frame.</summary>
        public void RecordQuilt()
        {
            if (recording)
            {
                framesRecorded++;
            }
        }

        /// <summary>Writes the video into a subfolder of the recording's folder and returns its path; null when nothing was recording.</summary>
        public string EndRecord()
        {
            if (!recording)
            {
                return null;
            }
            recording = false;
            string videoFolder = Path.Combine(folder, "QuiltVideos");
            Directory.CreateDirectory(videoFolder);
            string path = Path.Combine(videoFolder, "quilt_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".mp4");
            File.WriteAllText(path, $"placeholder quilt video: {framesRecorded} frames at {frameRate} fps\n");
            return path;
        }

        /// <summary>The encoder's own temporary frames: this stand-in keeps none.</summary>
        public void DeleteTempFiles() { }
    }
}

namespace LookingGlass.ProWorkstation
{
    public enum ProWorkstationDisplay
    {
        Foldout2D,
        LookingGlass
    }

    /// <summary>Every connected endpoint, the sender included, receives each message, in order.</summary>
    public class ProWorkstationIPC
    {
        static readonly List<ProWorkstationIPC> connected = new List<ProWorkstationIPC>();
        readonly Queue<string> received = new Queue<string>();

        public void SendData(string data)
        {
            foreach (var endpoint in connected)
            {
                endpoint.received.Enqueue(data);
            }
        }

        internal void Connect() => connected.Add(this);

        /// <summary>No further messages arrive; those already received can still be read.</summary>
        internal void Disconnect() => connected.Remove(this);

        internal bool TryReceive(out string message) => received.TryDequeue(out message);
    }

    public class ProWorkstationBaseIPC : MonoBehaviour
    {
        public ProWorkstationDisplay display;
        public ProWorkstationIPC ipc = new ProWorkstationIPC();

        void Awake()
        {
            ipc.Connect();
        }

        void OnDestroy()
        {
            IPCQuit();
        }

        /// <summary>Hands each message received since the last frame to ReceiveMessage.</summary>
        public virtual void Update()
        {
            while (ipc.TryReceive(out string message))
            {
                ReceiveMessage(message);
            }
        }

        public virtual void ReceiveMessage(string message) { }

        public void IPCQuit()
        {
            ipc.Disconnect();
        }
    }
}
