// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
namespace UnityEngine.SceneManagement
{
    /// <summary>The game imports this namespace but calls nothing in it; there is one scene, built by the host.</summary>
    public static class SceneManager
    {
    }
}
