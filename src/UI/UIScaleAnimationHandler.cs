namespace UI
{
	using UnityEngine;

	/// <summary>
	/// A Custom animation handler that scales a transform along the local axes.
	/// </summary>
	public class UIScaleAnimationHandler : UICustomAnimationHandler<UIScaleAnimation, Transform>
    {
        public float m_Magnitude = 1f;

        /// <summary>
        /// Animate the targets values by the input delta.
        /// </summary>
        /// <param name="delta">[0,1] normalized value representing where to evaluate the animation (essentially time represented in 0-1 range).</param>
        protected override void AnimateValues( float delta )
        {
            // Z keeps whatever the target already has.
            Vector3 start   = new Vector3( m_Animation.m_XScaleCurve.Evaluate( 0 ), m_Animation.m_YScaleCurve.Evaluate( 0 ), m_Target.localScale.z );
            Vector3 end     = new Vector3( m_Animation.m_XScaleCurve.Evaluate( 1 ), m_Animation.m_YScaleCurve.Evaluate( 1 ), m_Target.localScale.z );
            Vector3 current = Vector3.Lerp( start, end, delta );
            Vector3 target = new Vector3( m_Animation.m_XScaleCurve.Evaluate( delta ), m_Animation.m_YScaleCurve.Evaluate( delta ), m_Target.localScale.z );
            // Magnitude scales how far the curve strays from a straight start-to-end line: 0 gives
            // a plain lerp, 1 the curve itself. Start 1, end 1, curve 1.2 midway, magnitude 2
            // gives 1.4.
            m_Target.localScale = Vector3.LerpUnclamped( current, target, m_Magnitude );
        }
	}
}
