/*
 * Shows the selected car's ability name and description in upper case. Both texts come from the
 * menu localisation table, using a pair of ids chosen from the car's name. OnEnable registers the
 * component as the static instance and refreshes at once, and ForceRefresh can be called again
 * later through that instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerupDetailText : MonoBehaviour {

    Text headerText;

    public static PowerupDetailText instance;

    

    void OnEnable() {
        instance = this;
        ForceRefresh();
    }

    public void ForceRefresh(){
        // The header Text is a sibling found by name under the parent and then cached. If it is
        // not found, the header update at the end is skipped.
        if (!headerText){
            headerText = transform.parent.Find("Txt_AbilityName").GetComponent<Text>();
        }
        string carName = string.Empty;
        // When a GameLogic instance exists, the name comes from the car object in play; otherwise
        // it comes from the garage's currently selected car entry.
        if (GameLogic.instance) {
            carName = Global.CurrentCarObject.name;
        } else {
            carName = Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName;
        }
        Text descriptionText = GetComponent<Text>();
        int headerId = 0;
        int descriptionId = 0;
        // A name not listed here leaves both ids at 0, so id 0 is looked up for both texts.
        switch (carName) {
            case "Character_JacksonStorm":
                headerId = 58;
                descriptionId = 68;
                break;
            case "Character_McQueen":
                headerId = 59;
                descriptionId = 69;
                break;
            case "Character_Cruz":
                headerId = 63;
                descriptionId = 73;
                break;
            case "Character_DJ":
                headerId = 57;
                descriptionId = 67;
                break;
            case "Character_Mater":
                headerId = 61;
                descriptionId = 71;
                break;
            case "Character_RiverScott":
                headerId = 56;
                descriptionId = 66;
                break;
            case "Character_Ramone":
                headerId = 55;
                descriptionId = 65;
                break;
            case "Character_Louise":
                headerId = 62;
                descriptionId = 72;
                break;
            case "Character_Broadside":
                headerId = 64;
                descriptionId = 74;
                break;
            case "Character_APB":
                headerId = 60;
                descriptionId = 70;
                break;
        }
        descriptionText.text = LocManager.Instance.Get(LocManager.Categories.Menu, descriptionId).ToUpper();
        if (headerText) {
            headerText.text = LocManager.Instance.Get(LocManager.Categories.Menu, headerId).ToUpper();
        }
    }
}
