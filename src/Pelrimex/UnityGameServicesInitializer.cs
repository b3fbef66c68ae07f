using System.Collections;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex {
    /// <summary>
    /// Starts Unity Gaming Services and analytics, and holds the age gate that purchases and
    /// outside links wait on.
    /// </summary>
    public class UnityGameServicesInitializer : MonoBehaviour {
        // -1 while the player has not answered, then 1 for old enough and 0 for too young.
        private const string AgeGateKey = "AgeGate";

        [SerializeField] private AnalyticsManager _analyticsManager;
        [SerializeField] private GameObject _ageGatePanel;
        [SerializeField] private Button _oldEnoughButton;
        [SerializeField] private Button _tooYoungButton;

        public bool OldEnough => PlayerPrefs.GetInt(AgeGateKey, -1) == 1;

        private void Awake() {
            _oldEnoughButton.onClick.AddListener(() => Answer(1));
            _tooYoungButton.onClick.AddListener(() => Answer(0));
        }

        private void Start() {
            StartCoroutine(Initialize());
        }

        /// <summary>
        /// Waits for the services on the main thread, so analytics starts from there.
        /// </summary>
        private IEnumerator Initialize() {
            var initialization = UnityServices.InitializeAsync();
            while (!initialization.IsCompleted) {
                yield return null;
            }
            _analyticsManager.Initialize();
        }

        /// <summary>
        /// Shows the panel only until the player has answered once; the answer is kept for later
        /// sessions.
        /// </summary>
        public IEnumerator AgeGate() {
            _ageGatePanel.SetActive(PlayerPrefs.GetInt(AgeGateKey, -1) == -1);
            while (_ageGatePanel.activeSelf) {
                yield return null;
            }
        }

        private void Answer(int oldEnough) {
            PlayerPrefs.SetInt(AgeGateKey, oldEnough);
            _ageGatePanel.SetActive(false);
        }
    }
}
