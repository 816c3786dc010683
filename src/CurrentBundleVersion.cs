using UnityEngine;

/// <summary>
/// Visibly updates the attached text component with the version. Intended to be used
/// by UI to visibly see which code version they are running.
/// </summary>
public class CurrentBundleVersion : MonoBehaviour {
    public static readonly string version = "3.1";
    public static readonly string build = "77ff127";

	void Awake () {
        UnityEngine.UI.Text textComponent = gameObject.GetComponent<UnityEngine.UI.Text>();
        if(textComponent != null)
        {
            // Placeholder {0} receives the version and {1} the build; text with no placeholder is
            // replaced by the version alone.
            if(textComponent.text.Contains("{0}") && textComponent.text.Contains("{1}"))
            {
                textComponent.text = string.Format(textComponent.text, version, build);
            }
            else if(textComponent.text.Contains("{0}"))
            {
                textComponent.text = string.Format(textComponent.text, version);
            }
            else
            {
                textComponent.text = version;
            }
        }
	}
}
