/*
 * Writes the inventory star count into the attached Text once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class StarCountText : MonoBehaviour
{
    void Start()
    {
        gameObject.GetComponent<Text>().text = Inventory.StarCount().ToString();
    }
}
