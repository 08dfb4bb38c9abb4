/*
 * Marker attribute with no members; as a PropertyAttribute it can be matched by a PropertyDrawer.
 */
using UnityEngine;

public class ReadOnlyInspectorAttribute : PropertyAttribute { }
