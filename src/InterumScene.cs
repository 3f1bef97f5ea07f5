using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The scene between the menu and a race: it loads the scene named in sceneToLoad.
/// </summary>
public class InterumScene : MonoBehaviour
{
    public static string sceneToLoad;

    void Start()
    {
        SceneManager.LoadScene(sceneToLoad);
    }
}
