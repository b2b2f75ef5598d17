/*
 * An edit-mode component whose constructor, Initialize and RunOverride all have empty bodies.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatorOverrideScript : MonoBehaviour
{
    public AnimatorOverrideScript()
    {

    }

    public void Initialize()
    {

    }

    public void RunOverride(AnimatorOverrideController pAnimatorOverrideController, Object pFBXModel)
	{
	}
}
