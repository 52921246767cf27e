// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component; the lifecycle messages are overridable as in Unity.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
