/*
 * Builds two object trees in code, a panel of UI controls and a display of effects, backgrounds,
 * recorder and sensor, then links their components' fields and click and value listeners. Each
 * control made through NewControl is registered by name in controls, which is how Act finds the
 * target of "click" and "set" lines and how Show lists the panel. Frame holds the loop to about
 * sixty frames a second, and RunUntil and the "wait" action repeat Frame. Show reports every
 * registered control, then the display's effects, background, capture and spinner, as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using com.rfilkov.kinect;
using LookingGlass;
using LookingGlass.ProWorkstation;
using UnityEngine;
using UnityEngine.Experimental.VFX;
using UnityEngine.UI;

/// <summary>
/// The engine's part: builds the panel's and the display's scenes from the project's classes, with
/// their fields and listeners set as the scenes' inspectors would, runs the frames in real time and
/// applies a user's actions on the panel's controls.
/// </summary>
public sealed class Workstation
{
    /// <summary>
    /// Count of numbered effect slots; the panel's toggles and the display's effects each get one
    /// more entry after them, so both arrays have four entries and a toggle's index is its effect's
    /// index.
    /// </summary>
    const int EFFECT_TOGGLES = 3;
    /// <summary>
    /// Frame sleeps until this much real time has passed since the previous deadline was set.
    /// </summary>
    const float FRAME_SECONDS = 1f / 60f;

    public readonly IPCVFXToggle panelIPC, displayIPC;
    public readonly ToggleDisplay toggleDisplay;
    public readonly StorageChecker storageChecker;
    public readonly VideoMaxLengthDisplay videoMaxLengthDisplay;
    public readonly Toggler toggler;
    public readonly VFXCaptureRecorderPlayer recorder;
    public readonly KinectManager kinectManager;
    public readonly Holoplay holoplay;
    public readonly SetPointResolution setPointResolution;
    readonly CycleImages cycleImages;
    /// <summary>
    /// Every control made through NewControl, NewButton or NewDropdown, keyed by its object name;
    /// button labels and plain children made by Child are not in it, so Act can't reach them.
    /// </summary>
    readonly Dictionary<string, Component> controls = new Dictionary<string, Component>();
    /// <summary>
    /// Real time, in seconds since startup, before which Frame sleeps; it starts at 0, so the first
    /// Frame doesn't wait.
    /// </summary>
    float nextFrameTime;

    /// <summary>
    /// compressStream goes to the recorder's CompressStream and cameraAttached to the
    /// KinectManager's flag of the same name.
    /// </summary>
    public Workstation(bool compressStream, bool cameraAttached)
    {
        // Panel
        var panel = new GameObject("Panel");
        panelIPC = panel.AddComponent<IPCVFXToggle>();
        panelIPC.display = ProWorkstationDisplay.Foldout2D;
        toggleDisplay = panel.AddComponent<ToggleDisplay>();
        videoMaxLengthDisplay = panel.AddComponent<VideoMaxLengthDisplay>();
        var documentation = panel.AddComponent<UIDocumentationButton>();
        panel.AddComponent<HideTaskbarIcon>();
        var root = panel.transform;

        var record = NewButton("Record", root);
        var play = NewButton("Play", root);
        var reset = NewButton("Reset", root);
        var cancel = NewButton("Cancel", root);
        // Cancel starts inactive, so Act ignores clicks on it and Show reports it hidden until
        // something activates it.
        cancel.gameObject.SetActive(false);
        var quit = NewButton("Quit", root);
        var reopen = NewButton("ReopenCamera", root);
        var documentationButton = NewButton("Documentation", root);
        var cameraDebugText = NewControl<Text>("CameraDebugText", root);

        var progress = Child("Progress", root).transform;
        var progressBar = NewControl<Slider>("ProgressBar", progress);
        var debugText = NewControl<Text>("DebugText", progress);
        // Passing RectTransform makes the object carry one, so the cast gives the spinner's
        // RectTransform rather than null.
        var spinner = Child("Spinner", root, typeof(RectTransform)).transform as RectTransform;
        spinner.gameObject.SetActive(false);
        var popup = Child("Popup", root);
        var filePath = NewControl<Text>("FilePath", popup.transform);
        // The popup is deactivated after FilePath is made under it, so FilePath counts as hidden
        // and Act ignores it until the popup is shown.
        popup.SetActive(false);

        var lengthField = NewControl<InputField>("LengthField", root);
        var lengthUp = NewButton("LengthUp", root);
        var lengthDown = NewButton("LengthDown", root);
        var estimate = NewControl<Text>("EstimateText", root);

        var effects = Child("EffectToggles", root).transform;
        // The names are "0", "1", "2" and "BeautyModeStretchFactor", in the same order as the
        // display's Effect0, Effect1, Effect2 and StretchFactor.
        var effectToggles = Enumerable.Range(0, EFFECT_TOGGLES).Select(i => i.ToString()).Append("BeautyModeStretchFactor")
            .Select(name => NewControl<Toggle>(name, effects)).ToArray();
        // Only the first effect starts on, matching the display, where every effect but vfxs[0]
        // starts inactive.
        effectToggles[0].isOn = true;
        var baseColor = NewControl<Toggle>("BaseColor", effects);
        // Starts on to match the BaseColor value of 1 given to every effect below.
        baseColor.isOn = true;
        var effectDropdown = NewDropdown("EffectDropdown", root, "Effect 0", "Effect 1", "Effect 2");
        var backgroundDropdown = NewDropdown("BackgroundDropdown", root, "None", "Background 1", "Background 2");
        var focus = NewControl<Slider>("Focus", root);
        focus.value = 0.5f;
        var exposure = NewControl<Slider>("Exposure", root);
        exposure.value = 0.5f;

        var storage = Child("Storage", root);
        storageChecker = storage.AddComponent<StorageChecker>();
        var drive = NewControl<Dropdown>("Drive", storage.transform);
        var availableSpace = NewControl<Text>("AvailableSpace", storage.transform);

        // The panel's components refer to each other both ways: panelIPC and toggleDisplay, and
        // storageChecker with panelIPC, toggleDisplay and videoMaxLengthDisplay.
        panelIPC.toggleDisplay = toggleDisplay;
        panelIPC.storageChecker = storageChecker;
        toggleDisplay.iPCVFX = panelIPC;
        toggleDisplay.videoMaxLengthDisplay = videoMaxLengthDisplay;
        toggleDisplay.btnRecord = record;
        toggleDisplay.btnPlay = play;
        toggleDisplay.btnReset = reset;
        toggleDisplay.btnCancel = cancel;
        toggleDisplay.debugText = debugText;
        toggleDisplay.progressBar = progressBar;
        // Seven selectables in this order: the four effect toggles, base colour, then the effect
        // and background dropdowns.
        toggleDisplay.effectsUI = effectToggles.Append(baseColor).Concat(new Selectable[] { effectDropdown, backgroundDropdown }).ToArray();
        toggleDisplay.activityIndicatorRoot = spinner;
        toggleDisplay.filePathText = filePath;
        toggleDisplay.popupRootObject = popup;
        toggleDisplay.secondAdjustField = lengthField;
        toggleDisplay.buttonUpSecond = lengthUp;
        toggleDisplay.buttonDownSecond = lengthDown;
        toggleDisplay.effectDropdown = effectDropdown;
        toggleDisplay.bgDropdown = backgroundDropdown;
        toggleDisplay.focusSlider = focus;
        toggleDisplay.exposureSlider = exposure;
        toggleDisplay.baseColorToggle = baseColor;
        toggleDisplay.BtnReopenCamera = reopen;
        toggleDisplay.CamDebugText = cameraDebugText;
        videoMaxLengthDisplay.inputField = lengthField;
        videoMaxLengthDisplay.storageChecker = storageChecker;
        videoMaxLengthDisplay.textEstimateSize = estimate;
        storageChecker.iPCVFX = panelIPC;
        storageChecker.toggleDisplay = toggleDisplay;
        storageChecker.textAvailableSpace = availableSpace;
        storageChecker.tempDriveDropdown = drive;
        storageChecker.videoMaxLengthDisplay = videoMaxLengthDisplay;

        // Reset gets two listeners, added in this order: the panel's own reset, then the message
        // to the display side.
        reset.onClick.AddListener(toggleDisplay.Reset);
        reset.onClick.AddListener(panelIPC.SendReset);
        quit.onClick.AddListener(toggleDisplay.OnQuit);
        reopen.onClick.AddListener(panelIPC.SendReconnectSensor);
        lengthUp.onClick.AddListener(videoMaxLengthDisplay.OnUpClicked);
        lengthDown.onClick.AddListener(videoMaxLengthDisplay.OnDownClicked);
        documentationButton.onClick.AddListener(documentation.openLink);
        effectDropdown.onValueChanged.AddListener(toggleDisplay.OnEffectChanged);
        backgroundDropdown.onValueChanged.AddListener(toggleDisplay.OnBackgroundChanged);
        baseColor.onValueChanged.AddListener(toggleDisplay.OnBaseColorToggled);
        foreach (var toggle in effectToggles)
        {
            // Each iteration's lambda captures its own toggle, so ToggleValueChanged gets the
            // toggle that changed; the new bool is dropped and read from the toggle instead.
            toggle.onValueChanged.AddListener(_ => toggleDisplay.ToggleValueChanged(toggle));
        }

        // Display
        var display = new GameObject("Display");
        // A second instance of the panel's class, told by its display field that it runs on the
        // LookingGlass side.
        displayIPC = display.AddComponent<IPCVFXToggle>();
        displayIPC.display = ProWorkstationDisplay.LookingGlass;
        toggler = display.AddComponent<Toggler>();
        recorder = display.AddComponent<VFXCaptureRecorderPlayer>();
        var audioRecorder = display.AddComponent<AudioRecorder>();
        kinectManager = display.AddComponent<KinectManager>();
        kinectManager.cameraAttached = cameraAttached;
        var holoplayRecorder = display.AddComponent<HoloplayRecorder>();
        var setEffectValues = display.AddComponent<SetEffectValues>();

        var capture = new GameObject("Holoplay");
        holoplay = capture.AddComponent<Holoplay>();
        var holoplayControls = capture.AddComponent<HoloplayControls>();

        // Effect0, Effect1, Effect2 and StretchFactor, each on its own new object; Toggler reads
        // them by the panel's slot index.
        var vfxs = Enumerable.Range(0, EFFECT_TOGGLES).Select(i => "Effect" + i).Append("StretchFactor")
            .Select(name => new GameObject(name).AddComponent<VisualEffect>()).ToArray();
        // Only Effect0 stays active, matching effectToggles[0] as the one toggle on.
        foreach (var vfx in vfxs.Skip(1))
        {
            vfx.gameObject.SetActive(false);
        }
        foreach (var vfx in vfxs)
        {
            vfx.SetInt("BaseColor", 1);
        }
        // Only the main effect gets an exposure; SetPointResolution and
        // SetEffectValues.mainPointEffect also point at vfxs[0].
        vfxs[0].SetFloat("Exposure", 0.7f);
        setPointResolution = vfxs[0].gameObject.AddComponent<SetPointResolution>();

        var backgrounds = new GameObject("Backgrounds");
        cycleImages = backgrounds.AddComponent<CycleImages>();
        // One object per background option, Background0 to Background2, so a dropdown index
        // selects the image at the same index; all start inactive, which Show reports as "none".
        cycleImages.images = Enumerable.Range(0, backgroundDropdown.options.Count).Select(i => Child("Background" + i, backgrounds.transform)).ToArray();
        foreach (var image in cycleImages.images)
        {
            image.SetActive(false);
        }
        // The display's activity indicator, inactive at first; Show reads it back through
        // toggler.activityIndicator.
        var displaySpinner = new GameObject("DisplaySpinner");
        displaySpinner.SetActive(false);

        displayIPC.toggler = toggler;
        displayIPC.AudioRecorder = audioRecorder;
        toggler.vfxs = vfxs;
        toggler.cycleImages = cycleImages;
        toggler.holoplayControls = holoplayControls;
        toggler.setEffectValues = setEffectValues;
        toggler.activityIndicator = displaySpinner;
        recorder.holoplayRecorder = holoplayRecorder;
        recorder.toggler = toggler;
        recorder.iPCVFXToggle = displayIPC;
        recorder.CompressStream = compressStream;
        setEffectValues.mainPointEffect = vfxs[0];
        setEffectValues.setPoints = setPointResolution;
        setEffectValues.text = new GameObject("EffectText").AddComponent<Text>();
        setEffectValues.textMat = new Material();
    }

    /// <summary>
    /// Makes an object with the given extra component types under parent; it is not added to
    /// controls.
    /// </summary>
    GameObject Child(string name, Transform parent, params Type[] components)
    {
        var child = new GameObject(name, components);
        child.transform.parent = parent;
        return child;
    }

    /// <summary>
    /// Adds one T on a new child and registers it under name, replacing any earlier control of that
    /// name.
    /// </summary>
    T NewControl<T>(string name, Transform parent) where T : Component, new()
    {
        var control = Child(name, parent).AddComponent<T>();
        controls[name] = control;
        return control;
    }

    Button NewButton(string name, Transform parent)
    {
        var button = NewControl<Button>(name, parent);
        // The label is an unregistered child Text holding the button's name; Show reads it back
        // with GetComponentInChildren<Text>.
        Child(name + "Label", button.transform).AddComponent<Text>().text = name;
        return button;
    }

    Dropdown NewDropdown(string name, Transform parent, params string[] options)
    {
        var dropdown = NewControl<Dropdown>(name, parent);
        // Options keep the given order, so index 0 is the first string.
        dropdown.AddOptions(options.Select(o => new Dropdown.OptionData(o)).ToList());
        return dropdown;
    }

    /// <summary>One frame, at most sixty a second.</summary>
    public void Frame()
    {
        // Milliseconds left until the deadline, truncated toward zero: 0.0125 s left gives 12;
        // when late the value is zero or negative and no sleep happens.
        int wait = (int)((nextFrameTime - Time.realtimeSinceStartup) * 1000);
        if (wait > 0)
        {
            Thread.Sleep(wait);
        }
        // The next deadline is counted from after the sleep, so a slow frame pushes later frames
        // back and they don't catch up.
        nextFrameTime = Time.realtimeSinceStartup + FRAME_SECONDS;
        Player.Frame();
    }

    /// <summary>Runs frames until the condition holds, the time is up or the player quits; returns the condition.</summary>
    public bool RunUntil(Func<bool> condition, float seconds)
    {
        // The condition is checked before each frame, so one that already holds runs no frame at
        // all.
        float end = Time.realtimeSinceStartup + seconds;
        while (!condition() && Time.realtimeSinceStartup < end && !Player.quitRequested)
        {
            Frame();
        }
        // Evaluated once more so the result reflects the state after the last frame, even when
        // time ran out; "wait" passes a condition that never holds and so runs frames for the
        // whole time.
        return condition();
    }

    /// <summary>
    /// One action a line: "click NAME", "set NAME VALUE" (a slider, toggle, dropdown, by index or
    /// by the start of its option's text, or the length field, ending the edit), "wait SECONDS" or
    /// "show". Returns what the action prints.
    /// </summary>
    public string Act(string line)
    {
        // At most three parts with empty ones dropped, so the third keeps its inner spaces: "set
        // BackgroundDropdown Background 1" gives "set", "BackgroundDropdown" and "Background 1".
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        // A blank or all-space line does nothing and prints nothing.
        if (words.Length == 0)
        {
            return "";
        }
        switch (words[0])
        {
            case "show":
                return Show();
            // A missing or unparsable number falls through to the unknown-action reply.
            case "wait" when words.Length == 2 && float.TryParse(words[1], out float seconds):
                RunUntil(() => false, seconds);
                return "";
            // "click" needs exactly two words and "set" exactly three; any other count gets the
            // unknown-action reply.
            case "click" when words.Length == 2:
            case "set" when words.Length == 3:
                if (!controls.TryGetValue(words[1], out Component control))
                {
                    return "no control named " + words[1] + "\n";
                }
                // As in Unity, a control that is not interactable or not active takes no input.
                if (control is Selectable selectable && (!selectable.interactable || !selectable.gameObject.activeInHierarchy))
                {
                    // Ignored silently with empty output; Text controls aren't Selectable, so they
                    // pass on and Click or Set rejects them.
                    return "";
                }
                return words[0] == "click" ? Click(control) : Set(control, words[2]);
            default:
                return "unknown action: " + line + "\n";
        }
    }

    static string Click(Component control)
    {
        // Only buttons take clicks; toggles, sliders and dropdowns change through "set", and
        // Invoke runs the listeners directly.
        if (control is Button button)
        {
            button.onClick.Invoke();
            return "";
        }
        return control.name + " is not a button\n";
    }

    static string Set(Component control, string value)
    {
        switch (control)
        {
            // A value that doesn't parse for the control's type falls to the last case, so "set
            // Focus high" prints "can't set Focus to high".
            case Slider slider when float.TryParse(value, out float f):
                slider.value = f;
                return "";
            case Toggle toggle when bool.TryParse(value, out bool on):
                toggle.isOn = on;
                return "";
            case Dropdown dropdown:
                // A number is used as the index as it stands; any other value picks the first
                // option whose text starts with the value and then a space, so "Background" finds
                // "Background 1" at index 1, and FindIndex gives -1 when none does.
                int index = int.TryParse(value, out int i) ? i : dropdown.options.FindIndex(o => o.text.StartsWith(value + " "));
                if (index < 0)
                {
                    return "no option " + value + " in " + control.name + "\n";
                }
                dropdown.value = index;
                return "";
            case InputField field:
                field.text = value;
                // The text is set first and onEndEdit is then raised with the same value, so a
                // listener sees the new value whether it reads the argument or field.text.
                field.onEndEdit.Invoke(value);
                return "";
            default:
                return "can't set " + control.name + " to " + value + "\n";
        }
    }

    string Show()
    {
        var text = new StringBuilder("Panel:\n");
        foreach (var control in controls.Values)
        {
            var selectable = control as Selectable;
            // One line per control, such as "  Record: shown, interactable, \"Record\""; the
            // interactable part is left out for controls that aren't Selectable.
            text.Append($"  {control.name}: {(control.gameObject.activeInHierarchy ? "shown" : "hidden")}")
                .Append(selectable == null ? "" : selectable.interactable ? ", interactable" : ", not interactable")
                .AppendLine(control switch
                {
                    Button button => $", \"{button.GetComponentInChildren<Text>()?.text}\"",
                    Text label => $", \"{label.text}\"",
                    Slider slider => $", {slider.value:0.##}",
                    Toggle toggle => toggle.isOn ? ", on" : ", off",
                    Dropdown dropdown => $", {dropdown.value} of [{string.Join(" | ", dropdown.options.Select(o => o.text))}]",
                    InputField field => $", \"{field.text}\"",
                    _ => ""
                });
        }
        // The display part follows, starting with the recorder's state.
        text.AppendLine("Display:").AppendLine($"  Recorder: {recorder.state}");
        foreach (var vfx in toggler.vfxs)
        {
            text.AppendLine($"  {vfx.name}: {(vfx.gameObject.activeInHierarchy ? "shown" : "hidden")}, {(vfx.enabled ? "enabled" : "disabled")}, "
                + $"{(vfx.playing ? "playing" : "stopped")}{(vfx.pause ? ", paused" : "")}, seed {vfx.startSeed}, simulated {vfx.simulatedTime:0.00} s, "
                + $"Exposure {vfx.GetFloat("Exposure"):0.##}, Xres {vfx.GetInt("Xres")}, Yres {vfx.GetInt("Yres")}, BaseColor {vfx.GetInt("BaseColor")}");
        }
        // The first background that is itself active (activeSelf, whatever its parents), else
        // "none".
        var shown = cycleImages.images.FirstOrDefault(i => i.activeSelf);
        text.AppendLine($"  Background: {(shown == null ? "none" : shown.name)}")
            .AppendLine($"  Capture: position {holoplay.transform.position}, size {holoplay.size:0.##}")
            .AppendLine($"  Spinner: {(toggler.activityIndicator.activeSelf ? "shown" : "hidden")}");
        return text.ToString();
    }
}
