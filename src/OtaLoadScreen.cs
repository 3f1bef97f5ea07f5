/*
 * Shows loading progress for the non-tutorial bundles, easing the displayed percentage toward
 * AssetBundleLoader's value. It swaps the label between loading and downloading text as the
 * loader's flag changes. When the whole-number percentage stays the same for 30 seconds, it raises
 * the no-internet flag and asks OTAPopup to show its message.
 */
using UnityEngine;
using UnityEngine.UI;
using ALVOVIA.Platforms.SwrveManager;
using ALVOVIA.Platforms.SwrveManager.Analytics;

public class OtaLoadScreen : MonoBehaviour
{
	public UILocTextLabel downloadingText;
	public int downloadingLocIndex;
	public int loadingLocIndex;
	private float loadPercent;
	public Text loadPercentText;
	private bool displayingLoading;
	
	private const float TIME_BEFORE_DISPLAYING_OFFLINE_MESSAGE = 30f;
	private float timeSinceLastPercentChange = 0f;
	private int actualPercent = 0;
	
	public static OtaLoadScreen instance;
	
	void Awake()
	{
		instance = this;
	}

	void OnEnable()
	{	
		// Starts from the loader's current value, so a reopened screen doesn't ease up from an old
		// number.
		loadPercent = AssetBundleLoader.Instance.nonTutorialLoadProgress;
		loadPercentText.text = ((int)(loadPercent * 100f)).ToString() + "%";

		// displayingLoading flips, and the label refreshes, only when it disagrees with the
		// loader.
		if (displayingLoading != AssetBundleLoader.Instance.displayLoadingInsteadOfDownloading)
		{
			displayingLoading = !displayingLoading;
			downloadingText.CSVLineNo = displayingLoading ? loadingLocIndex : downloadingLocIndex;
			downloadingText.RefreshText();
		}
	}
	
	void Update()
	{
		float actualLoadPercent = AssetBundleLoader.Instance.nonTutorialLoadProgress;

		if (displayingLoading != AssetBundleLoader.Instance.displayLoadingInsteadOfDownloading)
		{
			displayingLoading = !displayingLoading;
			downloadingText.CSVLineNo = displayingLoading ? loadingLocIndex : downloadingLocIndex;
			downloadingText.RefreshText();
		}

		// Framerate-independent easing that closes 90% of the gap per second; at 60 fps the factor
		// is about 0.038 per frame.
		loadPercent = Mathf.Lerp(loadPercent, actualLoadPercent, 1f - Mathf.Pow(0.1f, Time.deltaTime));
		loadPercentText.text = ((int)(loadPercent * 100f)).ToString() + "%";

		// Track how long we've been kept waiting
		if ((int)(actualLoadPercent * 100f) != actualPercent)
		{
			actualPercent = (int)(actualLoadPercent * 100f);
			timeSinceLastPercentChange = 0f;
		}

		// Past 30 the timer stops growing, so the popup check fires once per stall. A percent
		// change or the popup's no-message callback resets it.
		if (timeSinceLastPercentChange < TIME_BEFORE_DISPLAYING_OFFLINE_MESSAGE)
		{
			timeSinceLastPercentChange += Time.deltaTime;
			
			if (timeSinceLastPercentChange > TIME_BEFORE_DISPLAYING_OFFLINE_MESSAGE)
			{
				// Let's go!
				AssetBundleLoader.Instance.displayNoInternetMessage = true;
				OTAPopup.instance.CheckForMessagesToDisplay(false, delegate()
				{
					timeSinceLastPercentChange = 0f;
				});
			}
		}
	}
	
	public void CancelButtonPushed()
	{
		// return to the menu
		gameObject.SetActive(false);
	}
	
	public void Open(bool preJSON)
	{
		// preJSON hides the percent and the label; Close shows them again.
		gameObject.SetActive(true);
		if(preJSON){
			loadPercentText.gameObject.SetActive(false);
			downloadingText.gameObject.SetActive(false);
		}
	}
	
	public void Close()
	{
		loadPercentText.gameObject.SetActive(true);
		downloadingText.gameObject.SetActive(true);
		gameObject.SetActive(false);
	}
}
