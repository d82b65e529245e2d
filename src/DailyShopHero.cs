/*
 * Tracks up to three shop class slots, how many of each class were bought, and a reset timestamp,
 * and answers how many were bought for a given class.
 */
using UnityEngine;

public class DailyShopHero
{
	public int classID1;
	public int classID2;
	public int classID3;
	public int boughtQ1;
	public int boughtQ2;
	public int boughtQ3;
	public float resetTS;

	/// <summary>
	/// The slots are checked in order 1, 2, 3, so a class in two slots reports the first match; a
	/// class in no slot gives 0.
	/// </summary>
	public int GetBoughtQ(int classID){
		if (classID1 == classID) {
			return boughtQ1;
		} else if (classID2 == classID) {
			return boughtQ2;
		} else if (classID3 == classID) {
			return boughtQ3;
		} else {
			return 0;
		}
	}
}
