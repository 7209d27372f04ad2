/*
 * Sends and receives plain string commands over the base class's inter-process channel. Each Send
 * method builds a message from a key prefix and a payload. ReceiveMessage handles quit on any
 * display, then routes by display mode. A Foldout2D instance updates its UI on playback,
 * compression, connection, drive and frame-size notices. Any other display applies toggle,
 * recording, playback and camera commands to the capture side. Keys are matched by whole-string
 * equality or by prefix, and payloads are read from the text after the key.
 */
using com.rfilkov.kinect;
using LookingGlass.ProWorkstation;
using UnityEngine;

public class IPCVFXToggle : ProWorkstationBaseIPC
{
    [Header("IPCVFXToggle")]
    public ToggleDisplay toggleDisplay;
    public Toggler toggler;
    public StorageChecker storageChecker;
    public AudioRecorder AudioRecorder;
    const string INITKEY = "OnLoad:";
    const char TOGGLESEPARATOR = ';';
    /// <summary>
    /// Separates the index from the 0/1 value in toggle messages, and the flag from the free text
    /// in connect-button messages.
    /// </summary>
    const char ELEMENTSEPARATOR = ',';
    public const string QUIT = "quit";
    const string VALUECHANGEKEY = "OnToggleValueChanged:";
    const string BACKGROUNDCHANGEKEY = "OnBackgroundValueChanged:";
    public const string RESETKEY = "RESET";
    public const string STARTRECORDKEY = "START RECORD";
    public const string PLAYKEY = "PLAY";
    public const string STOPRECORDKEY = "STOP RECORD";
    public const string PAUSEKEY = "PAUSE";
    public const string CANCELKEY = "CANCEL";
    public const string PLAYCOMPLETE = "PLAY COMPLETE";
    public const string QUILTVIDEOCOMPLETE = "QUILT VIDEO COMPLETE:";
    public const string COMPRESSIONCOMPLETE = "COMPRESSION COMPLETE";
    public const string OVER_UI = "Over UI:";
    public const string PLAY_BAR_KEY = "Update bar:";
    public const string PLAY_PROGRESS_KEY = "Update progress:";
    // control capture sensor
    public const string FOCUS_KEY = "Focus:";
    public const string EXPOSURE_KEY = "Exposure:";
    public const string RECONNECT_KEY = "Reconnect";
    public const string TOGGLE_CONNECT_BUTTON = "Toggle connect button:";
    public const string DRIVE_KEY = "DRIVE:";
    public const string FRAME_SIZE = "Frame size:";
    public const string MICROPHONE = "MicKey";

    public void SendToggleData(int index, bool isOn)
    {
        // Booleans travel as 0 or 1; e.g. index 2 switched on sends "OnToggleValueChanged:2,1",
        // which LookingGlassReceiver splits back into 2 and true.
        int value = isOn ? 1 : 0;
        ipc.SendData(VALUECHANGEKEY + index.ToString() + ELEMENTSEPARATOR + value.ToString());
    }
    public void SendBackgroundChanged(int index, bool isOn)
    {
        int value = isOn ? 1 : 0;
        ipc.SendData(BACKGROUNDCHANGEKEY + index.ToString() + ELEMENTSEPARATOR + value.ToString());
    }
    public void SendSingleCommand(string command)
    {
        ipc.SendData(command);
    }
    public void UpdatePlayBar(float value)
    {
        // The receiving side reads the text after the prefix with float.TryParse and drops the
        // message if parsing fails.
        ipc.SendData(PLAY_BAR_KEY + value.ToString());
    }
    public void UpdatePlayProgress(float value)
    {
        ipc.SendData(PLAY_PROGRESS_KEY + value.ToString());
    }
    public void SendFocusChangeCommand(float value)
    {
        ipc.SendData(FOCUS_KEY + value.ToString());
    }
    public void SendExposureChangeCommand(float value)
    {
        ipc.SendData(EXPOSURE_KEY + value.ToString());
    }
    public void SendReconnectSensor()
    {
        ipc.SendData(RECONNECT_KEY);
    }
    public void SendToggleConnectButtonAndDebugText(bool isToggle, string str)
    {
        // bool.ToString gives "True" or "False", which Foldout2DReceiver reads back with
        // bool.TryParse; str may contain commas because only the first separator splits.
        ipc.SendData(TOGGLE_CONNECT_BUTTON + isToggle.ToString() + ELEMENTSEPARATOR + str);
    }
    public void SendReset()
    {
        ipc.SendData(RESETKEY);
    }

    public override void Update()
    {
        base.Update();
    }

    public override void ReceiveMessage(string message)
    {
        // Empty messages are dropped before the base class sees them.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        base.ReceiveMessage(message);

        // Quit
        if (message.Equals(QUIT))
        {
            Application.Quit();
            return;
        }

        // Foldout2D instances only react to status and UI messages; every other display handles
        // capture commands.
        if (display == ProWorkstationDisplay.Foldout2D)
        {
            Foldout2DReceiver(message);
        }
        else
        {
            LookingGlassReceiver(message);
        }
    }

    private void Foldout2DReceiver(string message)
    {
        if (message.Equals(PLAYCOMPLETE))
        {
            toggleDisplay.PlayComplete();
        }
        else if (message.StartsWith(QUILTVIDEOCOMPLETE))
        {
            toggleDisplay.QuiltVideoComplete(message.Substring(QUILTVIDEOCOMPLETE.Length));
        }
        else if (message.Equals(COMPRESSIONCOMPLETE))
        {
            toggleDisplay.CompressionComplete();
        }
        else if (message.StartsWith(PLAY_BAR_KEY))
        {
            if (float.TryParse(message.Substring(PLAY_BAR_KEY.Length), out float value))
            {
                toggleDisplay.UpdateScrollBarValue(value);
            }
        }
        else if (message.StartsWith(TOGGLE_CONNECT_BUTTON))
        {
            // Only the first comma splits, so "Toggle connect button:True,cam 1, ok" yields True
            // and "cam 1, ok".
            int index = message.IndexOf(ELEMENTSEPARATOR);
            if (index < 0)
            {
                Debug.LogWarning($"{message} should have ‘{ELEMENTSEPARATOR}’");
                return;
            }
            string str = message.Substring(index + 1);
            // Reads the text between the key and the comma; if it is not a valid bool, the message
            // is ignored.
            if (bool.TryParse(message.Substring(TOGGLE_CONNECT_BUTTON.Length, index - TOGGLE_CONNECT_BUTTON.Length), out bool isToggle))
            {
                toggleDisplay.ToggleConnectCameraButtonAndUpdateDebugInfo(isToggle, str);
            }
        }
        else if (message.Contains(DRIVE_KEY))
        {
            if (storageChecker)
            {
                // Takes everything after the key's length as the drive name, e.g. "DRIVE:D:\"
                // stores "D:\".
                storageChecker.driveNameReceived = message.Substring(DRIVE_KEY.Length);
            }
        }
        else if (message.Contains(FRAME_SIZE))
        {
            if (float.TryParse(message.Substring(FRAME_SIZE.Length), out float frameSize))
            {
                // SetFrameSize ignores zero and unchanged values, so repeated notices do not
                // refresh the estimate.
                storageChecker.SetFrameSize(frameSize);
            }
        }
        else if (message.Equals(STARTRECORDKEY))
        {
            // On this side START RECORD is matched whole and only starts the on-screen timer.
            toggleDisplay.StartTimer();
        }
    }

    private void LookingGlassReceiver(string message)
    {
        if(string.IsNullOrEmpty(message))
        {
            return;
        }

        if (message.Equals(RESETKEY))
        {
            toggler.ResetHoloPlayCapture();
            return;
        }
        else if (message.StartsWith(VALUECHANGEKEY) || message.StartsWith(BACKGROUNDCHANGEKEY))
        {
            string key = message.StartsWith(VALUECHANGEKEY) ? VALUECHANGEKEY : BACKGROUNDCHANGEKEY;
            // Could be separate functions but this works fine as well.
            string[] elements = message.Substring(key.Length).Split(ELEMENTSEPARATOR);
            // Only messages with exactly one comma are applied; any value above zero counts as on.
            if (elements.Length == 2)
            {
                int index = int.Parse(elements[0]);
                bool isOn = int.Parse(elements[1]) > 0;
                if (key == VALUECHANGEKEY)
                {
                    toggler.ToggleValueChanged(index, isOn);
                }
                else
                {
                    toggler.BackgroundValueChanged(index, isOn);
                }
            }
        }
        // start streaming data files
        else if (message.Contains(STARTRECORDKEY))
        {
            // The number after the key is the maximum recording length; e.g. "START RECORD120"
            // gives 120, and int.TryParse also accepts "START RECORD 120". Without a number,
            // recording does not start.
            if (int.TryParse(message.Substring(STARTRECORDKEY.Length), out int maxRecordingLength))
            {
                VFXCaptureRecorderPlayer.Instance.StartRecord(maxRecordingLength);
            }
        }
        else if (message.Equals(STOPRECORDKEY))
        {
            VFXCaptureRecorderPlayer.Instance.EndStreamingRecord();
            // Stopping turns the activity indicator on, while cancelling turns it off.
            toggler.EnableActivityIndicator(true);
        }
        else if (message.Equals(PLAYKEY))
        {
            VFXCaptureRecorderPlayer.Instance.StartPlaying(false);
        }
        else if (message.Equals(PAUSEKEY))
        {
            // Play starts again from the beginning, so a pause ends the playback.
            VFXCaptureRecorderPlayer.Instance.EndPlaying();
        }
        else if (message.Equals(CANCELKEY))
        {
            VFXCaptureRecorderPlayer.Instance.Cancel();
            toggler.EnableActivityIndicator(false);
        }
        else if (message.StartsWith(FOCUS_KEY))
        {
            if (float.TryParse(message.Substring(FOCUS_KEY.Length), out float focus))
            {
                toggler.FocusChanged(focus);
            }
        }
        else if (message.StartsWith(EXPOSURE_KEY))
        {
            if (float.TryParse(message.Substring(EXPOSURE_KEY.Length), out float exposure))
            {
                toggler.ExposureChanged(exposure);
            }
        }
        else if (message.Equals(RECONNECT_KEY))
        {
            // Restarts the depth sensors through the KinectManager singleton.
            KinectManager.Instance.StartDepthSensors();
        }
    }
}
