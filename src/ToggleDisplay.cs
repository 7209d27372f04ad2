/*
 * Runs the recording control panel: buttons, dropdowns, sliders and toggles send their values as
 * commands through the IPCVFXToggle field, and public methods such as StartTimer,
 * QuiltVideoComplete, CompressionComplete and PlayComplete set the widgets back. The record button
 * moves through its states by swapping its click listener: a countdown, then start, then stop,
 * which disables it until QuiltVideoComplete arms it again. The play button switches between play
 * and pause listeners in the same way. Coroutine handles are kept in fields, so any running
 * coroutine is stopped before a new one starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;


public class ToggleDisplay : MonoBehaviour
{
    public IPCVFXToggle iPCVFX;
    public VideoMaxLengthDisplay videoMaxLengthDisplay;
    /// <summary>
    /// Seconds of countdown shown on the record button before recording starts.
    /// </summary>
    private float cdDuration = 3f;
    /// <summary>
    /// Reassigned from videoMaxLengthDisplay.CurrentLength each time DoTimer starts.
    /// </summary>
    private float timerDuration = 10f;

    /// <summary>
    /// Filled once in Start with the active child Toggles; ToggleValueChanged works out an index
    /// from its length.
    /// </summary>
    private Toggle[] toggles;

    public Button btnRecord;
    public Button btnPlay;
    public Button btnReset;
    public Button btnCancel;

    public Text debugText;
    public Slider progressBar;
    /// <summary>
    /// Widgets locked while recording and unlocked when it ends or on Reset; null entries are
    /// skipped.
    /// </summary>
    public Selectable[] effectsUI;
    /// <summary>
    /// Handle of the running DoTimer, so a restart or a stop press can halt it.
    /// </summary>
    private IEnumerator timerCoroutine;

    public RectTransform activityIndicatorRoot;
    private IEnumerator activityIndicatorCoroutine;

    public Text filePathText;
    public GameObject popupRootObject;

    public Dropdown micDropdown;
    public Dropdown tempFileDropdown;

    public InputField secondAdjustField;
    public Button buttonUpSecond;
    public Button buttonDownSecond;

    public Dropdown effectDropdown;

    public Dropdown bgDropdown;

    public Slider focusSlider;

    public Slider exposureSlider;

    public Toggle baseColorToggle;

    /// <summary>
    /// Set when the start command is sent and cleared when recording is stopped by a press or by
    /// the timer.
    /// </summary>
    public bool isStreamRecording;

    private void EnableEffectsUI(bool shouldEnable)
    {
        for (int i = 0; i < effectsUI.Length; i++)
        {
            // Unity's bool test on objects also skips entries that have been destroyed.
            if (effectsUI[i])
            {
                effectsUI[i].interactable = shouldEnable;
            }
        }
    }

    /// <summary>
    /// Keeps at most one spin coroutine alive. Disabling hides the root directly, while enabling
    /// leaves it to DoActivityIndicator to show the root.
    /// </summary>
    private void EnableActivityIndicator(bool shouldEnable)
    {
        // stop existing coroutine
        if (activityIndicatorCoroutine != null)
        {
            StopCoroutine(activityIndicatorCoroutine);
            activityIndicatorCoroutine = null;
        }

        // start new coroutine
        if (shouldEnable)
        {
            activityIndicatorCoroutine = DoActivityIndicator();
            StartCoroutine(activityIndicatorCoroutine);
        }
        // disable UI
        else if (activityIndicatorRoot != null)
        {
            activityIndicatorRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the panel to idle: record armed for a countdown, cancel hidden, both dropdowns on
    /// their first entry, sliders centred, base colour on. Setting these values fires their change
    /// events when the value differs, so the registered listeners also send commands. Unlike the
    /// buttons, the four fields set here are not null-checked, so they must be assigned.
    /// </summary>
    public void Reset()
    {
			
        EnableEffectsUI(true);
        if (btnRecord)
        {
            btnRecord.interactable = true;
            btnRecord.GetComponentInChildren<Text>().text = "Start Recording";
            // Listeners are cleared before adding, so repeated resets do not stack handlers.
            btnRecord.onClick.RemoveAllListeners();
            btnRecord.onClick.AddListener(OnButtonStartRecordCountdown);
        }
        if (btnCancel)
        {
            btnCancel.gameObject.SetActive(false);
        }

        effectDropdown.value = 0;
        bgDropdown.value = 0;
        focusSlider.value = 0.5f;
        exposureSlider.value = 0.5f;
        baseColorToggle.isOn = true;

        if (progressBar)
        {
            progressBar.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles named with a number send that number. For any other name, TryParse leaves ind at 0.
    /// </summary>
    public void ToggleValueChanged(Toggle change)
    {
        // if the toggle name is not a number, it is the toggle that controls the stretch factor
        int ind;
        if (!int.TryParse(change.name, out ind) && change.name.Equals("BeautyModeStretchFactor"))
        {
            // The stretch-factor toggle sends Length - 2; with 6 toggles it sends 4.
            ind = toggles.Length - 2;
        }
        iPCVFX.SendToggleData(ind, change.isOn);
    }

    /// <summary>
    /// Slider listeners are added only here, so slider changes reach iPCVFX only after Start has
    /// run.
    /// </summary>
    private void Start()
    {
        // The numbered effect toggles, then the stretch-factor and base-colour toggles.
        toggles = GetComponentsInChildren<Toggle>();
        InitButtons();
        if (btnCancel)
        {
            btnCancel.onClick.AddListener(OnCancelPressed);
        }

        if (focusSlider)
        {
            focusSlider.onValueChanged.AddListener(OnFocusSliderValueChanged);
        }

        if (exposureSlider)
        {
            exposureSlider.onValueChanged.AddListener(OnExposureSliderValueChanged);
        }

        if (progressBar)
        {
            progressBar.transform.parent.gameObject.SetActive(false);
        }
    }

    void InitButtons()
    {
        // Play is enabled only when VFXCaptureRecorderPlayer reports an existing recording.
        bool btnPlayEnable = VFXCaptureRecorderPlayer.RecordingExist();
        if (btnRecord)
        {
            btnRecord.onClick.RemoveAllListeners();
            btnRecord.GetComponentInChildren<Text>().text = "Start Recording";
            btnRecord.onClick.AddListener(OnButtonStartRecordCountdown);
        }
        if (btnPlay)
        {
            btnPlay.interactable = btnPlayEnable;
            Debug.Log(VFXCaptureRecorderPlayer.RecordingExist());
            btnPlay.GetComponentInChildren<Text>().text = "Play";
            btnPlay.onClick.RemoveAllListeners();
            btnPlay.onClick.AddListener(OnPlayBackPressed);
        }
    }

    void OnFocusSliderValueChanged(float value)
    {
        iPCVFX.SendFocusChangeCommand(value);
    }
    void OnExposureSliderValueChanged(float value)
    {
        iPCVFX.SendExposureChangeCommand(value);
    }

    void OnScrollBarValueChanged(float value)
    {
        iPCVFX.UpdatePlayProgress(value);
    }
    public void UpdateScrollBarValue(float value)
    {
        if (progressBar)
        {
            progressBar.value = value;
        }
    }

    public Button BtnReopenCamera;
    public Text CamDebugText;

    /// <summary>
    /// When isOn is true the camera is up: the reconnect button and debug text hide and recording
    /// is allowed. When false, both show with debugStr and the record button is disabled.
    /// </summary>
    public void ToggleConnectCameraButtonAndUpdateDebugInfo(bool isOn, string debugStr)
    {
        if (BtnReopenCamera)
            BtnReopenCamera.gameObject.SetActive(!isOn);

        if (CamDebugText)
        {
            CamDebugText.gameObject.SetActive(!isOn);
            CamDebugText.text = debugStr;
        }

        if (btnRecord)
            btnRecord.interactable = isOn;
    }



    private void Update()
    {
    }

    IEnumerator coroutineCountDown;
    /// <summary>
    /// A press during the countdown aborts it and restores idle buttons through QuiltVideoComplete
    /// with an empty path, so no file popup appears.
    /// </summary>
    void OnButtonStartRecordCountdown()
	{
        if (coroutineCountDown != null)
		{
            StopCoroutine(coroutineCountDown);
            coroutineCountDown = null;
            QuiltVideoComplete("");
            return;

        }
        coroutineCountDown = OnButtonStartRecordCountdownCoroutine();
        StartCoroutine(coroutineCountDown);
		
	}
    float cdBeginTime;
    /// <summary>
    /// Uses real time, so Time.timeScale does not slow the countdown. The label shows the remaining
    /// time rounded down: after 1.4 s of 3, 1.6 remains and it reads "Starting in 1".
    /// </summary>
    IEnumerator OnButtonStartRecordCountdownCoroutine()
	{
        Debug.Log("In countdown coroutine");
        cdBeginTime = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup - cdBeginTime < cdDuration)
		{
            int remainingSeconds = Mathf.FloorToInt(cdDuration - (Time.realtimeSinceStartup - cdBeginTime));

            btnRecord.GetComponentInChildren<Text>().text = "Starting in " + remainingSeconds;


            yield return null;
		}
        // Cleared before starting, so the next record press is read as a stop rather than as an
        // abort.
        coroutineCountDown = null;
        OnButtonStartRecordPressed();

    }
    void OnButtonStartRecordPressed()
    {
        if (btnPlay)
		{
            btnPlay.interactable = false;
		}
        EnableEffectsUI(false);

        // The command is the start key with the chosen maximum length appended.
        iPCVFX.SendSingleCommand(IPCVFXToggle.STARTRECORDKEY + videoMaxLengthDisplay.CurrentLength);
        isStreamRecording = true;
        if (btnRecord)
        {
            btnRecord.GetComponentInChildren<Text>().text = "Stop Recording";
            btnRecord.onClick.RemoveAllListeners();
            btnRecord.onClick.AddListener(OnButtonStopRecordPressed);
        }
    }
    /// <summary>
    /// Restarts the stop countdown on the record button, halting any earlier run first.
    /// </summary>
    public void StartTimer()
	{
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }
        Debug.Log("start timer on ui side");
        timerCoroutine = DoTimer();
        StartCoroutine(timerCoroutine);
    }
    float timerBeginTime;
    /// <summary>
    /// Reached by a press or when DoTimer runs out. The record button stays disabled until
    /// QuiltVideoComplete, and cancel becomes available meanwhile.
    /// </summary>
    void OnButtonStopRecordPressed()
    {
        isStreamRecording = false;
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }
        if (btnRecord)
        {
            btnRecord.interactable = false;
        }
        if (debugText)
        {
            // reenable debug text
            debugText.transform.parent.gameObject.SetActive(true);
            debugText.text = "Recording quilt video...";
        }
        if (progressBar)
        {
            progressBar.value = 0;
        }

        // Invoke finds SendStopRecordMsg by name and calls it a tenth of a second later, so that
        // method must keep its name on this class.
        Invoke("SendStopRecordMsg", .1f);
        
        if (btnCancel)
        {
            btnCancel.gameObject.SetActive(true);
        }
    }

    public void SendStopRecordMsg()
    {
        iPCVFX.SendSingleCommand(IPCVFXToggle.STOPRECORDKEY);
    }

    /// <summary>
    /// Each press swaps the listener, so the same button alternates between play and pause
    /// commands.
    /// </summary>
    void OnPlayBackPressed()
    {
        iPCVFX.SendSingleCommand(IPCVFXToggle.PLAYKEY);
        if (btnPlay)
        {
            btnPlay.GetComponentInChildren<Text>().text = "Pause";
            btnPlay.onClick.RemoveAllListeners();
            btnPlay.onClick.AddListener(OnPausePressed);
        }
    }

    void OnPausePressed()
    {
        iPCVFX.SendSingleCommand(IPCVFXToggle.PAUSEKEY);
        if (btnPlay)
        {
            btnPlay.onClick.RemoveAllListeners();
            btnPlay.GetComponentInChildren<Text>().text = "Play";
            btnPlay.onClick.AddListener(OnPlayBackPressed);
        }
    }

    /// <summary>
    /// Refreshes drive info and sends cancel; the buttons are left as they are here.
    /// </summary>
    void OnCancelPressed()
    {
        if (videoMaxLengthDisplay)
        {
            videoMaxLengthDisplay.storageChecker.UpdateDriveDropDown();
        }

        iPCVFX.SendSingleCommand(IPCVFXToggle.CANCELKEY);
    }

    /// <summary>
    /// The end of playback acts like a pause press: it sends pause and restores the Play label and
    /// listener.
    /// </summary>
    public void PlayComplete()
    {
        OnPausePressed();
    }

    /// <summary>
    /// Restores idle controls after a recording ends or a countdown is aborted; the file-path popup
    /// shows only for a non-empty path.
    /// </summary>
    public void QuiltVideoComplete(string path)
    {
        if (videoMaxLengthDisplay)
        {
            videoMaxLengthDisplay.storageChecker.UpdateDriveDropDown();
        }

        Debug.Log("path:" + path);
        if (btnRecord)
        {
          
            btnRecord.interactable = true;
            btnRecord.GetComponentInChildren<Text>().text = "Start Recording";
            btnRecord.onClick.RemoveAllListeners();
            btnRecord.onClick.AddListener(OnButtonStartRecordCountdown);

        }
        if (btnPlay)
        {
            btnPlay.interactable = true;
        }

        EnableEffectsUI(true);

        if (btnCancel)
        {
            btnCancel.gameObject.SetActive(false);
        }
        if (progressBar)
        {
            progressBar.transform.parent.gameObject.SetActive(false);
        }
        if (!string.IsNullOrEmpty(path))
        {
            if (filePathText)
            {
                filePathText.text = path;
            }
            if (popupRootObject)
            {
                popupRootObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Resets the status text and bar to zero and rewires Play to start playback; the record button
    /// is not touched.
    /// </summary>
    public void CompressionComplete()
    {
        if (debugText)
        {
            debugText.text = "Recording quilt video...";
        }
        if (progressBar)
        {
            progressBar.value = 0;
        }
        if (btnPlay)
        {
            btnPlay.onClick.RemoveAllListeners();
            btnPlay.onClick.AddListener(OnPlayBackPressed);
            btnPlay.interactable = true;
        }

    }

    int lastEffectValue;
	/// <summary>
	/// Toggle index used for the base colour by OnBaseColorToggled.
	/// </summary>
	private const int BASE_COLOR_ID = -1;
	/// <summary>
	/// Non-negative indices are sent as on and negative ones as off, so dropdown entry 0 is an
	/// active effect, unlike the background dropdown.
	/// </summary>
	public void OnEffectChanged(int value)
	{
		if(value >= 0)
		{
            iPCVFX.SendToggleData(value, true);
		}
        else
		{
            iPCVFX.SendToggleData(value, false);

        }
        lastEffectValue = value;
    }

    /// <summary>
    /// Entry 0 is sent as off and any higher entry as on; for example, 2 sends (2, true).
    /// </summary>
    public void OnBackgroundChanged(int value)
    {
        if(value > 0)
        {
            iPCVFX.SendBackgroundChanged(value, true);
        }
        else
        {
            iPCVFX.SendBackgroundChanged(value, false);
        }
    }

    public void OnBaseColorToggled(bool isOn)
    {
        iPCVFX.SendToggleData(BASE_COLOR_ID, isOn);
    }

    /// <summary>
    /// The quit command is sent before IPCQuit. OnApplicationQuit also routes through here.
    /// </summary>
    public void OnQuit()
    {
        iPCVFX.SendSingleCommand(IPCVFXToggle.QUIT);
        iPCVFX.IPCQuit();
    }

    private void OnApplicationQuit()
    {
        OnQuit();
    }

    /// <summary>
    /// Counts the chosen length down on the record button, then stops recording itself. With length
    /// 10 and 3.2 s elapsed, the label reads "Stop Recording (6s)".
    /// </summary>
    IEnumerator DoTimer()
    {
        timerBeginTime = Time.realtimeSinceStartup;
        timerDuration = videoMaxLengthDisplay.CurrentLength;
        while (Time.realtimeSinceStartup - timerBeginTime < timerDuration)
        {
            int remainingSeconds = Mathf.FloorToInt(timerDuration - (Time.realtimeSinceStartup - timerBeginTime));

            btnRecord.GetComponentInChildren<Text>().text = "Stop Recording (" + remainingSeconds + "s)";
            yield return null;
        }

        OnButtonStopRecordPressed();

    }

    /// <summary>
    /// Turns the indicator -50 degrees per second around its z axis until EnableActivityIndicator
    /// stops it; with no root it ends at once.
    /// </summary>
    IEnumerator DoActivityIndicator()
    {
        if (this.activityIndicatorRoot == null)
            yield break;

        // Starts from an unrotated pose each time it is shown.
        this.activityIndicatorRoot.rotation = Quaternion.identity;
        this.activityIndicatorRoot.gameObject.SetActive(true);

        while (true)
        {
            this.activityIndicatorRoot.Rotate(new Vector3(0, 0, -50) * Time.deltaTime);
            yield return null;
        }
    }
}
