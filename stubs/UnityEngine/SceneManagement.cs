// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are built by the host's builder for each scene name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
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
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static Scene activeScene;
        private static string pendingScene;
        private static AsyncOperation pendingOperation;

        // The host's part: what building a scene of this name creates.
        public static void Register(string sceneName, Action build) => builders[sceneName] = build;

        public static Scene GetActiveScene() => activeScene;

        // The scene replaces the current one at the end of the frame.
        public static void LoadScene(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
                throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            pendingScene = sceneName;
            pendingOperation = null;
        }

        // Loads over two frames: the first reports progress, the second replaces the scene.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return pendingOperation = new AsyncOperation();
        }

        internal static void EndFrame()
        {
            if (pendingScene == null)
                return;
            if (pendingOperation != null && pendingOperation.progress < 0.9f)
            {
                pendingOperation.progress = 0.9f;
                return;
            }
            var sceneName = pendingScene;
            var operation = pendingOperation;
            pendingScene = null;
            foreach (var go in GameObject.all.ToArray())
                if (!go.persistent && go.transform.parent == null)
                    PlayerLoop.DestroyNow(go);
            activeScene = new Scene { name = sceneName };
            Time.levelLoadClock = Time.clock;
            PlayerLoop.Build(builders[sceneName]);
            if (operation != null)
            {
                operation.progress = 1f;
                operation.isDone = true;
            }
        }
    }
}
