// Stand-in for I2 Localization's ILocalizationParamsManager: gives the value of a {[NAME]} parameter, or null.
namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }
}
