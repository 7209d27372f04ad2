/*
 * Keeps a video length setting in an input field, clamps it between 1 and the storage checker's
 * MaxLength, saves it to PlayerPrefs under Key, and shows an estimated size. Start loads the
 * stored value; end-edit and up/down clicks validate the text, then call UpdateEstimateText to
 * persist it and refresh the label.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VideoMaxLengthDisplay : MonoBehaviour
{
    public InputField inputField;
    public StorageChecker storageChecker;
    public Text textEstimateSize;
    public const int DefaultValue = 10;
    public const string Key = "VideoMaxLength";

    void Start()
    {
        inputField.text = PlayerPrefs.GetInt(Key, DefaultValue).ToString();
        inputField.onEndEdit.AddListener(OnEndEdit);
        UpdateEstimateText();
    }

    public void OnEndEdit(string input)
    {
        inputField.text = ValidateInputText(input);
        UpdateEstimateText();
    }

    /// <summary>
    /// Text that does not parse becomes DefaultValue before clamping, so "abc" yields "10", or
    /// MaxLength if 10 exceeds it; in-range input is returned as typed.
    /// </summary>
    private string ValidateInputText(string input)
    {
        int value;
        if (!int.TryParse(input, out value))
        {
            value = DefaultValue;
            input = DefaultValue.ToString();
        }
        if (value > storageChecker.MaxLength)
        {
            return storageChecker.MaxLength.ToString();
        }
        else if (value < 1)
        {
            return "1";
        }
        return input;
    }

    public void UpdateEstimateText()
    {
        // Parses the field as it stands; the other callers validate first, while Start passes the
        // stored value straight through.
        int maxLength = int.Parse(inputField.text);
        PlayerPrefs.SetInt(Key, maxLength);
        textEstimateSize.text = "Spaced Required: " + storageChecker.EstimateSizeOfVideo(maxLength).ToString() + " MB";
    }

    void Update()
    {
        
    }

    public int CurrentLength
    {
        get
        {
            return int.Parse(inputField.text);
        }
    }

    public void OnUpClicked()
    {
        // At MaxLength, adding 1 is clamped back to MaxLength.
        inputField.text = ValidateInputText((CurrentLength + 1).ToString());
        UpdateEstimateText();
    }

    public void OnDownClicked()
    {
        // At 1, subtracting gives 0, which the lower bound returns to 1.
        inputField.text = ValidateInputText((CurrentLength - 1).ToString());
        UpdateEstimateText();
    }
}
