namespace UI
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "NewScaleAnimation", menuName = "UIAnimation/ScaleAnimation", order = -1)]
	public class UIScaleAnimation : UICustomAnimation
    {
        /// <summary>
        /// Both curves are read over 0 to 1; their values at 0 and 1 set the start and end scale.
        /// </summary>
        public AnimationCurve           m_XScaleCurve;       // The curve used to animate the x scale.
        public AnimationCurve           m_YScaleCurve;       // The curve used to animate the y scale.
    }
}
