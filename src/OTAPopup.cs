/*
 * Shows at most one modal message about downloadable content at a time, behind a shared mask, and
 * routes the player's answer. CheckForMessagesToDisplay reads AssetBundleLoader's flags in a fixed
 * priority order. It either shows the matching message through SetMessage or, when nothing is
 * pending, calls the supplied callback, which is kept so the button handlers can re-run the check
 * after the player acts. SetMessage also starts side effects on entry, such as a download retry
 * when offline or an analytics view when a download is offered. The tutorial variants let the
 * player go ahead to the garage instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ALVOVIA.Platforms.SwrveManager;
using ALVOVIA.Platforms.SwrveManager.Analytics;
using System;

public class OTAPopup : MonoBehaviour
{
    public enum OTAMessage
    {
        APP_UPDATE_REQUIRED,
        OFFLINE,
        OFFLINE_TUTORIAL,
        DOWNLOAD_REQUIRED_TUTORIAL,
        DOWNLOAD_REQUIRED
    }

    public GameObject appUpdateRequired;
    public GameObject downloadRequiredTutorial;
    public GameObject downloadRequired;
    public GameObject offlineTutorial;
    public GameObject offline;

    public GameObject mask;

    /// <summary>
    /// Realtime seconds since startup when a download message was last shown;
    /// DownloadCancelledSwrve subtracts it to get how long the offer stayed open.
    /// </summary>
    [HideInInspector] public float timeOfferredDownload;

    /// <summary>
    /// Null means no message is shown and the mask is hidden.
    /// </summary>
    private OTAMessage? message = null;
    /// <summary>
    /// The callback from the latest check, reused when a button re-runs the check.
    /// </summary>
    private Action lastOnNoMessageCallback = null;

    public static OTAPopup instance;

    void Awake()
    {
        instance = this;
        // The mask starts hidden to match message being null, a pairing SetMessage relies on.
        mask.SetActive(false);
    }

    private void SetMessage(OTAMessage? newMessage)
    {
        // Setting the current message again does nothing, so the counter, retry and analytics
        // below run only on a real change.
        if (newMessage == message)
        {
            return;
        }

        // The mask changes only when moving between no message and some message; going from one
        // message to another just swaps the visible objects. Example: OFFLINE to DOWNLOAD_REQUIRED
        // hides offline, shows downloadRequired and leaves the mask on.
        if (message != null)
        {
            MessageToGameObject((OTAMessage)message).SetActive(false);
        }
        else
        {
            mask.SetActive(true);
        }

        message = newMessage;

        if (message != null)
        {
            MessageToGameObject((OTAMessage)message).SetActive(true);
        }
        else
        {
            mask.SetActive(false);
        }

        if (message == OTAMessage.DOWNLOAD_REQUIRED_TUTORIAL)
        {
            // Counts, across sessions, how many times the tutorial download prompt has been shown.
            PlayerPrefs.SetInt("downloadPromptsSeen", PlayerPrefs.GetInt("downloadPromptsSeen", 0) + 1);
        }

        if (message != null)
        {
            switch (message.Value)
            {
                case OTAMessage.OFFLINE:
                case OTAMessage.OFFLINE_TUTORIAL:
                    AssetBundleLoader.Instance.RetryDownload();
                    break;
                case OTAMessage.DOWNLOAD_REQUIRED_TUTORIAL:
                case OTAMessage.DOWNLOAD_REQUIRED:
                    timeOfferredDownload = Time.realtimeSinceStartup;
                    if (SwrveManager.instance)
                    {
                        string requiredAssetNames = string.Empty;
                        // Joins every required file name with "|" and then drops the trailing
                        // separator: names a and b give "a|b|", then "a|b". An empty list leaves
                        // the string empty.
                        for (int i = 0; i < AssetBundleLoader.Instance.allData.Length; i++)
                            requiredAssetNames += AssetBundleLoader.Instance.allData[i].fileName + "|";
                        if (requiredAssetNames.Length > 0)
                            requiredAssetNames = requiredAssetNames.Remove(requiredAssetNames.Length - 1);

                        SwrveManager.instance.LogAction(new ActionAnalytics("view", "action", 0, requiredAssetNames, string.Empty, string.Empty, "dlc"));
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Checks in priority order: forced no-download, a running version check, wrong app version, no
    /// internet, then a pending download confirmation. Only the forced branch and the
    /// nothing-pending branch call onNoMessages. The others show a message or, when loading the
    /// tutorial with notifications off, go straight to the garage and clear the message.
    /// </summary>
    public void CheckForMessagesToDisplay(bool loadingTutorial, Action onNoMessages)
    {
        lastOnNoMessageCallback = onNoMessages;

        if (AssetBundleLoader.Instance.forceNoOTA)
        {
            onNoMessages();
        }
        else if (AssetBundleLoader.Instance.bundleVersioncheckInProgress)
        {
            // While the version check runs, the check repeats every 0.1 seconds until it finishes.
            StartCoroutine(DelayedCheckForMessagesToDisplay(loadingTutorial, onNoMessages, 0.1f));
        }
        else if (AssetBundleLoader.Instance.displayWrongVersionMessage)
        {
            SetMessage(OTAMessage.APP_UPDATE_REQUIRED);
        }
        else if (AssetBundleLoader.Instance.displayNoInternetMessage)
        {
            if (loadingTutorial)
            {
                if (AssetBundleLoader.Instance.downloadNotificationsEnabled)
                {
                    SetMessage(OTAMessage.OFFLINE_TUTORIAL);
                }
                else
                {
                    MenuLogic.instance.ProgressToGarageFromTapToPlayScreen();
                    SetMessage(null);
                }
            }
            else
            {
                SetMessage(OTAMessage.OFFLINE);
            }
        }
        else if (AssetBundleLoader.Instance.displayDownloadConfirmationMessage)
        {
            if (loadingTutorial)
            {
                if (AssetBundleLoader.Instance.downloadNotificationsEnabled)
                {
                    SetMessage(OTAMessage.DOWNLOAD_REQUIRED_TUTORIAL);
                }
                else
                {
                    MenuLogic.instance.ProgressToGarageFromTapToPlayScreen();
                    SetMessage(null);
                }
            }
            else
            {
                SetMessage(OTAMessage.DOWNLOAD_REQUIRED);
            }
        }
        else
        {
            SetMessage(null);

            if (onNoMessages != null)
            {
                onNoMessages();
            }
        }
    }

    /// <summary>
    /// WaitForSeconds counts scaled game time, so Time.timeScale stretches or shrinks the delay.
    /// </summary>
    IEnumerator DelayedCheckForMessagesToDisplay(bool loadingTutorial, Action onNoMessages, float delay)
    {
        yield return new WaitForSeconds(delay);
        CheckForMessagesToDisplay(loadingTutorial, onNoMessages);
    }

    private GameObject MessageToGameObject(OTAMessage message)
    {
        switch (message)
        {
            case OTAMessage.APP_UPDATE_REQUIRED:
                return appUpdateRequired;
            case OTAMessage.DOWNLOAD_REQUIRED:
                return downloadRequired;
            case OTAMessage.DOWNLOAD_REQUIRED_TUTORIAL:
                return downloadRequiredTutorial;
            case OTAMessage.OFFLINE:
                return offline;
            case OTAMessage.OFFLINE_TUTORIAL:
                return offlineTutorial;
            default:
                return null;
        }
    }

    /// <summary>
    /// Confirms the current message. Accepting a download re-runs the check with the stored
    /// callback, so the next pending message or the callback follows. The tutorial offline message
    /// clears itself and checks again after 0.5 seconds.
    /// </summary>
    public void AffirmativeButton()
    {
        if (message != null)
        {
            switch (message.Value)
            {
                case OTAMessage.APP_UPDATE_REQUIRED:
                    OpenAppStoreURL();
                    break;
                case OTAMessage.DOWNLOAD_REQUIRED:
                    AssetBundleLoader.Instance.OnDownloadOfferAccepted();
                    CheckForMessagesToDisplay(false, lastOnNoMessageCallback);
                    break;
                case OTAMessage.DOWNLOAD_REQUIRED_TUTORIAL:
                    AssetBundleLoader.Instance.OnDownloadOfferAccepted();
                    CheckForMessagesToDisplay(true, lastOnNoMessageCallback);
                    break;
                case OTAMessage.OFFLINE:
                    SetMessage(null);
                    // The load screen is closed only if it exists and is active.
                    if (OtaLoadScreen.instance && OtaLoadScreen.instance.gameObject.activeSelf)
                    {
                        OtaLoadScreen.instance.Close();
                    }
                    break;
                case OTAMessage.OFFLINE_TUTORIAL:
                    SetMessage(null);
                    StartCoroutine(DelayedCheckForMessagesToDisplay(true, lastOnNoMessageCallback, 0.5f));
                    break;
            }
        }
    }

    /// <summary>
    /// Declines the current message. APP_UPDATE_REQUIRED and OFFLINE have no case here, so the call
    /// does nothing for them.
    /// </summary>
    public void NegativeButton()
    {
        if (message != null)
        {
            switch (message.Value)
            {
                case OTAMessage.DOWNLOAD_REQUIRED:
                    DownloadCancelledSwrve();
                    SetMessage(null);
                    break;
                case OTAMessage.DOWNLOAD_REQUIRED_TUTORIAL:
                    DownloadCancelledSwrve();
                    MenuLogic.instance.ProgressToGarageFromTapToPlayScreen();
                    SetMessage(null);
                    break;
                case OTAMessage.OFFLINE_TUTORIAL:
                    MenuLogic.instance.ProgressToGarageFromTapToPlayScreen();
                    SetMessage(null);
                    break;
            }
        }
    }

    /// <summary>
    /// The hardware back key maps to the button that does not strand the player: update and both
    /// offline messages confirm, the others decline.
    /// </summary>
    public void BackButton()
    {
        if (message != null)
        {
            switch (message.Value)
            {
                case OTAMessage.APP_UPDATE_REQUIRED:
                    AffirmativeButton();
                    break;
                case OTAMessage.DOWNLOAD_REQUIRED:
                    NegativeButton();
                    break;
                case OTAMessage.DOWNLOAD_REQUIRED_TUTORIAL:
                    NegativeButton();
                    break;
                case OTAMessage.OFFLINE:
                    AffirmativeButton();
                    break;
                case OTAMessage.OFFLINE_TUTORIAL:
                    AffirmativeButton();
                    break;
            }
        }
    }

    /// <summary>
    /// Logs the cancel with the same joined file names as the view event, plus how long the offer
    /// was open, truncated to whole seconds. Example: offered at 12.0 and cancelled at 47.8 gives
    /// "35".
    /// </summary>
    void DownloadCancelledSwrve()
    {
        if (SwrveManager.instance)
        {
            string requiredAssetNames = string.Empty;
            for (int i = 0; i < AssetBundleLoader.Instance.allData.Length; i++)
                requiredAssetNames += AssetBundleLoader.Instance.allData[i].fileName + "|";
            if (requiredAssetNames.Length > 0)
                requiredAssetNames = requiredAssetNames.Remove(requiredAssetNames.Length - 1);

            float timeToDownload = Time.realtimeSinceStartup - timeOfferredDownload;

            SwrveManager.instance.LogAction(new ActionAnalytics("cancel", "action", 0, requiredAssetNames, string.Empty, string.Empty, "dlc", ((int)timeToDownload).ToString()));
        }
    }

    /// <summary>
    /// The app quits right after the store URL is opened.
    /// </summary>
    void OpenAppStoreURL()
    {
        Application.OpenURL(AssetBundleLoader.Instance.storeURLAndroid);
        Application.Quit();
    }
}
