/*
 * Lets UnityEvents drive the Animator on the same GameObject by state name, trigger name or state
 * hash. Awake disables the component when no Animator is found, and the name-based calls ignore
 * null or empty names.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorStateController : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private bool _logTransitions;

    private Animator _animator;

    private void Awake()
    {
        if (!TryGetComponent(out _animator))
        {
            Debug.LogError($"[{name}] Animator component not found.");
            enabled = false;
            return;
        }
    }

    /// <summary>
    /// 指定したステートを即座に再生します。
    /// </summary>
    public void PlayState(string stateName)
    {
        if (string.IsNullOrEmpty(stateName)) return;

        _animator.Play(stateName);

        if (_logTransitions)
        {
            Debug.Log($"[{name}] Animator Play: {stateName}");
        }
    }

    /// <summary>
    /// パラメーター（Trigger）をセットします。
    /// </summary>
    public void SetTrigger(string triggerName)
    {
        if (string.IsNullOrEmpty(triggerName)) return;

        _animator.SetTrigger(triggerName);
    }

    /// <summary>
    /// 高速化のためにハッシュ値指定での再生（内部用または特殊用途）
    /// </summary>
    public void PlayStateHash(int stateHash)
    {
        // Expects a hash such as one from Animator.StringToHash; unlike the string methods it has
        // no input check.
        _animator.Play(stateHash);
    }
}
