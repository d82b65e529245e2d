/// <summary>
/// Resources paths of the prefabs that code loads by path.
/// </summary>
public static class ResourcePaths
{
	/// <summary>
	/// Each value is a path below a Resources folder, without a file extension, as Unity's
	/// Resources.Load takes it. Moving or renaming a prefab needs the matching constant changed, or
	/// the load finds nothing.
	/// </summary>
	public const string LISTITEM_GENERIC_RESOURCES_PATH = "UI/ListItems/listItem_GenericItem";
	public const string LISTITEM_GENERICNAMED_RESOURCES_PATH = "UI/ListItems/listItem_GenericItemNamed";
	public const string LISTITEM_EVENTREWARD_RESOURCES_PATH = "UI/ListItems/listItem_EventRewards";
	public const string LISTITEM_EXPCRYSTAL_RESOURCES_PATH = "UI/ListItems/listItem_ExpCrystal";
	public const string LISTITEM_COLLECTIONPET_RESOURCES_PATH = "UI/ListItems/listItem_CollectionPet";
	public const string LISTITEM_PATH_PLAYER_AVATAR = "UI/ListItems/PlayerAvatar";
}
