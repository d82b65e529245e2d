/*
 * Spawns reward icons for hero pieces, currency, stamina or tokens, and tweens each one from the
 * centre of a parent toward a target RectTransform. Each public Create method loops quantity times
 * and instantiates one list item per pass. It hands that item's RectTransform to
 * ProcessNewSpawnedObect, which reparents, centres and scales it and then picks a tween by
 * FlyerAnimType. Both tween paths end in SequenceOver, which destroys the sprite.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;



public class SpriteFlyer : MonoBehaviour
{
#region DataStructures
    /// <summary>
    /// The value none spawns and centres the sprite but starts no tween, so nothing in this class
    /// destroys it.
    /// </summary>
    public enum FlyerAnimType{ none, BurstAndFlyToPoint, HeroPieceBuyAnim }
	#endregion
	
	
	
	
	
    public static void CreateFlyingHeroPiece(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity, GSCharacter c)
    {
        for(int i=0; i<quantity;i++)
        {
            // Each pass instantiates one hero-piece item, so quantity copies fly, and the full
            // quantity is also passed to each instance.
            RectTransform rt = listItem_HeroPiece.Instantiate(c, quantity, false, false).GetComponent<RectTransform>();
            SpriteFlyer.ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint);
        }
    }
        
  
    public static void CreateFlyingCurrencySprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity, int currencyType)
    {
        // The integer overload gives an index from 0 to 4. When currencyType is 2, the sprite at
        // that index uses currency type 42 instead, so with quantity 3 and index 4 no substitute
        // appears.
        int luckyGemType = UnityEngine.Random.Range(0, 5);

        for(int i=0; i<quantity;i++)
        {
            // For special purchase currency only.
            if (currencyType == 2 && i == luckyGemType)
            {
                RectTransform rt = listItem_GenericItem.InstantiateAsCurrency(42, 1).GetComponent<RectTransform>();
                SpriteFlyer.ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint);
            }

            else
            {
                RectTransform rt = listItem_GenericItem.InstantiateAsCurrency(currencyType, 1).GetComponent<RectTransform>();
                SpriteFlyer.ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint);
            }
        }
    }
    
    
    public static void CreateStaminaFlyingSprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity)
    {
		for(int i=0;i<quantity;i++)            
			SpriteFlyer.ProcessNewSpawnedObect( listItem_GenericItem.InstantiateWithSprite("Ico_Energy").GetComponent<RectTransform>(), flyAnim, aParent, rtTargetPoint);
    }

    
    public static void CreateQuickLootStaminaFlyingSprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity)
    {
		for(int i=0;i<quantity;i++)       
        {
            RectTransform rt = listItem_GenericItem.InstantiateWithSprite("UI_Eco_KitsuneToken").GetComponent<RectTransform>();
            // The item's label, if present, is disabled so only the token icon flies.
            Text currencyText = rt.GetComponentInChildren<Text>();

            if (currencyText != null)
                currencyText.enabled = false;
            
            SpriteFlyer.ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint);
        }
    }
    
    
    private static void ProcessNewSpawnedObect(RectTransform rt, FlyerAnimType flyAnim,  Transform aParent, RectTransform rtTargetPoint)
    {
        GameObject go = rt.gameObject;
        go.name = "flyingSprite";
        // These are reset after reparenting: centred anchors and pivot with a zero anchored
        // position put the sprite at the middle of aParent, scaled to 0.8.
        go.transform.SetParent( aParent);
        go.transform.localPosition = Vector3.zero;  
        go.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(0f, 0f);

        switch(flyAnim)
        {
            case FlyerAnimType.BurstAndFlyToPoint:
                SpriteFlyer.BurstAndFlyToPoint_NonEnumTest(rt, rtTargetPoint);     // tween pop and fly toward target end pos.
                break;
            
              case FlyerAnimType.HeroPieceBuyAnim:
                SpriteFlyer.HeroPieceBuyAnim(rt, rtTargetPoint);     // tween pop and fly toward target end pos.
                break;
        }
    }

    
    private static void BurstAndFlyToPoint_NonEnumTest(RectTransform rt, RectTransform rtTarget)
    {
        // Range(-2, 2) uses the integer overload, giving an offset of -2, -1, 0 or 1, while the
        // vertical offset is a float from -1.5 to 1.5 world units.
        float xRandomTarget = UnityEngine.Random.Range(-2, 2);
        float yRandomTarget = UnityEngine.Random.Range(-1.5f, 1.5f);
            
        Vector3 burstPosition = new Vector3(rt.transform.position.x + xRandomTarget, rt.transform.position.y + yRandomTarget, rt.transform.position.z);
        // An integer range divided by 100 gives a burst duration of 0.35 to 0.59 seconds.
        float randomSpeed = UnityEngine.Random.Range( 35, 60) / 100f;

        rt.DOMove( burstPosition, randomSpeed).SetEase(Ease.Linear).OnComplete
        (
            () =>
            {
                    // The second leg lasts 0.10 to 0.49 seconds; the move and the shrink share
                    // this duration, and the destroy hangs off the scale tween's completion.
                    float speed = UnityEngine.Random.Range( 10, 50) / 100f;

                    rt.DOMove( rtTarget.transform.position, speed).SetEase(Ease.InExpo);     
                    rt.DOScale( new Vector3(0.5f, 0.5f, 1f), speed).OnComplete
                    (
                        () => { 
                            SpriteFlyer.SequenceOver(rt);
                        }
                    );
            }
        );
    }
            
    private static void HeroPieceBuyAnim(RectTransform rt, RectTransform rtTarget)
    {
        // The flip and enlarge run over 0.4 seconds, while the zero-distance move below serves
        // only as a 0.4 second timer before the flight.
        rt.DORotate(new Vector3(0f, 180f, 0f ), 0.4f, RotateMode.Fast);
        rt.DOScale(new Vector3(1.4f, 1.4f, 1.4f), 0.4f);

        rt.DOMove( rt.transform.position, 0.4f).SetEase(Ease.Linear).OnComplete
        (
            () =>
            {
                float speed = UnityEngine.Random.Range( 10, 50) / 100f;

                rt.DOMove( rtTarget.transform.position, speed).SetEase(Ease.InExpo);     
                rt.DOScale( new Vector3(0.5f, 0.5f, 1f), speed).OnComplete
                (
                    () => { 
                        SpriteFlyer.SequenceOver(rt);
                    }
                );
            }
        );
    }
            
    
    private static void SequenceOver( RectTransform aTrans)
    {
        // Destroying the GameObject ends the sprite's life and leaves the target transform
        // untouched.
        Destroy(aTrans.gameObject);
    }
}
