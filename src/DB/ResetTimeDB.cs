/*
 * Loads a list of reset-time entries from the "ResetTimeDB" asset the first time one is requested,
 * and finds entries by a linear search on ID. Reset drops the list so the next lookup reloads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class ResetTimeDB
    {
        static List<ResetTime> s_ResetTimes = null;     //internal db of ResetTimes from db file

        [Serializable]
        public class ResetTime
        {
            public int ID;
            public int sec;
            public int disableKey;
        }

        public static void Reset()
        {
            s_ResetTimes = null;
        }

        //----------------------------------------------------
        // init from editor
        //----------------------------------------------------
        public static void initFromEditor()
        {

        }

        //----------------------------------------------------
        // init from full DB
        //----------------------------------------------------
        public static void init()
        {
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("ResetTimeDB");

            var resetSerializer = new ObjectSerializer<List<ResetTime>>();
            s_ResetTimes = resetSerializer.GetSerializedObjectFromTextAsset(textAsset);
        }

        //----------------------------------------------------
        // init serialized object from json on server
        //----------------------------------------------------
        static void initFromJSON()
        {

        }

        //----------------------------------------------------
        // get ResetTime Information
        //----------------------------------------------------
        public static ResetTime GetResetTime(int resetTimeID)
        {
            // Lazy load: the first lookup after startup or Reset reads the asset.
            if (s_ResetTimes == null)
            {
                init();
            }

            // Returns the first entry whose ID matches. Later duplicates are never reached.
            foreach (ResetTime temp in s_ResetTimes)
            {
                if (temp.ID == resetTimeID)
                {
                    return temp;
                }
            }

            // A missing ID is logged as an error and returns null, so callers must check for null.
            Debug.LogError("no reset time found for resetTimeID: " + resetTimeID);

            return null;
        }
    }
}
