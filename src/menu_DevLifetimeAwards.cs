/*
 * Adds nothing to the GameMenu base class it derives from.
 */
using UnityEngine;

public class menu_DevLifetimeAwards : GameMenu
{
}
