using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's statics are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Both screens built as the example builds them, with a PlayerPrefs file of their own and the
/// drive that holds the temporary folder chosen for recordings.
/// </summary>
public sealed class Screens : IDisposable
{
    public readonly Workstation workstation;
    public readonly string drive;
    readonly string folder;
    readonly bool madeParentFolder;

    public Screens(bool compressStream = false, bool cameraAttached = true)
    {
        folder = Directory.CreateTempSubdirectory("workstation-tests").FullName;
        PlayerPrefs.filePath = Path.Combine(folder, "prefs.json");
        drive = DriveInfo.GetDrives().Where(d => d.IsReady && folder.StartsWith(d.Name))
            .OrderByDescending(d => d.Name.Length).First().Name;
        PlayerPrefs.SetString(StorageChecker.Key, drive);
        madeParentFolder = !Directory.Exists(ParentFolder);
        workstation = new Workstation(compressStream, cameraAttached);
    }

    string ParentFolder => Path.Combine(drive, "LookingGlassFactoryTemp");
    public string RecordFolder => Path.Combine(ParentFolder, "DepthRecorderTemp");
    public ToggleDisplay Panel => workstation.toggleDisplay;
    public VFXCaptureRecorderPlayer Recorder => workstation.recorder;

    public static string Label(Button button) => button.GetComponentInChildren<Text>().text;

    public void Act(string line) => Assert.Equal("", workstation.Act(line));

    public void Frames(int count = 3)
    {
        for (int i = 0; i < count; i++)
        {
            workstation.Frame();
        }
    }

    public void Until(Func<bool> condition, float seconds = 10f) => Assert.True(workstation.RunUntil(condition, seconds));

    /// <summary>Sets a one-second length on the panel and clicks Record.</summary>
    public void StartRecording()
    {
        Frames();
        Act("set LengthField 1");
        Act("click Record");
    }

    /// <summary>Records a one-second clip and waits for its quilt video.</summary>
    public void RecordClip()
    {
        StartRecording();
        Until(() => Panel.popupRootObject.activeSelf, 20f);
    }

    public void Dispose()
    {
        Player.Shutdown();
        Directory.Delete(folder, true);
        if (madeParentFolder && Directory.Exists(ParentFolder))
        {
            Directory.Delete(ParentFolder, true);
        }
    }
}
