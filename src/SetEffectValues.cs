/*
 * Holds tuning values for point-cloud effects. It maps a 0–1 value to the Exposure property of the
 * main visual effect, and Print shows a message whose material fades out.
 */
using UnityEngine;
using UnityEngine.Experimental.VFX;
using DG.Tweening;
using UnityEngine.UI;

public class SetEffectValues : MonoBehaviour
{
    public float sizeSensitivity = .001f;
    public float resSensitivity = 50f;

    public float minSize = 0;
    public float maxSize;

    public float minXRes = 0;
    public float maxXRes;

    public float minYRes = 0;
    public float maxYRes;

    public bool drivenPointSize = true;

    public Text text;

    private Toggler vfxScript;
    public SetPointResolution setPoints;

    public Material textMat;

    public Vector2 HPsizeMinMax;
    public Vector2 pointSizeMinMax;

    public VisualEffect mainPointEffect;

    private const int EXPOSURE_MAX = 5;
    private const int EXPOSURE_MIN = 0;
    [SerializeField]
    private int currentExpIndex = 3;

    public bool overridePointToggle = false;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// DOKill stops any running fade, so a new message restarts the fade from opaque white to
    /// transparent over 2 seconds.
    /// </summary>
    private void Print(string textToPrint)
    {
        textMat.DOKill();
        textMat.color = new Color(1f, 1f, 1f, 1f);
        textMat.DOFade(0f, 2f).SetEase(Ease.InCubic);
        text.text = textToPrint;
    }

    public void AdjustExposure(float value)
    {
        // value from 0 to 1
        currentExpIndex = Mathf.RoundToInt(EXPOSURE_MIN + (EXPOSURE_MAX-EXPOSURE_MIN) * value);
        // E.g. value 0.5 gives 2.5, which Mathf.RoundToInt rounds to 2, so Exposure = 0.3 + 2/5 =
        // 0.7; results range from 0.3 to 1.3.
        mainPointEffect.SetFloat("Exposure", (0.3f + 1f*currentExpIndex/(EXPOSURE_MAX-EXPOSURE_MIN)));
    }
}
