using System;
using UnityEngine;

using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing {
	// A sample game's inventory manager.
	// This class is just for demo purposes and not needed for IAP Unity integration.
	[AddComponentMenu("")]  // Hide in the component menu
	public class DemoInventory : MonoBehaviour {
		// We're done! Time to sell the player their item.
		// Give them the coins they've purchased.
		// We're doing this with debug logs, but the goods could be as elaborate as you wish.
		public void Fulfill(string productId) {
			switch (productId)
			{
				// Only this exact, case-sensitive product ID grants anything.
				case "100.gold.coins":
					Debug.Log("You Got Money!");
					break;
				// Any other ID, including null, is only logged and grants nothing.
				default:
					Debug.Log(String.Format("Unrecognized productId \"{0}\"", productId));
					break;
			}
		}
	}
}
