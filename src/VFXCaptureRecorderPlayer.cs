/*
 * Records an Azure Kinect stream to per-frame color and depth files named by timestamp, then plays
 * those files back in place of the live sensor, optionally recording a quilt video at the same
 * time. Update drives the work: each frame it polls the sensor and, depending on state, either
 * records the live frame or replaces it with the stored frame chosen by the playback clock. A
 * session runs StartRecord, then EndStreamingRecord, which writes the timestamp and transform
 * lists, may compress the frame files in a coroutine, and then starts quilt recording through
 * StartPlaying. The visual effects share one seed saved beside the recording, so playback can
 * reinitialise them identically and step them frame by frame in DoVFXPlayback. Shared state is the
 * state field, the parallel timestampList and transList, and currentTimeStampIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using com.rfilkov.kinect;
using com.rfilkov.components;
using LookingGlass;
using Microsoft.Azure.Kinect.Sensor;


/// <summary>
/// One polled or stored sensor frame: the raw color and depth buffers and the timestamp used as
/// their file name.
/// </summary>
public class RawFrameData
{
    public long timestamp;
    public byte[] colorBytes;
    public byte[] depthBytes;
}

public class VFXCaptureRecorderPlayer : MonoBehaviour
{

    /// <summary>
    /// Image sizes in the order color width, color height, depth width, depth height. Every frame
    /// passes them to KinectInterop.ProcessCameraRawFrames, and ReadConfigurationFile overwrites
    /// them from a recording.
    /// </summary>
    static int[] configArray = { 1920, 1080, 640, 576 };

    [Tooltip("Path to the foler used to place the recorded data.")]
    static string parentFolderName = "LookingGlassFactoryTemp";
    static string folderName = "DepthRecorderTemp";
    /// <summary>
    /// The root folder comes from PlayerPrefs under StorageChecker.Key, falling back to
    /// StorageChecker.DefaultValue. The path is rebuilt on each access, so a changed preference
    /// takes effect at the next file operation.
    /// </summary>
    static string StreamRecordFolderPath { get { return Path.Combine(PlayerPrefs.GetString(StorageChecker.Key, StorageChecker.DefaultValue), parentFolderName, folderName); } }

    [System.Serializable]
    public enum State
    {
        /// <summary>
        /// Idle. StartPlaying only accepts a plain playback request in this state, and EndPlaying
        /// returns at once in it.
        /// </summary>
        None,
        StreamRecording,
        StreamPlaying,
        QuiltRecording,
        Compressing
    }
    /// <summary>
    /// Single mode flag read by Update, DoCompress and DoVFXPlayback. DoCompress and DoVFXPlayback
    /// stop themselves once it changes.
    /// </summary>
    public State state = State.None;

    const string COLOR_FILE_EXTENSION = ".color";
    const string DEPTH_FILE_EXTENSION = ".depth";
    /// <summary>
    /// Each frame is stored as two files whose names are its timestamp plus an extension, e.g.
    /// 12345.color and 12345.depth.
    /// </summary>
    static string GetColorFilePath(long timestamp) { return Path.Combine(StreamRecordFolderPath, timestamp.ToString() + COLOR_FILE_EXTENSION); }
    static string GetDepthFilePath(long timestamp) { return Path.Combine(StreamRecordFolderPath, timestamp.ToString() + DEPTH_FILE_EXTENSION); }
    static string GetTimeStampFilePath() { return Path.Combine(StreamRecordFolderPath, "timestamp.timestamp"); }
    static string GetConfigurationFilePath() { return Path.Combine(StreamRecordFolderPath, "configuration.configuration"); }
    static string GetVisualEffectsFilePath() { return Path.Combine(StreamRecordFolderPath, "visualeffects.configuration"); }
    static string GetTransPath() { return Path.Combine(StreamRecordFolderPath, "transform.transform"); }

    /// <summary>
    /// Set in Awake, so the last VFXCaptureRecorderPlayer to wake becomes the one reached through
    /// Instance and SendDebugStr.
    /// </summary>
    static VFXCaptureRecorderPlayer instance = null;
    /// <summary>
    /// Shared documents folder plus the product name. Awake creates it if it is absent.
    /// </summary>
    public static string OutputFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Application.productName);




    // kinect related

    KinectManager kinectManager;

    // files to read patch from
    StreamReader fileReader;
    /// <summary>
    /// One shared generator for all instances. StartRecord uses it to draw vfxStartSeed.
    /// </summary>
    static System.Random rand = new System.Random();
    // record/playback sizings
    private int[] _configArray;

    // record/playback status
    private int sensorIndex = 0;

    public bool IsPlaying => state == State.QuiltRecording || state == State.StreamPlaying;
    /// <summary>
    /// Playback frame counter. Dividing it by holoplayRecorder.frameRate gives the playback clock
    /// in currentSecond; StartPlaying and EndStreamingRecord reset it to 0.
    /// </summary>
    int frameCount = -1;
    /// <summary>
    /// Stays at 30 until ReadTimeStamp measures a real average from the timestamp gaps.
    /// </summary>
    int averageFrameRate = 30;

    public static VFXCaptureRecorderPlayer Instance => instance;

    /// <summary>
    /// Does nothing when no instance or no IPCVFXToggle is set, so calls made before Awake are
    /// lost.
    /// </summary>
    public static void SendDebugStr(bool isSuccess, string str)
    {
        if (instance != null && instance.iPCVFXToggle != null)
        {
            instance.iPCVFXToggle.SendToggleConnectButtonAndDebugText(isSuccess, str);
        }
    }
    public int FrameRate => averageFrameRate;

    string _pathToAudioClip = "";
    public string pathToAudioClip => _pathToAudioClip;


    public HoloplayRecorder holoplayRecorder;

    public Toggler toggler;

    /// <summary>
    /// Static, so the seed drawn in StartRecord is still here for playback in the same session.
    /// ReadVisualEffectsFile replaces it with the saved value.
    /// </summary>
    static uint vfxStartSeed;
    IEnumerator vfxPlaybackCoroutine, vfxCompressCoroutine, vfxStartQuiltRecordCoroutine;

    /// <summary>
    /// timestampList and transList are filled together, one entry per recorded frame, so index i in
    /// both describes the same frame. UpdateHoloPlayCaptureTrans relies on this pairing.
    /// </summary>
    private List<long> timestampList;
    private List<TransJson> transList;
    /// <summary>
    /// Index into timestampList of the frame now shown. SeekTimestamp only moves it forward; JumpTo
    /// and StartPlaying set it directly.
    /// </summary>
    private int currentTimeStampIndex;

    public IPCVFXToggle iPCVFXToggle;
    /// <summary>
    /// Real time in seconds when StartRecord ran. EndStreamingRecord subtracts it to get
    /// streamLength.
    /// </summary>
    float recordStartTime;
    float processProgress;

    void Awake()
    {
        instance = this;
        timestampList = new List<long>();
        transList = new List<TransJson>();
        currentTimeStampIndex = 0;
        configArray = new int[] { 1920, 1080, 640, 576 };

        if (!Directory.Exists(OutputFolder))
        {
            Directory.CreateDirectory(OutputFolder);
        }
    }

    public void OnApplicationQuit()
    {
        holoplayRecorder.EndRecord();

        // remove temp files on exit
        if (Directory.Exists(StreamRecordFolderPath))
        {
            Debug.Log("clean up temp files at " + StreamRecordFolderPath);
            foreach (var filePath in Directory.GetFiles(StreamRecordFolderPath))
                File.Delete(filePath);
        }
    }

    void Start()
    {
        // get the kinect manager instance
        if (!kinectManager)
        {
            kinectManager = KinectManager.Instance;
            _configArray = new int[] {
                kinectManager.GetColorImageWidth(sensorIndex),
                kinectManager.GetColorImageHeight(sensorIndex),
                kinectManager.GetDepthImageWidth(sensorIndex),
                kinectManager.GetDepthImageHeight(sensorIndex)
            };
        }
    }

    // Release resources
    void OnDestroy()
    {
        CloseFile();
        state = State.None;
    }

    /// <summary>
    /// Last reported live frame size in bytes, so SendRealTimeSize only fires when the size
    /// changes.
    /// </summary>
    float singleFrameSize = 0;
    // Update is called once per frame
    void Update()
    {
        // check if Kinect is initialized
        if (!kinectManager.IsInitialized())
        {
            return;
        }

        var sensorData = kinectManager.GetSensorData(sensorIndex);
        var rawData = KinectInterop.PollSensorRawFrames(sensorData);


        if (IsPlaying)
        {
            frameCount += 1;
            // The clock is frameCount divided by the recorder frame rate, in milliseconds. At 30
            // fps, frame 45 asks for 1500 ms past the first stored timestamp.
            SeekTimestamp((frameCount * 1.0f / holoplayRecorder.frameRate) * 1000.0f);

            float progress = currentTimeStampIndex * 1.0f / timestampList.Count;
            iPCVFXToggle.UpdatePlayBar(progress);

            // While playing or quilt recording, the freshly polled live frame is discarded and
            // replaced by the stored frame at the current index.
            rawData = GetRawDataOfCurrentFrame(CompressStream);
            if (rawData != null)
            {
                KinectInterop.ProcessCameraRawFrames(sensorData, rawData, configArray);
            }
            else
            {
                Debug.LogWarning("color bytes are empty");
            }

            if (state == State.QuiltRecording)
            {
                // The quilt is captured after the stored frame has been handed to the sensor
                // pipeline above.
                RecordQuilt();
            }

            // Ends only when the last stored frame is reached and the clock has run for the
            // recorded length, so playback lasts as long as the recording did.
            if (IsEndOfStream())
            {
                EndPlaying(true);
            }
        }
        else if (rawData != null)
        {
            // Sum of the color and depth buffer lengths, sent to the IPC peer whenever it differs
            // from the last value.
            float frameSize = rawData.colorBytes.Length + rawData.depthBytes.Length;
            if (singleFrameSize != frameSize)
            {
                singleFrameSize = frameSize;
                SendRealTimeSize(singleFrameSize);
            }
            KinectInterop.ProcessCameraRawFrames(sensorData, rawData, configArray);

            if (state == State.StreamRecording)
            {
                RecordRawStream(rawData);
            }
        }

        // Runs in every mode, after either the stored or the live frame has been processed.
        KinectInterop.UpdateSensorData(sensorData, kinectManager);

    }

    public void StartPlaying(bool isQuiltRecording = false)
    {
        // A running playback restarts from the beginning instead of being refused.
        if (state == State.StreamPlaying)
        {
            EndPlaying();
        }

        // A quilt recording skips this check; StartQuiltRecord has already set the state to None.
        if (!isQuiltRecording && state != State.None)
        {
            Debug.Log("couldn't play bc state is " + state.ToString());
            return;
        }

        if (RecordingExist())
        {
            if (ReadTimeStamp())
            {
                // Both playback and quilt recording start from the first stored frame.
                currentTimeStampIndex = 0;
                frameCount = 0;
                if (!isQuiltRecording)
                {
                    state = State.StreamPlaying;
                }
                else
                {
                    holoplayRecorder.StartRecordWithFoldername(StreamRecordFolderPath);
                    state = State.QuiltRecording;
                }

                // Sizes and seed must come from the recording before the effects below are reset
                // with vfxStartSeed.
                ReadConfigurationFile();
                ReadVisualEffectsFile();

                transList = Utility.ReadTransJson(GetTransPath());
            }
            else
            {
                Debug.Log("No existing timestamps");
            }
        }

        if (toggler)
        {
            for (int i = 0; i < toggler.vfxs.Length; i++)
            {
                // Each active effect is stopped, reset to the recording's seed and paused, so
                // DoVFXPlayback alone advances it and the particles match the recorded run.
                if (toggler.vfxs[i] != null && toggler.vfxs[i].gameObject.activeInHierarchy)
                {
                    toggler.vfxs[i].Stop();
                    toggler.vfxs[i].resetSeedOnPlay = false;
                    toggler.vfxs[i].startSeed = vfxStartSeed;
                    toggler.vfxs[i].Reinit();
                    toggler.vfxs[i].pause = true;
                }
            }

        }
        if (vfxPlaybackCoroutine != null)
        {
            StopCoroutine(vfxPlaybackCoroutine);
        }
        // This runs even when no recording was found. In that case the state is still None and the
        // coroutine ends at its first loop check.
        vfxPlaybackCoroutine = DoVFXPlayback();
        StartCoroutine(vfxPlaybackCoroutine);
    }

    public void JumpTo(float progress)
    {
        if (timestampList == null || timestampList.Count < 1)
        {
            return;
        }

        // progress is a 0–1 fraction. With 200 frames, 0.5 gives index 100 and 1.0 gives 200,
        // which is clamped to 199.
        currentTimeStampIndex = Mathf.FloorToInt(progress * timestampList.Count);
        if (currentTimeStampIndex >= timestampList.Count)
        {
            currentTimeStampIndex = timestampList.Count - 1;
        }
    }

    public static bool RecordingExist()
    {
        // A recording counts as present once the timestamp file exists. The frame, configuration
        // and transform files are not checked here.
        if (!Directory.Exists(StreamRecordFolderPath) || !File.Exists(GetTimeStampFilePath()))
        {
            return false;
        }

        return true;
    }

    public void EndPlaying(bool isComplete = false)
    {
        if (state == State.None)
        {
            return;
        }

        // Clearing the list makes GetRawDataOfCurrentFrame return null until a new playback reads
        // the timestamps again.
        timestampList.Clear();

        if (state == State.QuiltRecording)
        {
            if (holoplayRecorder != null)
            {
                // The path returned by the recorder is appended to the completion command so the
                // peer can find the video.
                string path = holoplayRecorder.EndRecord();
                if (iPCVFXToggle)
                {
                    iPCVFXToggle.SendSingleCommand(IPCVFXToggle.QUILTVIDEOCOMPLETE + path);
                }

                Debug.Log("end quilt recording");

                toggler.EnableActivityIndicator(false);

            }
        }
        else
        {
            if (isComplete)
            {
                if (iPCVFXToggle)
                {
                    iPCVFXToggle.SendSingleCommand(IPCVFXToggle.PLAYCOMPLETE);
                }

                Debug.Log("end playing");
            }
            else
            {
                if (vfxStartQuiltRecordCoroutine != null)
                {
                    StopCoroutine(vfxStartQuiltRecordCoroutine);
                }

                Debug.Log("stop");
            }
        }

        // Effects paused for playback are resumed and played live again.
        if (toggler)
        {
            for (int i = 0; i < toggler.vfxs.Length; i++)
            {
                if (toggler.vfxs[i] != null && toggler.vfxs[i].gameObject.activeInHierarchy)
                {
                    toggler.vfxs[i].pause = false;
                    toggler.vfxs[i].Play();
                }

            }
        }

        state = State.None;
    }

    public void StartQuiltRecord()
    {
        // Forcing None lets StartPlaying run its quilt branch whatever state came before,
        // including Compressing.
        state = State.None;

        // fix quiltPreset, dunnot why auto detect doesnt work
        Holoplay.Instance.quiltPreset = (Quilt.Preset)(-1);

        if (holoplayRecorder == null)
        {
            Debug.Log("No quilt video recorder");
            return;
        }

        Debug.Log("start quilt recording");
        StartPlaying(true);
    }

    public void RecordQuilt()
    {
        if (holoplayRecorder == null)
        {
            Debug.Log("No quilt video recorder");
            return;
        }
        holoplayRecorder.RecordQuilt();
    }

    /// <summary>
    /// Any other state, including None, has nothing to cancel.
    /// </summary>
    public void Cancel()
    {
        Debug.Log("cancel " + state);
        switch (state)
        {
            case State.QuiltRecording:
                EndPlaying();
                break;
            case State.StreamPlaying:
                EndPlaying();
                break;
            case State.StreamRecording:
                CancelRecord();
                break;
            case State.Compressing:
                CancelCompressing();
                // Cancelling during compression also deletes the frame files, because
                // half-compressed files cannot be played.
                CancelRecord();
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Returns to idle with an empty recording folder and sends the quilt-complete command without
    /// a path.
    /// </summary>
    private void CancelRecord()
    {
        state = State.None;
        timestampList.Clear();

        if (!Directory.Exists(StreamRecordFolderPath))
        {
            Directory.CreateDirectory(StreamRecordFolderPath);
        }
        else
        {
            foreach (var filePath in Directory.GetFiles(StreamRecordFolderPath))
                File.Delete(filePath);
        }

        if (iPCVFXToggle)
        {
            iPCVFXToggle.SendSingleCommand(IPCVFXToggle.QUILTVIDEOCOMPLETE);
        }
    }

    public void StartRecord(int maxTime)
    {
        // The order matters: the folder is emptied before the configuration and seed files are
        // written into it, and the seed is drawn before the effects are reset with it.
        iPCVFXToggle.SendSingleCommand(IPCVFXToggle.STARTRECORDKEY);
        holoplayRecorder.DeleteTempFiles();
        timestampList.Clear();
        transList.Clear();
        // maxTime is passed straight to the audio recorder.
        AudioRecorder.instance.StartAudioRecording(maxTime);
        Debug.Log("reset path to audio");
        _pathToAudioClip = "";
        recordStartTime = Time.realtimeSinceStartup;

        if (!Directory.Exists(StreamRecordFolderPath))
        {
            Directory.CreateDirectory(StreamRecordFolderPath);
        }
        else
        {
            foreach (var filePath in Directory.GetFiles(StreamRecordFolderPath))
                File.Delete(filePath);
        }

        WriteConfigurationFile();
        // 30 random bits shifted left by two, plus 2 more random bits in the low positions, fill
        // all 32 bits of the seed. The shift can set the sign bit, and the cast to uint keeps the
        // same bits.
        vfxStartSeed = (uint)((rand.Next(1 << 30) << 2) | rand.Next(1 << 2));
        WriteVisualEffectsFile();

        if (toggler)
        {
            for (int i = 0; i < toggler.vfxs.Length; i++)
            {
                // Unlike in playback, the effects are left running so they animate live while the
                // stream is recorded with the same seed.
                if (toggler.vfxs[i] != null && toggler.vfxs[i].gameObject.activeInHierarchy)
                {
                    toggler.vfxs[i].Stop();
                    toggler.vfxs[i].resetSeedOnPlay = false;
                    toggler.vfxs[i].startSeed = vfxStartSeed;
                    toggler.vfxs[i].pause = false;
                    toggler.vfxs[i].Reinit();
                }
            }

        }

        // From here Update writes every polled live frame to disk through RecordRawStream.
        state = State.StreamRecording;

        // fix quilt
        Holoplay.Instance.quiltPreset = Quilt.Preset.SuperHighQuality;
    }

    /// <summary>
    /// Recorded length in real seconds. IsEndOfStream compares the playback clock against it.
    /// </summary>
    float streamLength = 0;
    /// <summary>
    /// When set, frame files are compressed after recording, and playback reads them with
    /// decompression.
    /// </summary>
    public bool CompressStream = false;
    public void EndStreamingRecord()
    {
        // The length is wall-clock time, not the span between the first and last timestamps.
        streamLength = Time.realtimeSinceStartup - recordStartTime;
        currentTimeStampIndex = 0;
        frameCount = 0;
        Debug.Log("reset currentTimeStampIndex to 0. The stream length is " + streamLength);

        state = State.None;

        /* recording is done, save it as a .wav file in the temp record folder */

        var clip = AudioRecorder.instance.recordingClip;

        if (clip != null)
        {
            // The recorded audio is written as a WAV file next to the frames, and its path is kept
            // for pathToAudioClip.
            _pathToAudioClip = SavWav.Save("tempaudio", clip, StreamRecordFolderPath);
            Debug.Log(_pathToAudioClip);
        }

        WriteTimeStamp();

        if (!Utility.WriteTransRecord(transList, GetTransPath()))
        {
            Debug.Log("Failed to write trans record:" + transList.Count);
        }

        if (vfxCompressCoroutine != null)
        {
            StopCoroutine(vfxCompressCoroutine);
            Debug.Log("stop last comress coroutine");
        }
        // Either path leads to quilt recording: DoCompress calls StartQuiltRecord when it
        // finishes.
        if (CompressStream)
        {
            vfxCompressCoroutine = DoCompress();
            StartCoroutine(vfxCompressCoroutine);
        }
        else
        {
            StartQuiltRecord();
        }

        // A started quilt recording keeps the effects paused, so that only DoVFXPlayback steps
        // them.
        if (toggler && state != State.QuiltRecording)
        {
            for (int i = 0; i < toggler.vfxs.Length; i++)
            {
                if (toggler.vfxs[i] != null && toggler.vfxs[i].gameObject.activeInHierarchy)
                {
                    toggler.vfxs[i].pause = false;
                    toggler.vfxs[i].Play();
                }
            }
        }

        // Reloads timestampList from the file just written, which also recomputes
        // averageFrameRate.
        ReadTimeStamp();
    }

    /// <summary>
    /// Playback time in seconds, e.g. frame 60 at 30 fps is 2.0 s.
    /// </summary>
    float currentSecond => frameCount * 1.0f / holoplayRecorder.frameRate;

    void CloseFile()
    {
        if (fileReader != null)
        {
            fileReader.Dispose();
            fileReader = null;
        }
    }



    /// <summary>
    /// The size is appended to the FRAME_SIZE command as text.
    /// </summary>
    public void SendRealTimeSize(float frameSize)
    {
        iPCVFXToggle.SendSingleCommand(IPCVFXToggle.FRAME_SIZE + frameSize);
    }


    /// <summary>
    /// Saves one Azure Kinect capture in the same layout as RecordRawStream. The depth image's
    /// device timestamp in ticks names both files, and the color and depth buffers are copied into
    /// new arrays before being written.
    /// </summary>
    public void RecordCapture(Capture capture
    )
    {
        long timestamp = capture.Depth.DeviceTimestamp.Ticks;
        byte[] colorBytes = new byte[capture.Color.Size];
        capture.Color.CopyBytesTo(colorBytes, 0, 0, (int)capture.Color.Size);
        Utility.ByteArrayToFile(GetColorFilePath(timestamp), colorBytes);

        byte[] depthBytes = new byte[capture.Depth.Size];
        capture.Depth.CopyBytesTo(depthBytes, 0, 0, (int)capture.Depth.Size);
        Utility.ByteArrayToFile(GetDepthFilePath(timestamp), depthBytes);

        timestampList.Add(timestamp);

        // The current Holoplay position, rotation and size are stored with each frame, keeping
        // transList the same length as timestampList.
        var trans = new TransJson();
        trans.pos = Holoplay.Instance.transform.position;
        trans.rot = Holoplay.Instance.transform.rotation;
        trans.size = Holoplay.Instance.size;
        transList.Add(trans);
    }

    /// <summary>
    /// Writes both buffers under the frame's own timestamp, then appends the timestamp and a
    /// Holoplay transform snapshot so both lists stay aligned.
    /// </summary>
    public void RecordRawStream(RawFrameData rawData)
    {
        Utility.ByteArrayToFile(GetColorFilePath(rawData.timestamp), rawData.colorBytes);
        Utility.ByteArrayToFile(GetDepthFilePath(rawData.timestamp), rawData.depthBytes);

        timestampList.Add(rawData.timestamp);

        var trans = new TransJson();
        trans.pos = Holoplay.Instance.transform.position;
        trans.rot = Holoplay.Instance.transform.rotation;
        trans.size = Holoplay.Instance.size;
        transList.Add(trans);
    }

    /// <summary>
    /// Writes one timestamp per line in decimal, in recording order. ReadTimeStamp parses them back
    /// in the same order.
    /// </summary>
    public void WriteTimeStamp()
    {
        using (StreamWriter file = new StreamWriter(GetTimeStampFilePath()))
        {
            foreach (long stamp in timestampList)
            {
                file.WriteLine((ulong)stamp);
            }
        }
    }

    /// <summary>
    /// Writes the four sizes in the order configArray uses, so ReadConfigurationFile can load them
    /// line by line.
    /// </summary>
    void WriteConfigurationFile()
    {
        using (StreamWriter file = new StreamWriter(GetConfigurationFilePath()))
        {
            file.WriteLine(kinectManager.GetColorImageWidth());
            file.WriteLine(kinectManager.GetColorImageHeight());
            file.WriteLine(kinectManager.GetDepthImageWidth());
            file.WriteLine(kinectManager.GetDepthImageHeight());
        }
    }

    void WriteVisualEffectsFile()
    {
        // Only the seed is stored, as decimal text.
        File.WriteAllText(GetVisualEffectsFilePath(), vfxStartSeed.ToString());
    }

    void ReadConfigurationFile()
    {

        int index = 0;

        // Defaults are restored first, so a short file keeps the default for each missing line. A
        // line that fails to parse sets its slot to 0, because TryParse writes 0 on failure. Lines
        // after the fourth are ignored.
        configArray = new int[] { 1920, 1080, 640, 576 };
        // StreamReader throws if the configuration file does not exist.
        fileReader = new StreamReader(GetConfigurationFilePath());
        string line;
        while ((line = fileReader.ReadLine()) != null)
        {
            if (index < configArray.Length)
            {
                int.TryParse(line, out configArray[index]);
            }

            index++;
        }
        fileReader.Close();
    }

    void ReadVisualEffectsFile()
    {
        // A missing file keeps the current seed, and unreadable text gives a seed of 0.
        if (File.Exists(GetVisualEffectsFilePath()))
        {
            if (!uint.TryParse(File.ReadAllText(GetVisualEffectsFilePath()), out vfxStartSeed))
            {
                vfxStartSeed = 0;
            }
        }
    }

    private bool ReadTimeStamp()
    {
        timestampList.Clear();
        int index = 0;
        fileReader = new StreamReader(GetTimeStampFilePath());
        string line;

        float totalGap = 0.0f;

        while ((line = fileReader.ReadLine()) != null)
        {
            // long.Parse throws on any line that is not a whole number, which stops the read.
            timestampList.Add(long.Parse(line));

            if (index > 0)
            {
                // Each gap is the difference between neighbouring timestamps, in seconds, summed
                // to compute the average below.
                TimeSpan gap = TimeSpan.FromTicks(timestampList[index] - timestampList[index - 1]);
                float gapSecond = (float)gap.TotalSeconds;
                totalGap += gapSecond;
            }
            index++;
        }

        if (timestampList.Count < 1)
        {
            fileReader.Close();
            return false;
        }

        // Timestamps are in 100 ns ticks. Gaps of 333,333 ticks average to 0.0333 s, which rounds
        // to 30 fps. A single timestamp or identical ones give no gap, and the last frame rate is
        // kept.
        float averageTime = (timestampList.Count > 1) ? totalGap / (timestampList.Count - 1) : 0;
        if (averageTime > 0)
        {
            averageFrameRate = Mathf.RoundToInt(1.0f / averageTime);
        }

        fileReader.Close();

        return timestampList.Count > 0;

    }

    /// <summary>
    /// Seeks by absolute timestamp: it always advances at least one frame, then skips every frame
    /// older than the target, stopping at the last index. From index 3 with stamps 40, 50, 60, 70
    /// at indices 4 to 7 and a target of 55, it moves to 4, skips to 5 and then to 6.
    /// </summary>
    public void SeekTimestamp(long timestamp)
    {
        if (timestampList.Count < 1)
        {
            return;
        }

        if (IsEndOfStream() && timestampList[timestampList.Count - 1] > timestamp)
        {
            return;
        }

        currentTimeStampIndex++;
        while (currentTimeStampIndex < timestampList.Count - 1
            && timestampList[currentTimeStampIndex] < timestamp)
        {
            currentTimeStampIndex++;
            Debug.Log("jump over frame:" + currentTimeStampIndex);
        }

    }

    /// <summary>
    /// Seeks by milliseconds from the first timestamp and only moves forward. With frames at 0,
    /// 33.3 and 66.7 ms and a target of 50 ms from index 0, it moves past 0 and 33.3 and stops at
    /// index 2, the first frame at or after the target.
    /// </summary>
    public void SeekTimestamp(double millisecond)
    {
        if (timestampList.Count < 1)
        {
            return;
        }

        long start = timestampList[0];
        TimeSpan length = TimeSpan.FromTicks(timestampList[timestampList.Count - 1] - start);

        if (IsEndOfStream() && length.TotalMilliseconds > millisecond)
        {
            return;
        }

        TimeSpan currentTime = TimeSpan.FromTicks(timestampList[currentTimeStampIndex] - start);

        while (currentTimeStampIndex < timestampList.Count - 1
            && currentTime.TotalMilliseconds < millisecond)
        {
            currentTimeStampIndex++;
            currentTime = TimeSpan.FromTicks(timestampList[currentTimeStampIndex] - start);
        }

    }

    private Capture GetCurrentCapture()
    {
        if (timestampList.Count < 1)
        {
            return null;
        }

        // Clamping keeps playback on the last frame once the index runs past the end.
        if (currentTimeStampIndex > timestampList.Count - 1)
        {
            currentTimeStampIndex = timestampList.Count - 1;
        }

        long timestamp = timestampList[currentTimeStampIndex];

        // Loading uses the current sizes and the compression flag, so ReadConfigurationFile must
        // have run for this recording.
        return Utility.GetCaptureByTimeStamp(timestamp, GetColorFilePath(timestamp), GetDepthFilePath(timestamp), configArray, CompressStream);

    }

    /// <summary>
    /// Same step as Update's playback path, but driven by a device timestamp, and the frame's
    /// recorded Holoplay transform is applied before the capture is loaded.
    /// </summary>
    public Capture GetNextCapture(long timestamp)
    {

        SeekTimestamp(timestamp);

        float progress = currentTimeStampIndex * 1.0f / timestampList.Count;
        iPCVFXToggle.UpdatePlayBar(progress);

        UpdateHoloPlayCaptureTrans();

        return GetCurrentCapture();
    }

    /// <summary>
    /// Uses the frame-count clock like Update, then applies the stored transform and loads the
    /// capture.
    /// </summary>
    public Capture GetNextCapture()
    {
        frameCount += 1;

        SeekTimestamp((frameCount * 1.0f / holoplayRecorder.frameRate) * 1000.0f);

        float progress = currentTimeStampIndex * 1.0f / timestampList.Count;
        iPCVFXToggle.UpdatePlayBar(progress);

        UpdateHoloPlayCaptureTrans();

        return GetCurrentCapture();
    }

    public RawFrameData GetRawDataOfCurrentFrame(bool isCompress)
    {
        if (timestampList.Count < 1)
        {
            return null;
        }

        if (currentTimeStampIndex > timestampList.Count - 1)
        {
            currentTimeStampIndex = timestampList.Count - 1;
        }

        long timestamp = timestampList[currentTimeStampIndex];

        // Reads the stored color and depth files for the current frame, decompressing them when
        // isCompress is set.
        return Utility.GetRawDataByTimeStamp(timestamp, GetColorFilePath(timestamp), GetDepthFilePath(timestamp), isCompress);
    }

    void UpdateHoloPlayCaptureTrans()
    {
        // Frames with no transform entry, such as when transList is shorter than the timestamps,
        // leave the Holoplay transform unchanged.
        if (transList.Count > currentTimeStampIndex
            && transList[currentTimeStampIndex] != null)
        {
            Holoplay.Instance.transform.position = transList[currentTimeStampIndex].pos;
            Holoplay.Instance.transform.rotation = transList[currentTimeStampIndex].rot;
            Holoplay.Instance.size = transList[currentTimeStampIndex].size;
        }
    }
    /// <summary>
    /// Seconds between the current frame and the one before it, and 0 on the first frame. The list
    /// must not be empty, because it is indexed before the check.
    /// </summary>
    public float GetCurrentGap()
    {
        long now = timestampList[currentTimeStampIndex];
        if (currentTimeStampIndex < 1)
        {
            return 0;
        }

        long last = timestampList[currentTimeStampIndex - 1];

        return (float)TimeSpan.FromTicks(now - last).TotalSeconds;
    }

    public bool IsEndOfStream()
    {
        // Both conditions are needed: reaching the last frame early does not end playback until
        // the clock has covered streamLength.
        return currentTimeStampIndex >= timestampList.Count - 1 && currentSecond >= streamLength;
    }

    void CancelCompressing()
    {
        if (vfxCompressCoroutine != null)
        {
            StopCoroutine(vfxCompressCoroutine);
            Debug.Log("cancel compressing");
        }
        state = State.None;
        // Resets the quilt preset the same way StartQuiltRecord does.
        Holoplay.Instance.quiltPreset = (Quilt.Preset)(-1);
    }

    IEnumerator DoCompress()
    {
        Debug.Log("begin compressing...");
        state = State.Compressing;

        // The file list is taken once, when compression starts. Each color or depth file is
        // compressed and written back in place under the same name.
        var files = Directory.GetFiles(StreamRecordFolderPath);
        for (int i = 0; i < files.Length; i++)
        {
            var file = files[i];
            // Checked on every pass, so Cancel stops the loop within one frame.
            if (state != State.Compressing)
            {
                Debug.Log("cancel compress for loop when state is not compressing");
                yield break;
            }
            if (file.Contains(COLOR_FILE_EXTENSION) || file.Contains(DEPTH_FILE_EXTENSION))
            {

                var bytes = File.ReadAllBytes(file);
                var compressedBytes = Utility.Compress(bytes);
                File.WriteAllBytes(file, compressedBytes);
            }

            // The loop yields once per file and reports progress as i/n, so the last value sent is
            // (n-1)/n.
            processProgress = i * 1.0f / files.Length;
            yield return null;
            iPCVFXToggle.UpdatePlayBar(processProgress);
        }

        if (state == State.Compressing)
        {
            // The completion command is only sent if compression was not cancelled.
            iPCVFXToggle.SendSingleCommand(IPCVFXToggle.COMPRESSIONCOMPLETE);
        }
        Debug.Log("finish all compressing, begin playing");

        // Playback with quilt recording follows compression.
        StartQuiltRecord();
    }

    IEnumerator DoVFXPlayback()
    {
        if (toggler == null)
        {
            yield break;
        }
        int prevTimestampIndex = currentTimeStampIndex;
        while (state == State.StreamPlaying || state == State.QuiltRecording)
        {
            // Effects only advance when a new frame index is shown and the stream has not ended,
            // so they stay in step with the stored frames rather than with real time.
            if (currentTimeStampIndex != prevTimestampIndex && currentTimeStampIndex >= 0 && !IsEndOfStream())
            {
                prevTimestampIndex = currentTimeStampIndex;
                for (int i = 0; i < toggler.vfxs.Length; i++)
                {
                    if (toggler.vfxs[i] != null && toggler.vfxs[i].gameObject.activeInHierarchy)
                    {
                        // Each step is one recorder frame interval, e.g. 1/30 s at 30 fps.
                        toggler.vfxs[i].Simulate(1.0f / holoplayRecorder.frameRate);
                    }
                }
            }
            yield return null;
        }
    }
}
