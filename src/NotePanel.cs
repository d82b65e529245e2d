/*
 * Zooms the note panel in and fills it with the localized note text and the invasion event's note
 * background sprite.
 */
using UnityEngine;
using UnityEngine.UI;


public class NotePanel : MonoBehaviour
{
    public Text                 m_Text                                  = null;
    public SpriteSwapper        m_SpriteSwapper                         = null;


    public void OpenNote(GSInvasionEventNotes note, InvasionEvent invasionEvent)
    {
        ZoopAnimation.StartZoop(gameObject, true);
        
        m_Text.text = LocUtil.Localize(note.note_loc);

        m_SpriteSwapper.SetSprite(invasionEvent.noteBackground);
    }
}
