/*
 * Fades one named Animator layer toward a weight set by EnableLayer, DisableLayer or ToggleLayer.
 * Awake resolves the layer and seeds both weights from the Animator, and Update steps toward the
 * target and writes the result back.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class VRAnimatorLayerController : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    [Tooltip("制御対象のレイヤー名")]
    private string layerName = "Overlay Layer";

    [SerializeField]
    [Tooltip("有効化時のWeightターゲット")]
    private float targetWeight = 1f;

    [SerializeField]
    [Tooltip("Weight変更の速度（0で即時切り替え）")]
    private float lerpSpeed = 10f;

    private Animator _animator;
    private int _layerIndex = -1;
    private float _currentWeight;
    private float _finalTarget;

    private void Awake()
    {
        if (!TryGetComponent(out _animator))
        {
            Debug.LogError($"[{name}] Animatorが見つかりません。スクリプトを無効化します。");
            enabled = false;
            return;
        }

        _layerIndex = _animator.GetLayerIndex(layerName);
        if (_layerIndex == -1)
        {
            Debug.LogError($"[{name}] レイヤー名 '{layerName}' がAnimatorに見つかりません。");
            enabled = false;
            return;
        }

        _currentWeight = _animator.GetLayerWeight(_layerIndex);
        _finalTarget = _currentWeight;
    }

    public void EnableLayer()
    {
        _finalTarget = targetWeight;
    }

    public void DisableLayer()
    {
        _finalTarget = 0f;
    }

    public void ToggleLayer()
    {
        // Reads the pending target, not the current weight, so toggling mid-fade reverses the
        // fade; with targetWeight 1, a target of 1 becomes 0 and a target of 0 becomes 1.
        _finalTarget = _finalTarget > targetWeight * 0.5f ? 0f : targetWeight;
    }

    private void Update()
    {
        if (Mathf.Approximately(_currentWeight, _finalTarget)) return;

        if (lerpSpeed <= 0f)
        {
            _currentWeight = _finalTarget;
        }
        else
        {
            // At lerpSpeed 10 a change from 0 to 1 takes about 0.1 s.
            _currentWeight = Mathf.MoveTowards(_currentWeight, _finalTarget, lerpSpeed * Time.deltaTime);
        }

        _animator.SetLayerWeight(_layerIndex, _currentWeight);
    }

    private void OnEnable() { }

    private void OnDisable()
    {
        // Freezes the target at the weight reached so far, so re-enabling does not resume an
        // unfinished fade.
        _finalTarget = _currentWeight;
    }
}
