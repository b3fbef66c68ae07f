using System;
using AppStore;
using UnityEngine;

namespace Pelrimex {
    /// <summary>
    /// The one product that opens every world after the first. Whether it is purchased comes from
    /// the store alone.
    /// </summary>
    public class PurchaseManager : MonoBehaviour {
        public static bool HasPurchased { get; private set; }
        public static bool IsInitialized { get; private set; }

        public event Action OnPurchaseStatusChanged;

        /// <summary>
        /// Asks the store for a purchase made before, e.g. on another install.
        /// </summary>
        private void Start() {
            IsInitialized = true;
            TryRestore();
        }

        public void TryPurchase() {
            SetPurchased(Store.Purchase());
        }

        public void TryRestore() {
            SetPurchased(Store.Restore());
        }

        private void SetPurchased(bool purchased) {
            HasPurchased = purchased;
            Debug.Log(purchased ? "Purchased" : "Not purchased");
            OnPurchaseStatusChanged?.Invoke();
        }
    }
}
