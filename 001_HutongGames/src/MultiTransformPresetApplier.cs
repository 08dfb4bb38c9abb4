/*
 * Sets a list of Transforms to stored local position, rotation and scale in one call. Awake checks
 * the list once and disables the component if the list is empty or holds a null entry or one
 * without a target, logging the index that failed. ApplyTransforms then goes through the entries
 * in list order, turning the stored Euler angles into a rotation and writing position and rotation
 * together before scale.
 */
using System;
using UnityEngine;

/// <summary>
/// テストやデバッグ時にTransformの位置・回転・スケールを一括設定するためのクラス
/// </summary>
[DisallowMultipleComponent]
public sealed class MultiTransformPresetApplier : MonoBehaviour
{
    [Header("Preset Settings")]
    [SerializeField] private TransformPresetData[] presetList = Array.Empty<TransformPresetData>();

    private void Awake()
    {
        // 設定データのバリデーションチェック
        if (presetList == null || presetList.Length == 0)
        {
            Debug.LogError($"[{name}] presetList is empty. Disabling component.", this);
            enabled = false;
            return;
        }

        for (int i = 0; i < presetList.Length; i++)
        {
            if (presetList[i] == null || !presetList[i].IsValid)
            {
                Debug.LogError(
                    $"[{name}] Invalid or Null TargetTransform found at index {i} in {nameof(presetList)}. Disabling component.",
                    this
                );
                enabled = false;
                return;
            }
        }
    }

    /// <summary>
    /// 設定されたTransformの値を対象のTransformに適用する
    /// </summary>
    public void ApplyTransforms()
    {
        for (int i = 0; i < presetList.Length; i++)
        {
            TransformPresetData data = presetList[i];
            Transform targetTransform = data.TargetTransform;

            // Targets destroyed after Awake compare equal to null here and are skipped.
            if (targetTransform != null)
            {
                // Transformに値を適用
                targetTransform.SetLocalPositionAndRotation(
                    data.LocalPosition, 
                    Quaternion.Euler(data.LocalRotation)
                );
                targetTransform.localScale = data.LocalScale;
            }
        }
    }
}
