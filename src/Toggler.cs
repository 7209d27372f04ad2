using LookingGlass;
using UnityEngine;
using UnityEngine.Experimental.VFX;

/// <summary>
/// The display side's controller: applies the panel's effect, background, focus and exposure
/// settings, and puts the capture back on reset.
/// </summary>
public class Toggler : MonoBehaviour
{
    // The panel's base-colour toggle sends this index (ToggleDisplay.BASE_COLOR_ID).
    public const int BASE_COLOR_ID = -1;
    const string BASE_COLOR = "BaseColor";

    /// <summary>
    /// One effect per panel slot: the numbered effect toggles, then the stretch-factor toggle.
    /// </summary>
    public VisualEffect[] vfxs;
    public CycleImages cycleImages;
    public HoloplayControls holoplayControls;
    public SetEffectValues setEffectValues;
    public GameObject activityIndicator;

    private Vector3 capturePosition;
    private Quaternion captureRotation;
    private float captureSize;

    void Start()
    {
        capturePosition = Holoplay.Instance.transform.position;
        captureRotation = Holoplay.Instance.transform.rotation;
        captureSize = Holoplay.Instance.size;
    }

    /// <summary>
    /// Shows or hides the effect in the slot, or switches the base colour of every effect.
    /// </summary>
    public void ToggleValueChanged(int index, bool isOn)
    {
        if (index == BASE_COLOR_ID)
        {
            foreach (VisualEffect vfx in vfxs)
            {
                vfx.SetInt(BASE_COLOR, isOn ? 1 : 0);
            }
        }
        else if (index >= 0 && index < vfxs.Length)
        {
            vfxs[index].gameObject.SetActive(isOn);
        }
    }

    public void BackgroundValueChanged(int index, bool isOn)
    {
        cycleImages.ShowBackground(index, isOn);
    }

    public void FocusChanged(float value)
    {
        holoplayControls.AdjustDepth(value);
    }

    public void ExposureChanged(float value)
    {
        setEffectValues.AdjustExposure(value);
    }

    /// <summary>
    /// Playback moves the capture through the recorded transforms; this puts it back where it
    /// started and applies the current focus depth again.
    /// </summary>
    public void ResetHoloPlayCapture()
    {
        Holoplay.Instance.transform.position = capturePosition;
        Holoplay.Instance.transform.rotation = captureRotation;
        Holoplay.Instance.size = captureSize;
        holoplayControls.UpdateDepth();
    }

    public void EnableActivityIndicator(bool shouldEnable)
    {
        activityIndicator.SetActive(shouldEnable);
    }
}
