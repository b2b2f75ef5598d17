using System;
using UnityEngine;

/// <summary>
/// This class just tracks the state of a single city star. It just contains a 
/// reference to the achieved star image, the empty star image whch it can set to show
/// or not show.
/// </summary>
[Serializable]
public class CityStar
{
    #region Members
    //object for the empty star image
    public GameObject emptyStar;
    //and the achieveed star image.
    public GameObject achievedStar;
    #endregion

    #region Methods

    /// <summary>
    /// Call this to set the achievement state for the star.
    /// If the star is set to have it, it will show the achieved star and hide the empty.
    /// </summary>
    /// <param name="didAchieve"></param>
    public void SetAchieved(bool didAchieve)
    {
        if (emptyStar != null)
        {
            emptyStar.SetActive(!didAchieve);
        }
        if (achievedStar != null)
        {
            achievedStar.SetActive(didAchieve);
        }
    }

    #endregion
} //end
