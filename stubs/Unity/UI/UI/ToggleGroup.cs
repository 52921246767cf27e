// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>The toggles that set it as their group; at most one of the active ones is on (see Toggle).</summary>
    public class ToggleGroup : UIBehaviour
    {
        [System.NonSerialized] internal readonly List<Toggle> toggles = new List<Toggle>();

        internal void TurnOffAllBut(Toggle keep, bool notify)
        {
            foreach (Toggle t in toggles.ToArray())
            {
                if (t == keep || !t.on || !t.isActiveAndEnabled)
                    continue;
                t.on = false;
                if (notify)
                    t.onValueChanged.Invoke(false);
            }
        }
    }
}
