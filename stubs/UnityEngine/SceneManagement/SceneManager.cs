// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement): there are no scene files here, so
// every scene loads as an empty scene. A single load destroys the objects not kept by
// DontDestroyOnLoad; an additive one adds nothing. An async load finishes on the next frame.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return true; } }
        public bool IsValid() { return name != null; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Start", buildIndex = 0 };

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex) { Load(null, sceneBuildIndex, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, -1, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation { allowSceneActivation = true };
            operation.onDone = () => Load(sceneName, -1, mode);
            EngineLoop.Pend(operation);
            return operation;
        }

        static void Load(string sceneName, int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Additive) return;
            foreach (GameObject go in GameObject.sceneObjects.ToArray())
                if (go.transform.parent == null && !go.dontDestroyOnLoad) go.DestroyNow();
            active = new Scene { name = sceneName ?? "Scene" + buildIndex, buildIndex = buildIndex };
            Time.levelLoadTime = Time.time;
        }
    }
}
