/*
 * A panel that shows the remaining shield time every frame and raises Closed when it disappears.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShieldPopup : Panel {
    #region Delegates

        public delegate void ClosedEventHandler();
        
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event ClosedEventHandler Closed = delegate{};

    #endregion
    
    #region Public Members
    
        public Text textTimer;
    
    #endregion

    #region MonoBehaviour Methods

        public void Update() {
            TimeSpan timeLeft = Singleton<GameManager>.Instance.playerData.ShieldTimeLeft;
            // Zero or negative time leaves the text empty; positive time prints as an optional day
            // count followed by HH:mm:ss.
            if (timeLeft.TotalSeconds > 0) {
                string displayString = string.Empty;
                if (timeLeft.Days > 0) {
                    displayString = timeLeft.Days.ToString() + "D " ;
                }
                displayString += new System.DateTime(Math.Max(0, Singleton<GameManager>.Instance.playerData.ShieldTimeLeft.Ticks)).ToString("HH':'mm':'ss");
                textTimer.text = displayString;
            }
            else
                textTimer.text = string.Empty;
        }
        
        public override IEnumerator ScreenDidDisappear() {
            // Closed is raised before the base disappear sequence is returned.
            Closed();

            return base.ScreenDidDisappear();
        }

    #endregion
}
