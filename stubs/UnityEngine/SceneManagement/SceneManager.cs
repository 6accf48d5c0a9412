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
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Start" };

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, -1, mode); }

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
            active = new Scene { name = sceneName ?? "Scene" + buildIndex };
        }
    }
}
