/*
 * Holds a list of UnityEvents for debugging and destroys its own GameObject in any non-editor
 * build.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class DebugEventHost : MonoBehaviour
{
    [Header("Debug Events")]
    public List<UnityEvent> debugEvents = new List<UnityEvent>();

    private void Awake()
    {
        if (!Application.isEditor)
            Destroy(gameObject);
    }
}
