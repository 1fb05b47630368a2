// Stand-in for the Prime31 Google In-App Billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo) and P31RestKit's Utils.logObject. No store is reachable: billing is supported, the
// inventory holds nothing owned, and a purchase fails as cancelled by the user (response -1005) unless a
// test has set the next purchase to succeed. Every result event fires on a later frame.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Prime31 {
	public static class GoogleIAB {
		const int BILLING_RESPONSE_RESULT_USER_CANCELED = -1005;

		static bool logging = false;
		static bool nextPurchaseSucceeds = false;

		/// <summary>
		/// Test-only switch: only a test's own call may set it (nothing in the game or the host calls
		/// it). With true, the next purchaseProduct succeeds; the switch then falls back to false.
		/// </summary>
		public static void SetNextPurchaseResult( bool succeed ) {
			nextPurchaseSucceeds = succeed;
		}

		public static void enableLogging( bool shouldEnable ) {
			logging = shouldEnable;
		}

		// The stand-in's purchases carry no real signature, so nothing is verified.
		public static void setAutoVerifySignatures( bool shouldVerify ) {
			Log( "setAutoVerifySignatures " + shouldVerify );
		}

		public static void init( string publicKey ) {
			Log( "init" );
			Host.Later( GoogleIABManager.billingSupported );
		}

		public static void unbindService() {
			Log( "unbindService" );
		}

		public static void queryInventory( string[] skus ) {
			Log( "queryInventory " + string.Join( ",", skus ) );
			Host.Later( () => GoogleIABManager.queryInventorySucceeded( new List<GooglePurchase>(), new List<GoogleSkuInfo>() ) );
		}

		public static void purchaseProduct( string sku ) {
			Log( "purchaseProduct " + sku );
			bool succeed = nextPurchaseSucceeds;
			nextPurchaseSucceeds = false;
			if( succeed ){
				GooglePurchase purchase = NewPurchase( sku );
				Host.Later( () => GoogleIABManager.purchaseSucceeded( purchase ) );
			}else{
				Host.Later( () => GoogleIABManager.purchaseFailed( "User cancelled.", BILLING_RESPONSE_RESULT_USER_CANCELED ) );
			}
		}

		public static void consumeProduct( string sku ) {
			Log( "consumeProduct " + sku );
			GooglePurchase purchase = NewPurchase( sku );
			Host.Later( () => GoogleIABManager.consumePurchaseSucceeded( purchase ) );
		}

		public static void consumeProducts( string[] skus ) {
			foreach( string sku in skus ) consumeProduct( sku );
		}

		static GooglePurchase NewPurchase( string sku ) {
			JObject json = new JObject();
			json["orderId"] = "GPA." + Guid.NewGuid().ToString( "N" );
			json["productId"] = sku;
			json["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			return new GooglePurchase( sku, json.ToString( Formatting.None ), "stand-in-signature" );
		}

		static void Log( string s ) {
			if( logging ) Debug.Log( "GoogleIAB: " + s );
		}
	}

	public static class GoogleIABManager {
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		// Raised by GoogleIAB, as the native side's answers would be.
		internal static void billingSupported() {
			if( billingSupportedEvent != null ) billingSupportedEvent();
		}

		internal static void queryInventorySucceeded( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus ) {
			if( queryInventorySucceededEvent != null ) queryInventorySucceededEvent( purchases, skus );
		}

		internal static void purchaseSucceeded( GooglePurchase purchase ) {
			if( purchaseSucceededEvent != null ) purchaseSucceededEvent( purchase );
		}

		internal static void purchaseFailed( string error, int response ) {
			if( purchaseFailedEvent != null ) purchaseFailedEvent( error, response );
		}

		internal static void consumePurchaseSucceeded( GooglePurchase purchase ) {
			if( consumePurchaseSucceededEvent != null ) consumePurchaseSucceededEvent( purchase );
		}
	}

	public class GooglePurchase {
		public string productId { get; private set; }
		public string originalJson { get; private set; }
		public string signature { get; private set; }

		internal GooglePurchase( string productId, string originalJson, string signature ) {
			this.productId = productId;
			this.originalJson = originalJson;
			this.signature = signature;
		}
	}

	public class GoogleSkuInfo {
		internal GoogleSkuInfo() {
		}
	}

	public static class Utils {
		// Writes the object as indented JSON to the log.
		public static void logObject( object obj ) {
			Debug.Log( JsonConvert.SerializeObject( obj, Formatting.Indented ) );
		}
	}
}
