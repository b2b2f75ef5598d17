/*
 * Shows a screen-space radial menu that tracks a world object and keeps a stack of menu pages.
 * Show records the target and camera, fades in the dark backdrop, and starts __Show, which pushes
 * the page and spreads as many buttons as the page has entries around the menu centre. __Show then
 * animates the buttons in one by one. BtnAction_Cancel pops the top page and re-shows the one
 * below it without pushing it again, or calls Hide once the stack is empty. Each frame, Update
 * enables or disables the buttons from their condition values and moves the menu to follow the
 * target.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class RadialMenu : Singleton<RadialMenu>
{
	[Serializable]
	public class RadialMenuData
	{
        /// <summary>
        /// One button entry: its icon, the action run on click, and an optional shared value that
        /// must reach myConditionTarget before the button becomes interactable.
        /// </summary>
        [Serializable]
        public class RadialMenuButtonData 
        {
            public Sprite mySprite;
            public System.Action myDelegate;
            public Ref<float> myConditionVariable;
            public float myConditionTarget;

            public RadialMenuButtonData(System.Action pFunction, Sprite pSprite, Ref<float> pConditionVar, float pConditionTarget)
            {
                myDelegate = pFunction;
                mySprite = pSprite;
                myConditionVariable = pConditionVar;
                myConditionTarget = pConditionTarget;
            }
        }
	
		public List<RadialMenuButtonData> radialMenuButtonsList;

		public RadialMenuData()
		{
            radialMenuButtonsList = new List<RadialMenuButtonData>(); 
		}
	}

    /// <summary>
    /// The top of the page stack, which is the last page added, or null when no page is shown.
    /// </summary>
    public RadialMenuData CurrentRadialMenuData
    {
        get
        {
            RadialMenuData tempMenuData = null;
            if (radialMenusData.Count > 0)
            {
                tempMenuData = radialMenusData[radialMenusData.Count - 1];
            }

            return tempMenuData;
        }
    }

    public Transform CurrentObjectToFollow
    {
        get
        {
            return objectToFollow;
        }
    }

	public GameObject radialMenuGO;
	public GameObject buttonBackgroundGO;
	public Image radialBackground;
	public CanvasGroup blacknessBackground;
	public Button[] radialButons;

    public bool IsActive
    {
        get
        {
            return isActive;
        }
    }

	private bool isActive;

	private float angleBuffer;
	private float firstAngle;
 	private float middleAngle;
	private float lastAngle;

	private float distanceFromMiddle;

	private List<RadialMenuData> radialMenusData;
	private Transform objectToFollow;
	private Camera myCamera;

	private float width;
	private float height;

	private Tweener backgroundTweener;

    /// <summary>
    /// pIndex addresses the top page's list directly, so it must be below that page's entry count;
    /// only that many buttons are active.
    /// </summary>
    public void BtnAction_Click(int pIndex)
    {
        if (CurrentRadialMenuData != null)
        {
            CurrentRadialMenuData.radialMenuButtonsList[pIndex].myDelegate();
        }
    }

    public void BtnAction_Cancel()
    {
        // Pops the current page; with pAddMenu false, Show redraws the page now on top without
        // pushing it a second time.
        if(radialMenusData.Count > 0)
        {
            radialMenusData.RemoveAt(radialMenusData.Count - 1);
            
            if(radialMenusData.Count > 0)
            {
                Show(objectToFollow, myCamera, CurrentRadialMenuData, false);
            }
            else
            {
                Hide();
            }
        }
        else
        {
            Hide();
        }
    }

	public void Start()
	{
		blacknessBackground.alpha = 0f;

		// Hide runs before radialMenusData is created, which is why Hide checks it for null.
		Hide();

		// Determining dimensions
		lastAngle = Mathf.Atan2(radialButons[radialButons.Length -1].transform.localPosition.y, radialButons[radialButons.Length -1].transform.localPosition.x) * Mathf.Rad2Deg;
		firstAngle = Mathf.Atan2(radialButons[0].transform.localPosition.y, radialButons[0].transform.localPosition.x) * Mathf.Rad2Deg;

		angleBuffer = 360f - (lastAngle - firstAngle);
		distanceFromMiddle = Vector2.Distance(Vector2.zero, radialButons[0].transform.localPosition);
	
		middleAngle = lastAngle + angleBuffer/2f;

		radialMenusData = new List<RadialMenuData>();

		// width and height stay 0 without a RectTransform, which would pin the menu at the centre
		// in Update.
		RectTransform rectTrnsf = gameObject.GetComponent<RectTransform>();
		if(rectTrnsf != null)
		{
			width = rectTrnsf.sizeDelta.x;
			height = rectTrnsf.sizeDelta.y;
		}
	}

	public void Show(Transform pTransform, Camera pCamera, RadialMenuData pData, bool pAddMenu = true)
	{
		objectToFollow = pTransform;
		myCamera = pCamera;

		buttonBackgroundGO.SetActive(true);

        // The backdrop fades only while a gameplay is running; the previous fade is killed so two
        // tweens never fight over the alpha.
        if (Singleton<GameManager>.Instance.currentGameplay != null)
        {
            backgroundTweener.Kill();
            backgroundTweener = DOTween.To(() => blacknessBackground.alpha, (float x) => blacknessBackground.alpha = x, 1f, 0.8f);
        }


		StartCoroutine(__Show(pTransform, pData, pAddMenu));
	}
	public IEnumerator __Show(Transform pTransform, RadialMenuData pData, bool pAddMenu = true)
	{
        // Re-showing after a cancel passes false, so the stack keeps a single copy of each page.
        if (pAddMenu)
        {
            radialMenusData.Add(pData);
        }
		
		if (radialMenuGO != null)
		{
			radialMenuGO.transform.localPosition = myCamera.WorldToScreenPoint(pTransform.position + Vector3.up * 0.75f) - new Vector3(Screen.width/2, Screen.height/2, pTransform.position.z);

			if (radialBackground != null)
			{
				// Animation
				radialBackground.fillAmount = 0;
				// SetUpdate(true) runs these tweens on unscaled time, so they still play if the
				// game's time scale is reduced.
				DOTween.To(() => radialBackground.fillAmount, (float x) => radialBackground.fillAmount = x, 1f, 0.7f).SetUpdate(true);
				radialBackground.transform.DOKill();
				radialBackground.transform.localScale = Vector3.one  *0.01f;
				radialBackground.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutElastic).SetUpdate(true);
			}

			// Radial menu
			radialMenuGO.SetActive(true);
			isActive = true;

            if (pData != null && pData.radialMenuButtonsList != null)
            {
                int numberOfButtonsToActivate = pData.radialMenuButtonsList.Count;

                if (numberOfButtonsToActivate > 0)
                {
                    // Buttons are spread across the buffer and centred on middleAngle. Example
                    // with a 180 buffer, a 270 middle and 2 entries: the step is 90, button 0 goes
                    // to 315° and button 1 to 225°. The method expects no more entries than
                    // radialButons has.
                    float angleBetweenButtons = angleBuffer / numberOfButtonsToActivate;

                    for (int i = 0; i < numberOfButtonsToActivate; ++i)
                    {
                        float newAngle = middleAngle - (i * angleBetweenButtons) + ((numberOfButtonsToActivate - 1) * angleBetweenButtons * 0.5f);
                        Vector3 newPosition = new Vector3(distanceFromMiddle * Mathf.Cos(Mathf.PI * newAngle / 180f), distanceFromMiddle * Mathf.Sin(Mathf.PI * newAngle / 180f), 0f);

                        radialButons[i].transform.localPosition = newPosition;
                        // Buttons start almost invisible and are grown to full size by the
                        // staggered loop below.
                        radialButons[i].transform.localScale = Vector3.one * 0.01f;
                    }
                }

                // Activating buttons
                for (int i = 0; i < radialButons.Length; ++i)
                {
                    // Buttons beyond the page's entry count are hidden, so a page with fewer
                    // entries reuses the same pool.
                    if (i < numberOfButtonsToActivate)
                    {
                        radialButons[i].gameObject.SetActive(true);
                        radialButons[i].image.sprite = pData.radialMenuButtonsList[i].mySprite;
                    }
                    else
                    {
                        radialButons[i].gameObject.SetActive(false);
                    }
                }
                // Animating buttons
                for (int i = 0; i < numberOfButtonsToActivate; ++i)
                {
                    // WaitForSeconds counts scaled time, so scaling the delay by Time.timeScale
                    // keeps the gap between buttons near 0.1 real seconds.
                    yield return new WaitForSeconds(0.1f * Time.timeScale);
                    radialButons[i].transform.DOKill();
                    radialButons[i].transform.DOScale(Vector3.one * 1.15f, 0.2f).SetEase(Ease.OutElastic).SetUpdate(true);
                }
            }
		}
	}

	public void Hide()
	{
		if (radialMenuGO != null)
		{
			radialMenuGO.SetActive(false);
			isActive = false;
		}
        // This also clears every stacked page, so the next Show begins a fresh stack.
        if (radialMenusData != null)
        {
            radialMenusData.Clear();
        }
		
		buttonBackgroundGO.SetActive(false);

        if (Singleton<GameManager>.Instance.currentGameplay != null)
        {
            backgroundTweener.Kill();
            backgroundTweener = DOTween.To(() => blacknessBackground.alpha, (float x) => blacknessBackground.alpha = x, 0f, 0.4f);
        }
	}
	
	public void Update()
	{
        // The condition is checked every frame, so a button turns on as soon as its shared value
        // reaches the target. Example: value 3 against target 5 gives disabled, and value 5 gives
        // enabled. Entries without a condition are always enabled.
        if (CurrentRadialMenuData != null)
        {
            for (int i = 0; i < CurrentRadialMenuData.radialMenuButtonsList.Count; ++i)
            {
                if (CurrentRadialMenuData.radialMenuButtonsList[i].myConditionVariable != null)
                {
                    if (CurrentRadialMenuData.radialMenuButtonsList[i].myConditionVariable.value >= CurrentRadialMenuData.radialMenuButtonsList[i].myConditionTarget)
                    {
                        radialButons[i].interactable = true;
                    }
                    else
                    {
                        radialButons[i].interactable = false;
                    }
                }
                else
                {
                    radialButons[i].interactable = true;
                }
            }
        }

        if (objectToFollow != null && myCamera != null)
        {
            // The target's screen position is turned into a fraction of the screen and then mapped
            // onto this RectTransform's size, measured from its centre. The vertical fraction uses
            // a point 0.75 units above the target, the same offset __Show uses.
            float xPerc = myCamera.WorldToScreenPoint(objectToFollow.position).x / Screen.width;
            float yPerc = myCamera.WorldToScreenPoint(objectToFollow.position + Vector3.up * 0.75f).y / Screen.height;
            Vector3 newMenuPosition = new Vector3(width * xPerc - width / 2f, yPerc * height - height/2f);
            radialMenuGO.transform.localPosition = newMenuPosition;
        }
	}
}
