/*
 * Pools Text objects used as floating damage numbers. Start pre-creates
 * DEFAULT_NUMBER_OF_INDICATORS entries and hides the whole pool. GetIndicator reuses an inactive
 * entry or grows the pool by one, then a coroutine shows the text, punches its scale, floats it up
 * one unit, fades it out and deactivates it so it can be reused. Tweens use SetUpdate(true), so
 * they run independently of Time.timeScale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

using DG.Tweening;

public class DamageIndicatorManager : MonoBehaviour {

    public static int DEFAULT_NUMBER_OF_INDICATORS = 5;

    public List<Text> damageIndicatorPool;
    public Text damageIndicatorPrefab;

    static DamageIndicatorManager _instance;
    public static DamageIndicatorManager Instance {
        get {
            // Found lazily with FindObjectOfType; if none exists, it logs a message and returns
            // null.
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(DamageIndicatorManager)) as DamageIndicatorManager;
                if (_instance == null) {
                    Debug.Log("Could not locate a DamageIndicatorManager object. You must have exactly one DamageIndicatorManager in the scene.");
                }
            }
            return _instance;
        }
    }

    public void Start() {
        Initialize();
    }

    public void Initialize() {

        for (int i = 0; i < DEFAULT_NUMBER_OF_INDICATORS; i++) {
            CreateIndicator();
        }

        foreach (Text _indicator in damageIndicatorPool) {
            _indicator.gameObject.SetActive(false);
        }

    }

    public void OnDisable() {
    }

    public Text GetIndicator(Vector3 pPosition, string pText, Color pTextColor, float pDisplayTime = 0.4f) {

        Text _availableIndicator = null;
        bool _indicatorFound = false;

        for (int i = 0; i < damageIndicatorPool.Count; i++) {
            // The loop does not stop early, so the last inactive entry in list order is the one
            // used.
            if (damageIndicatorPool[i].gameObject.activeInHierarchy == false) {
                _indicatorFound = true;
                _availableIndicator = damageIndicatorPool[i];
            }
        }

        if (_indicatorFound == false) {
            _availableIndicator = CreateIndicator();
        }

        StartCoroutine(__GetIndicator(_availableIndicator, pPosition, pText, pTextColor, pDisplayTime));

        return _availableIndicator;
    }

    IEnumerator __GetIndicator(Text pObject, Vector3 pPosition, string pText, Color pTextColor, float pDisplayTime) {
        pObject.gameObject.SetActive(true);

        pObject.text = pText;
        // Setting the color here replaces the zero alpha left by the previous fade with the alpha
        // of pTextColor.
        pObject.color = pTextColor;

        pObject.transform.position = pPosition;
        pObject.transform.DOPunchScale(pObject.transform.localScale*1.2f, 0.3f).SetUpdate(true).WaitForCompletion();
        pObject.transform.DOMoveY(pObject.transform.position.y + 1, 1.2f).SetUpdate(true);

        // With the default 0.4, the sequence waits 0.3 s, fades for 0.8 s, waits 0.1 s and then
        // hides, about 1.2 s in total, which matches the 1.2 s rise.
        yield return new WaitForSeconds(pDisplayTime * 0.75f);
        yield return DOTween.To(() => pObject.color, x => pObject.color = x, new Color(pObject.color.r, pObject.color.g, pObject.color.b, 0), 0.8f).SetUpdate(true).WaitForCompletion();
        yield return new WaitForSeconds(pDisplayTime * 0.25f);
        pObject.gameObject.SetActive(false);
    }

    public Text CreateIndicator() {
        GameObject _indicatorGO = Instantiate(damageIndicatorPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
        // Passing false keeps the prefab's local transform under the manager.
        _indicatorGO.transform.SetParent(transform,false);

        Text _indicator = _indicatorGO.GetComponent<Text>();

        damageIndicatorPool.Add(_indicator);
        return _indicator;
    }
}
