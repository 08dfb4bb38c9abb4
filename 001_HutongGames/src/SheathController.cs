/*
 * Reports when a sword tip enters or leaves a sphere of radius _entryThreshold around this object.
 * The event is invoked only when that state changes, and callers must supply the tip position on
 * each update.
 */
using UnityEngine;
using UnityEngine.Events;

public class SheathController : MonoBehaviour
{
    [System.Serializable]
    public struct SheathEventData
    {
        public bool IsInside;
        public float InsertionDepth;
    }

    [Header("Parameters")]
    [SerializeField, Range(0.01f, 0.5f)] private float _entryThreshold = 0.1f;

    [Header("Events")]
    [SerializeField] private UnityEvent<SheathEventData> _onSheathStateChanged;

    private SheathEventData _eventData;

    public void OnSwordProximityUpdate(Vector3 swordTipPos)
    {
        // Comparing squared values avoids a square root; a threshold of 0.1 means within 0.1
        // units, compared as 0.01.
        bool inside = (transform.position - swordTipPos).sqrMagnitude < _entryThreshold * _entryThreshold;
        
        if (inside != _eventData.IsInside)
        {
            _eventData.IsInside = inside;
            // Depth is only ever 1 or 0 here, mirroring IsInside.
            _eventData.InsertionDepth = inside ? 1.0f : 0.0f;
            _onSheathStateChanged?.Invoke(_eventData);
        }
    }
}
