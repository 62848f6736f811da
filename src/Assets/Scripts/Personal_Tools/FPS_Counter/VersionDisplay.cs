/*
 * Shows the application version on this GameObject's TextMeshPro component.
 */
using TMPro;
using UnityEngine;

public class VersionDisplay : MonoBehaviour
{
    private TextMeshPro versionText;
    
	void Start()
	{
        versionText = GetComponent<TextMeshPro>();
        versionText.text = "Build Version: " + Application.version;
    }
}
