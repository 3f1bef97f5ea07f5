using UnityEngine;

/// <summary>
/// On the gacha box: the reward particles fly to the default targets (the currency counters)
/// unless the box holds blueprints, when they fly to the blueprint targets instead.
/// </summary>
public class PlayParticleEffect : MonoBehaviour
{
    public GameObject[] defaultTargets;
    public GameObject[] blueprintTargets;

    public void UseBluePrintTargets()
    {
        for (int i = 0; i < defaultTargets.Length; i++)
        {
            defaultTargets[i].SetActive(false);
        }

        for (int i = 0; i < blueprintTargets.Length; i++)
        {
            blueprintTargets[i].SetActive(true);
        }
    }
}
