// Stands in for the Unity engine's scene manager: a load drops the live objects, as a single-mode
// load does, and makes that index the active scene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        private static Scene active;

        public static void LoadScene(int sceneBuildIndex)
        {
            GameObject.live.Clear();
            active.buildIndex = sceneBuildIndex;
        }

        public static Scene GetActiveScene()
        {
            return active;
        }
    }
}
