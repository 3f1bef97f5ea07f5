/*
 * Writes the bundle version and build date into the attached Text as "v" + version + " (" + date +
 * ")", and throws if no Text is present.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumber : MonoBehaviour {
    void Awake() {
        Text txt = GetComponent<Text>();

        if (txt == null) {
            throw new UnityException("Could not find Text component attached to '" + gameObject.name + "'");
        }

        txt.text = "v" + CurrentBundleVersion.Version + " (" + CurrentBundleVersion.BuildDate + ")";
    }
}
