// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components; their lifecycle messages can be overridden.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Unity's UIBehaviour also has Start, OnDestroy and IsActive.
        /// </summary>
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }
    }
}
