/*
 * Links invasion events to their enemies by difficulty. GetEnemies scans every wave row on each
 * call and keeps the rows matching both the event id and the difficulty. Each kept row's enemy id
 * is resolved to its battle enemy record, in row order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;

///
///   {"id":"1",
///      "enemy_id":"1",
///      "event_id":"82c6bbff-a755-4da8-aca8-b9d01623b5d0",
///      "difficulty":1
///    },
[Serializable]
public class GSInvasionEventWave : GSStaticData<GSInvasionEventWave>
{
    public string enemy_id;
    public string event_id;
    public int difficulty;

    #region event helpers
    public static List<GSBattleEnemy> GetEnemies(string event_id, int difficulty)
    {
        var result = new List<GSBattleEnemy>(5);
        foreach (var evt in GSInvasionEventWave.data.Values)
        {
            // Both conditions must match, so the same event at another difficulty contributes
            // nothing.
            if (evt.difficulty == difficulty && Core.Str.Equals(evt.event_id, event_id))
            {
                var enemy = GSBattleEnemy.ByID(evt.enemy_id);            
                //make sure is not null
                Debug.Assert(enemy != null, Core.Str.Build("GSInvasionEventWave.GetEnemies() Invalid enemy id ", evt.enemy_id));

                // An unknown enemy id trips the assert in debug builds and is then skipped, so the
                // result can be shorter than the number of matching rows.
                if (enemy != null)
                {
                    result.Add(enemy);
                }
            }
        }
        return result;
    }

    #endregion
}
