/*
 * An edit-mode tool that walks a GameObject's hierarchy depth-first and restyles the UISprite and
 * UILabel children whose name matches, or every child when no name is given. Each styling argument
 * has its own value meaning "leave unchanged", which is checked for each child.
 */
using System;
using UnityEngine;

[System.Serializable]
[ExecuteInEditMode]
public class SetAllChildObjectsScript : MonoBehaviour
{
	public GameObject parentGameObject;
	public GameObject motherGameObjectRef;
	public bool isMotherGameObjectRefSet;


	public SetAllChildObjectsScript()
    {
    }


	private void Awake()
	{
		if (gameObject == null)
		{
			Debug.LogError("SetAllChildObjectsScript must be attached to a GameObject");
		}
	}

	/// <summary>
	/// This reaches every descendant, not just the direct children. For pObjectName, pRenameString
	/// and pSpriteName, string.Empty means no filter or no change. pLocalScale uses Vector3.zero
	/// for this, pLocalRotation uses -Vector3.one, and pScaleMod only applies above zero.
	/// </summary>
	public void SetChildGameObjects(	GameObject pGameObject,
										string pObjectName,
										string pRenameString,
										int pDepthMod,
										float pScaleMod,
		                                Vector3 pLocalScale,
		                                Vector3 pLocalRotation,
		                                UIAtlas pAtlas,
		                                string pSpriteName,
		                                Color pColor,
		                                GameObject pFont)
	{
		for (int i = 0; i < pGameObject.transform.childCount; i++)
		{
			Transform lChild = pGameObject.transform.GetChild(i);

			if (lChild != null)
			{
				// A child whose name does not match only skips its own changes, and its children
				// are still visited below.
				if (pObjectName == string.Empty || pObjectName == lChild.gameObject.name)
				{
					UISprite lSprite = lChild.gameObject.GetComponent<UISprite>();

					if (lSprite != null)
					{
						// Depth is shifted rather than set, so a pDepthMod of 2 turns depth 5 into
						// 7.
						lSprite.depth += pDepthMod;
						if (pScaleMod > 0)
						{
							// The scale comes from the sprite's inner rect in its current atlas,
							// so a width of 40 with a pScaleMod of 0.5 gives x = 20. The z value
							// is kept.
							float x = (lSprite.atlas.GetSprite(lSprite.spriteName).inner.width * pScaleMod);
							float y = (lSprite.atlas.GetSprite(lSprite.spriteName).inner.height * pScaleMod);
							float z = lSprite.transform.localScale.z;
							lSprite.transform.localScale = new Vector3(x, y, z);
						}
						if (pLocalRotation != -Vector3.one)
						{
							lSprite.transform.localEulerAngles = pLocalRotation;
						}
						// This runs after the pScaleMod step, so a non-zero pLocalScale overrides
						// that computed scale.
						if (pLocalScale != Vector3.zero)
						{
							lSprite.transform.localScale = pLocalScale;
						}
						if (pAtlas != null)
						{
							lSprite.atlas = pAtlas;
						}
						// The atlas swap above runs first, so the sprite name is only applied if
						// it exists in the new atlas.
						if (pSpriteName != string.Empty && lSprite.atlas.spriteList.Find(element => element.name == pSpriteName) != null)
						{
							lSprite.spriteName = pSpriteName;
						}
					}

					UILabel lText = lChild.gameObject.GetComponent<UILabel>();

					if (lText != null)
					{
						if (pRenameString != string.Empty)
						{
							lText.gameObject.name = pRenameString;
						}
						if (pLocalScale != Vector3.zero)
						{
							lText.transform.localScale = pLocalScale;
						}
						lText.depth += pDepthMod;
						// Every matching label gets pFont's UIFont, with no value to skip it.
						UIFont lMyFont = pFont.GetComponent<UIFont>();
						lText.font = lMyFont;
					}
				}
				if (lChild.gameObject.transform.childCount > 0)
				{
					SetChildGameObjects(lChild.gameObject,
										pObjectName,
										pRenameString,
										pDepthMod,
										pScaleMod,
	                                    pLocalScale,
	                                    pLocalRotation,
	                                    pAtlas,
	                                    pSpriteName,
		                                pColor,
		                                pFont);
				}
			}
		}
	}
}
