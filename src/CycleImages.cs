using UnityEngine;

public class CycleImages : MonoBehaviour
{
    public GameObject[] images;

    /// <summary>
    /// Switch and show a background image (can be invisible in the end)
    /// </summary>
    /// <param name="activeIndex"> The image to set active/invalid </param>
    /// <param name="isOn"> Show/Hide </param>
    /// <returns>Returns if activeindex is valid.</returns>
    public bool ShowBackground(int activeIndex, bool isOn)
    {
        // All images are hidden first, so at most one is visible. An out-of-range index leaves all
        // hidden.
        foreach (GameObject image in images)
        {
            image.SetActive(false);
        }

        if(activeIndex >= 0 && activeIndex < images.Length)
		{
            images[activeIndex].SetActive(isOn);
            return true;

        }else
		{
            return false;
		}
        
    }

}
