/*
 * Reports whether keyboard input is going into a TextMeshPro input field. The EventSystem's
 * selected object, or one of its parents, must hold a field that is focused, interactable and
 * active in the hierarchy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Detects when a TMP input field should capture keyboard shortcuts.</summary>
    public static class UiTextInputFocus
    {
        public static bool IsAnyTmpInputFocused()
        {
            EventSystem es = EventSystem.current;
            if (es == null) return false;
            return IsSelectedTmpInputBlockingKeyboard(es.currentSelectedGameObject);
        }

        public static bool IsSelectedTmpInputBlockingKeyboard(GameObject selected)
        {
            if (selected == null) return false;
            TMP_InputField field = selected.GetComponent<TMP_InputField>();
            // Falls back to parents so that a selected child of the field still counts.
            if (field == null)
                field = selected.GetComponentInParent<TMP_InputField>();
            return IsTmpInputBlockingKeyboard(field);
        }

        public static bool IsTmpInputBlockingKeyboard(TMP_InputField field)
        {
            // A null field or any failed condition gives false.
            return field != null
                   && field.isFocused
                   && field.interactable
                   && field.gameObject.activeInHierarchy;
        }
    }
}
