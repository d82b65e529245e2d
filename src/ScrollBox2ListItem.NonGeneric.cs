/// <summary>
/// A list item that a ScrollBox2 makes for one of its data; the typed ScrollBox2ListItem&lt;T&gt;
/// receives the data through Setup.
/// </summary>
public interface ScrollBox2ListItem
{
}
