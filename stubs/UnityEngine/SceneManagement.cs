// Stand-in for UnityEngine.SceneManagement: the build list is StandIn.Host.AddScene; loading a scene
// destroys the current objects at the end of the frame and runs its builder.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name => "Scene" + buildIndex;
    }


    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = StandIn.Host.activeScene };
        public static void LoadScene(int sceneBuildIndex) => StandIn.Host.RequestLoad(sceneBuildIndex);
    }
}
