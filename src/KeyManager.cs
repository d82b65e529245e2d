/*
 * Adds keys to the current user's key counts, which map key IDs to quantities. addKey adds one per
 * call. addKeys adds each entry's quantity, so repeated IDs in one array accumulate. An ID not yet
 * present is inserted with the amount rather than incremented.
 */
using UnityEngine;

public static class KeyManager {

    public static void addKey(int keyID, string source)
    {     
        if (!BlitzHelper.currentUser.keys.ContainsKey(keyID))
        {
            BlitzHelper.currentUser.keys.Add(keyID, 1);
        }
        else
        {
            BlitzHelper.currentUser.keys[keyID]++;
        }
       
    }
    public static void addKeys(ServerObjects.keyObj[] keyObjs, string source)
    {
        for(int i =0; i< keyObjs.Length; i++)
        {
            if (!BlitzHelper.currentUser.keys.ContainsKey(keyObjs[i].keyID))
            {
                BlitzHelper.currentUser.keys.Add(keyObjs[i].keyID, keyObjs[i].quantity);
            }
            else
            {
                BlitzHelper.currentUser.keys[keyObjs[i].keyID] += keyObjs[i].quantity;
            }
        }
    }
}
