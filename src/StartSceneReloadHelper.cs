/*
 * On its first Update after Start sets the countdown to one, loads the scene real_start_scene and
 * destroys its own game object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartSceneReloadHelper : MonoBehaviour
{
    private int countdown = 1;

    void Start()
    {
        countdown = 1;
    }

    void Update()
    {
        if (countdown > 0)
        {
            countdown--;
            if (countdown == 0)
            {
                SceneManager.LoadScene("real_start_scene");
                Destroy(gameObject);
            }
        }
    }
}
