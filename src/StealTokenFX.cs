/*
 * Plays a Spine steal-token effect in a success or failure variant, each showing one text label,
 * and schedules its own destruction after the effect lifetime.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;



public class StealTokenFX : MonoBehaviour
{
	#pragma warning disable 0649
    public SkeletonAnimation skeletonAnimation;
    public GameObject heroMask;
    public SpriteSwapper heroSprite;
    public Text aboveText;
    public Text onTopText;
	#pragma warning restore 0649



	#region public methods
    public void PlaySuccess(string text, string heroImage)
    {
        gameObject.SetActive( true );
        skeletonAnimation.AnimationName = "Steal_Token";

        // Success shows the hero image behind the mask along with the upper text; failure hides
        // both and uses the on-top text.
        heroMask.SetActive( true );

        heroSprite.SetSprite( heroImage );

        aboveText.gameObject.SetActive( true );
        aboveText.text = text;

        onTopText.gameObject.SetActive( false );

        // Either call destroys the whole object, so each instance plays only once.
        Destroy( gameObject, GameUtil.CalculateEffectLifetime(gameObject) );
    }

    public void PlayFailure(string text)
    {
        gameObject.SetActive( true );
        skeletonAnimation.AnimationName = "Steal_Token_Failed";

        heroMask.SetActive( false );

        aboveText.gameObject.SetActive( false );

        onTopText.gameObject.SetActive( true );
        onTopText.text = text;

        Destroy( gameObject, GameUtil.CalculateEffectLifetime(gameObject) );
    }
	#endregion
}
