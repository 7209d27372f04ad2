/*
 * Checks, through the Screens harness, how the workstation handles malformed panel messages,
 * clamps the recording length to the free room on the recording drive, estimates storage from
 * frame size, and plays back a stream stored on disk. Each test builds its own Screens in a using
 * statement, so its temporary folder is removed when the test ends. The tests run frames before
 * acting so that the workstation's startup has happened. The last test calls Utility directly in
 * its own temporary folder to check that compressed frames and transform records read back as
 * written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on: message parsing, length and storage figures, stored streams.</summary>
public class RuleTests
{
    [Fact]
    public void MalformedMessagesAreIgnored()
    {
        using var screens = new Screens();
        var ipc = screens.workstation.panelIPC.ipc;
        screens.Frames();
        // The first two messages should change nothing: this one has three values, and the next
        // has a focus value that is not a number.
        ipc.SendData("OnToggleValueChanged:1,1,1");
        ipc.SendData("Focus:far");
        // This message is well formed. The asserts below show that everything after the first
        // comma is kept as one piece of text, inner comma included.
        ipc.SendData("Toggle connect button:False,lens covered, uncover it");
        screens.Frames();
        Assert.False(screens.workstation.toggler.vfxs[1].gameObject.activeSelf);
        Assert.Equal(0f, screens.workstation.holoplay.transform.position.z);
        Assert.Equal("lens covered, uncover it", screens.Panel.CamDebugText.text);
        Assert.True(screens.Panel.BtnReopenCamera.gameObject.activeSelf);

        // The flag "maybe" is not a boolean, so the text set above must stay. The two-value toggle
        // message that follows is valid and turns on effect 1.
        ipc.SendData("Toggle connect button:maybe,ready");
        ipc.SendData("OnToggleValueChanged:1,1");
        screens.Frames();
        Assert.Equal("lens covered, uncover it", screens.Panel.CamDebugText.text);
        Assert.True(screens.workstation.toggler.vfxs[1].gameObject.activeSelf);
    }

    [Fact]
    public void LengthIsClampedToRoomOnDrive()
    {
        using var screens = new Screens();
        var field = screens.workstation.videoMaxLengthDisplay.inputField;
        screens.Frames();
        long free = new DriveInfo(screens.drive).AvailableFreeSpace;
        // The frame size is 40% of the drive's free space, so the longest clip that fits is small.
        // The test expects the field to be capped at 3, with 1 as the floor.
        screens.Recorder.SendRealTimeSize(free / 2.5f);
        screens.Frames();
        screens.Act("set LengthField 50");
        Assert.Equal("3", field.text);
        screens.Act("click LengthUp");
        Assert.Equal("3", field.text);
        screens.Act("set LengthField 0");
        Assert.Equal("1", field.text);
        screens.Act("click LengthDown");
        Assert.Equal("1", field.text);
    }

    [Fact]
    public void FrameSizeZeroIsIgnoredAndEstimateRoundsUp()
    {
        using var screens = new Screens();
        var estimate = screens.workstation.videoMaxLengthDisplay.textEstimateSize;
        screens.Frames();
        // The test waits for the startup estimate to appear before sending sizes, so that the
        // later assert compares against a settled value.
        screens.Until(() => estimate.text == "Spaced Required: 3 MB");
        // A size of zero is expected to leave the estimate as it was. A size of 720000 is expected
        // to round up to 206 MB.
        screens.Recorder.SendRealTimeSize(0);
        screens.Frames();
        Assert.Equal("Spaced Required: 3 MB", estimate.text);
        screens.Recorder.SendRealTimeSize(720000);
        screens.Frames();
        Assert.Equal("Spaced Required: 206 MB", estimate.text);
    }

    [Fact]
    public void StoredStreamIsReadAndSought()
    {
        using var screens = new Screens();
        var recorder = screens.Recorder;
        Directory.CreateDirectory(screens.RecordFolder);
        // The gaps between these stamps are 100000, 200000 and 300000. The seeks below expect gap
        // readings of 0.02 and 0.03.
        long[] stamps = { 0, 100000, 300000, 600000 };
        File.WriteAllLines(Path.Combine(screens.RecordFolder, "timestamp.timestamp"), stamps.Select(s => s.ToString()));
        // The second line is not a number. The test expects a colour height of 0 and a width of
        // 64, while depth keeps 640 by 576.
        File.WriteAllLines(Path.Combine(screens.RecordFolder, "configuration.configuration"), new[] { "64", "x" });
        foreach (long stamp in stamps)
        {
            File.WriteAllBytes(Path.Combine(screens.RecordFolder, stamp + ".color"), new byte[8]);
            File.WriteAllBytes(Path.Combine(screens.RecordFolder, stamp + ".depth"), new byte[8]);
        }
        screens.Frames();
        Assert.True(screens.Panel.btnPlay.interactable);

        recorder.StartPlaying();
        Assert.Equal(50, recorder.FrameRate);
        var capture = recorder.GetNextCapture(0L);
        Assert.Equal((64, 0), (capture.Color.WidthPixels, capture.Color.HeightPixels));
        Assert.Equal((640, 576), (capture.Depth.WidthPixels, capture.Depth.HeightPixels));

        recorder.JumpTo(0.5f);
        Assert.Equal(0.02f, recorder.GetCurrentGap(), 4);
        recorder.JumpTo(1f);
        Assert.Equal(0.03f, recorder.GetCurrentGap(), 4);
        Assert.True(recorder.IsEndOfStream());
        recorder.JumpTo(0f);
        Assert.False(recorder.IsEndOfStream());
        recorder.SeekTimestamp(25.0);
        Assert.Equal(0.02f, recorder.GetCurrentGap(), 4);
        recorder.SeekTimestamp(100000L);
        Assert.Equal(0.03f, recorder.GetCurrentGap(), 4);

        // A single timestamp gives no frame interval, so the last frame rate is kept.
        File.WriteAllText(Path.Combine(screens.RecordFolder, "timestamp.timestamp"), "2000000\n");
        recorder.StartPlaying();
        Assert.Equal(50, recorder.FrameRate);
    }

    [Fact]
    public void CompressedFramesAndTransformsReadBackAsWritten()
    {
        string folder = Directory.CreateTempSubdirectory("utility-tests").FullName;
        try
        {
            // The values wrap modulo 256, so 5000 bytes give a repeating pattern. The depth file
            // holds only the first 100 of them.
            var bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            string color = Path.Combine(folder, "42.color"), depth = Path.Combine(folder, "42.depth");
            Utility.ByteArrayToFile(color, Utility.Compress(bytes));
            Utility.ByteArrayToFile(depth, Utility.Compress(bytes.Take(100).ToArray()));
            var raw = Utility.GetRawDataByTimeStamp(42, color, depth, true);
            Assert.Equal(bytes, raw.colorBytes);
            Assert.Equal(bytes.Take(100), raw.depthBytes);
            // No colour file exists for timestamp 43, so the read is expected to return null
            // rather than throw.
            Assert.Null(Utility.GetRawDataByTimeStamp(43, Path.Combine(folder, "43.color"), depth, true));

            string transforms = Path.Combine(folder, "transform.transform");
            var pose = new TransJson { pos = new Vector3(1, 2, 3), rot = Quaternion.Euler(0, 90, 0), size = 4 };
            Assert.True(Utility.WriteTransRecord(new List<TransJson> { pose }, transforms));
            var read = Utility.ReadTransJson(transforms).Single();
            Assert.Equal((1f, 2f, 3f, 4f), (read.pos.x, read.pos.y, read.pos.z, read.size));
            // Only the y component of the rotation is compared. A 90-degree turn about y makes
            // that component nonzero.
            Assert.Equal(pose.rot.y, read.rot.y);
        }
        finally
        {
            // The folder is deleted even when an assert fails, because the delete runs in a
            // finally block.
            Directory.Delete(folder, true);
        }
    }
}
