// Stand-in for TextMesh Pro's text components (TMPro): TMP_Text, a MaskableGraphic that holds its
// text, and TextMeshProUGUI, the UI text component. The game only imports the namespace.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
