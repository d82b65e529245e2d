/*
 * Groups invasion note rows by note_id so that one id can yield several texts. The group index is
 * built from all rows on the first lookup and emptied when the static cache is cleared. An unknown
 * id returns null with a logged error, and unloaded data returns null silently.
 */
using System;
using System.Collections.Generic;using System.Linq;using System.Text;

using Newtonsoft.Json;
using UnityEngine;

///
///   {"id":99,
///      "note_id":"invNote_intro",
///      "note_loc":"You're an idiot!"}
[Serializable]
public class GSInvasionEventNotes : GSStaticData<GSInvasionEventNotes>
{
    public string note_id;
    public string note_loc;

    private static Dictionary<string, List<GSInvasionEventNotes>> s_ByNoteId = new Dictionary<string, List<GSInvasionEventNotes>>();
    public static List<GSInvasionEventNotes> ByNoteId(string noteId)
    {
        if(data != null)
        {
            if(s_ByNoteId.Count <= 0)
            {
                foreach(GSInvasionEventNotes entry in data.Values)
                {
                    // Rows with the same note_id are appended in enumeration order to a single
                    // shared list.
                    if(s_ByNoteId.ContainsKey(entry.note_id))
                    {
                        s_ByNoteId[entry.note_id].Add(entry);
                    }
                    else
                    {
                        s_ByNoteId.Add(entry.note_id, new List<GSInvasionEventNotes>());
                        s_ByNoteId[entry.note_id].Add(entry);
                    }
                }
            }

            if(s_ByNoteId.ContainsKey(noteId))
            {
                // The cached list itself is returned, so a caller that changes it alters later
                // lookups.
                return s_ByNoteId[noteId];
            }
            else
            {
                Debug.LogError("noteId " + noteId + " was not found!");
            }
        }

        return null;
    }

    protected override void OnClearStaticCache()
    
    {
        base.OnClearStaticCache();
        s_ByNoteId.Clear();
    }
}
