/*
 * Toggles one pregame boost on and off. A purchase uses a stored boost when the player has one, or
 * gemCost lightning bolts when not, and a second click refunds it. Start reads gemCost from a
 * design text asset, and Update shows the gem overlay while none of this boost is held. Clicked
 * checks affordability through the broke panel, tells MenuLogic about the boost, then spends or
 * refunds. The active and boughtWithGem fields carry state between the two clicks, so the refund
 * returns what was actually spent.
 */
using UnityEngine.UI;
using UnityEngine;

public class PregameBoostButtonLock : MonoBehaviour {
    Button button;
    public BoostType boostType;
    public GameObject gemOverlay;
    public Text gemCostText;
    public GameObject brokePanel;
    /// <summary>
    /// True from a purchase click until the refund click; while true, Update leaves the overlay
    /// alone and Clicked refunds instead of buying.
    /// </summary>
    bool active = false;
    int gemCost = 3;
    /// <summary>
    /// Records whether the current purchase used lightning bolts, so the refund gives back bolts
    /// rather than a boost item.
    /// </summary>
    bool boughtWithGem = false;

    void Start () {
        button = GetComponent<Button>();
        button.interactable = true;
        GetComponent<Image>().raycastTarget = true;
        GetOTAGemCost();
        if (gemCostText) {
            gemCostText.text = gemCost.ToString();
        }
    }

    /// <summary>
    /// The asset text must be a whole integer; int.Parse throws otherwise, which also stops Start
    /// before the cost text is written.
    /// </summary>
    void GetOTAGemCost(){
        var designTextFileUrl = AssetBundleLoader.Instance.LoadTutorialAsset("design", "OtherDesignOTA/PowerupGemCost", false);
        var file1 = designTextFileUrl as TextAsset;
        gemCost = System.Int32.Parse(file1.text);
        Debug.Log("Loaded cost " + gemCost);
    }

    /// <summary>
    /// Skipping while active keeps the overlay as it was at purchase, even if spending the last
    /// stored boost dropped the count to zero.
    /// </summary>
    void Update () {
        if (active) {
            return;
        }
        if (!button.enabled) {
            return;
        }
        switch (boostType) {
            case BoostType.Magnet:
                gemOverlay.SetActive(Inventory.MagnetBoostCount() == 0);
                break;
            case BoostType.PickupMultiplier:
                gemOverlay.SetActive(Inventory.MultiplierBoostCount() == 0);
                break;
            case BoostType.FullBoost:
                gemOverlay.SetActive(Inventory.NOSBoostCount() == 0);
                break;
        }
    }

    public void Clicked () {
        
        // A purchase (not a refund) shows the broke panel only when the player has none of this
        // boost and fewer bolts than gemCost.
        if (!active) {
            switch (boostType) {
                case BoostType.Magnet:
                    // Example: 0 magnets, 2 bolts, gemCost 3: 0 > 0 is false and !(2 < 3) is
                    // false, so the negated result is true, the panel shows, and the click stops
                    // below.
                    brokePanel.SetActive(!(Inventory.MagnetBoostCount() > 0 || !(Inventory.LightningBoltCount() < gemCost)));
                    break;
                case BoostType.PickupMultiplier:
                    brokePanel.SetActive(!(Inventory.MultiplierBoostCount() > 0 || !(Inventory.LightningBoltCount() < gemCost)));
                    break;
                case BoostType.FullBoost:
                    brokePanel.SetActive(!(Inventory.NOSBoostCount() > 0 || !(Inventory.LightningBoltCount() < gemCost)));
                    break;
            }
        }
        // On a refund click the panel is not updated above, so it only blocks here if it is still
        // showing from before.
        if (brokePanel.activeInHierarchy) {
            return;
        }
        switch (boostType) {
            case BoostType.Magnet:
                // AddBoost gets the same index on both purchase and refund clicks; which one
                // happened is decided only here by active.
                MenuLogic.instance.AddBoost(2);
                if (!active) {
                    // Stored boosts are used first, and bolts are spent only when the count is
                    // zero, the case the broke panel check already allowed.
                    if (Inventory.MagnetBoostCount() == 0) {
                        Inventory.SpendLightningBolts(gemCost, "magnet", "powerup");
                        boughtWithGem = true;
                    } else {
                        Inventory.SpendMagnetBoosts(1);
                    }
                    active = true;
                    GetComponent<Animator>().SetTrigger("Pressed");
                } else {
                    GetComponent<Animator>().SetTrigger("Refund");
                    active = false;
                    if (boughtWithGem) {
                        boughtWithGem = false;
                        Inventory.AddLightningBolts(gemCost, "refund");
                    } else {
                        Inventory.AddMagnetBoosts(1, "refund");
                    }
                }
                break;
            case BoostType.PickupMultiplier:
                MenuLogic.instance.AddBoost(1);
                if (!active) {
                    if (Inventory.MultiplierBoostCount() == 0) {
                        boughtWithGem = true;
                        Inventory.SpendLightningBolts(gemCost, "PickupMultiplier", "powerup");
                    } else {
                        Inventory.SpendPickupBoosts(1);
                    }
                    active = true;
                    GetComponent<Animator>().SetTrigger("Pressed");
                } else {
                    GetComponent<Animator>().SetTrigger("Refund");
                    active = false;
                    if (boughtWithGem) {
                        boughtWithGem = false;
                        Inventory.AddLightningBolts(gemCost, "refund");
                    } else {
                        Inventory.AddPickupBoosts(1, "refund");
                    }
                }
                break;
            case BoostType.FullBoost:
                MenuLogic.instance.AddBoost(0);
                if (!active) {
                    if (Inventory.NOSBoostCount() == 0) {
                        boughtWithGem = true;
                        Inventory.SpendLightningBolts(gemCost, "startingBoost", "powerup");
                    } else {
                        Inventory.SpendNOSBoosts(1);
                    }
                    active = true;
                    GetComponent<Animator>().SetTrigger("Pressed");
                } else {
                    GetComponent<Animator>().SetTrigger("Refund");
                    if (boughtWithGem) {
                        boughtWithGem = false;
                        Inventory.AddLightningBolts(gemCost, "refund");
                    } else {
                        Inventory.AddNOSBoosts(1, "refund");
                    }
                    active = false;
                }
                break;
        }
    }
}
