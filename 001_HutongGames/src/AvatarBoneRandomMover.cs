/*
 * Moves a list of bones away from their captured local pose and back in a loop, using random
 * offsets and rotations drawn from the active preset. A caller GameObject reaches the motion
 * through TryRandomAction. That method gives one caller exclusive control until it releases it or
 * stays silent longer than masterTimeout, then decides whether to fire by a per-caller random call
 * count or by activationChance. A preset must first be set with ApplyPresetByName or ApplyPreset,
 * and that step also restores the pose and disables the component. Activate captures the pose and
 * enables the component; LateUpdate steps each bone through Moving and Returning and disables the
 * component once every bone is idle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 複数ボーン対応ランダム動作スクリプト（専用メソッド群による制御）
/// </summary>
public class AvatarBoneRandomMover : MonoBehaviour
{
    [Header("対象ボーン(Transform)一覧")]
    public List<Transform> targetBones = new List<Transform>();

    [Header("共通設定")]
    public float duration = 1.0f;
    /// <summary>
    /// Out-and-back cycles per bone per activation; -1 repeats without end. The count is
    /// incremented before the comparison, so 0 and 1 both end after one cycle.
    /// </summary>
    public int repeatCount = 3;
    /// <summary>
    /// One multiplier is drawn from this range for each new target and scales the whole position
    /// offset. With moveRange.x = 0.1 and a draw of 2, the X offset lands within ±0.2.
    /// </summary>
    public float minForce = 0.5f, maxForce = 2.0f;

    [Header("共通設定 - 回転倍率")]
    public float minRotForce = 0.5f, maxRotForce = 2.0f;

    [Header("■ トリガー回数でのランダム発動")]
    public bool useTriggerRandom = false;
    public int minTriggerCount = 1; // 1以上
    public int maxTriggerCount = 5; // >=1

    [Header("直接確率発動（トリガー方式OFF時）")]
    [Range(0f, 1f)]
    public float activationChance = 1.0f;

    [Header("発動時のUnityEvent（任意）")]
    public UnityEvent onRandomAction;

    [Header("プリセットリスト（個別範囲）")]
    public List<Preset> presets = new List<Preset>();

    [System.Serializable]
    public class Preset
    {
        
        [System.Serializable]
        public class AxisRotation
        {
            [HideInInspector] public string label;
            /// <summary>
            /// Only a value above 0 lets this axis rotate; 0 keeps the axis still.
            /// </summary>
            [Range(0, 180)] public float maxDegree;
            public Direction direction;

            public AxisRotation(string label) { this.label = label; }
        }
        [Header("プリセット名（UnityEvent呼び出しで指定）")]
        public string presetName = "Default";

        [Header("■ 位置ランダム範囲（XYZ全て0なら加算無効）")]
        public Vector3 moveRange = Vector3.zero;

        [Header("■ 回転ランダム範囲（全軸maxDegree=0なら加算無効）")]
        public AxisRotation x = new AxisRotation("X");
        public AxisRotation y = new AxisRotation("Y");
        public AxisRotation z = new AxisRotation("Z");

        public enum Direction { PlusMinus, PlusOnly, MinusOnly }

    }

    [Header("Inspectorで加算ログ出力")]
    public bool debugMode = false;
    
    [Header("主導権がタイムアウトで自動リリースされる秒数")]
    [Tooltip("例: 1.5秒発火がなければ主導権リリース")]
    public float masterTimeout = 1.5f;

    [Header("現在適用中プリセット名 (Debug/確認用)")]
    public string currentPresetName = "";

    // --- 排他的システム用プロパティ ---
    private GameObject currentMaster = null;  // 最後に発火したオブジェクト
    private float masterLastTriggerTime = 0f;

    // 発火元ごとのトリガー状態
    private class TriggerState
    {
        public int currentCount;
        public int nextThreshold = 1;

        public void Reset(int min, int max)
        {
            currentCount = 0;
            // The integer Random.Range excludes its upper bound, so the +1 makes maxTriggerCount
            // reachable: min 1 and max 5 give a threshold of 1 to 5. The lower bound is raised to
            // at least 1, and a max below min collapses the range, so min 3 with max 2 always
            // yields 3.
            nextThreshold = Random.Range(Mathf.Max(1, min), Mathf.Max(min, max) + 1);
        }
    }
    /// <summary>
    /// One counter per caller GameObject, created on its first call and cleared only in Start, so
    /// each caller keeps its own progress toward its threshold.
    /// </summary>
    private Dictionary<GameObject, TriggerState> triggerStates = new Dictionary<GameObject, TriggerState>();

    // 処理用データ
    private Vector3[] originalPositions;
    private Quaternion[] originalRotations;
    private Vector3[] randomTargetOffsets;
    private Quaternion[] randomTargetRotations;
    private float[] timers;
    private int[] repeatCounts;

    private enum State { Idle, Moving, Returning }
    private State[] states;

    /// <summary>
    /// Null until a preset is applied; Activate, LateUpdate and SetNewRandomTarget all return early
    /// without it.
    /// </summary>
    private Preset activePreset;


    void Start()
    {
        // Captures the rest pose so Deactivate has something to restore even before the first
        // Activate.
        InitArrays();
        currentMaster = null;
        // 個別トリガー状態辞書の初期化
        triggerStates.Clear();
    }

    /// <summary> 配列初期化 </summary>
    private void InitArrays()
    {
        int count = targetBones.Count;
        originalPositions = new Vector3[count];
        originalRotations = new Quaternion[count];
        randomTargetOffsets = new Vector3[count];
        randomTargetRotations = new Quaternion[count];
        timers = new float[count];
        repeatCounts = new int[count];
        states = new State[count];

        for (int i = 0; i < count; i++)
        {
            if (targetBones[i])
            {
                originalPositions[i] = targetBones[i].localPosition;
                originalRotations[i] = targetBones[i].localRotation;
                states[i] = State.Idle;
            }
        }
    }

    /// <summary>
    /// 名前でプリセットを適用
    /// </summary>
    public void ApplyPresetByName(string presetName)
    {
        if (string.IsNullOrEmpty(presetName))
        {
            Debug.LogWarning("[AvatarBoneRandomMover] プリセット名が空です。");
            return;
        }
        foreach (var preset in presets)
        {
            if (preset != null && preset.presetName == presetName)
            {
                ApplyPreset(preset);
                if (debugMode)
                {
                    Debug.Log($"[AvatarBoneRandomMover] ApplyPresetByName: {presetName}");
                }
                return;
            }
        }
        Debug.LogWarning($"[AvatarBoneRandomMover] 指定プリセット名が見つかりません: {presetName}");
    }

    /// <summary>
    /// 明示的なプリセット適用
    /// </summary>
    public void ApplyPreset(Preset preset)
    {
        if (preset == null)
        {
            Debug.LogWarning("[AvatarBoneRandomMover] 適用しようとしたプリセットがnullです。");
            return;
        }
        // Switching presets ends any running motion. The Deactivate call below snaps bones back to
        // the captured pose and disables the component, so the new preset moves nothing until
        // Activate runs.
        activePreset = preset;

        currentPresetName = preset.presetName;
        // Inspectorでも見える

        Deactivate();
    }

    /// <summary>
    ///  主導権を占有する（排他的トリガー専用）TryRandomAction
    /// </summary>
    public void TryRandomAction(GameObject caller)
    {
        // A null caller is ignored, so it can neither claim control nor count toward a threshold.
        if (caller == null) return;

        // 未登録なら初期化
        if (!triggerStates.ContainsKey(caller))
        {
            var newState = new TriggerState();
            newState.Reset(minTriggerCount, maxTriggerCount);
            triggerStates[caller] = newState;
        }
        var state = triggerStates[caller];

        // --- 主導権制御 ---
        if (currentMaster != null && Time.time - masterLastTriggerTime > masterTimeout)
            currentMaster = null;
        // An expired master was cleared just above. Any other caller arriving while a master still
        // holds control is dropped without touching its count. For example, with masterTimeout 1.5
        // and the master last firing at 10.0 s, another caller at 11.0 s is ignored and one at
        // 11.6 s takes over.
        if (currentMaster == null || currentMaster == caller)
        {
            currentMaster = caller;
            masterLastTriggerTime = Time.time;

            // 個別トリガー判定
            bool canActivate = false;
            if (useTriggerRandom)
            {
                state.currentCount++;
                // With a threshold of 3, the first two calls only count; the third activates and
                // draws a fresh threshold, restarting the count at 0.
                if (state.currentCount >= state.nextThreshold)
                {
                    canActivate = true;
                    state.Reset(minTriggerCount, maxTriggerCount);
                }
            }
            else
            {
                // Random.value lies in [0, 1], so a chance of 1 passes every time.
                if (Random.value <= activationChance)
                    canActivate = true;
            }

            if (canActivate)
            {
                Activate();
                // Listeners are invoked after Activate returns, including when Activate stopped
                // early for lack of a preset or bones.
                if (onRandomAction != null)
                    onRandomAction.Invoke();
            }
        }
    }

    /// <summary>
    ///  主導権リリース（任意でオブジェクト限定リリースにも対応）
    /// </summary>
    public void ReleaseAction(GameObject caller)
    {
        // Only the caller holding control can release it; calls from any other object change
        // nothing.
        if (caller == currentMaster)
        {
            if (debugMode)
                Debug.Log($"[AvatarBoneRandomMover] 主導権リリース: {caller.name}");
            currentMaster = null;
            masterLastTriggerTime = 0f;
        }
        // callerが指定外ならリリース無効（他オブジェクト保護）
    }

    /// <summary>
    ///  Update()で一定時間で主導権を勝手にリリースさせる
    /// </summary>
    void Update()
    {
        // 一定時間経ったら主導権リリース
        if ((currentMaster != null) &&
            (Time.time - masterLastTriggerTime > masterTimeout))
        {
            if (debugMode)
                Debug.Log($"[AvatarBoneRandomMover] 主導権タイムアウトリリース: {currentMaster.name}");
            currentMaster = null;
            masterLastTriggerTime = 0f;
        }
    }

    public void Activate()
    {
        if (activePreset == null)
        {
            Debug.LogWarning("[AvatarBoneRandomMover] 動作開始できるプリセットがありません。ApplyPresetByNameでセットしてください。");
            return;
        }
        if (targetBones == null || targetBones.Count == 0)
        {
            Debug.LogWarning("[AvatarBoneRandomMover] targetBonesが未設定です。");
            return;
        }
        // InitArrays resizes the per-bone arrays to the current bone count, so bones added to the
        // list since the last call are covered.
        InitArrays();
        for (int i = 0; i < targetBones.Count; i++)
        {
            if (targetBones[i])
            {
                // The current pose becomes the origin, so activating in the middle of a motion
                // makes the displaced pose the new point to return to.
                originalPositions[i] = targetBones[i].localPosition;
                originalRotations[i] = targetBones[i].localRotation;
                timers[i] = 0f;
                repeatCounts[i] = 0;
                states[i] = State.Moving;
                SetNewRandomTarget(i);
            }
        }
        this.enabled = true;
        if (debugMode) Debug.Log($"[AvatarBoneRandomMover] Activate: {activePreset.presetName}");
    }

    public void Deactivate()
    {
        if (targetBones == null || originalPositions == null)
            return;

        for (int i = 0; i < targetBones.Count; i++)
        {
            if (targetBones[i])
            {
                targetBones[i].localPosition = originalPositions[i];
                targetBones[i].localRotation = originalRotations[i];
                states[i] = State.Idle;
            }
        }
        // Disabling also stops Update, so TryRandomAction checks the owner timeout as well.
        this.enabled = false;
        if (debugMode) Debug.Log("[AvatarBoneRandomMover] Deactivate");
    }

    void LateUpdate()
    {
        if (activePreset == null || !this.enabled)
            return;

        bool allIdle = true;
        for (int i = 0; i < targetBones.Count; i++)
        {
            if (states[i] == State.Idle || targetBones[i] == null)
                continue;

            timers[i] += Time.deltaTime;
            // Progress through the current half of a cycle: with duration 1 and 0.25 s elapsed, t
            // is 0.25 and the bone sits a quarter of the way between its two poses.
            float t = Mathf.Clamp01(timers[i] / duration);
            // Channels with no range are not written, so position or rotation set by anything else
            // stays untouched.
            bool hasPosOffset = (activePreset.moveRange != Vector3.zero);
            bool hasRotOffset = (activePreset.x.maxDegree != 0f ||
                                 activePreset.y.maxDegree != 0f ||
                                 activePreset.z.maxDegree != 0f);

            if (states[i] == State.Moving)
            {
                if (hasPosOffset)
                    targetBones[i].localPosition = Vector3.Lerp(originalPositions[i], originalPositions[i] + randomTargetOffsets[i], t);
                if (hasRotOffset)
                    targetBones[i].localRotation = Quaternion.Lerp(originalRotations[i], randomTargetRotations[i], t);

                if (timers[i] >= duration)
                {
                    timers[i] = 0f;
                    states[i] = State.Returning;
                }
            }
            else if (states[i] == State.Returning)
            {
                if (hasPosOffset)
                    targetBones[i].localPosition = Vector3.Lerp(originalPositions[i] + randomTargetOffsets[i], originalPositions[i], t);
                if (hasRotOffset)
                    targetBones[i].localRotation = Quaternion.Lerp(randomTargetRotations[i], originalRotations[i], t);

                if (timers[i] >= duration)
                {
                    if (hasPosOffset)
                        targetBones[i].localPosition = originalPositions[i];
                    if (hasRotOffset)
                        targetBones[i].localRotation = originalRotations[i];
                    repeatCounts[i]++;
                    // With repeatCount 3, the counts 1 and 2 start a new random target, and the
                    // third completed return sets the bone idle.
                    if (repeatCount == -1 || repeatCounts[i] < repeatCount)
                    {
                        SetNewRandomTarget(i);
                        timers[i] = 0f;
                        states[i] = State.Moving;
                    }
                    else
                    {
                        states[i] = State.Idle;
                        if (debugMode)
                            Debug.Log($"[AvatarBoneRandomMover] repeat end: {targetBones[i].name}");
                    }
                }
            }
            if (states[i] != State.Idle)
                allIdle = false;
        }

        // Null bones are skipped and count as idle. Once every bone is idle the component disables
        // itself until the next Activate.
        if (allIdle && this.enabled)
        {
            this.enabled = false;
            if (debugMode)
                Debug.Log("[AvatarBoneRandomMover] All bones Idle, auto Deactivate");
        }
    }



    void SetNewRandomTarget(int i)
    {
        if (activePreset == null) return;

        // 移動オフセット（範囲が全て0なら完全無視）
        if (activePreset.moveRange != Vector3.zero)
        {
            // Each axis is drawn from ±moveRange and the vector is then scaled: moveRange (0.1, 0,
            // 0) with a force of 1.5 gives an X offset within ±0.15.
            float moveForce = Random.Range(minForce, maxForce);
            Vector3 moveOffset = new Vector3(
                Random.Range(-activePreset.moveRange.x, activePreset.moveRange.x),
                Random.Range(-activePreset.moveRange.y, activePreset.moveRange.y),
                Random.Range(-activePreset.moveRange.z, activePreset.moveRange.z)
            );
            randomTargetOffsets[i] = moveOffset * moveForce;
        }
        else
        {
            randomTargetOffsets[i] = Vector3.zero;
        }

        // 回転オフセット（全軸maxDegree=0なら完全無視）
        if (activePreset.x.maxDegree != 0 || activePreset.y.maxDegree != 0 || activePreset.z.maxDegree != 0)
        {
            float rotForce = Random.Range(minRotForce, maxRotForce);

            Vector3 rotateDegrees = Vector3.zero;
            // An axis with maxDegree 0 adds nothing. For example, maxDegree 30 with PlusOnly and a
            // rotation force of 1.5 gives 0 to 45 degrees on that axis.
            rotateDegrees.x = (activePreset.x.maxDegree > 0) ? RandomAxis(activePreset.x) * rotForce : 0f;
            rotateDegrees.y = (activePreset.y.maxDegree > 0) ? RandomAxis(activePreset.y) * rotForce : 0f;
            rotateDegrees.z = (activePreset.z.maxDegree > 0) ? RandomAxis(activePreset.z) * rotForce : 0f;

            // Multiplying on the right applies the Euler offset in the bone's own local axes, on
            // top of its original rotation.
            randomTargetRotations[i] = originalRotations[i] * Quaternion.Euler(rotateDegrees);
        }
        else
        {
            randomTargetRotations[i] = originalRotations[i];
        }

        if (debugMode)
        {
            Debug.Log(
                $"[AvatarBoneRandomMover] New target for {targetBones[i].name} " +
                $"offset:{randomTargetOffsets[i]}, rot:{randomTargetRotations[i].eulerAngles}"
            );
        }
    }

    /// <summary>
    /// Draws a signed angle within ±maxDegree, or only the positive or the negative half, as the
    /// axis direction selects.
    /// </summary>
    float RandomAxis(Preset.AxisRotation axis)
    {
        switch (axis.direction)
        {
            case Preset.Direction.PlusMinus:
                return Random.Range(-axis.maxDegree, axis.maxDegree);
            case Preset.Direction.PlusOnly:
                return Random.Range(0f, axis.maxDegree);
            case Preset.Direction.MinusOnly:
                return Random.Range(-axis.maxDegree, 0f);
        }
        return 0f;
    }


    // --- デバッグ用（Editor右クリック。Inspectorのみの動作を担保） ---
    [ContextMenu("▶ Debug: ApplyPresetByName(0)")]
    private void DebugApplyPresetByName0() { }

    [ContextMenu("▶ Debug: ApplyPresetByName(1)")]
    private void DebugApplyPresetByName1() { }

    [ContextMenu("▶ Debug: Activate (現在のプリセット)")]
    private void DebugActivate() { Activate(); }

    [ContextMenu("▶ Debug: Deactivate")]
    private void DebugDeactivate() { Deactivate(); }

    [ContextMenu("▶ Debug: TryRandomAction(null)")]
    private void DebugTryRandomAction() { TryRandomAction(null); }

    [ContextMenu("▶ Debug: ReleaseAction(null)")]
    private void DebugReleaseAction() { ReleaseAction(null); }

}
