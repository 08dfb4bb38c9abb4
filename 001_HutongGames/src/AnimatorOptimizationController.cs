/*
 * Shows or hides an avatar's GameObject and sets its Animator to match. On hide it can switch the
 * Animator off and sets culling to CullUpdateTransforms; on show it switches the Animator back on
 * with AlwaysAnimate. OnEnable and OnDisable also turn the Animator on and off along with this
 * component.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorOptimizationController : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private Animator _animator;

    [Header("Settings")]
    [SerializeField]
    [Tooltip("非アクティブ時にAnimatorを完全に停止させるか")]
    private bool _disableAnimatorOnHidden = true;

    private void Awake()
    {
        if (_animator == null)
        {
            TryGetComponent(out _animator);
        }

        if (_animator == null)
        {
            Debug.LogError($"[{name}] Animator is missing!");
            enabled = false;
            return;
        }
    }

    /// <summary>
    /// アバターの表示状態を切り替え、計算負荷を最適化します。
    /// </summary>
    /// <param name="isActive">表示状態</param>
    public void SetAvatarActive(bool isActive)
    {
        // 1. GameObjectのアクティブ化は変更がある時のみ呼ぶ
        if (gameObject.activeSelf != isActive)
        {
            // Changing activeSelf runs this component's OnEnable or OnDisable, which switches the
            // Animator before UpdateAnimatorState runs.
            gameObject.SetActive(isActive);
        }

        // 2. Animatorの制御
        UpdateAnimatorState(isActive);
    }

    /// <summary>
    /// The culling mode is set whatever the flag, while the enabled state depends on it.
    /// </summary>
    private void UpdateAnimatorState(bool isVisible)
    {
        // With the flag off, the enabled state is left alone here, though hiding through
        // SetAvatarActive still turns the Animator off through OnDisable.
        if (_disableAnimatorOnHidden)
        {
            // 非表示（false）=> Animatorを切る / 表示（true）=> Animatorを入れる
            _animator.enabled = isVisible;
        }

        // 3. カリングモードの設定
        // 表示中は常に実行（AlwaysAnimate）、非表示ならCullUpdateTransforms
        _animator.cullingMode = isVisible
            ? AnimatorCullingMode.AlwaysAnimate
            : AnimatorCullingMode.CullUpdateTransforms;
    }

    private void OnEnable()
    {
        if (_animator != null)
        {
            _animator.enabled = true;
        }
    }

    private void OnDisable()
    {
        // シーン終了やオブジェクト破棄時にアニメーターを確実に止める
        if (_animator != null)
        {
            // OnEnable turns the Animator back on when this component is enabled again.
            _animator.enabled = false;
        }
    }
}
