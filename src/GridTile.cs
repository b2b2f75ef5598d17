/*
 * One cell of a placement grid that holds its tile and room IDs, a half-transparent highlight
 * sprite, and at most one occupying PlaceableObject, which placeables read and set while dragged.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class GridTile : MonoBehaviour {
    public int tileID;
    public int playerRoomID;
    public Vector3 localPosition;
    public Vector3 localRotation;
    public GameObject tileMarker;
    public Image tileSprite;

    /// <summary>
    /// Null means free; changed only by SetAsOccupied and reset by Initialize.
    /// </summary>
    private PlaceableObject occupyingObject;

    #region Properties
    public Vector3 LocalPosition {
        get {
            return transform.localPosition;
        }
    }

    public Vector3 WorldPosition {
        get {
            return transform.position;
        }
    }

    public bool IsOccupied {
        get {
            return (occupyingObject != null);
        }
    }

    public bool IsShowing {
        get {
            return tileSprite.enabled;
        }
        set {
            tileSprite.enabled = value;
        }
    }
    #endregion // Properties

    public void Initialize(int pTileID, int pPlayerRoomID, Vector3 pPos, Transform pParentRoom, Vector3 pRot = new Vector3()) {
        tileID        = pTileID;
        playerRoomID  = pPlayerRoomID;
        transform.parent = pParentRoom;
        transform.localPosition = pPos;

        transform.eulerAngles = pRot;
        occupyingObject = null;

        HighlightTile(Color.white);
    }

    public void HighlightTile(Color pColor) {
        // Alpha is forced to 0.5 whatever the input colour's alpha.
        tileSprite.color = new Color(pColor.r, pColor.g, pColor.b, 0.5f);
    }

    public void SetSpriteHeight(float pHeight, bool pWorldCoords = true) {
        if (pWorldCoords) {
            tileSprite.transform.position = new Vector3(transform.position.x, pHeight, transform.position.z);
        } else {
            tileSprite.transform.localPosition = new Vector3(tileSprite.transform.localPosition.x, pHeight, tileSprite.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Claims only a free tile and releases only for the current occupant: a second object claiming
    /// an occupied tile gets false and the first keeps it.
    /// </summary>
    public bool SetAsOccupied(PlaceableObject placeableObject, bool pIsOccupied) {
        if (pIsOccupied && occupyingObject == null) {
            this.occupyingObject = placeableObject;
            return true;
        } else if (!pIsOccupied && occupyingObject == placeableObject) {
            this.occupyingObject = null;
            return true;
        }

        return false;
    }
}
