using UnityEngine;

/// <summary>
/// The camera that draws the distant skybox scenery. It stays where it is and turns and zooms with
/// the camera the player is looking through (targetCam), so the far scenery moves with the view.
/// Until a target is set it follows the scene's main camera (the enabled camera tagged
/// MainCamera).
/// </summary>
public class SkyboxCamera : MonoBehaviour
{
    public static SkyboxCamera instance;
    public static Camera targetCam;

    public Camera skyCam;

    void Awake()
    {
        instance = this;
        targetCam = null;
    }

    public void SetTargetCam(Camera newTarget)
    {
        targetCam = newTarget;
    }

    /// <summary>
    /// Turns off the camera being followed and the skybox camera, so that another scene's camera
    /// can take over the screen.
    /// </summary>
    public void DisableActiveCamera()
    {
        if (targetCam != null)
        {
            targetCam.enabled = false;
        }

        skyCam.enabled = false;
    }

    void LateUpdate()
    {
        if (targetCam == null)
        {
            targetCam = FindMainCamera();

            if (targetCam == null)
            {
                return;
            }
        }

        transform.rotation = targetCam.transform.rotation;
        skyCam.fieldOfView = targetCam.fieldOfView;
    }

    Camera FindMainCamera()
    {
        GameObject[] mainCameras = GameObject.FindGameObjectsWithTag("MainCamera");

        for (int i = 0; i < mainCameras.Length; i++)
        {
            Camera camera = mainCameras[i].GetComponent<Camera>();

            if (camera != null && camera.enabled && camera != skyCam)
            {
                return camera;
            }
        }

        return null;
    }
}
