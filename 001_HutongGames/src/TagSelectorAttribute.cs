using UnityEngine;

/// <summary>
/// Marks a string field that holds a tag name, for the Inspector to offer the project's tags.
/// </summary>
public class TagSelectorAttribute : PropertyAttribute { }
