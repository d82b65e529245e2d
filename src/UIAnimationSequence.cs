/*
 * Plays a timed mix of UnityEvents, zoops, Spine animations, fades and cross-fades set up in the
 * inspector. Play starts every element whose timing is zero at once and queues the rest as
 * SequenceAction entries in m_CurrentSequence. Update then advances m_Timer and fires each queued
 * entry with non-negative timing once the timer passes it. Spine, fade and cross-fade starts push
 * m_Duration out to their expected end. The sequence ends when the timer passes m_Duration and
 * only negative-timed entries are left. EndSequence, also reached through OnDisable, runs the
 * guaranteed and negative-timed entries still queued before clearing the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIAnimationSequence : MonoBehaviour 
{
	public delegate void SpineEventHandler(Spine.AnimationState state, int trackIndex, Spine.Event spineEvent);
	public event SpineEventHandler SpineEvent;

	/// <summary>
	/// A queued start. m_Action is called with m_Index, the element's position in its own array,
	/// once m_Timer passes m_Timing. A negative m_Timing keeps the entry queued until EndSequence.
	/// </summary>
	private class SequenceAction
	{
		public Action<int> m_Action = null;
		public float m_Timing = 0f;
		/// <summary>
		/// When set, EndSequence still runs the entry if it hasn't fired yet. Only event elements
		/// copy this flag in Play.
		/// </summary>
		public bool m_Guarenteed = false;
		public int m_Index = -1;

		public SequenceAction(Action<int> action, int index, float timing)
		{
			m_Action = action;
			m_Index = index;
			m_Timing = timing;
		}
	}

	[Serializable]
	public class ScaleAnimationSequenceElement
	{
		public ZoopAnimation m_Target = null;
		public float m_Timing = 0f;
		public bool m_ActiveAfterZoop = true;
		public float m_Duration = ZoopAnimation.ZOOP_DURATION;
		public AnimationCurve m_AnimationCurve = ZoopAnimation.DEFAULT_CURVE_IN;
	}

	[Serializable]
	public class SpineSequenceElement
	{
		[Serializable]
		public class AddedAnimationInfo
		{
			public string m_AnimationName = string.Empty;
			public bool m_Loop = false;
			public float m_TimingOffest = 0f;
		}

		public Spine.Unity.SkeletonGraphic m_Target = null;
		public Spine.Unity.SkeletonAnimation m_AltTarget = null;
		public float m_Timing = 0f;
		public string m_InitialSkinName = string.Empty;
		public string m_InitialAnimationName = string.Empty;
		public AddedAnimationInfo[] m_AddedAnimations = new AddedAnimationInfo[0];
	}

	[Serializable]
	public class FadeSequenceElement
	{
		public UITintable m_Target = null;
		public float m_Timing = 0f;
		public float m_Duration = ZoopAnimation.ZOOP_DURATION;
		public float m_FadeTo = 1f;
	}

	[Serializable]
	public class CrossFadeSequenceElement
	{
		public UITintable m_Target = null;
		public float m_Timing = 0f;
		public float m_Duration = ZoopAnimation.ZOOP_DURATION;
		public Color m_CrossFadeTo = Color.white;
	}

	[Serializable]
	public class ZoopSequenceElement
	{
		public ZoopAnimation m_Target = null;
		public float m_Timing = 0f;
		public AnimationCurve m_AnimationCurve = null;
		public float m_ZoopDuration = ZoopAnimation.ZOOP_DURATION;
		public float m_ZoopScale = ZoopAnimation.ZOOP_SCALE;
		public bool m_ActiveAfterZoop = true;
	}

	[Serializable]
	public class EventSequenceElement
	{
		public float m_Timing = 0f;
		public bool m_Guarenteed = false;
		public UnityEvent m_Event = new UnityEvent();
	}

	[SerializeField]
	private bool m_PlayOnEnable = false;

	[SerializeField]
	private EventSequenceElement[] m_EventSequence = new EventSequenceElement[0];
	[SerializeField]
	private ZoopSequenceElement[] m_ZoopSequence = new ZoopSequenceElement[0];
	[SerializeField]
	private SpineSequenceElement[] m_SpineSequence = new SpineSequenceElement[0];
	[SerializeField]
	private FadeSequenceElement[] m_FadeSequence = new FadeSequenceElement[0];
	[SerializeField]
	private CrossFadeSequenceElement[] m_CrossFadeSequence = new CrossFadeSequenceElement[0];

	private bool m_Playing = false;
	private float m_Timer = 0f;

	/// <summary>
	/// Entries not yet fired. Update removes each one as it fires, and Play and EndSequence clear
	/// the list.
	/// </summary>
	private List<SequenceAction> m_CurrentSequence = new List<SequenceAction>();
	/// <summary>
	/// Latest expected end time, in m_Timer seconds, of the Spine, fade and cross-fade elements
	/// started so far. Zoop and event elements don't extend it.
	/// </summary>
	private float m_Duration = 0f;

	/// <summary>
	/// Out-of-range indices are ignored. StartSpineAnimation reads m_InitialSkinName when the
	/// element starts, so the new skin applies from the next start. An empty name leaves the
	/// target's skin as it is.
	/// </summary>
	public void SetSpineSkin(int sequenceIndex, string skinName)
	{
		if(sequenceIndex >= 0 && sequenceIndex < m_SpineSequence.Length)
		{
			m_SpineSequence[sequenceIndex].m_InitialSkinName = skinName;
		}
	}

	/// <summary>
	/// Calling Play while already playing drops any entries still queued without running them,
	/// guaranteed ones included, and restarts the timer from zero.
	/// </summary>
	public void Play()
	{
		m_Playing = true;
		m_Timer = 0f;
		m_CurrentSequence.Clear();

		for(int i = 0; i < m_EventSequence.Length; i++)
		{
			// Timings within Core.Util.Approximately of zero start now, while m_Timer is 0. They
			// never enter the queue, so the guaranteed flag has no effect on them.
			if(Core.Util.Approximately(m_EventSequence[i].m_Timing, 0f))
			{
				StartEvent(i);
			}
			else
			{
				SequenceAction action = new SequenceAction(StartEvent, i, m_EventSequence[i].m_Timing);
				action.m_Guarenteed = m_EventSequence[i].m_Guarenteed;
				m_CurrentSequence.Add(action);
			}
		}

		for(int i = 0; i < m_ZoopSequence.Length; i++)
		{
			if(Core.Util.Approximately(m_ZoopSequence[i].m_Timing, 0f))
			{
				StartZoop(i);
			}
			else
			{
				SequenceAction action = new SequenceAction(StartZoop, i, m_ZoopSequence[i].m_Timing);
				m_CurrentSequence.Add(action);
			}
		}

		for(int i = 0; i < m_SpineSequence.Length; i++)
		{
			if(Core.Util.Approximately(m_SpineSequence[i].m_Timing, 0f))
			{
				StartSpineAnimation(i);
			}
			else
			{
				SequenceAction action = new SequenceAction(StartSpineAnimation, i, m_SpineSequence[i].m_Timing);
				m_CurrentSequence.Add(action);
			}
		}

		for(int i = 0; i < m_FadeSequence.Length; i++)
		{
			if(Core.Util.Approximately(m_FadeSequence[i].m_Timing, 0f))
			{
				StartFade(i);
			}
			else
			{
				SequenceAction action = new SequenceAction(StartFade, i, m_FadeSequence[i].m_Timing);
				m_CurrentSequence.Add(action);
			}
		}

		for(int i = 0; i < m_CrossFadeSequence.Length; i++)
		{
			if(Core.Util.Approximately(m_CrossFadeSequence[i].m_Timing, 0f))
			{
				StartCrossFade(i);
			}
			else
			{
				SequenceAction action = new SequenceAction(StartCrossFade, i, m_CrossFadeSequence[i].m_Timing);
				m_CurrentSequence.Add(action);
			}
		}
	}

	public bool IsPlaying()
	{
		return m_Playing;
	}

	private void OnSpineEvent(Spine.AnimationState state, int trackIndex, Spine.Event spineEvent)
	{
		if(SpineEvent != null)
		{
			SpineEvent(state, trackIndex, spineEvent);
		}
	}

	private void StartEvent(int index)
	{
		m_EventSequence[index].m_Event.Invoke();
	}

	private void StartZoop(int index)
	{
		m_ZoopSequence[index].m_Target.ZoopEvent(m_ZoopSequence[index].m_ActiveAfterZoop, m_ZoopSequence[index].m_ZoopDuration, m_ZoopSequence[index].m_ZoopScale, m_ZoopSequence[index].m_AnimationCurve, true);
    }

	private void StartSpineAnimation(int index)
	{
		if(m_SpineSequence[index].m_Target != null)
		{
			m_SpineSequence[index].m_Target.gameObject.SetActive(true);

			if(!Core.Str.IsEmpty(m_SpineSequence[index].m_InitialSkinName))
			{
				m_SpineSequence[index].m_Target.initialSkinName = m_SpineSequence[index].m_InitialSkinName;
			}
			
			m_SpineSequence[index].m_Target.startingAnimation = m_SpineSequence[index].m_InitialAnimationName;
			m_SpineSequence[index].m_Target.startingLoop = false;
			// Initialize(true) rebuilds the graphic so the skin and starting animation set above
			// take effect, and track 0 then holds the animation whose length is read below.
			m_SpineSequence[index].m_Target.Initialize(true);
			
			Spine.TrackEntry track = m_SpineSequence[index].m_Target.AnimationState.GetCurrent(0);
			// Animation seconds are divided by timeScale to get real seconds. With m_Timer 0.5, a
			// 2 s animation and timeScale 2, the end is 0.5 + 1 = 1.5.
			float endingTimer = m_Timer + track.Animation.Duration / m_SpineSequence[index].m_Target.timeScale;

			for(int j = 0; j < m_SpineSequence[index].m_AddedAnimations.Length; j++)
			{
				// Each added animation is queued with a delay of the previous entry's duration plus
				// its offset, as Spine reads the delay from the previous entry's start.
				Spine.TrackEntry nextTrack = m_SpineSequence[index].m_Target.AnimationState.AddAnimation(0, m_SpineSequence[index].m_AddedAnimations[j].m_AnimationName, m_SpineSequence[index].m_AddedAnimations[j].m_Loop, track.Animation.Duration + m_SpineSequence[index].m_AddedAnimations[j].m_TimingOffest);
				// Each added entry extends the end by its offset plus its length, both divided by
				// timeScale. An offset of 0.2 and a 1 s clip at timeScale 2 add 0.6, which gives
				// 2.1 in the example above.
				endingTimer += (m_SpineSequence[index].m_AddedAnimations[j].m_TimingOffest + nextTrack.Animation.Duration) / m_SpineSequence[index].m_Target.timeScale;
				track = nextTrack;
			}

			m_Duration = Mathf.Max(m_Duration, endingTimer);

			m_SpineSequence[index].m_Target.AnimationState.Event += OnSpineEvent;
		}

		if(m_SpineSequence[index].m_AltTarget != null)
		{
			m_SpineSequence[index].m_AltTarget.gameObject.SetActive(true);

			if(!Core.Str.IsEmpty(m_SpineSequence[index].m_InitialSkinName))
			{
				m_SpineSequence[index].m_AltTarget.initialSkinName = m_SpineSequence[index].m_InitialSkinName;
			}
						
			// The alternate target gets its first animation through SetAnimation on track 0 rather
			// than through Initialize, and then follows the same end-time arithmetic.
			Spine.TrackEntry track = m_SpineSequence[index].m_AltTarget.state.SetAnimation(0, m_SpineSequence[index].m_InitialAnimationName, false);
			float endingTimer = m_Timer + track.Animation.Duration / m_SpineSequence[index].m_AltTarget.timeScale;
			
			for(int j = 0; j < m_SpineSequence[index].m_AddedAnimations.Length; j++)
			{
				Spine.TrackEntry nextTrack = m_SpineSequence[index].m_AltTarget.state.AddAnimation(0, m_SpineSequence[index].m_AddedAnimations[j].m_AnimationName, m_SpineSequence[index].m_AddedAnimations[j].m_Loop, track.Animation.Duration + m_SpineSequence[index].m_AddedAnimations[j].m_TimingOffest);
				endingTimer += (m_SpineSequence[index].m_AddedAnimations[j].m_TimingOffest + nextTrack.Animation.Duration) / m_SpineSequence[index].m_AltTarget.timeScale;
				track = nextTrack;
			}
			
			m_Duration = Mathf.Max(m_Duration, endingTimer);
			
			// Removing before adding leaves a single subscription of the handler on this state,
			// however often the element restarts.
			m_SpineSequence[index].m_AltTarget.state.Event -= OnSpineEvent;
			m_SpineSequence[index].m_AltTarget.state.Event += OnSpineEvent;
		}
	}
	
	private void StartFade(int index)
	{
		// The target is activated before the fade starts, and the sequence is kept running until
		// m_Timer plus the fade duration.
		m_FadeSequence[index].m_Target.gameObject.SetActive(true);
		m_FadeSequence[index].m_Target.StartFade(m_FadeSequence[index].m_FadeTo, m_FadeSequence[index].m_Duration, null);
		m_Duration = Mathf.Max(m_Duration, m_Timer + m_FadeSequence[index].m_Duration);
	}

	private void StartCrossFade(int index)
	{
		m_CrossFadeSequence[index].m_Target.gameObject.SetActive(true);
		m_CrossFadeSequence[index].m_Target.StartCrossFade(m_CrossFadeSequence[index].m_CrossFadeTo, m_CrossFadeSequence[index].m_Duration, null);
		m_Duration = Mathf.Max(m_Duration, m_Timer + m_CrossFadeSequence[index].m_Duration);
	}

	private void OnEnable()
	{
		if(m_PlayOnEnable)
		{
			Play();
		}
	}

	/// <summary>
	/// Runs the queued entries that are guaranteed or negatively timed, in queue order, then clears
	/// the queue. Entries that are neither are dropped unrun. m_Playing is cleared first so Update
	/// stops firing, and m_Timer is 0 while these actions run.
	/// </summary>
	public void EndSequence()
	{
		m_Playing = false;
		m_Timer = 0f;

		for(int i = 0; i < m_CurrentSequence.Count; i++)
		{
			if(m_CurrentSequence[i].m_Guarenteed || m_CurrentSequence[i].m_Timing < -Core.Util.EPSILON)
			{
				m_CurrentSequence[i].m_Action(m_CurrentSequence[i].m_Index);
			}
		}

		m_CurrentSequence.Clear();
	}

	/// <summary>
	/// Disabling the object mid-play ends the sequence, so guaranteed and negative-timed entries
	/// still run.
	/// </summary>
	private void OnDisable()
	{
		EndSequence();
	}

	private void Update()
	{
		if(m_Playing)
		{
			// Uses scaled time, so the sequence pauses while Time.timeScale is 0.
			m_Timer += Time.deltaTime;

			// Counts negative-timed entries, which Update never fires and never removes.
			int guarenteed = 0;

			for(int i = 0; i < m_CurrentSequence.Count; i++)
			{
				if(m_CurrentSequence[i].m_Timing < -Core.Util.EPSILON)
				{
					guarenteed++;
				}
				else if(m_Timer > m_CurrentSequence[i].m_Timing)
				{
					m_CurrentSequence[i].m_Action(m_CurrentSequence[i].m_Index);

					// The action may change the list; for example, a UnityEvent that calls
					// EndSequence clears it. Removal therefore only happens while the index is
					// still in range, and i-- keeps the loop from skipping the next entry.
					if(i < m_CurrentSequence.Count)
					{
						m_CurrentSequence.RemoveAt(i--);
					}
				}
			}

			// Ends once the longest timed effect is over and only negative-timed entries remain.
			// With a 0.3 s fade at timing 0 and an event at 1.0, the event fires after 1.0 s, the
			// queue empties, and the sequence ends on that frame.
			if(m_Timer > m_Duration && m_CurrentSequence.Count <= guarenteed)
			{
				EndSequence();
			}
		}
	}
}
