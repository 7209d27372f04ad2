/*
 * Opens the documentation web page in the default browser when openLink is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDocumentationButton : MonoBehaviour
{
    public void openLink()
    {
        Application.OpenURL("http://docs.example/depthrecorderdocs");
    }
}
