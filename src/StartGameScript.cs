/*
 * Replaces the current scene with the scene named MainMap.
 */
using UnityEngine;
using UnityEngine.SceneManagement; 

public class StartGameScript : MonoBehaviour
{
    public void LoadMainMap()
    {
        // MainMap 씬으로 이동합니다.
        SceneManager.LoadScene("MainMap");
    }
}
