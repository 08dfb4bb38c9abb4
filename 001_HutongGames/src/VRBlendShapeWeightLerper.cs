/*
 * Ping-pongs one VRBlendShapeAnimatorLinker entry between minWeight and maxWeight, taking duration
 * seconds each way. While playing, Update advances a timer, reverses it at either end and passes
 * the interpolated weight to the linker's SetWeightByIndex, which clamps and applies it.
 */
using UnityEngine;

public class VRBlendShapeWeightLerper : MonoBehaviour
{
    [Header("Target")]
    [SerializeField]
    private VRBlendShapeAnimatorLinker targetLinker;

    [Tooltip("操作するVRBlendShapeAnimatorLinker内のインデックス")]
    [SerializeField]
    private int shapeIndex;

    [Header("Animation Settings")]
    [Range(0f, 100f)]
    [SerializeField]
    private float minWeight;

    [Range(0f, 100f)]
    [SerializeField]
    private float maxWeight = 100f;

    [Range(0.1f, 10f)]
    [SerializeField]
    private float duration = 1.0f;

    private float _currentTime;
    private int _direction = 1;
    private bool _isPlaying;

    private void Awake()
    {
        if (targetLinker == null)
        {
            if (!TryGetComponent(out targetLinker))
            {
                Debug.LogError($"[{name}] VRBlendShapeAnimatorLinker is missing.");
                enabled = false;
            }
        }
    }

    private void Update()
    {
        if (!_isPlaying) return;

        // This never stops on its own; it keeps bouncing until StopLerp is called.
        _currentTime += Time.deltaTime * _direction;

        if (_currentTime >= duration)
        {
            _currentTime = duration;
            _direction = -1;
        }
        else if (_currentTime <= 0f)
        {
            _currentTime = 0f;
            _direction = 1;
        }

        // 経過時間を割合(0.0～1.0)に正規化し、min～maxのウェイト(0～100)に補間してLinkerに渡す
        var ratio = _currentTime / duration;
        // Example: with duration 1, min 0 and max 100, the weight is 50 at 0.5 s and 100 at 1 s,
        // then it falls back.
        var weight = Mathf.Lerp(minWeight, maxWeight, ratio);
        targetLinker.SetWeightByIndex(shapeIndex, weight);
    }

    public void PlayLerp()
    {
        _isPlaying = true;
    }

    public void StopLerp()
    {
        _isPlaying = false;
    }

    public void ResetLerp()
    {
        // Rewinds and writes minWeight, but leaves playback on or off as it was.
        _currentTime = 0f;
        _direction = 1;
        targetLinker.SetWeightByIndex(shapeIndex, minWeight);
    }
}
