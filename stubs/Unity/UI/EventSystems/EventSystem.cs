// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>The selected object (with select/deselect events), raycasts, and its input module run each frame.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        /// <summary>The first enabled event system.</summary>
        public static EventSystem current
        {
            get
            {
                enabledSystems.RemoveAll(e => e == null);
                return enabledSystems.Count > 0 ? enabledSystems[0] : null;
            }
        }

        [System.NonSerialized] private GameObject selected;
        [System.NonSerialized] private bool selecting;

        public GameObject currentSelectedGameObject => selected;

        /// <summary>Deselects the old object, then selects the new one; a change asked for by those handlers is ignored.</summary>
        public void SetSelectedGameObject(GameObject go, BaseEventData eventData = null)
        {
            if (selecting || go == selected)
                return;
            selecting = true;
            eventData = eventData ?? new BaseEventData(this);
            ExecuteEvents.Execute<IDeselectHandler>(selected, eventData, (h, d) => h.OnDeselect(d));
            selected = go;
            ExecuteEvents.Execute<ISelectHandler>(selected, eventData, (h, d) => h.OnSelect(d));
            selecting = false;
        }

        /// <summary>Every raycast target under the point, topmost first, on the layout as it is now.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            LayoutRebuilder.RebuildAll();
            RaycastWithCurrentLayout(eventData, raycastResults);
        }

        /// <summary>The input module's raycast: on the layout of the last frame, as in Unity.</summary>
        internal void RaycastWithCurrentLayout(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            GraphicRaycaster.enabledRaycasters.RemoveAll(r => r == null);
            foreach (GraphicRaycaster raycaster in GraphicRaycaster.enabledRaycasters.ToArray())
                raycaster.Raycast(eventData, hits);
            raycastResults.Clear();
            raycastResults.AddRange(hits.OrderByDescending(h => h.sortingOrder).ThenByDescending(h => h.depth));
        }

        protected override void OnEnable()
        {
            enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
        }

        private void Update()
        {
            StandaloneInputModule module = GetComponent<StandaloneInputModule>();
            if (current == this && module != null && module.isActiveAndEnabled)
                module.Process(this);
        }
    }
}
