/*
 * Keeps up to three portrait slots in step with the party member IDs held in the game's player
 * data. Start takes a copy of the IDs and builds two matching lists, one of images and one of
 * empty-slot labels, both ordered center, left, right. Update compares that copy with the live IDs
 * every frame and redraws only when they differ. A redraw shows a mugshot for each positive ID and
 * the empty label for each ID of zero or below.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the character pictures that show at the top.
/// </summary>
public class PartyHeader : MonoBehaviour
{
    public Image leftPartyMember;
    public Image centerPartyMember;
    public Image rightPartyMember;

    public TMPro.TextMeshProUGUI leftEmptyText;
    public TMPro.TextMeshProUGUI centerEmptyText;
    public TMPro.TextMeshProUGUI rightEmptyText;

    /// <summary>
    /// Holds a cloned copy of the IDs. If it held the live array itself, both sides of each
    /// comparison would be the same array, and no change would ever be seen.
    /// </summary>
    private int[] __currentMemberIds;
    private List<TMPro.TextMeshProUGUI> __emptyTexts;
    private List <Image> __partyMemberImages;

    public List<Image> partyMemberImages
    {
        get
        {
            return __partyMemberImages;
        }
    }

    // Start is called before the first frame update
    void Start()
    { 
        if (centerPartyMember == null)
        {
            // When no center image is assigned, the right image fills the center slot. Party index
            // 0 then draws into the right image.
            centerPartyMember = rightPartyMember;//Are we on the main interface?
        }

        __currentMemberIds = (int[])GameManager.Instance.playerData.PlayerPartyMembersID.Clone();
        // The order matters here. Party index 0 maps to center, 1 to left and 2 to right. The
        // empty-text list below uses the same order, so index x pairs an image with its label.
        __partyMemberImages = new List<Image>
        {
           centerPartyMember, leftPartyMember, rightPartyMember
        };

        __emptyTexts = new List<TMPro.TextMeshProUGUI>
        {
           centerEmptyText, leftEmptyText, rightEmptyText
        };

        __UpdatePartyHeader();
    }

    // Update is called once per frame
    void Update()
    {
        if (__ShouldUpdatePartyHeader())
        {
            __UpdatePartyHeader();
        }
    }

    private bool __ShouldUpdatePartyHeader()
    {
        int[] PartyMemberIDs = GameManager.Instance.playerData.PlayerPartyMembersID;

        // A change in party size always forces a redraw.
        if (__currentMemberIds.Length != PartyMemberIDs.Length)
        {
            return true;
        }

        for (int x = 0; x < PartyMemberIDs.Length; x++)
        {
            if (__currentMemberIds[x] != PartyMemberIDs[x])
            {
                // Storing the new ID here is not required. The redraw clones the whole array
                // again.
                __currentMemberIds[x] = PartyMemberIDs[x];
                return true;
            }
        }

        return false;
    }

    private void __UpdatePartyHeader()
    {
        __currentMemberIds = (int[])GameManager.Instance.playerData.PlayerPartyMembersID.Clone();
        // The loop is bounded by both lengths. IDs beyond the three slots are ignored, and with
        // fewer IDs the remaining slots keep whatever they showed before.
        for (int x = 0; x < __currentMemberIds.Length && x < __partyMemberImages.Count; ++x)
        {
            int currentMemberId = __currentMemberIds[x];
            Image currentImage = __partyMemberImages[x];
            TMPro.TextMeshProUGUI currentTMP = __emptyTexts[x];
            if (currentMemberId > 0)
            {
                CharacterData temp = GameManager.Instance.GetPlayerCharacterData(__currentMemberIds[x]);
                // If the ID has no character data, the slot is left exactly as it was.
                if (temp != null)
                {
                    // Spaces are removed from the internal name to form the sprite key. For
                    // example, "Big Knight" becomes "Mugshot_BigKnight".
                    currentImage.sprite = SpriteUtils.Instance.GetMugshotSprite("Mugshot_" + temp.internalName.Replace(" ", string.Empty));
                    currentImage.enabled = true;
                    currentTMP.enabled = false;
                }
            }
            else
            {
                currentImage.enabled = false;
                currentTMP.enabled = true;
            }
        }
    }
}
