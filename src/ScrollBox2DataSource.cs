/// <summary>
/// Data item for a scroll box that reports the list item Type paired with it.
/// </summary>
public interface ScrollBox2DataSource
{
    System.Type ListItemType();
}
