/*
 * Carries a store product, its server store item, and the callbacks for success and failure.
 */
using UnityEngine;
using System;
using UnityEngine.Purchasing;
using ServerObjects;

namespace VALBEVIK
{
	class PurchaseOperation
	{
		public Action<Product, ServerObj_Response> onComplete; 
		public Action<Product, string, string> onFailure;
		public Product product;
		public GSStoreItems storeItem;
	}
}
