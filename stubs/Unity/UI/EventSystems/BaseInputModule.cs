// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        [System.NonSerialized] private EventSystem m_EventSystem;

        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null)
                    m_EventSystem = GetComponent<EventSystem>();
                return m_EventSystem;
            }
        }

        public abstract void Process();

        public virtual void ActivateModule() { }

        public virtual void DeactivateModule() { }
    }
}
