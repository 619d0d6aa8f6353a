// Stand-in for the Unity engine: scene loading (UnityEngine.SceneManagement), AsyncOperation and
// the PlayableDirector that plays a timeline for its duration (UnityEngine.Playables).
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        /// <summary>While false, the load waits and isDone stays false.</summary>
        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get; internal set; }
        internal string SceneName { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static AsyncOperation pending;
        private static string activeScene = "";

        public static Scene GetActiveScene() => new Scene { name = activeScene };

        /// <summary>Builds the named scene at the end of the frame in which activation is allowed.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Engine.SceneBuilders.ContainsKey(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' is not registered");
            pending = new AsyncOperation { SceneName = sceneName };
            return pending;
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName);
            // The scene is built at once inside this call, whereas Unity finishes a LoadScene in
            // the next frame.
            ActivatePending();
        }

        internal static void ActivatePending()
        {
            if (pending == null || !pending.allowSceneActivation) return;
            AsyncOperation operation = pending;
            pending = null;
            activeScene = operation.SceneName;
            Engine.LoadScene(operation.SceneName);
            operation.isDone = true;
        }

        internal static void Reset()
        {
            pending = null;
            activeScene = "";
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableDirector : Behaviour
    {
        public double duration { get; set; } = 1.0;
        public double time { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;

        public void Play()
        {
            time = 0;
            state = PlayState.Playing;
        }

        internal override void Tick(float deltaTime)
        {
            if (state != PlayState.Playing) return;
            time += deltaTime;
            if (time >= duration) state = PlayState.Paused;
        }
    }
}
