// Stand-in for UnityEngine.SceneManagement (Unity's engine core). Scenes are not shipped: loading one
// destroys the root objects not kept by DontDestroyOnLoad, lays out what a registered builder puts in
// it (a test or the host lays out a scene's objects that way), then raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Scene(string sceneName) => name = sceneName;

        public string name { get; }
    }

    public static class SceneManager
    {
        internal const string DontDestroyOnLoadSceneName = "DontDestroyOnLoad";
        private static readonly Dictionary<string, Action> s_sceneContents = new Dictionary<string, Action>();
        private static readonly List<(string name, AsyncOperation operation)> s_pendingLoads = new List<(string, AsyncOperation)>();
        private static string s_activeSceneName = "EngagementScreen";

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Stand-in only: what a scene holds, laid out each time it loads (scenes are Unity assets, not shipped).</summary>
        public static void SetSceneContent(string sceneName, Action layOut) => s_sceneContents[sceneName] = layOut;

        public static Scene GetActiveScene() => new Scene(s_activeSceneName);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in GameObject.s_allGameObjects.ToArray())
                {
                    if (!root._isDestroyed && !root._isAsset && root.transform.parent == null && root._sceneName != DontDestroyOnLoadSceneName) root.DestroyNow();
                }
                s_activeSceneName = sceneName;
            }
            if (s_sceneContents.TryGetValue(sceneName, out Action layOut)) layOut();
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            s_pendingLoads.Add((sceneName, operation));
            return operation;
        }

        /// <summary>The frame driver finishes the asynchronous loads asked during the previous frame.</summary>
        internal static void ProcessPendingLoads()
        {
            foreach (var pending in s_pendingLoads.ToArray())
            {
                s_pendingLoads.Remove(pending);
                LoadScene(pending.name);
                pending.operation.Complete();
            }
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            s_pendingLoads.Clear();
            s_activeSceneName = "EngagementScreen";
        }
    }
}
