using UnityEngine;

/// <summary>
/// Music, voice-over and sound effects through the Fabric event manager, with the mixer
/// snapshots, the pause and the two mutes. Voice-over counts as a sound effect for the mute. The
/// mutes are kept in PlayerPrefs; a muted channel posts nothing. The manager outlives scene
/// loads, so music carries on from the menu into a race; a second copy in a later scene removes
/// itself.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    const string MusicMutedKey = "musicMuted";
    const string SFXMutedKey = "sfxMuted";

    [Header("Snapshots")]
    public string masterSnapshot = "Snapshots/Master";
    public string ftueSnapshot = "Snapshots/FTUE";
    public string eorSnapshot = "Snapshots/EOR";
    public string pauseSnapshot = "Snapshots/Pause";

    [Header("Voice-over")]
    public string voLanguageParameter = "Language";
    public string ftueVO = "DX/Gameplay/Positive";
    public string selectBoostVO = "DX/CarBoostSelect/BoostSelected";

    private string newMusicEvent;
    private string currentMusic;
    private string currentVO;
    private string currentSnapshot;
    private string snapshotBeforePause;
    private bool paused;
    private LocManager.Languages voLanguage = LocManager.Languages.English;

    /// <summary>
    /// The music PlayMusic starts next.
    /// </summary>
    public string NewMusicEvent
    {
        get { return newMusicEvent; }
        set { newMusicEvent = value; }
    }

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        if (Instance == this)
        {
            LoadVO();
        }
    }

    public void PlayMusic()
    {
        // The track already playing carries on.
        if (newMusicEvent == currentMusic)
        {
            return;
        }
        if (!string.IsNullOrEmpty(currentMusic))
        {
            Fabric.EventManager.Instance.PostEvent(currentMusic, Fabric.EventAction.StopSound, gameObject);
        }
        currentMusic = newMusicEvent;
        if (!MusicMuted() && !string.IsNullOrEmpty(currentMusic))
        {
            Fabric.EventManager.Instance.PostEvent(currentMusic, gameObject);
        }
    }

    public void PlaySfx(string eventName)
    {
        if (SFXMuted())
        {
            return;
        }
        Fabric.EventManager.Instance.PostEvent(eventName, gameObject);
    }

    /// <summary>
    /// One line at a time: a new line cuts the one still playing.
    /// </summary>
    public void PlayVO(string eventName)
    {
        if (SFXMuted())
        {
            return;
        }
        if (!string.IsNullOrEmpty(currentVO))
        {
            Fabric.EventManager.Instance.PostEvent(currentVO, Fabric.EventAction.StopSound, gameObject);
        }
        currentVO = eventName;
        Fabric.EventManager.Instance.PostEvent(eventName, gameObject);
        Fabric.EventManager.Instance.SetParameter(eventName, voLanguageParameter, (float)voLanguage, gameObject);
    }

    public void StopVO(string eventName)
    {
        Fabric.EventManager.Instance.PostEvent(eventName, Fabric.EventAction.StopSound, gameObject);
        if (currentVO == eventName)
        {
            currentVO = null;
        }
    }

    public void PlayFTUEVO()
    {
        PlayVO(ftueVO);
    }

    public void SelectBoostVO()
    {
        PlayVO(selectBoostVO);
    }

    /// <summary>
    /// Picks the voice-over language for the current text language; the line playing stops, as it
    /// is in the old one.
    /// </summary>
    public void LoadVO()
    {
        voLanguage = LocManager.Instance.CurrentLanguage;

        if (!string.IsNullOrEmpty(currentVO))
        {
            StopVO(currentVO);
        }
    }

    void SetSnapshot(string snapshot)
    {
        if (!string.IsNullOrEmpty(currentSnapshot))
        {
            Fabric.EventManager.Instance.PostEvent(currentSnapshot, Fabric.EventAction.StopSound, gameObject);
        }
        currentSnapshot = snapshot;
        Fabric.EventManager.Instance.PostEvent(snapshot, gameObject);
    }

    public void MasterSnapshot()
    {
        SetSnapshot(masterSnapshot);
    }

    public void FTUESnapshot()
    {
        SetSnapshot(ftueSnapshot);
    }

    public void EORSnapshot()
    {
        SetSnapshot(eorSnapshot);
    }

    /// <summary>
    /// Pausing switches to the pause snapshot; resuming goes back to the one before it.
    /// </summary>
    public void Pause(bool pause)
    {
        if (pause == paused)
        {
            return;
        }
        paused = pause;

        if (pause)
        {
            snapshotBeforePause = currentSnapshot;
            SetSnapshot(pauseSnapshot);
        }
        else
        {
            SetSnapshot(string.IsNullOrEmpty(snapshotBeforePause) ? masterSnapshot : snapshotBeforePause);
        }
    }

    /// <summary>
    /// Toggles the music mute; unmuting starts the current track again.
    /// </summary>
    public void MuteMusic()
    {
        bool muted = !MusicMuted();
        PlayerPrefs.SetInt(MusicMutedKey, muted ? 1 : 0);

        if (string.IsNullOrEmpty(currentMusic))
        {
            return;
        }
        if (muted)
        {
            Fabric.EventManager.Instance.PostEvent(currentMusic, Fabric.EventAction.StopSound, gameObject);
        }
        else
        {
            Fabric.EventManager.Instance.PostEvent(currentMusic, gameObject);
        }
    }

    /// <summary>
    /// Toggles the sound-effect and voice-over mute; muting cuts the line playing.
    /// </summary>
    public void MuteSFX()
    {
        bool muted = !SFXMuted();
        PlayerPrefs.SetInt(SFXMutedKey, muted ? 1 : 0);

        if (muted && !string.IsNullOrEmpty(currentVO))
        {
            StopVO(currentVO);
        }
    }

    public bool SFXMuted()
    {
        return PlayerPrefs.GetInt(SFXMutedKey, 0) == 1;
    }

    public bool MusicMuted()
    {
        return PlayerPrefs.GetInt(MusicMutedKey, 0) == 1;
    }
}
