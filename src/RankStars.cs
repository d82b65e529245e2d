/*
 * Shows a rank as full, empty or hidden star objects and can return the slot of the next star.
 */
using UnityEngine;

public class RankStars : MonoBehaviour {
    [SerializeField]
    private GameObject[] rankStars = new GameObject[0]; //Exposed for overriding in prefab variants

    public Sprite imgFullStar;
    public Sprite imgEmptyStar;

    private int m_StarQ;

    /// <summary>
    /// A negative maxStars, including the default, means every slot. Example: 5 slots, starQ 2,
    /// maxStars 4: two full, two empty, one hidden. With hideTheRest, the last three are hidden.
    /// </summary>
    public void SetStars(int starQ, int maxStars = -10, bool hideTheRest = false) {

        m_StarQ = starQ;

        if (rankStars == null) {
            return;
        }
        if (maxStars < 0) {
            maxStars = rankStars.Length;
        }

        for (int i = 0; i < rankStars.Length; i++) {
            if (i < starQ) {
                rankStars[i].SetActive(true);
                rankStars[i].GetComponent<UnityEngine.UI.Image>().sprite = imgFullStar;
            } else if (hideTheRest) {
                rankStars[i].SetActive(false);
            } else if (i < maxStars) {
                rankStars[i].SetActive(true);
                rankStars[i].GetComponent<UnityEngine.UI.Image>().sprite = imgEmptyStar;
            } else {
                rankStars[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns index m_StarQ capped at the last slot: with 3 of 5 stars it returns the fourth, and
    /// with 5 the fifth.
    /// </summary>
    public GameObject GetNextActiveStar() {
        int currStarRanking = m_StarQ - 1; //Rankings are zero based 
        int nextStar = Mathf.Min(rankStars.Length - 1, currStarRanking + 1);
        return rankStars[nextStar];
    }
}
