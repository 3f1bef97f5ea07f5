using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows map download progress only while a download is running and no blocking message or
/// exclusion object is visible.
/// </summary>
public class SagaMapDownloadingText : MonoBehaviour
{
	public Text percentText;
	private GameObject[] objectsToEnableWhileDownloading;
    private float loadPercent;
    private bool? childrenActive;

    [Header("Exclusion Objects")]
    public GameObject[] exclusionObjects;

    // Start is called before the first frame update
    void Start()
    {
        // Collects the children once in Start, so children added later are not toggled.
        objectsToEnableWhileDownloading = new GameObject[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            objectsToEnableWhileDownloading[i] = transform.GetChild(i).gameObject;
        }
        loadPercent = AssetBundleLoader.Instance.nonTutorialLoadProgress;
    }

    // Update is called once per frame
    void Update()
    {
        if (AssetBundleLoader.Instance.bundlesDownloaded ||
            AssetBundleLoader.Instance.displayNoInternetMessage ||
            AssetBundleLoader.Instance.displayDownloadConfirmationMessage ||
            AssetBundleLoader.Instance.displayLoadingInsteadOfDownloading ||
            !AssetBundleLoader.Instance.jsonDownloaded ||
            (OtaLoadScreen.instance && OtaLoadScreen.instance.gameObject.activeSelf))
        {
            SetChildrenActive(false);
        }
        else
        {
            bool active = true;
            // If there are UI elements displaying that should disable this part of the UI, disable it
            for (int i = 0; i < exclusionObjects.Length; i++)
            {
                if (exclusionObjects[i].activeInHierarchy)
                {
                    active = false;
                    break;
                }
            }
			
			SetChildrenActive(active);

            float asbLoadProgress = AssetBundleLoader.Instance.nonTutorialLoadProgress;
            // Closes 90% of the remaining gap each second whatever the frame rate, for example
            // from 0 to 0.9 when the target is 1.
            loadPercent = Mathf.Lerp(loadPercent, asbLoadProgress, 1 - Mathf.Pow(.1f, Time.deltaTime)); // Make a slowing lerp for juiciness. That's a word...
            percentText.text = ((int)(loadPercent * 100)).ToString() + "%";
        }
    }

    // Enables or disables the UI elements that we want to
    private void SetChildrenActive(bool active)
    {
        // childrenActive is never assigned, so the comparison with a null bool? is always true and
        // the children are set every frame.
        if (active != childrenActive)
        {
            for (int i = 0; i < objectsToEnableWhileDownloading.Length; i++)
            {
                objectsToEnableWhileDownloading[i].SetActive(active);
            }
        }
    }
}
