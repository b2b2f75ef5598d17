/*
 * A shield warning panel with a live shield countdown and Cancel and Continue buttons. Each button
 * disables both buttons and pops the panel. Continue also sets WasContinued and raises Continued
 * once the pop completes, and Closed is raised whenever the panel disappears.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ShieldWarningPopup : Panel {
    #region Public Members

        public delegate void ClosedEventHandler();
        public delegate void ContinueEventHandler();
        
        public event ClosedEventHandler     Closed              = delegate{};
        public event ContinueEventHandler   Continued           = delegate{};
        
        public Text     textTimer;
        public Button   btnCancel;
        public Button   btnContinue;
        /// <summary>
        /// Set only by BtnAction_Continue, so Closed listeners can tell which button dismissed the
        /// popup.
        /// </summary>
        public bool     WasContinued { get; private set; }
        
    #endregion

    #region MonoBehaviour Methods

        public void Update() {
            TimeSpan timeLeft = Singleton<GameManager>.Instance.playerData.ShieldTimeLeft;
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
            Closed();

            return base.ScreenDidDisappear();
        }
        
        public void BtnAction_Cancel() {
            // Both buttons are disabled at once so a second tap cannot pop the screen twice.
            btnCancel.interactable = false;
            btnContinue.interactable = false;

            PopScreen();
        }
        
        public void BtnAction_Continue() {
            WasContinued = true;
            btnCancel.interactable = false;
            btnContinue.interactable = false;

            // The coroutine runs on MenuManager, so it keeps running even if popping disables this
            // panel's object.
            Singleton<MenuManager>.Instance.StartCoroutine(__Continue());
        }
        
        public IEnumerator __Continue() {
            yield return Singleton<MenuManager>.Instance.PopScreen(true);

            // Continued fires only after MenuManager's PopScreen coroutine has finished.
            Continued();
        }

    #endregion
}
