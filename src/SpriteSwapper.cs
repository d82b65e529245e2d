/*
 * Assigns sprites to a UI Image by asset name, deferring the load until the static s_SpritesLoaded
 * flag, shared by all instances, is set. SetSprite(string) records the name; until loading is
 * allowed, OnEnable and Update retry each frame until SetSpriteInternal runs and sets
 * spriteSwapped. Sprites can also be assigned directly or cleared, with the texture released
 * through Resources.UnloadAsset.
 */
using UnityEngine;
using UnityEngine.UI;



public class SpriteSwapper : MonoBehaviour
{
    static private bool        s_SpritesLoaded         = false;

    public       string        loadOnStart             = "";
    public       Image         myImg;

	private      string        currentSprite;
	private      bool          spriteSwapped;
	private      bool          nativeSize;



	public static void SetSpritesLoaded(bool loaded)
	{
		Debug.Log( Core.Str.Build( "SpriteSwapper.SetSpritesLoaded() ", loaded.ToString() ) );
		s_SpritesLoaded = loaded;
	}



	// Events
	void Awake()
	{
		currentSprite = loadOnStart;

		myImg         = GetComponent<Image>();
	}
    
    void OnEnable()
    {
        // If the image's sprite was cleared since the last swap, resetting the flag makes the
        // stored name load again on enable.
        if ( spriteSwapped && myImg.sprite == null )
			spriteSwapped = false;
        
        if ( s_SpritesLoaded && !spriteSwapped && !Core.Str.IsEmpty(currentSprite) )
			SetSpriteInternal(currentSprite);
        
    }

	void Update()
    {
        // Polling runs every frame but does work only once per pending name, because
        // SetSpriteInternal sets spriteSwapped.
        if ( s_SpritesLoaded && !spriteSwapped && !Core.Str.IsEmpty(currentSprite) )
			SetSpriteInternal(currentSprite);
    }




	// Functions
	public void SetSprite( string s, bool setNativeSize=false )
	{
		currentSprite = s;
		nativeSize    = setNativeSize;

        if ( s_SpritesLoaded )
			SetSpriteInternal(currentSprite);
		else
			spriteSwapped = false;
    }


	private void SetSpriteInternal( string s )
    {
		// The flag is set before loading, so a missing Image or a failed load is logged once
		// rather than every frame.
		spriteSwapped = true;

        if ( myImg==null )
            myImg = GetComponent<Image>();

        if ( myImg==null )
        {
            Debug.LogError( Core.DebugUtil.GetScenePath(gameObject) + ".SpriteSwapper.SetSpriteInternal: no Image component found ", this );
            return;
        }

		if ( string.IsNullOrEmpty(s) )
		{
			UnloadSprite();
			return;
		}


		Sprite sprite = DMBundleUtil.LoadAsset<Sprite>(s);

        if ( sprite==null )
        {
            Debug.LogError( Core.Str.Build(     Core.DebugUtil.GetScenePath( gameObject ), 
												".SpriteSwapper.SetSprite: Failed loading ",
												s,
												" bundle ",
												DMBundleUtil.GetBundleNameForAsset(s),
												" is not loaded" ),
                            this );
            return;
        }

        
        myImg.sprite = sprite;

        if ( nativeSize )
			myImg.SetNativeSize();
    }
	

	public void UnloadSprite()
	{
		// Clearing the name stops Update and OnEnable from loading it again.
		currentSprite = null;

        if ( myImg==null )
            myImg = GetComponent<Image>();

        if ( myImg==null )
        {
            Debug.LogError( Core.DebugUtil.GetScenePath(gameObject) + ".SpriteSwapper.SetSprite: no Image component found ", this );
            return;
        }

        if ( myImg.sprite==null )
            return;

		Resources.UnloadAsset(myImg.sprite.texture);

        myImg.sprite = null;
	}


    
    public void SetSprite( Sprite aSprite, bool setNativeSize=false )
    {
		// Clearing the stored name keeps the deferred loader from later replacing this directly
		// assigned sprite.
		currentSprite = null;
		nativeSize    = setNativeSize;

        if ( myImg==null )
            myImg = GetComponent<Image>();

        if ( myImg==null )
        {
            Debug.LogError( Core.DebugUtil.GetScenePath(gameObject) + ".SpriteSwapper.SetSprite: no Image component found ", this );
            return;
        }

        myImg.sprite = aSprite;

        if ( nativeSize )
			myImg.SetNativeSize();
    }



	private void OnDestroy()
	{
		if ( myImg!=null )
		{
			myImg.sprite = null;
			myImg        = null;
		}
	}
}
