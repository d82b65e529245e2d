/*
 * Picks a random localized loading tip, weighted by each tip's frequency. When a user is present,
 * tips that need a key the user lacks are left out. PostRuntimeFill localizes each tip once after
 * load.
 */
using System.Linq;
using Core;

[System.Serializable]
public class GSLoadingTip : GSStaticData<GSLoadingTip>
{
    public int requireKey = -1;
    public string text;
    public string localizedText;
    public float frequency;
    
    public static string PickLoadingTip()
    {
        if (data == null)
        {
            return null;
        }

        var datas = data.Values.ToList();
        if (BlitzHelper.currentUser != null)
        {
            datas = datas.Where(x => x.requireKey < 0 || BlitzHelper.currentUser.keys.ContainsKey(x.requireKey)).ToList();
        }
        if (datas.Count == 0)
        {
            return null;
        }
        var totalWeight = datas.Sum(x => x.frequency);
        // Frequencies 1 and 3 give a total of 4. A pick of 2.5 leaves 1.5 after the first tip and
        // -1.5 after the second, so the second tip is chosen.
        var pick = UnityEngine.Random.Range(0.0f, totalWeight);
        var runningTotal = pick;
        foreach (GSLoadingTip tip in datas)
        {
            runningTotal -= tip.frequency;
            if (runningTotal <= 0.0f)
            {
                return tip.localizedText;
            }
        }
        return datas.Last().localizedText;
    }

    public override void PostRuntimeFill()
    {
        localizedText = LocUtil.Localize(text);
    }
}
