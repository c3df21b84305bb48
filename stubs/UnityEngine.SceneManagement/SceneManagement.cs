// Stand-in for Unity's UnityEngine.SceneManagement (Unity is not available here); the game only imports it.
namespace UnityEngine.SceneManagement
{
    internal static class SceneManagementNamespace { }
}
