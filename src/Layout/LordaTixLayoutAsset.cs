/*
 * ScriptableObject asset that stores local position, rotation and scale under string keys, so
 * transforms can be captured into it and later reapplied. Entries live in a serialized list that
 * is searched linearly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LordaTix.Layout
{
    [CreateAssetMenu(fileName = "LordaTixLayout", menuName = "LordaTix/Layout Asset")]
    public class LordaTixLayoutAsset : ScriptableObject
    {
        [Serializable]
        public class TransformEntry
        {
            public string key;
            public Vector3 position;
            public Quaternion rotation = Quaternion.identity;
            public Vector3 scale = Vector3.one;
        }

        public List<TransformEntry> entries = new List<TransformEntry>();

        public bool TryGet(string key, out TransformEntry entry)
        {
            // Returns the first entry whose key matches, so with duplicate keys the later ones are
            // never found.
            entry = entries.Find(e => e.key == key);
            return entry != null;
        }

        public void Set(string key, Vector3 pos, Quaternion rot, Vector3 scale)
        {
            var entry = entries.Find(e => e.key == key);
            // An existing key is updated in place and only a new key is appended, so Set itself
            // adds no duplicates.
            if (entry != null)
            {
                entry.position = pos;
                entry.rotation = rot;
                entry.scale = scale;
            }
            else
            {
                entries.Add(new TransformEntry { key = key, position = pos, rotation = rot, scale = scale });
            }
        }

        public void ApplyTo(Transform target, string key)
        {
            // A missing key leaves the target untouched; values are written in local space,
            // matching CaptureFrom.
            if (TryGet(key, out var entry))
            {
                target.localPosition = entry.position;
                target.localRotation = entry.rotation;
                target.localScale = entry.scale;
            }
        }

        public void CaptureFrom(Transform source, string key)
        {
            Set(key, source.localPosition, source.localRotation, source.localScale);
        }
    }
}
