/*
 * Loads stamina refill prices from the "StaminaDB" asset on first use, one entry per stamina type
 * and currency. A fill cost is that entry's unit price times the amount. A fixed table maps
 * stamina type IDs to display names without loading anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class StaminaDB
    {
        static List<StaminaCostObj> s_StamCosts = null;     //internal db of StaminaCostObj from db file
        /// <summary>
        /// Fixed names for stamina types 1 and 2, independent of the asset and of Reset.
        /// </summary>
        static Dictionary<int, string> s_StamNames = new Dictionary<int, string>()
        {
            { 1, "PvE Stamina" },
            { 2, "PvP Stamina" }
        };

        [Serializable]
        public class StaminaCostObj
        {
            public int StaminaType;
            public int cost;
            public int currencyType;
        }

        public static void Reset()
        {
            s_StamCosts = null;
        }

        //----------------------------------------------------
        // init from editor
        //----------------------------------------------------
        public static void InitFromEditor()
        {
            
        }
        
        //----------------------------------------------------
        // init from full DB
        //----------------------------------------------------
        public static void Init() 
        {
            //stamCosts
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("StaminaDB");
            var StamSerializer = new ObjectSerializer<List<StaminaCostObj>>();
            s_StamCosts = StamSerializer.GetSerializedObjectFromTextAsset(textAsset);
        }

        //----------------------------------------------------
        // init serialized object from json on server
        //----------------------------------------------------
        static void InitFromJSON()
        {
            
        }
        
        /// <summary>
        /// Uses the first entry matching both stamina type and currency, and multiplies its unit
        /// cost by the amount: cost 2 with amount 30 gives 60. With no matching entry the result is
        /// 0.
        /// </summary>
        public static int GetStaminaFillCost(int staminaType, int amountToFill, int currType)
        {
            if (s_StamCosts == null)
            {
                Init();
            }

            foreach (StaminaCostObj temp in s_StamCosts)
            {
                if (temp.currencyType == currType && temp.StaminaType == staminaType)
                {
                    return temp.cost * amountToFill;
                }
            }
            return 0;
        }

        public static string GetStaminaName(int stamType)
        {
            // Unknown types return an empty string rather than null.
            if(s_StamNames.ContainsKey(stamType))
            {
                return s_StamNames[stamType];
            }
            return string.Empty;
        }
    }
}
