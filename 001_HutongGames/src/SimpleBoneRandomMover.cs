/*
 * Plays random additive jiggles on a list of bones, using the settings of a selected preset. Each
 * bone runs its own Idle → Moving → Returning cycle, kept in parallel arrays indexed like
 * targetBones. LateUpdate lerps each local pose out to a random target and back, drawing a new
 * target for each round trip until the repeat count runs out. ApplyPreset or ApplyPresetByName
 * selects the preset and restores the saved pose; Activate then re-captures the current pose as
 * the base and starts every bone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SimpleBoneRandomMover : MonoBehaviour
{
    [System.Serializable]
    public class Preset
    {
        [Header("プリセット名（Inspector/UnityEvent用）")]
        public string presetName = "Default";

        [Header("■ 位置ランダム範囲（XYZ全て0なら加算無効）")]
        public Vector3 moveRange = Vector3.zero;
        [Header("■ 回転ランダム範囲（全軸maxDegree=0なら加算無効）")]
        public AxisRotation x = new AxisRotation("X");
        public AxisRotation y = new AxisRotation("Y");
        public AxisRotation z = new AxisRotation("Z");

        [System.Serializable]
        public class AxisRotation
        {
            [HideInInspector] public string label;
            /// <summary>
            /// Limit for this axis before rotation force scaling; 0 leaves the axis at its base
            /// rotation.
            /// </summary>
            [Range(0, 180)] public float maxDegree = 0f;
            public Direction direction = Direction.PlusMinus;
            public AxisRotation(string label) { this.label = label; }
        }
        public enum Direction { PlusMinus, PlusOnly, MinusOnly }
    }

    [Header("対象ボーン(Transform)一覧")]
    public List<Transform> targetBones = new List<Transform>();

    [Header("共通設定")]
    public float duration = 1f;             // 移動にかかる秒数
    /// <summary>
    /// Counts full out-and-back trips per bone; -1 repeats forever, and any other value below 2
    /// still gives one trip.
    /// </summary>
    public int repeatCount = 3;             // 何回繰り返すか (-1で無限)
    /// <summary>
    /// Random multiplier range for the position offset, so an axis offset can reach moveRange times
    /// maxForce.
    /// </summary>
    public float minForce = 0.5f;
    public float maxForce = 2.0f;

    [Header("共通設定 - 回転倍率")]
    public float minRotForce = 0.5f;
    public float maxRotForce = 2.0f;

    [Header("発動時のUnityEvent（任意）")]
    public UnityEvent onRandomAction;

    [Header("現在適用中プリセット名 (Debug/確認用)")]
    public string currentPresetName = "";

    /// <summary>
    /// プリセットリスト（個別範囲）
    /// </summary>
    [Header("プリセットリスト（個別範囲）")]
    public List<Preset> presets = new List<Preset>();

    // ====== 内部制御用 ======
    private Vector3[] originalPositions;
    private Quaternion[] originalRotations;
    enum State { Idle, Moving, Returning }
    /// <summary>
    /// These arrays are sized by InitArrays from targetBones.Count, so they only match the list
    /// after InitArrays runs, which Awake and Activate do.
    /// </summary>
    private State[] states;

    private Vector3[] randomTargetOffsets;
    private Quaternion[] randomTargetRotations;
    private float[] timers;
    private int[] repeatCounts;

    private Preset activePreset;

    void Awake()
    {
        InitArrays();
    }

    void InitArrays()
    {
        // Reallocates every per-bone array, discarding any in-progress timers, states and targets;
        // null bone entries keep default zero values.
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
    /// プリセットをアクティブ化（文字列名）
    /// </summary>
    public void ApplyPresetByName(string presetName)
    {
        if (string.IsNullOrEmpty(presetName))
            return;

        foreach (var preset in presets)
        {
            // Only the first preset with a matching name is applied; null entries are skipped and
            // an unknown name changes nothing.
            if (preset != null && preset.presetName == presetName)
            {
                ApplyPreset(preset);
                return;
            }
        }
    }

    /// <summary>
    /// プリセットをアクティブ化
    /// </summary>
    public void ApplyPreset(Preset preset)
    {
        if (preset == null)
            return;

        activePreset = preset;
        currentPresetName = preset.presetName;
        // Restores the pose saved by the last InitArrays and idles every bone, so motion stops
        // until Activate is called.
        Deactivate();
    }

    /// <summary>
    /// プリセットを開始。各ボーンを初期化して発動。
    /// </summary>
    public void Activate()
    {
        if (activePreset == null)
            return;

        if (targetBones == null || targetBones.Count == 0)
            return;

        // The base pose is re-read from the bones' current local transforms, so whatever pose they
        // hold now becomes the point they return to.
        InitArrays();

        for (int i = 0; i < targetBones.Count; i++)
        {
            if (targetBones[i])
            {
                originalPositions[i] = targetBones[i].localPosition;
                originalRotations[i] = targetBones[i].localRotation;
                timers[i] = 0;
                repeatCounts[i] = 0;
                states[i] = State.Moving;
                SetNewRandomTarget(i);
            }
        }
        // Fires once per Activate, not once per bone or per repeat.
        onRandomAction?.Invoke();
    }

    /// <summary>
    /// 状態を初期値に戻して停止。次回Activateで最初から。
    /// </summary>
    public void Deactivate()
    {
        if (targetBones == null || originalPositions == null)
            return;

        int count = targetBones.Count;
        for (int i = 0; i < count; i++)
        {
            if (targetBones[i])
            {
                targetBones[i].localPosition = originalPositions[i];
                targetBones[i].localRotation = originalRotations[i];
                states[i] = State.Idle;
            }
        }
    }

    /// <summary>
    /// Runs after Unity's animation update for the frame, so the local pose written here replaces
    /// the animated one for moving bones.
    /// </summary>
    void LateUpdate()
    {
        if (activePreset == null)
            return;

        int count = targetBones.Count;
        for (int i = 0; i < count; i++)
        {
            if (states[i] == State.Idle || targetBones[i] == null) continue;
            timers[i] += Time.deltaTime;
            float tIn = Mathf.Clamp01(timers[i] / duration);
            // Channels are chosen from the active preset each frame: a zero moveRange leaves
            // position untouched, and an all-zero maxDegree leaves rotation untouched.
            bool positionUsed = activePreset.moveRange != Vector3.zero;
            bool rotationUsed = activePreset.x.maxDegree != 0f
                             || activePreset.y.maxDegree != 0f
                             || activePreset.z.maxDegree != 0f;

            // tIn reaches 1 after duration seconds; for example duration 1 with 0.25 s elapsed
            // gives a quarter of the way to the target.
            if (states[i] == State.Moving)
            {
                // ---- 加算型。移動時のみ加算・回転は方向・範囲指定どおりに動かす ----
                if (positionUsed)
                {
                    Vector3 addTargetPos = originalPositions[i] + randomTargetOffsets[i];
                    targetBones[i].localPosition = Vector3.Lerp(originalPositions[i], addTargetPos, tIn);
                }
                if (rotationUsed)
                {
                    targetBones[i].localRotation = Quaternion.Lerp(originalRotations[i], randomTargetRotations[i], tIn);
                }
                if (timers[i] >= duration)
                {
                    // Time past duration in this frame is dropped, so Returning starts from a
                    // fresh timer.
                    timers[i] = 0f;
                    states[i] = State.Returning;
                }
            }
            else if (states[i] == State.Returning)
            {
                if (positionUsed)
                {
                    Vector3 addTargetPos = originalPositions[i] + randomTargetOffsets[i];
                    targetBones[i].localPosition = Vector3.Lerp(addTargetPos, originalPositions[i], tIn);
                }
                if (rotationUsed)
                {
                    targetBones[i].localRotation = Quaternion.Lerp(randomTargetRotations[i], originalRotations[i], tIn);
                }
                if (timers[i] >= duration)
                {
                    // Snaps exactly onto the base pose so that the next trip starts from it.
                    if (positionUsed)
                        targetBones[i].localPosition = originalPositions[i];
                    if (rotationUsed)
                        targetBones[i].localRotation = originalRotations[i];

                    repeatCounts[i]++;
                    // With repeatCount 3 the checks after each return are 1<3 and 2<3, which
                    // continue, then 3<3, which stops, giving three trips in total.
                    if (repeatCount == -1 || repeatCounts[i] < repeatCount)
                    {
                        SetNewRandomTarget(i);
                        timers[i] = 0f;
                        states[i] = State.Moving;
                    }
                    else
                    {
                        states[i] = State.Idle;
                    }
                }
            }
        }
    }

    /// <summary>
    /// パラメータ範囲の加算距離（位置）・方向角度（個別軸、加算型）を仕込む。範囲が0の場合は加算しない。
    /// </summary>
    void SetNewRandomTarget(int i)
    {
        if (activePreset == null) return;
        // 位置（加算型かつ全軸0範囲ならOffset加算しない）
        if (activePreset.moveRange != Vector3.zero)
        {
            // One force draw scales all three axes together; for example moveRange (0.1, 0, 0)
            // with force 2 gives an x offset anywhere in −0.2..0.2.
            float force = UnityEngine.Random.Range(minForce, maxForce);
            Vector3 randomOffset = new Vector3(
                UnityEngine.Random.Range(-activePreset.moveRange.x, activePreset.moveRange.x),
                UnityEngine.Random.Range(-activePreset.moveRange.y, activePreset.moveRange.y),
                UnityEngine.Random.Range(-activePreset.moveRange.z, activePreset.moveRange.z)
            );
            randomTargetOffsets[i] = randomOffset * force;
        }
        else
        {
            randomTargetOffsets[i] = Vector3.zero;
        }

        // 回転
        if (activePreset.x.maxDegree != 0f || activePreset.y.maxDegree != 0f || activePreset.z.maxDegree != 0f)
        {
            float rotForce = UnityEngine.Random.Range(minRotForce, maxRotForce);
            Vector3 rotAdd = Vector3.zero;
            rotAdd.x = (activePreset.x.maxDegree > 0f ? RandomAxis(activePreset.x) * rotForce : 0f);
            rotAdd.y = (activePreset.y.maxDegree > 0f ? RandomAxis(activePreset.y) * rotForce : 0f);
            rotAdd.z = (activePreset.z.maxDegree > 0f ? RandomAxis(activePreset.z) * rotForce : 0f);
            // The random Euler angles are applied after the base rotation, so they act about the
            // bone's own local axes; maxDegree 30 PlusOnly with rotForce 1.5 yields 0 to 45
            // degrees on that axis.
            randomTargetRotations[i] = originalRotations[i] * Quaternion.Euler(rotAdd);
        }
        else
        {
            randomTargetRotations[i] = originalRotations[i];
        }
    }

    float RandomAxis(Preset.AxisRotation axis)
    {
        // PlusMinus, PlusOnly and MinusOnly draw from −max..max, 0..max and −max..0; any other
        // value gives no rotation.
        switch (axis.direction)
        {
            case Preset.Direction.PlusMinus: return UnityEngine.Random.Range(-axis.maxDegree, axis.maxDegree);
            case Preset.Direction.PlusOnly: return UnityEngine.Random.Range(0f, axis.maxDegree);
            case Preset.Direction.MinusOnly: return UnityEngine.Random.Range(-axis.maxDegree, 0f);
            default: return 0f;
        }
    }
}
