using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.UI;
using UnityEngine;

public class StorageChecker : MonoBehaviour
{
    public const string SHELL = "shell32.dll";

    // HRESULT SHParseDisplayName(
    //   [in]            PCWSTR pszName,
    //   [in, optional]  IBindCtx *pbc,
    //   [out]           PIDLIST_ABSOLUTE *ppidl,
    //   [in]            SFGAOF sfgaoIn,
    //   [out]           SFGAOF *psfgaoOut
    // );
    [DllImport(SHELL, CharSet = CharSet.Unicode)]
    public static extern uint SHParseDisplayName(
    string pszName,
    IntPtr zero,
    out IntPtr ppidl,

    uint sfgaoIn,
    out uint psfgaoOut);

    // HRESULT SHGetNameFromIDList(
    //   [in]  PCIDLIST_ABSOLUTE pidl,
    //         SIGDN sigdnName,
    //   [out] PWSTR *ppszName
    // );
    [DllImport(SHELL, CharSet = CharSet.Unicode)]
    public static extern uint SHGetNameFromIDList(IntPtr pidl, SIGDN sigdnName, out string ppszName);

    // List of all display name formats for an item in the shell namespace.
    // https://docs.microsoft.com/en-us/windows/win32/api/shobjidl_core/ne-shobjidl_core-sigdn
    public enum SIGDN : uint
    {
        // Gets the editing name relative to the parent folder.
        PARENTRELATIVEEDITING = 0x80031001,
        // Gets the normal display name.
        NORMALDISPLAY = 0x00000000,
        // Gets the parsing name relative to the parent folder.
        PARENTRELATIVEPARSING = 0x80018001,
        // Gets the parsing name relative to the desktop folder, regardless of UI sort mode.
        DESKTOPABSOLUTEPARSING = 0x80028000,
        // Gets the editing name relative to the desktop folder, regardless of UI sort mode.
        DESKTOPABSOLUTEEDITING = 0x8004C000,
        // Gets the item's file system path, if it has one.
        FILESYSPATH = 0x80058000,
        // Gets the path relative to the parent folder in a friendly format as displayed in an address bar.
        PARENTRELATIVEFORADDRESSBAR = 0x8007C001,
        // Gets the item's URL, if it has one. Some items, such as control panel items or file system folders, do not have associated URLs. This flag retrieves only Uniform Resource Locators (URLs), not Uniform Resource Identifiers (URIs).
        URL = 0x80068000,
        // Gets the path relative to the parent folder.
        PARENTRELATIVE = 0x80080001
    }

    /// <summary>
    /// Expects a root such as "X:\". Returns null when either shell call fails or yields no label.
    /// </summary>
    public string GetDriveLabel(string driveNameAsLetterColonBackslash) // "X:\"
    {
        if (SHParseDisplayName(driveNameAsLetterColonBackslash, IntPtr.Zero, out IntPtr pidlDrive, 0, out _) == 0
           && SHGetNameFromIDList(pidlDrive, SIGDN.PARENTRELATIVEEDITING, out string label) == 0
           && label != null)
        {
            Marshal.FreeCoTaskMem(pidlDrive);
            return label;
        }
        Marshal.FreeCoTaskMem(pidlDrive);
        return null;
    }

    private string currentDriveName = @"C:\";
    private Dictionary<int, int> menuToDrivePair = new Dictionary<int, int>();

    public string CurrentDriveName { get { return currentDriveName; } }
    /// <summary>
    /// Counts how many frames of frameSize bytes fit in the free space, rounded up. For example,
    /// 1,000,000 free bytes and 300,000-byte frames give 4.
    /// </summary>
    public int MaxLength { get { return Mathf.CeilToInt(CurrentDriveStorage / frameSize); } }

    public IPCVFXToggle iPCVFX;
    public ToggleDisplay toggleDisplay;

    public Text textAvailableSpace;
    public Dropdown tempDriveDropdown;
    public VideoMaxLengthDisplay videoMaxLengthDisplay;

    public string driveNameReceived;
    private int currentDriveIndex = 0;

    public const string Key = "DriveName";
    public const string DefaultValue = @"C:\";

    private DriveInfo[] driveInfos;
    private float frameSize;

    /// <summary>
    /// Repeated and zero values are ignored, so the estimate text only refreshes on a real change.
    /// </summary>
    public void SetFrameSize(float _frameSize)
    {
        if(frameSize == _frameSize)
        {
            return;
        }
        if (_frameSize == 0)
        {
            return;
        }
        frameSize = _frameSize;
        Debug.Log("set frame size:" + frameSize);
        videoMaxLengthDisplay.UpdateEstimateText();
    }

    // Start is called before the first frame update
    void Start()
    {
        currentDriveName = PlayerPrefs.GetString(Key, DefaultValue);
        // Tells the other screen the saved drive at startup.
        iPCVFX.SendSingleCommand(IPCVFXToggle.DRIVE_KEY + currentDriveName);
        // Must run before UpdateCurrentText, which reads driveInfos through CurrentDriveInfo.
        UpdateDriveDropDown();
        UpdateCurrentText();
        tempDriveDropdown = GetComponentInChildren<Dropdown>();

        // The listener is added after the first fill, so the initial selection does not reach
        // OnDropDownChanged and is not saved again.
        tempDriveDropdown.onValueChanged.AddListener(OnDropDownChanged);
    }

    void OnDropDownChanged(int value)
    {
        // Menu positions differ from driveInfos positions because drives that are not ready or are
        // hidden have no menu entry.
        if (menuToDrivePair.TryGetValue(value, out int index))
        {
            currentDriveIndex = index;
            currentDriveName = driveInfos[index].Name;
            PlayerPrefs.SetString(Key, currentDriveName);
            Debug.Log("save selected drive name:" + currentDriveName);
            UpdateCurrentText();
        }
        else
        {
            Debug.LogWarning("Failed to find drive of " + value);
        }
    }

    public int EstimateSizeOfVideo(int videoLength)
    {
        // Assumes 30 frames per second and returns whole megabytes, rounded up. For example,
        // 500,000-byte frames for 10 s give 150,000,000 bytes, which is about 143.05 MB and
        // returns 144.
        return Mathf.CeilToInt(frameSize * 30 * videoLength / 1024f / 1024f);
    }

    public void UpdateCurrentText()
    {
        // Integer division floors the figure to whole gigabytes.
        textAvailableSpace.text = "Available space: " + CurrentDriveInfo.AvailableFreeSpace / 1024L / 1024L / 1024L + " G";
    }

    void LateUpdate()
    {
        if (toggleDisplay.isStreamRecording)
        {
            // While recording, the drive list is refreshed every frame so that free space stays
            // current.
            driveInfos = DriveInfo.GetDrives();

            // When less than 12 frames' worth of space remains, this invokes the record button's
            // click handler.
            if (CurrentDriveStorage < frameSize * 12)
            {
                Debug.LogWarning("You are running out of storage in " + currentDriveName);
                toggleDisplay.btnRecord.onClick.Invoke();
            }
        }
    }

    DriveInfo CurrentDriveInfo
    {
        get
        {
            if (driveInfos.Length == 0)
            {
                driveInfos = DriveInfo.GetDrives();
            }
            // An out-of-range index falls back to the first drive.
            if (currentDriveIndex < 0 || currentDriveIndex >= driveInfos.Length)
            {
                return driveInfos[0];
            }
            return driveInfos[currentDriveIndex];
        }
    }

    long CurrentDriveStorage
    {
        get
        {
            return CurrentDriveInfo.AvailableFreeSpace;
        }
    }

    public void UpdateDriveDropDown()
    {
        Debug.Log("update drive drop down menu");
        driveInfos = DriveInfo.GetDrives();
        menuToDrivePair.Clear();
        tempDriveDropdown.ClearOptions();

        List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
        int driveCount = 0;
        int menuIndexSelected = 0;
        int menuIndex = 0;
        foreach (DriveInfo d in driveInfos)
        {
            if (d.IsReady)
            {
                if (d.Name == currentDriveName)
                {
                    Debug.Log("Drive " + currentDriveName + " index " + menuIndex + " is chosen by last session");
                    currentDriveIndex = driveCount;
                    menuIndexSelected = menuIndex;
                }
                string driveLabel = GetDriveLabel(d.Name);
                // Drives whose label starts with "LKG-" are left out of the menu. They are still
                // counted, so driveCount stays equal to the drive's index in driveInfos.
                if (driveLabel != null && driveLabel.StartsWith("LKG-"))
                {
                    driveCount++;
                    continue;
                }
                Dropdown.OptionData optionData = new Dropdown.OptionData();
                optionData.text = d.Name + " " + driveLabel + " " + d.AvailableFreeSpace / 1024L / 1024L / 1024L + " GB";
                list.Add(optionData);
                menuToDrivePair.Add(menuIndex, driveCount);
                menuIndex++;
            }
            // Counted for every drive, ready or not, for the same alignment with driveInfos.
            driveCount++;
        }
        tempDriveDropdown.AddOptions(list);
        tempDriveDropdown.value = menuIndexSelected;
    }
}
