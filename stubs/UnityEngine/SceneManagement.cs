// Stand-in for the Unity engine: UnityEngine.SceneManagement - no scene assets, loads just complete.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        // There are no scene assets in the stand-in: the operation completes on the next frame.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Pending.Add(() =>
            {
                Debug.Log("Scene loaded: " + sceneName + " (" + mode + ")");
                op.Complete();
            });
            return op;
        }
    }
}
