/// <summary>
/// Generic list item that is set up from data of type T and extends the non-generic interface.
/// </summary>
public interface ScrollBox2ListItem<T> : ScrollBox2ListItem where T : ScrollBox2DataSource
{
    void Setup(T data);
}
