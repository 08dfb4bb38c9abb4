/*
 * Loads a firm and a soft set of cloth parameters from two JSON text assets and copies one of them
 * onto a target MagicaCloth's settings on request. The JSON is parsed at most once: either when
 * the cloth reports a successful build, through the OnBuildComplete subscription made in OnEnable
 * and removed in OnDisable, or on the first SwitchToHard/SwitchToSoft call. Applying a preset
 * copies gravity, damping, radius, blend weight, the constraint blocks, wind and three
 * collider-collision fields, then notifies the cloth of the change. ResetCloth forwards a reset
 * only while the cloth reports itself valid.
 */
using UnityEngine;
using MagicaCloth2;
public class MagicaClothSafetySwitcher : MonoBehaviour {
    [Header("Target")]
    [SerializeField, Tooltip("対象のMagicaClothコンポーネント（別オブジェクトでも可）")]
    private MagicaCloth targetCloth;

    [Header("Preset JSON Files")]
    [SerializeField, Tooltip("固い設定のJSON")]
    private TextAsset hardJson;
    [SerializeField, Tooltip("柔らかい設定のJSON")]
    private TextAsset softJson;

    /// <summary>
    /// Parsed presets. Each stays null when its TextAsset is unassigned, and applying a null preset
    /// changes nothing.
    /// </summary>
    private ClothSerializeData _hardData;
    private ClothSerializeData _softData;
    private bool _isInitialized = false;

    void Awake() {
        // 1. Inspectorで指定がない場合、同じオブジェクトから探す
        if (targetCloth == null && !TryGetComponent(out targetCloth)) {
            Debug.LogError($"[MagicaClothSafetySwitcher] Target MagicaCloth is not assigned on {gameObject.name}.");
            enabled = false;
            return;
        }
    }

    void OnEnable() {
        if (targetCloth != null) {
            // イベントを購読
            targetCloth.OnBuildComplete += OnClothBuildComplete;
        }
    }

    void OnDisable() {
        if (targetCloth != null) {
            targetCloth.OnBuildComplete -= OnClothBuildComplete;
        }
    }

    /// <summary>
    /// Only a successful build triggers parsing; after a failed build, parsing waits for the first
    /// switch call.
    /// </summary>
    private void OnClothBuildComplete(MagicaCloth cloth, bool success) {
        if (success) {
            InitializePresets();
        }
    }

    private void InitializePresets() {
        // The flag is set even when both assets are missing, so JSON assigned later at runtime is
        // never parsed.
        if (_isInitialized) return;

        // JSONからデータを復元
        if (hardJson != null) {
            _hardData = new ClothSerializeData();
            _hardData.ImportJson(hardJson.text);
        }

        if (softJson != null) {
            _softData = new ClothSerializeData();
            _softData.ImportJson(softJson.text);
        }
        
        _isInitialized = true;
    }

    // --- 外部呼び出し用メソッド ---

    public void SwitchToHard() {
        // Covers switch calls made before the cloth has finished building.
        if (!_isInitialized) InitializePresets();
        ApplyPhysicalParameters(_hardData);
    }

    public void SwitchToSoft() {
        if (!_isInitialized) InitializePresets();
        ApplyPhysicalParameters(_softData);
    }

    public void ResetCloth() {
        if (targetCloth != null && targetCloth.IsValid()) {
            targetCloth.ResetCloth(false);
        }
    }

    // --- 内部処理：MagicaClothインスタンスへ物理データを適合 ---
    private void ApplyPhysicalParameters(ClothSerializeData source) {
        // Returns silently when the preset was not loaded or the cloth is not yet valid.
        if (targetCloth == null || source == null || !targetCloth.IsValid()) return;

        var targetData = targetCloth.SerializeData;

        // 基本パラメータ
        targetData.gravity = source.gravity;
        targetData.gravityDirection = source.gravityDirection;
        targetData.gravityFalloff = source.gravityFalloff;
        targetData.damping = source.damping;
        targetData.radius = source.radius;
        targetData.blendWeight = source.blendWeight;

        // 制約コンポーネント
        targetData.inertiaConstraint = source.inertiaConstraint;
        targetData.tetherConstraint = source.tetherConstraint;
        targetData.distanceConstraint = source.distanceConstraint;
        targetData.triangleBendingConstraint = source.triangleBendingConstraint;
        targetData.angleRestorationConstraint = source.angleRestorationConstraint;
        targetData.angleLimitConstraint = source.angleLimitConstraint;
        targetData.motionConstraint = source.motionConstraint;
        targetData.selfCollisionConstraint = source.selfCollisionConstraint;
        targetData.wind = source.wind;
        targetData.springConstraint = source.springConstraint;

        // コライダー衝突設定
        targetData.colliderCollisionConstraint.mode = source.colliderCollisionConstraint.mode;
        targetData.colliderCollisionConstraint.friction = source.colliderCollisionConstraint.friction;
        targetData.colliderCollisionConstraint.limitDistance = source.colliderCollisionConstraint.limitDistance;

        // 設定変更を反映
        targetCloth.SetParameterChange();
    }

    // メモリ解放
    private void OnDestroy() {
        // Drops the parsed presets so they are no longer referenced by this component.
        _hardData = null;
        _softData = null;
    }
}
