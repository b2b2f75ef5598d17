/*
 * Moves the hero preview stage between a character-select spot and an inventory spot, and slides a
 * UI pillar alongside it with DOTween. Initialize must run first, because it caches both positions
 * and the pillar's two anchored targets that the move methods tween toward.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Object = UnityEngine.Object;

public class HeroPreviewStage : MonoBehaviour
{
    public Transform heroSpawnPoint;

    public Transform inventoryPosition;

    public Transform characterSelectPosition;

    public ParticleSystem floatingEmber;

    public PlayerCharacter hero;

    public Canvas pillarCanvas;

    public Image pillar;

    private Vector3 defaultCharacterSelectPosition;

    private Vector3 defaultInventorySelectPosition;

    private Vector2 __defaultPillarPosition;
    private Vector2 __inventoryPillarPosition;

    public void Initialize(bool pShowEmbers = true)
    {
        // Stored as values, so later moves of these marker transforms don't change the targets.
        defaultCharacterSelectPosition = characterSelectPosition.position;

        defaultInventorySelectPosition = inventoryPosition.position;

        ActivateFloatingEmber(pShowEmbers);

        pillarCanvas.worldCamera = CameraManager.Instance.bgCamera;

        RectTransform rt = pillar.transform as RectTransform;

        __defaultPillarPosition = rt.anchoredPosition;

        __inventoryPillarPosition = new Vector2();
        // The inventory pillar x is 242 left of the default, e.g. 100 becomes -142.
        __inventoryPillarPosition.x = __defaultPillarPosition.x - 242;
        __inventoryPillarPosition.y = __defaultPillarPosition.y;
        
    }

    public PlayerCharacter GetPreviewHero()
    {
        return hero;
    }

    public void MoveHeroToInventory(float time = 0f)
    {
        RectTransform rt = pillar.transform as RectTransform;
        // The pillar tween always takes one second, while the stage uses time; with the default of
        // 0 the stage tween finishes immediately.
        rt.DOAnchorPos(__inventoryPillarPosition, 1f);
        transform.DOMove(defaultInventorySelectPosition, time);
    }

    public void MoveHeroToCharacterSelect(float time = 0f)
    {
        RectTransform rt = pillar.transform as RectTransform;
        rt.DOAnchorPos(__defaultPillarPosition, 1f);

        transform.DOMove(defaultCharacterSelectPosition, time);
    }

    public void SetNewHero(BaseCharacter pHero)
    {
        // Direct cast: a character that is not a PlayerCharacter throws, and null is stored as is.
        hero = (PlayerCharacter) pHero;
    }
    public void ActivateFloatingEmber(bool pActivate = true)
    {
        floatingEmber.gameObject.SetActive(pActivate);
    }

}
