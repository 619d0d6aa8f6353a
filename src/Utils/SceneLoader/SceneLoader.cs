/*
 * Coroutine helpers that start an asynchronous scene load and yield once per frame. The second
 * overload holds scene activation back while a PlayableDirector is playing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

namespace Utils.SceneLoader
{
    public class SceneLoader
    {
        public static IEnumerator LoadScene(string sceneName)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);

            while (!operation.isDone)
            {
                yield return null;
            }

            Debug.Log("Operation finished");
        }

        public static IEnumerator LoadScene(string sceneName, PlayableDirector playableDirector)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
            operation.allowSceneActivation = false;

            // While activation is held, isDone stays false, so in practice this loop waits for the
            // director to stop playing before releasing the scene.
            while (!operation.isDone && playableDirector.state == PlayState.Playing)
            {
                yield return null;
            }

            operation.allowSceneActivation = true;
        }
    }
}
