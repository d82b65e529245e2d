// Stand-in for Kender's uGUI ComboBox widget (Kender.uGUI): a list of entries that tells its choice, as
// the uGUI Dropdown does (its entries, value and onValueChanged), which the dev start screen's quality
// box (DevStartManager.qualityComboBox) is.
using UnityEngine.UI;

namespace Kender.uGUI
{
    public class ComboBox : Dropdown
    {
    }
}
