/*
 * Serializable data types for settings: a key-to-cell mapping, a choice-field layout, a named
 * layout entry and a color entry per hexagon state. ChoiceFieldStruct keeps its runtime lookup in
 * a dictionary that Unity does not serialize and mirrors it into a KeyMapping list.
 * SyncBeforeSerialize must run before saving and SyncAfterDeserialize after loading, or the list
 * and dictionary drift apart.
 */
using System.Collections.Generic;
using Prefabs;
using UnityEngine;

namespace Assets.Scripts.Conf
{
    [System.Serializable]
    public class KeyMapping
    {
        public KeyCode Key;
        public int IdxX;
        public int IdxY;
        /// <summary>
        /// Defaults to empty, so an entry built by the parameterless constructor never carries a
        /// null text.
        /// </summary>
        public string Text = "";

        public KeyMapping() { }

        public KeyMapping(KeyCode key, int idxX, int idxY, string text)
        {
            Key = key;
            IdxX = idxX;
            IdxY = idxY;
            Text = text;
        }
    }

    /// <summary>Serializable choice field layout; runtime uses KeysAndTexts only.</summary>
    [System.Serializable]
    public struct ChoiceFieldStruct
    {
        /// <summary>
        /// Excluded from serialization; after loading it stays null until SyncAfterDeserialize
        /// rebuilds it.
        /// </summary>
        [System.NonSerialized]
        public Dictionary<KeyCode, (int, int, string)> KeysAndTexts;

        // Backing store Unity can serialize; synced with KeysAndTexts around build/load.
        [SerializeField]
        private List<KeyMapping> _keyMappings;

        public float BackgroundFromXPercent;
        public float BackgroundToXPercent;
        public float BackgroundFromYPercent;
        public float BackgroundToYPercent;
        public float FromXPercent;
        public float ToXPercent;
        public float FromYPercent;
        public float ToYPercent;
        public Color BackgroundColor;
        public int ColumnCount;
        public int HalfRowCount;

        public void SyncBeforeSerialize()
        {
            // The list is replaced rather than appended to, so entries removed from the dictionary
            // do not linger; a null dictionary leaves an empty list.
            _keyMappings = new List<KeyMapping>();
            if (KeysAndTexts != null)
            {
                foreach (var kvp in KeysAndTexts)
                {
                    _keyMappings.Add(
                        new KeyMapping(
                            kvp.Key,
                            kvp.Value.Item1,
                            kvp.Value.Item2,
                            kvp.Value.Item3));
                }
            }
        }

        public void SyncAfterDeserialize()
        {
            KeysAndTexts = new Dictionary<KeyCode, (int, int, string)>();
            if (_keyMappings != null)
            {
                foreach (var mapping in _keyMappings)
                {
                    // Indexer assignment means a key listed twice keeps its last mapping instead
                    // of throwing; text is normalized only on this load path, not when saving.
                    KeysAndTexts[mapping.Key] =
                        (mapping.IdxX, mapping.IdxY, GameSettings.NormalizeChoiceFieldToken(mapping.Text));
                }
            }
        }
    }

    [System.Serializable]
    public class ChoiceFieldEntry
    {
        public ChoiceFieldStruct Settings;
        public string Name = "";

        public ChoiceFieldEntry() { }

        public ChoiceFieldEntry(string name, ChoiceFieldStruct settings)
        {
            Name = name;
            Settings = settings;
        }
    }

    [System.Serializable]
    public class HexaColorEntry
    {
        public HexaState State;
        public HexaTextAttr Attributes = new HexaTextAttr();

        public HexaColorEntry() { }

        public HexaColorEntry(HexaState state, HexaTextAttr attributes)
        {
            State = state;
            Attributes = attributes;
        }
    }
}
