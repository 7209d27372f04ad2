/*
 * Pushes changed grid resolution values into the attached visual effect. It disables the effect in
 * Update and re-enables it in LateUpdate of the same frame, so the effect restarts with the new
 * resolution.
 */
using UnityEngine;
using UnityEngine.Experimental.VFX;
using UnityEngine.UI;

public class SetPointResolution : MonoBehaviour
{
    public int xRes = 400;
    public int yRes = 280;

    private VisualEffect vfx;
    private int oldXres;
    private int oldYres;


    void Start()
    {
        vfx = GetComponent<VisualEffect>();
    }


    void Update()
    {
        // The stored old values start at 0, so the first Update always pushes the resolution.
        if (xRes != oldXres || yRes != oldYres)
        {
            vfx.SetInt("Xres", xRes);
            vfx.SetInt("Yres", yRes);
            vfx.enabled = false;
            oldXres = xRes;
            oldYres = yRes;
        }
    }
    
    // Handle Visual Effect
    private void LateUpdate()
    {
        // Renew the vfx to cover the point cloud
        if (!vfx.enabled)
            vfx.enabled = true;
    }
}
