using UnityEngine;

/// <summary>
/// An invasion note in a reward list: the generic entry showing the event's note background, with the
/// note's text in place of a quantity.
/// </summary>
public class listItem_NoteItem : listItem_GenericItem {

    public static listItem_NoteItem Instantiate(GSInvasionEventNotes note, InvasionEvent invasion) {
        listItem_NoteItem newItem = Instantiate<listItem_NoteItem>(Resources.Load<listItem_NoteItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
        newItem.m_Img.SetSprite(invasion.noteBackground, false);
        newItem.m_TxtQuantity.text = LocUtil.Localize(note.note_loc);
        return newItem;
    }
}
