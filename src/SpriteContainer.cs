/*
 * Exposes public sprite lists on a component with no methods of its own, so any lookup or indexing
 * is done by the scripts that read these fields; Unity serializes each list and shows it in the
 * Inspector.
 */
using System.Collections.Generic;
using UnityEngine;


    [System.Serializable]
	public class SpriteContainer : MonoBehaviour
	{
	    /// <summary>
	    /// Each Space(10) only adds a ten-pixel gap in the Inspector to separate groups and changes
	    /// no stored data.
	    /// </summary>
	    [Space(10)]
	    public List<Sprite> iconSprites;

	    //shops items
        [Space(10)]
	    public List<Sprite> monaShopItems;
        [Space(10)]
        public List<Sprite> cliidennShopItems;
        [Space(10)]
        public List<Sprite> derekShopItems;
        [Space(10)]
        public List<Sprite> godivaShopItems;
        [Space(10)]
        public List<Sprite> durandusShopItems;
        [Space(10)]
        public List<Sprite> oweynShopItems;
        [Space(10)]
        public List<Sprite> shelbiShopItems;
        [Space(10)]
        public List<Sprite> petShopItems;

        [Space(10)]
        public List<Sprite> mugshots;

        [Space(10)]
        public List<Sprite> skillSprites;

        [Space(10)]
	    public List<Sprite> badgeSprites;

	    [Space(10)]
	    public List<Sprite> defensesMugshots;

	    [Space(10)]
        public List<Sprite> revGenMugshots;

	    /// <summary>
	    /// Renaming this field would drop the sprites already assigned to it, because Unity matches
	    /// saved values by field name.
	    /// </summary>
	    [Space(10)]
        public List<Sprite> roomTypeMughsots;

        [Space(10)]
        public List<Sprite> roomSkinMugshots;

        [Space(10)]
        public List<Sprite> decorItems;

        [Space(10)]
        public List<Sprite> bonusSpinIslandSprites;

	}
