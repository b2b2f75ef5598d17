/*
 * Shows the player's remaining shield time as a clickable timer that opens the shield shop. The
 * text refreshes every frame and on each ShieldTimeChanged event. When the time left is greater
 * than at the last refresh, a particle burst, a bloop and a sound play. Start and OnEnable reset
 * previousTimeLeft, so time added while the bar was disabled does not trigger the effect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

using TMPro;

public class ShieldBar : MonoBehaviour {
    #region Public Members

        public TextMeshProUGUI  textTimer;
    
    #endregion

    #region Private Members
    
        /// <summary>
        /// Shield time seen at the last refresh; UpdateUI compares against it to detect an
        /// increase.
        /// </summary>
        private TimeSpan        previousTimeLeft;
    
    #endregion

    #region MonoBehaviour Methods
    
        public void Start() {
            Singleton<GameEventManager>.Instance.Subscribe(GameEventType.ShieldTimeChanged, OnShieldTimeChanged);
            
            previousTimeLeft = Singleton<GameManager>.Instance.playerData.ShieldTimeLeft;
            
            UpdateUI();
        }

        public void OnEnable() {
            previousTimeLeft = Singleton<GameManager>.Instance.playerData.ShieldTimeLeft;
        }

        public void Update() {
            UpdateUI();
        }

        public void OnDestroy() {
            // When GameEventManager is already gone there is nothing to unsubscribe from, so the
            // method returns early.
            if (Singleton<GameEventManager>.Instance == null)
                return;

            Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.ShieldTimeChanged, OnShieldTimeChanged);
        }

        public void BtnAction_OnClick() {
            
            Singleton<MenuManager>.Instance.DisplayShieldShopWindow();
        }

    #endregion

    #region Event Responses
    
        private void OnShieldTimeChanged(GameEventData gameEventData) {
            UpdateUI();   
        }
    
    #endregion

    #region Display

        private void UpdateUI() {
            TimeSpan timeLeft = Singleton<GameManager>.Instance.playerData.ShieldTimeLeft;
            // Example: a previous value of 1 hour and a current value of 25 hours plays the
            // effect, while a normal countdown never does because the time only shrinks.
            if (timeLeft > previousTimeLeft)
                PlayAudioAndParticleEffects(ParticleEffectType.StarExplosion_Small, "SFX_UpgradeAdded");

            // Zero time still prints as 00:00:00; only negative time shows "Not Active".
            if (timeLeft.Ticks >= 0) {
                string displayString = string.Empty;
                if (timeLeft.Days > 0) {
                    displayString = timeLeft.Days.ToString() + "D " ;
                }
                // Days are printed separately because the DateTime format shows only the hours
                // within a day; 1 day 2 h 3 m 4 s gives "1D 02:03:04".
                displayString += new System.DateTime(Math.Max(0, Singleton<GameManager>.Instance.playerData.ShieldTimeLeft.Ticks)).ToString("HH':'mm':'ss");
                textTimer.text = displayString;
            }
            else
                textTimer.text = "Not Active";

            previousTimeLeft = timeLeft;
        }

        public void PlayAudioAndParticleEffects(ParticleEffectType particleEffectType, string soundEffectName) {
                
            // Effects are skipped while the bar is inactive in the hierarchy.
            if (gameObject.activeInHierarchy) {
            
                Vector3 worldPos = CameraManager.Instance.uiCamera.WorldToScreenPoint(textTimer.transform.position);
                Vector3 screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
                Singleton<ParticleManager>.Instance.StartParticleEffect(particleEffectType, screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT));
                
                Singleton<MenuManager>.Instance.BloopObject(textTimer.gameObject, 1.15f);

                Singleton<AudioManager>.Instance.PlaySFXClip(Singleton<GameManager>.Instance.sfxContainer.GetClip(soundEffectName), AudioPriority.Menu);
            }
        }
    
    #endregion
    
}
