/*
 * Lets a pointer drag spin a model around the world Y axis through its own position. The spin then
 * coasts to a stop, waits, and turns back to the starting rotation. The pointer overrides, called
 * by Unity's event system, only switch a state value. Update runs the step for that state each
 * frame: Rotating becomes InertiaRotation on release, then SnapBack once the coast slows, then
 * Idle when the start rotation is reached. A tap while Idle plays the "Win" animation and invokes
 * OnPointerClickAction.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Swipe to rotate the object about the Y axis and have the models ease out once released
/// Single Finger Tap will trigger and animation
/// Once the object has been rotated, it will slerp back
/// </summary>
public class RotateThrow : EventTrigger
{
    const float SNAP_BACK_DELAY = 3.0f;

    public CharacterData characterData { get; private set; }

    public float rotationSpeed;
    public float inertiaSpeed;

    ModelAnimationControl __animControl;
    RotationState __state;
    float __speedDumping;
    float __snapBackDelay;
    float __currentRotationSpeed;
    Quaternion __originalRotation;

    public bool IsInteractable;

    public Action<RotateThrow> OnPointerClickAction;

    enum RotationState
    {
        Idle,
        Rotating,
        InertiaRotation,
        SnapBack
    }

    void Start()
    {
        IsInteractable = true;

        // These assignments replace any values set in the Inspector. inertiaSpeed ends up used as
        // the snap-back rate.
        rotationSpeed = 10f;
        inertiaSpeed = 5f;

        __animControl = gameObject.GetComponentInChildren<ModelAnimationControl>();
        __state = RotationState.Idle;
        __speedDumping = .8f;
        __snapBackDelay = SNAP_BACK_DELAY;
        // The rotation captured at Start is the target the snap-back returns to.
        __originalRotation = transform.rotation;

        PlayerCharacter playerCharacter = GetComponent<PlayerCharacter>();
        if (playerCharacter != null)
        {
            characterData = playerCharacter.myCharacterData;
        }
    }

    void Update()
    {     
        switch (__state)
        {
            case RotationState.Rotating:
                Rotate();
                break;

            case RotationState.InertiaRotation:
                RotateWithInertia();
                break;

            case RotationState.SnapBack:
                SnapBack();
                break;

            case RotationState.Idle:
                break;
        }
    }

    void Rotate()
    {
        float mouseX = -UnityEngine.Input.GetAxis("Mouse X");
        // Each frame, the turn in degrees is the negated Mouse X axis times rotationSpeed. The
        // last frame's value becomes the starting speed of the coast.
        __currentRotationSpeed = mouseX * rotationSpeed;
        transform.RotateAround(transform.position, Vector3.up, __currentRotationSpeed);
    }

    void SnapBack()
    {
        // The three-second wait counts down only in SnapBack and is reset to SNAP_BACK_DELAY only
        // when a drag begins.
        __snapBackDelay -= Time.deltaTime;

        if (__snapBackDelay > 0.0f)
            return;

        // Slerping by a fraction of the remaining gap each frame slows down as the gap closes.
        // Unity's Quaternion equality is approximate, which is what lets the state reach Idle.
        transform.rotation = Quaternion.Slerp(transform.rotation, __originalRotation, Time.deltaTime * inertiaSpeed);

        if (transform.rotation == __originalRotation)
        {
            __state = RotationState.Idle;
        }
    }

    void RotateWithInertia()
    {
        // Speed shrinks by 0.8 each frame. Starting from 5 degrees, it takes 18 frames to fall to
        // 0.1 or below (5 × 0.8^18 ≈ 0.09), after which the snap-back begins.
        __currentRotationSpeed *= __speedDumping;
        transform.RotateAround(transform.position, Vector3.up, __currentRotationSpeed);

        if (__currentRotationSpeed >= -0.1f && __currentRotationSpeed <= 0.1f)
        {
            __currentRotationSpeed = 0;
            __state = RotationState.SnapBack;
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (!IsInteractable)
            return;

        // Taps count only while Idle, so none register during a spin, coast or snap-back.
        if (__animControl != null && __state == RotationState.Idle)
        {
            __animControl.PlayCrossfadeAnim("Win", false, null, 0f, -1f);

            if (OnPointerClickAction != null)
                OnPointerClickAction(this);
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (!IsInteractable)
            return;

        base.OnBeginDrag(eventData);

        __state = RotationState.Rotating;
        __snapBackDelay = SNAP_BACK_DELAY;
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (!IsInteractable)
            return;

        // A release during a drag starts the coast. A release in any other state stops the model
        // where it is, cancelling a coast or snap-back.
        __state = __state == RotationState.Rotating ? RotationState.InertiaRotation : RotationState.Idle ;
    }

}
