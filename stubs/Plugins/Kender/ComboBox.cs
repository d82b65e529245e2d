// Stand-in for Kender's uGUI ComboBox widget (Kender.uGUI): DevStartManager only declares a field
// of this type, so it is a bare component.
using UnityEngine;

namespace Kender.uGUI
{
    public class ComboBox : MonoBehaviour
    {
    }
}
