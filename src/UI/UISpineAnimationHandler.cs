namespace UI
{
	using System.Collections.Generic;
	using UnityEngine;
    using Spine.Unity;
	using Spine;
	using Core;

	/// <summary>
	/// Plays Spine animation.
	/// </summary>
	public class UISpineAnimationHandler : UIBaseAnimationHandler
    {
		private static readonly int BAD_FRAME_COUNT = 2;

		[SerializeField] private SkeletonGraphic	m_Target;       // Target graphic.
		[SerializeField] private bool				m_Loop;			// Whether or not the animation should loop.
		[HideInInspector][SerializeField] private float m_ContentDuration;	// Loop duration, cannot determine this properly at edit time.

		[HideInInspector] public string m_AnimationName = string.Empty;		// Name of the animation to play.
		[HideInInspector] public string m_SkinName		= string.Empty;     // Name of skin to use.

        private static readonly List<int> s_ActiveTargets = new List<int>();
        
        private int m_InstanceID = -1;
		private int m_BurnedFrames = 0;

		/// <summary>
		/// Gets whether or not the animation should be looped.
		/// </summary>
		public override bool IsContentLooped()
		{
			return this.m_Loop;
		}

        /// <summary>
        /// Gets the duration of the content.  Can be finite or infinite, depending on the content.
        /// </summary>
        public override float GetContentDuration()
        {
	        if ( m_Loop )
		        return float.PositiveInfinity;
			return this.m_ContentDuration;
        }

		/// <summary>
		/// Required to allow scripts outside the UI namespace to access/manipulate the graphics.
		/// </summary>
		public SkeletonGraphic GetTarget()
		{
			return this.m_Target;
		}

		/// <summary>
		/// Gets the name of the content.
		/// </summary>
		protected override string GetContentName()
		{
			return this.m_AnimationName;
		}

		/// <summary>
		/// Called when the animation starts.
		/// </summary>
		protected override void StartAnimation()
		{   
			// skeleton data is likely available before the skeleton graphic is intialized.
			// sometimes skeleton data is null even after the graphic is initialized.
			// so you need to intialize manually and make sure the skeleton data is valid.
	        if ( m_Target == null )
	        {
				Debug.LogError( "UISpineAnimationHandler.StartAnimation: No target set.", this.gameObject );
		        return;
	        }

			m_InstanceID = m_Target.GetInstanceID();
			s_ActiveTargets.Add( m_InstanceID );
	        m_Target.startingAnimation  =   m_AnimationName;

	        //  If provided, update the skin.
			if ( !string.IsNullOrEmpty( m_SkinName ) )
		        m_Target.initialSkinName = m_SkinName;

	        //  Update the loop value.
	        m_Target.startingLoop = m_Loop;
	        m_Target.Initialize( true );
#if UNITY_EDITOR
	        if ( !Application.isPlaying )
		        OnContentValidation();
#endif
	        
			if ( !m_Target.gameObject.activeSelf )
			{
				m_Target.color	= m_Target.color.NewColor( 0 );
				m_BurnedFrames = 0;
				m_Target.gameObject.SetActive( true );
			}
		}

		/// <summary>
        /// Post-animation update callback.
        /// </summary>
        protected override void OnAnimationUpdate()
		{
			if ( this.m_Target == null )
				return;

			//  Force the skeleton to render a few of the first frames before showing it.
			//  This prevents an odd issue with the initial animation rendering wrong.
			if ( this.m_BurnedFrames >= BAD_FRAME_COUNT )
				return;

			++this.m_BurnedFrames;
			if ( this.m_BurnedFrames == BAD_FRAME_COUNT )
				this.m_Target.color = this.m_Target.color.NewColor( 1 );
		}

        /// <summary>
        /// Called when the animation ends.
        /// </summary>
        protected override void OnAnimationEnd( bool interrupted )
		{
			if ( m_InstanceID < 0 )
				return;

			s_ActiveTargets.Remove( m_InstanceID );
	        if ( this.m_Target != null && !s_ActiveTargets.Contains( m_InstanceID ) )
				this.m_Target.gameObject.SetActive( false );
		}
		
		/// <summary>
		/// Called when the content is changed.
		/// </summary>
		protected override void OnContentValidation()
		{
			if ( this.m_Target == null )
				this.m_ContentDuration = 0;
			else if ( m_Target.SkeletonData == null )
                m_ContentDuration = 0;
            else
            {
	        	Spine.Animation anim = m_Target.SkeletonData.FindAnimation( this.m_AnimationName );
	        	if( anim == null )
	        		m_ContentDuration = 0;
	        	else
		        	m_ContentDuration = anim.Duration;
	        }
		}

#if UNITY_EDITOR
        protected override void OnValidate()
        {
	        base.OnValidate();

	        //  This won't fire the setter automatically, because the thing is reserialized
	        //  at a deeper level, below the end-user control level.
	        if ( this.m_Loop )
		        this.m_Target.OnValidate();
        }
#endif

    }
}
