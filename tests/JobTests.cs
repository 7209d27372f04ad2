/*
 * Each test builds a fresh Screens in a using block, so it is disposed when the test ends, then
 * runs frames and sends user actions as text commands such as "click Record" or "set Focus 0.75".
 * Most steps hand Until the condition to wait for, a recorder state, a control label or a file,
 * and then check the panel's controls, the effects, the capture's transform or the files in the
 * recording folder. The recording tests follow the recorder from stream recording, through
 * Compressing when compressStream is on, to the quilt pass and the finishing popup. The last test
 * calls the recorder's capture methods directly with tiny hand-built Kinect captures.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Azure.Kinect.Sensor;
using UnityEngine;
using Xunit;

/// <summary>One test a job of the panel and the display, as a user works them.</summary>
public class JobTests
{
    [DllImport("user32.dll")]
    static extern IntPtr GetActiveWindow();

    [Fact]
    public void RecordMakesQuiltVideo()
    {
        using var screens = new Screens();
        var record = screens.Panel.btnRecord;
        screens.StartRecording();
        Assert.StartsWith("Starting in ", Screens.Label(record));
        // The label moving from the countdown to "Stop Recording (" marks the start of stream
        // recording, which the state check confirms.
        screens.Until(() => Screens.Label(record).StartsWith("Stop Recording ("));
        Assert.Equal(VFXCaptureRecorderPlayer.State.StreamRecording, screens.Recorder.state);
        screens.Until(() => !screens.Panel.isStreamRecording);
        // Stream recording ends on its own, with no second click, and the quilt pass follows;
        // during that pass every active effect must be paused.
        screens.Until(() => screens.Recorder.state == VFXCaptureRecorderPlayer.State.QuiltRecording);
        Assert.All(screens.workstation.toggler.vfxs.Where(v => v.gameObject.activeInHierarchy), v => Assert.True(v.pause));
        screens.Until(() => screens.Panel.popupRootObject.activeSelf);

        var files = Directory.GetFiles(screens.RecordFolder).Select(Path.GetFileName).ToArray();
        Assert.Contains(files, f => f.EndsWith(".color"));
        Assert.Contains(files, f => f.EndsWith(".depth"));
        // Assert.Subset takes the superset first. Every one of these five names must be in the
        // folder, and other files, such as the frames checked above, may be there too.
        Assert.Subset(files.ToHashSet(), new[] { "timestamp.timestamp", "configuration.configuration", "visualeffects.configuration", "transform.transform", "tempaudio.wav" }.ToHashSet());
        Assert.True(screens.Panel.progressBar.value > 0.5f);
        Assert.StartsWith(Path.Combine(screens.RecordFolder, "QuiltVideos"), screens.Panel.filePathText.text);
        Assert.True(File.Exists(screens.Panel.filePathText.text));
        Assert.True(record.interactable);
        Assert.Equal("Start Recording", Screens.Label(record));
        Assert.True(screens.Panel.btnPlay.interactable);
    }

    [Fact]
    public void SecondClickCallsOffCountdown()
    {
        using var screens = new Screens();
        screens.Frames();
        screens.Act("click Record");
        screens.Frames();
        screens.Act("click Record");
        Assert.Equal("Start Recording", Screens.Label(screens.Panel.btnRecord));
        // The condition is never true, so frames run for the whole 3.5 seconds, giving a countdown
        // that was not called off time to start recording.
        screens.workstation.RunUntil(() => false, 3.5f);
        Assert.Equal("Start Recording", Screens.Label(screens.Panel.btnRecord));
        Assert.Equal(VFXCaptureRecorderPlayer.State.None, screens.Recorder.state);
        Assert.False(VFXCaptureRecorderPlayer.RecordingExist());
        Assert.False(screens.Panel.popupRootObject.activeSelf);
    }

    [Fact]
    public void CompressedStreamIsReadBackByQuiltPass()
    {
        using var screens = new Screens(compressStream: true);
        screens.StartRecording();
        screens.Until(() => screens.Recorder.state == VFXCaptureRecorderPlayer.State.Compressing);
        screens.Until(() => screens.Recorder.state == VFXCaptureRecorderPlayer.State.QuiltRecording);
        screens.Frames(1);
        Assert.True(screens.Panel.btnPlay.interactable);
        var sensor = screens.workstation.kinectManager.GetSensorData(0);
        // The camera data handed out during the quilt pass must hold a full colour image of 40 ×
        // 30 × 4 = 4800 bytes, so the compressed frames came back at their full size.
        Assert.Equal(40 * 30 * 4, sensor.colorImage.Length);
        screens.Until(() => screens.Panel.popupRootObject.activeSelf);

        var frame = Directory.GetFiles(screens.RecordFolder, "*.color").First();
        // Every gzip stream opens with the bytes 0x1f 0x8b, so the frame left on disk is still the
        // compressed one.
        Assert.Equal(new byte[] { 0x1f, 0x8b }, File.ReadAllBytes(frame).Take(2));
    }

    [Fact]
    public void PlayReplaysLastRecording()
    {
        using var screens = new Screens();
        screens.RecordClip();
        var effect = screens.workstation.toggler.vfxs[0];
        // The recording keeps the effect's seed as plain text, and replay must give that same seed
        // back to the effect once it starts simulating.
        uint recordedSeed = uint.Parse(File.ReadAllText(Path.Combine(screens.RecordFolder, "visualeffects.configuration")));
        screens.Act("click Play");
        screens.Until(() => screens.Recorder.state == VFXCaptureRecorderPlayer.State.StreamPlaying);
        Assert.Equal("Pause", Screens.Label(screens.Panel.btnPlay));
        screens.Until(() => effect.simulatedTime > 0);
        Assert.Equal(recordedSeed, effect.startSeed);
        screens.Until(() => screens.Recorder.state == VFXCaptureRecorderPlayer.State.None);
        screens.Until(() => Screens.Label(screens.Panel.btnPlay) == "Play");
    }

    [Fact]
    public void PauseStopsPlaybackAndPlayStartsOver()
    {
        using var screens = new Screens();
        screens.RecordClip();
        screens.Act("click Play");
        screens.Frames();
        screens.Until(() => screens.Panel.progressBar.value > 0.3f);
        // A second click on Play pauses: the label goes back to Play at once and the recorder
        // returns to None. The next Play starts from the beginning, so after two frames progress
        // is under 0.3 again.
        screens.Act("click Play");
        Assert.Equal("Play", Screens.Label(screens.Panel.btnPlay));
        screens.Until(() => screens.Recorder.state == VFXCaptureRecorderPlayer.State.None);
        screens.Act("click Play");
        screens.Until(() => screens.Recorder.state == VFXCaptureRecorderPlayer.State.StreamPlaying);
        screens.Frames(2);
        Assert.True(screens.Panel.progressBar.value < 0.3f);
    }

    [Fact]
    public void CancelWhileCompressingDeletesRecording()
    {
        using var screens = new Screens(compressStream: true);
        screens.StartRecording();
        screens.Until(() => screens.Recorder.state == VFXCaptureRecorderPlayer.State.Compressing);
        screens.Act("click Cancel");
        screens.Until(() => !screens.Panel.btnCancel.gameObject.activeSelf);
        Assert.Equal(VFXCaptureRecorderPlayer.State.None, screens.Recorder.state);
        // Cancelling during compression must leave no files in the recording folder and the panel
        // idle, with the activity indicator hidden.
        Assert.Empty(Directory.GetFiles(screens.RecordFolder));
        Assert.True(screens.Panel.btnRecord.interactable);
        Assert.Equal("Start Recording", Screens.Label(screens.Panel.btnRecord));
        Assert.False(screens.Panel.popupRootObject.activeSelf);
        Assert.False(screens.workstation.toggler.activityIndicator.activeSelf);
    }

    [Fact]
    public void EffectControlsChangeDisplayedEffects()
    {
        using var screens = new Screens();
        var vfxs = screens.workstation.toggler.vfxs;
        screens.Frames();
        // Dropdown index 2 and toggle 1 show vfxs[2] and vfxs[1], and the stretch factor toggle
        // shows vfxs[3]. Turning BaseColor off sets that int to 0 on every effect.
        screens.Act("set EffectDropdown 2");
        screens.Act("set 1 true");
        screens.Act("set BeautyModeStretchFactor true");
        screens.Act("set BaseColor false");
        screens.Frames();
        Assert.True(vfxs[2].gameObject.activeSelf);
        Assert.True(vfxs[1].gameObject.activeSelf);
        Assert.True(vfxs[3].gameObject.activeSelf);
        Assert.All(vfxs, vfx => Assert.Equal(0, vfx.GetInt("BaseColor")));
        screens.Act("set 1 false");
        screens.Frames();
        Assert.False(vfxs[1].gameObject.activeSelf);
    }

    [Fact]
    public void BackgroundDropdownShowsImage()
    {
        using var screens = new Screens();
        var images = screens.workstation.toggler.cycleImages.images;
        screens.Frames();
        screens.Act("set BackgroundDropdown 2");
        screens.Frames();
        Assert.Equal(new[] { false, false, true }, images.Select(i => i.activeSelf));
        screens.Act("set BackgroundDropdown 0");
        screens.Frames();
        Assert.All(images, i => Assert.False(i.activeSelf));
    }

    [Fact]
    public void FocusMovesCaptureAlongForwardAxis()
    {
        using var screens = new Screens();
        var capture = screens.workstation.holoplay;
        screens.Frames();
        screens.Act("set Focus 0.75");
        screens.Frames();
        // 0.75 and 0.25 lie equally far on either side of 0.5 and move the capture ±0.5 × size
        // along z, its forward axis while unrotated. The reset test expects 0.5 to leave z at 0.
        Assert.Equal(0.5f * capture.size, capture.transform.position.z, 3);
        screens.Act("set Focus 0.25");
        screens.Frames();
        Assert.Equal(-0.5f * capture.size, capture.transform.position.z, 3);
    }

    [Fact]
    public void ExposureSetsPointEffect()
    {
        using var screens = new Screens();
        screens.Frames();
        screens.Act("set Exposure 1");
        screens.Frames();
        Assert.Equal(1.3f, screens.workstation.toggler.vfxs[0].GetFloat("Exposure"), 3);
    }

    [Fact]
    public void ResetRestoresControlsAndCapture()
    {
        using var screens = new Screens();
        var workstation = screens.workstation;
        screens.Frames();
        foreach (var action in new[] { "set Focus 1", "set Exposure 0", "set EffectDropdown 1", "set BackgroundDropdown 1", "set BaseColor false" })
        {
            screens.Act(action);
        }
        screens.Frames();
        // The capture is also moved by hand, so the y check shows that Reset restores more than
        // the focus distance.
        workstation.holoplay.transform.Translate(new Vector3(1, 2, 3));
        screens.Act("click Reset");
        screens.Frames();
        Assert.Equal(0.5f, screens.Panel.focusSlider.value);
        Assert.Equal(0.5f, screens.Panel.exposureSlider.value);
        Assert.Equal(0, screens.Panel.bgDropdown.value);
        Assert.True(screens.Panel.baseColorToggle.isOn);
        Assert.Equal(0f, workstation.holoplay.transform.position.z, 3);
        Assert.Equal(0f, workstation.holoplay.transform.position.y, 3);
        Assert.All(workstation.toggler.cycleImages.images, i => Assert.False(i.activeSelf));
        Assert.Equal(0.7f, workstation.toggler.vfxs[0].GetFloat("Exposure"), 3);
        Assert.Equal(1, workstation.toggler.vfxs[0].GetInt("BaseColor"));
    }

    [Fact]
    public void ReopenButtonRestartsCamera()
    {
        using var screens = new Screens(cameraAttached: false);
        var reopen = screens.Panel.BtnReopenCamera;
        // The message appears once opening the camera has failed. A reopen must then hide the
        // button and the message and enable Record.
        screens.Until(() => screens.Panel.CamDebugText.text != "");
        Assert.True(reopen.gameObject.activeSelf);
        Assert.Equal("No depth camera found, plug one in and reopen it", screens.Panel.CamDebugText.text);
        Assert.False(screens.Panel.btnRecord.interactable);
        screens.Act("click ReopenCamera");
        screens.Until(() => !reopen.gameObject.activeSelf);
        Assert.False(screens.Panel.CamDebugText.gameObject.activeSelf);
        Assert.True(screens.Panel.btnRecord.interactable);
        Assert.True(screens.workstation.kinectManager.IsInitialized());
    }

    [Fact]
    public void DriveDropdownSavesChosenDrive()
    {
        using var screens = new Screens();
        screens.Frames();
        var dropdown = screens.workstation.storageChecker.tempDriveDropdown;
        var ready = DriveInfo.GetDrives().Where(d => d.IsReady).ToArray();
        Assert.Equal(ready.Length, dropdown.options.Count);
        // Options start with the drive's name and a space, and the test takes their order to match
        // ready. At least two ready drives are needed; with one, FindIndex gives −1 and ready[-1]
        // throws.
        int other = dropdown.options.FindIndex(o => !o.text.StartsWith(screens.drive + " "));
        var chosen = ready[other];
        screens.Act("set Drive " + other);
        Assert.Equal(chosen.Name, PlayerPrefs.GetString(StorageChecker.Key));
        Assert.Equal(chosen.Name, screens.workstation.storageChecker.CurrentDriveName);
        // Whole gigabytes, truncated by long division: 53,687,091,200 free bytes / 1024 / 1024 /
        // 1024 gives 50, and one byte short of a gigabyte gives 0.
        Assert.Equal("Available space: " + chosen.AvailableFreeSpace / 1024L / 1024L / 1024L + " G", screens.workstation.storageChecker.textAvailableSpace.text);
    }

    [Fact]
    public void LengthFieldIsValidatedAndSaved()
    {
        using var screens = new Screens();
        var field = screens.workstation.videoMaxLengthDisplay.inputField;
        screens.Frames();
        var estimate = screens.workstation.videoMaxLengthDisplay.textEstimateSize;
        // At the start the estimate reads 3 MB, and 20 gives 5 MB. Text that is not a number sets
        // the field to 10, not to the 20 before it, with the 3 MB estimate; LengthUp then adds one
        // and saves 11.
        screens.Until(() => estimate.text == "Spaced Required: 3 MB");
        screens.Act("set LengthField 20");
        Assert.Equal("Spaced Required: 5 MB", estimate.text);
        screens.Act("set LengthField abc");
        Assert.Equal("10", field.text);
        Assert.Equal("Spaced Required: 3 MB", estimate.text);
        screens.Act("click LengthUp");
        Assert.Equal("11", field.text);
        Assert.Equal(11, PlayerPrefs.GetInt(VideoMaxLengthDisplay.Key));
    }

    [Fact]
    public void NearlyFullDriveStopsRecording()
    {
        using var screens = new Screens();
        screens.Frames();
        long free = new DriveInfo(screens.drive).AvailableFreeSpace;
        // A real-time size of one sixth of the drive's free space is reported before the click.
        // The recorder must then end the stream on its own.
        screens.Recorder.SendRealTimeSize(free / 6f);
        screens.Act("click Record");
        // Without the stop, the default ten seconds would be recorded after the countdown.
        screens.Until(() => screens.Recorder.state == VFXCaptureRecorderPlayer.State.QuiltRecording, 6f);
        Assert.False(screens.Panel.isStreamRecording);
        Assert.Equal("Recording quilt video...", screens.Panel.debugText.text);
    }

    [Fact]
    public void PointResolutionIsPushedToEffect()
    {
        using var screens = new Screens();
        var effect = screens.workstation.toggler.vfxs[0];
        screens.Frames();
        // Setting the fields alone must reach the effect within one frame, as the ints Xres and
        // Yres, and the effect must stay enabled.
        screens.workstation.setPointResolution.xRes = 100;
        screens.workstation.setPointResolution.yRes = 70;
        screens.Frames(1);
        Assert.Equal(100, effect.GetInt("Xres"));
        Assert.Equal(70, effect.GetInt("Yres"));
        Assert.True(effect.enabled);
    }

    [Fact]
    public void DocumentationButtonOpensAddress()
    {
        using var screens = new Screens();
        screens.Frames();
        screens.Act("click Documentation");
        Assert.Equal("http://docs.example/depthrecorderdocs", Application.lastOpenedURL);
    }

    [Fact]
    public void PanelWindowKeptOffTaskbar()
    {
        const int GWL_EXSTYLE = -20;
        var window = GetActiveWindow();
        // The extended style is set to 0x100 before the screens exist. After one frame the test
        // expects 0x80 added and the first bit kept: 0x100 | 0x80 = 0x180.
        HideTaskbarIcon.SetWindowLong(window, GWL_EXSTYLE, 0x100);
        using var screens = new Screens();
        screens.Frames(1);
        Assert.Equal(0x180, HideTaskbarIcon.GetWindowLong(window, GWL_EXSTYLE));
    }

    [Fact]
    public void QuitEndsBothScreensAndDeletesTempFiles()
    {
        using var screens = new Screens();
        screens.Frames();
        screens.Act("click Record");
        screens.Until(() => Directory.Exists(screens.RecordFolder) && Directory.GetFiles(screens.RecordFolder, "*.color").Any());
        screens.Act("click Quit");
        // Quit only requests the end, so the test runs Shutdown itself. By then the recording's
        // temporary files must be gone.
        screens.Until(() => Player.quitRequested);
        Player.Shutdown();
        Assert.Empty(Directory.GetFiles(screens.RecordFolder));
    }

    [Fact]
    public void CapturesGivenBackInTimestampOrder()
    {
        using var screens = new Screens();
        screens.Frames();
        Directory.CreateDirectory(screens.RecordFolder);
        for (int i = 0; i < 3; i++)
        {
            screens.workstation.holoplay.transform.position = new Vector3(0, i, 0);
            // Three captures at 0, 1000 and 2000 ticks carry first bytes 1, 2 and 3, and each is
            // recorded with the capture at y 0, 1 and 2.
            screens.Recorder.RecordCapture(NewCapture(i * 1000, (byte)(i + 1)));
        }

        screens.Recorder.JumpTo(0);
        // From the start, asking for 1000 gives the second capture, with first byte 2 and
        // timestamp 1000 ticks, and puts y back to 1, the position recorded with it. Asking for
        // 50000 then gives the last capture, and after JumpTo(2f) asking for 0 gives the last as
        // well.
        var capture = screens.Recorder.GetNextCapture(1000);
        Assert.Equal(2, FirstByte(capture.Color));
        Assert.Equal(TimeSpan.FromTicks(1000), capture.Depth.DeviceTimestamp);
        Assert.Equal(1f, screens.workstation.holoplay.transform.position.y);
        Assert.Equal(3, FirstByte(screens.Recorder.GetNextCapture(50000).Depth));
        screens.Recorder.JumpTo(2f);
        Assert.Equal(3, FirstByte(screens.Recorder.GetNextCapture(0).Color));
    }

    static Capture NewCapture(long timestamp, byte value)
    {
        // 2 × 2 images whose strides are the row bytes at width 2: 2 × 4 for BGRA32 colour and 2 ×
        // 2 for 16-bit depth.
        var capture = new Capture { Color = new Image(ImageFormat.ColorBGRA32, 2, 2, 8), Depth = new Image(ImageFormat.Depth16, 2, 2, 4) };
        capture.Color.CopyBytesFrom(new[] { value }, 0, 0, 1);
        capture.Depth.CopyBytesFrom(new[] { value }, 0, 0, 1);
        capture.Depth.DeviceTimestamp = TimeSpan.FromTicks(timestamp);
        return capture;
    }

    static byte FirstByte(Image image)
    {
        var bytes = new byte[1];
        image.CopyBytesTo(bytes, 0, 0, 1);
        return bytes[0];
    }
}
