/// <summary>
/// Debug canvas contract with a single method that adds text.
/// </summary>
public interface IDebugCanvas
{
    void addText(string text);
}
