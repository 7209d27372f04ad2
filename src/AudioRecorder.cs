using UnityEngine;

/// <summary>
/// Records the microphone while a clip is recorded, for the clip's audio track.
/// </summary>
public class AudioRecorder : MonoBehaviour
{
    public static AudioRecorder instance;
    const int FREQUENCY = 44100;

    public AudioClip recordingClip;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Records from the default microphone for at most maxTime seconds.
    /// </summary>
    public void StartAudioRecording(int maxTime)
    {
        recordingClip = Microphone.Start(null, false, maxTime, FREQUENCY);
    }
}
