// Stand-in for Unity's MaskableGraphic (UnityEngine.UI): a Graphic that a Mask may clip; holds maskable.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic, IClippable
    {
        [SerializeField] private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }
    }
}
