/*
 * Moves this object along its own forward axis by a depth that a slider sets, scaled by the
 * Holoplay instance size. It stores the last depth, so each change moves only by the difference.
 */
using LookingGlass;
using UnityEngine;

public class HoloplayControls : MonoBehaviour
{
    public float speed = 1f;

    public float zoomedSize = .4f;
    public float zoomedOutSize = .65f;

    [SerializeField]
    private float depth;

    public float ratio = 2f;

    void Start()
    {
        depth = 0;
    }

    void Update()
    {
    }

    public void AdjustDepth(float value)
    {
        // Maps a 0..1 slider value to -ratio/2..ratio/2; with ratio 2, a value of 0.75 gives 0.5.
        value = (value - 0.5f)* ratio;
        transform.Translate(Holoplay.Instance.size * (value - depth) * transform.InverseTransformDirection(transform.forward));
        depth = value;
    }

    public void UpdateDepth()
    {
        transform.Translate(Holoplay.Instance.size * depth * transform.InverseTransformDirection(transform.forward));
    }
}
