/*
 * Touch and click handlers for scene objects that open menus, select cities or play a short
 * bounce. Every public handler first checks that the camera isn't panning and that there aren't
 * exactly two touches. A drag or a two-finger gesture ending on the object therefore does nothing.
 * The handlers hand the real work to the menu, camera and game manager singletons.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using Utilities;

namespace InteractableObjects {
    [RequireComponent(typeof(BoxCollider))]
    [ExecuteInEditMode]
    public class InteractableObject : EventTrigger {
        public void PlayScaleAnimation() {
            if (!CamMovementUtils.IsPanningCamera && Input.touchCount != 2) {
                StartCoroutine(_PlayScaleAnimation());
            }
        }
        /// <summary>
        /// Grows the object to 1.15 times its scale over 0.1 seconds and shrinks it back over
        /// another 0.1; a scale of 2 peaks at 2.3. Both ends are set exactly after each loop, so it
        /// always finishes at its starting scale. The component is disabled meanwhile, which
        /// doesn't stop this coroutine.
        /// </summary>
        IEnumerator _PlayScaleAnimation() {
            this.enabled = false;
            Vector3 originalScale = transform.localScale;
            Vector3 goalScale = originalScale * 1.15f;

            float duration = 0.1f;
            float t = 0.0f;
            while (t < duration) {
                transform.localScale = Vector3.Slerp(originalScale, goalScale, t / duration);
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            transform.localScale = goalScale;

            t = 0.0f;
            while (t < duration) {
                transform.localScale = Vector3.Slerp(goalScale, originalScale, t / duration);
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            transform.localScale = originalScale;
            this.enabled = true;
        }
        public void DisplaySpinIslandGame() {
            if (!CamMovementUtils.IsPanningCamera && Input.touchCount != 2) {
                MenuManager.Instance.DisplayBonusSpinIslandScreen();
            }
        }
        public void SelectMultiplayerCity() {
            if (!CamMovementUtils.IsPanningCamera && Input.touchCount != 2) {
                MultiplayerCity city = this.GetComponent<MultiplayerCity>();
                // Objects without a MultiplayerCity component are ignored.
                if (!city) { return; }
                // The player's own city opens the level editor picker when the dev editor flag is
                // on, and the castle builder otherwise. Anyone else's city opens an info window
                // instead.
                if (city.thisCityOwner.PlayerID == GameManager.Instance.playerData.PlayerID) {
                    if (GameManager.Instance.IsDevLevelEditorActive) {
                        MenuManager.Instance.DisplayLevelEditorLevelSelectWindow();
                    } else {
                        MenuManager.Instance.DisplayCastleBuilder(true, true);
                    }

				} else {
					// The window is only initialized inside the callback, once the named panel has
					// been loaded.
					MenuManager.Instance.PresentModalScreenWithScreenName("Panel_MultiplayerCityInfoWindow", (Panel loadedPanel) => {
						MultiplayerCityInfoWindow window = (MultiplayerCityInfoWindow)loadedPanel;
						window.Initialize(city.thisCityOwner);
					});
				}
            }
        }
        public void SelectMetaCity() {
            if (!CamMovementUtils.IsPanningCamera && Input.touchCount != 2) {
                // There is no null check here, so this handler must only be bound to objects that
                // carry a MetaMapCity.
                MetaMapCity city = this.GetComponent<MetaMapCity>();
                int cityID = city.cityID;

                CityStarLevel cityStarLevel = GameManager.Instance.playerData.GetCityStarLevel(cityID);
                // A city not yet unlocked gets the camera centered on it and is saved as the last
                // city played. The save is skipped when it is already the stored one.
                if (!cityStarLevel.unlocked) {
                    CameraManager.Instance.CenterOnPosition(city.transform.position, true);
                    int cityIDPlayedLastCached = GameManager.Instance.playerData.LoadLastCityPlayed();
                    if (cityIDPlayedLastCached != cityID) {
                        GameManager.Instance.playerData.SaveLastCityPlayed(cityID);
                    }
                }

                // The chosen city's level details are stored on the shared round data before
                // either window opens.
                GameManager.Instance.gameRoundData.curLevelDetails = GameManager.Instance.GetLevelDetails(city.cityID);
                LevelDetails curLevelDetails = GameManager.Instance.gameRoundData.curLevelDetails;

                // Locked when the player's level is below the level ID. Player level 4 against
                // level ID 5 shows the info popup, while level 5 opens the start window.
                bool isLocked = GameManager.Instance.playerData.PlayerLevel < curLevelDetails.levelID ? true : false;
                if (isLocked) {
                    CityInfoInterface citySelectPopup = (CityInfoInterface)Panel.LoadPanel("Panel_CityInfoPopup");
                    citySelectPopup.Initialize(curLevelDetails);
                    MenuManager.Instance.PresentModalScreen(citySelectPopup);
                } else {
                    // isLocked is always false in this branch.
                    MenuManager.Instance.DisplayLevelStartWindow(curLevelDetails, isLocked);
                }
            }
        }
        public void DisplayMetaMap(int metaMapZoneId) {
            if (!CamMovementUtils.IsPanningCamera && Input.touchCount != 2) {
                MenuManager.Instance.DisplayMetaMapMenu(metaMapZoneId);
            }
        }
        public void DisplayMetaMap() {
            if (!CamMovementUtils.IsPanningCamera && Input.touchCount != 2) {
                MenuManager.Instance.DisplayMetaMapMenu();
            }
        }
        public void DisplayMultiplayerMap() {
            if (!CamMovementUtils.IsPanningCamera && Input.touchCount != 2) {
                MenuManager.Instance.DisplayMultiplayerMapMenu();
            }
        }
    }
};
