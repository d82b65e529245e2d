/*
 * Shows a rotating loading screen built from prefabs in Resources under this object. Start picks a
 * random or fixed index and loads it. UpdateScreen unloads textures from existing images and
 * renderer materials, destroys the old children, instantiates the new prefab and schedules the
 * next switch in real time. Once that time passes, Update steps forward to the next screen that is
 * unseen or allows repeats.
 */
using System;
using Core;
using UnityEngine;

public class LoadingScreenSet : MonoBehaviour
{
	[Serializable]
	public class LoadingScreen
	{
		/// <summary>
		/// Not serialized, so it starts false on every run.
		/// </summary>
		[NonSerialized]
		public bool m_Seen = false;
		
		public string m_PrefabPath = Str.EMPTY;
		public float m_Duration = 15.0f;
		public bool m_AllowRepeat = true;
	}

	public LoadingScreen[] m_ScreenSet = new LoadingScreen[0];

	public int m_StartIndex = -1;
	int m_Index = 0;
	float m_SwitchTime = -1f;

	void Start()
	{
		// A negative start index picks at random.
		m_Index = m_StartIndex < 0 ? UnityEngine.Random.Range( 0, m_ScreenSet.Length ) : m_StartIndex;
		UpdateScreen();
	}

	void UpdateScreen()
	{
		if( m_ScreenSet.Length == 0 )
			return;

		// The modulo wraps any index, e.g. index 5 with 3 screens shows screen 2.
		LoadingScreen screen = m_ScreenSet[m_Index%m_ScreenSet.Length];
		RectTransform prefab = Resources.Load<RectTransform>( screen.m_PrefabPath );
		if( prefab == null ) {
			Debug.LogError( Str.Build( "LoadingScreenSet.UpdateScreen() Could not find screen ", screen.m_PrefabPath) );
			return;
		}

		// service cleanup of any old load screen assets
		UnityEngine.UI.Image[] uiChildren = GetComponentsInChildren<UnityEngine.UI.Image>();
		foreach( UnityEngine.UI.Image ui in uiChildren ) {
			if( ui.mainTexture != null ) {
				Resources.UnloadAsset( ui.mainTexture );
			}
			Destroy( ui );
		}

		Renderer[] rendererChildren = GetComponentsInChildren<Renderer>();
		foreach( Renderer r in rendererChildren ) {
			foreach( Material mat in r.materials ) {
				if( mat.mainTexture != null ) {
					Resources.UnloadAsset( mat.mainTexture );
				}
				DestroyImmediate( mat );
			}
		}
		
		foreach( Transform child in transform )
			Destroy( child.gameObject );

		Resources.UnloadUnusedAssets();
		RectTransform instance = Instantiate( prefab, transform, false );
		
		if( screen.m_Duration > 0.0f ) {
			m_SwitchTime = Time.realtimeSinceStartup + screen.m_Duration;
		}
		else {
			// A duration of zero or less keeps this screen until it is replaced, since Update
			// ignores a non-positive switch time.
			m_SwitchTime = -1f;
		}
		screen.m_Seen = true;
	}

	void Update()
	{
		if( m_SwitchTime > 0.0f && Time.realtimeSinceStartup > m_SwitchTime ) {
			// If every other screen is seen and disallows repeats, or there is only one screen,
			// nothing switches and the check repeats every frame.
			for( int i = 1; i < m_ScreenSet.Length; ++i ) { // start at i = 1 to avoid selecting the same screen as current one
				int index = ( m_Index + i ) % m_ScreenSet.Length;
				LoadingScreen screen = m_ScreenSet[index];
				if( !screen.m_Seen || screen.m_AllowRepeat ) {
					m_Index = index;
					UpdateScreen();
					break;
				}
			}
		}
	}
}
