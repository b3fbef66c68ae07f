/*
 * Binds the settings controls to SettingsManager. Awake loads the current values and subscribes
 * each control to its setter. The restore button is interactable only while PurchaseManager is
 * initialized, checked on enable and after each purchase-status event. The public methods are
 * button targets that pass calls to the save, purchase and age-gate systems.
 */
using Pelrimex;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPage : MonoBehaviour
{
    [SerializeField] private Slider _musicSlider;
    [SerializeField] private Slider _seSlider;
    [SerializeField] private Toggle _stopIdlesToggle;
    [SerializeField] private Slider _bgDimSlider;
    [SerializeField] private Button _restorePurchase;
    
    private void Awake()
    {
        // The WithoutNotify setters keep the initial load from calling the setters back.
        _musicSlider.SetValueWithoutNotify(SettingsManager.MusicVolume);
        _seSlider.SetValueWithoutNotify(GlobalManager.SettingsManager.SoundEffectVolume);
        _stopIdlesToggle.SetIsOnWithoutNotify(GlobalManager.SettingsManager.StopIdles);
        _bgDimSlider.SetValueWithoutNotify(SettingsManager.BackgroundDim);

        _musicSlider.onValueChanged.AddListener(GlobalManager.SettingsManager.SetMusicVolume);
        _seSlider.onValueChanged.AddListener(GlobalManager.SettingsManager.SetSoundEffectVolume);
        _stopIdlesToggle.onValueChanged.AddListener(GlobalManager.SettingsManager.SetStopIdles);
        _bgDimSlider.onValueChanged.AddListener(GlobalManager.SettingsManager.SetBackgroundDim);

        // The restore button is shown on load. Later code only changes whether it is
        // interactable.
        if (_restorePurchase)
        {
            _restorePurchase.gameObject.SetActive(true);
        }
    }

    private void OnEnable()
    {
        if (!_restorePurchase)
        {
            return;
        }

        _restorePurchase.interactable = PurchaseManager.IsInitialized;

        // Subscribed here and removed in OnDisable, so handlers do not stack across enables.
        // Removing a handler that was never added is harmless.
        GlobalManager.PurchaseManager.OnPurchaseStatusChanged += OnPurchaseStatusChanged;
    }

    private void OnDisable()
    {
        GlobalManager.PurchaseManager.OnPurchaseStatusChanged -= OnPurchaseStatusChanged;
    }

    private void OnPurchaseStatusChanged()
    {
        if (!_restorePurchase)
        {
            return;
        }

        _restorePurchase.interactable = PurchaseManager.IsInitialized;
    }

    public void RestorePurchase()
    {
        GlobalManager.PurchaseManager.TryRestore();
    }
    
    public void UnlockAllLevels()
    {
        GlobalManager.SaveManager.UnlockAllLevels();
    }

    public void ResetGame()
    {
        GlobalManager.SaveManager.ClearAllSavedata();
    }
    
    public void ShowPrivacyPolicy()
    {
        StartCoroutine(ShowPrivacyPolicyAfterAgeGate());
    }

    private System.Collections.IEnumerator ShowPrivacyPolicyAfterAgeGate()
    {
        // The coroutine waits for the age gate to finish before checking the result.
        yield return GlobalManager.UnityGameServicesInitializer.AgeGate();

        // The page opens only if the age gate reports the user is old enough.
        if (GlobalManager.UnityGameServicesInitializer.OldEnough)
        {
            Application.OpenURL("https://www.studio.example/privacy-policy");
        }
    }
}
