// The scene registry: what each scene of the game holds at its root, as the game's code shows it.
// Each issue that brings a scene's root class into the build registers that scene here.
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Scenes
{
	public static void Register()
	{
		SceneManager.RegisterScene("LoginScene", typeof(LoginManager));
		// The village (the main menu): VillageManager, and the EventSystem the menus read.
		SceneManager.RegisterScene(VillageManager.VILLAGE_SCENE_BUNDLE, typeof(VillageManager), typeof(EventSystem));
	}
}
