using UnityEngine;
using System.Collections;
using System.Collections.Generic;



public class IAPVerificationManager : MonoBehaviour
{
    void Awake()
    {
        // Done in Awake so registration happens before any Start on other objects. Init is given
        // this GameObject's name, so renaming the object changes what gets registered.
        Cytera.DI.InAppPurchase.Init(gameObject.name);
    }

    //this is our callback, it receives its emails with any 'messages' in JSON
    public void Receive(string responseFromLibrary)
    {
        //display so we know whats its on about
        Debug.Log("IAP Verification: " + responseFromLibrary);

        //here we get te response from the library, we pass it straight into the other library to convert it from 
        //json into an IDictionary, to make it easier to access.
        IDictionary<string, object> verificationResultLib = Cytera.DI.InAppPurchase.VerificationResult(responseFromLibrary);

        //just display again so we can see whats in the dumb thing!
        Debug.Log(verificationResultLib);

        //we should always have a code (0 means success or an number above 0 that defines a failure), a name and a message.
        if (verificationResultLib.ContainsKey("code") && verificationResultLib.ContainsKey("name") && verificationResultLib.ContainsKey("message"))
        {
            //to make things easy always show off the results so we know what it is we're getting, and we 
            //then access the response by its key name.
            Debug.Log("Code: " + verificationResultLib["code"] + ", name: " + verificationResultLib["name"] + ", message: " + verificationResultLib["message"]);

            //if no issue...
            if ((int)verificationResultLib["code"] == 0)
            {
                //all good and we can call the parent reciever that we've succeeded!
                IAPManager.OnVerificationComplete(true, string.Empty);
            }
            else
            {
                //we can call the parent receiver that we encountered an issue!  also will contain the message from the us.
                //so we should be able to show something helpful, or log it!
                IAPManager.OnVerificationComplete(false, (string)verificationResultLib["message"]);
            }
        }
        else
        {
            // A response missing any of the three keys is always reported as a failure.
            Debug.LogError("IAP Verification response doesn't contain all of the necessary keys!");

            // Fall back to the first of code, name and message that holds a non-empty string. 'as
            // string' gives null for non-string values such as a numeric code, so the next key is
            // tried.
            string theMessage = string.Empty;

            if (verificationResultLib.ContainsKey("code"))
            {
                theMessage = verificationResultLib["code"] as string;
            }

            if (theMessage == string.Empty || theMessage == null)
            {
                if (verificationResultLib.ContainsKey("name"))
                {
                    theMessage = verificationResultLib["name"] as string;
                }
            }

            if (theMessage == string.Empty || theMessage == null)
            {
                if (verificationResultLib.ContainsKey("message"))
                {
                    theMessage = verificationResultLib["message"] as string;
                }
            }

            // All three lookups can come back null, so turn null into empty before passing it on.
            if (theMessage == null)
            {
                theMessage = string.Empty;
            }

            IAPManager.OnVerificationComplete(false, theMessage);
        }
    }
}
