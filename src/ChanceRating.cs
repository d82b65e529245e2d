/// <summary>
/// How likely a reward is to drop, as the reward lists show it; higher ratings are listed first.
/// </summary>
public enum ChanceRating
{
	LOW = 0,
	HIGH = 1,
	GUARANTEED = 2,
}
