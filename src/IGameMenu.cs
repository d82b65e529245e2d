/// <summary>
/// Menu contract with one method that changes its top configuration.
/// </summary>
public interface IGameMenu
{
    void ChangeTopConfig();
}
