using UnityEngine;

/// <summary>
/// The shop's purchases. Its object lives across a restart (StartSceneManager keeps it); the
/// purchases themselves (BuyIAP, BuyItem, BoxBought, OnPurchase) belong to the shop.
/// </summary>
public class ShopPurchaseManager : Singleton<ShopPurchaseManager>
{
}
