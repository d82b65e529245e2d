// The scene registry: what each scene of the game holds at its root, as the game's code shows it.
// Each issue that brings a scene's root class into the build registers that scene here.
using UnityEngine.SceneManagement;

public static class Scenes
{
	public static void Register()
	{
		SceneManager.RegisterScene("LoginScene", typeof(LoginManager));
	}
}
