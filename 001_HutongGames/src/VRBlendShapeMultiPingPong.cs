/*
 * Plays independent min-to-max-to-min blend-shape sweeps on a SkinnedMeshRenderer, one per list
 * entry. Awake resolves each entry's blend-shape index once, and Play arms an entry by resetting
 * its clock. LateUpdate then advances each playing entry's time up to halfDuration and back to
 * zero, maps that time to a weight and writes it. Each entry's runtime state lives in its hidden
 * fields, so entries run and stop independently.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class VRBlendShapeMultiPingPong : MonoBehaviour
{
    [Header("Target Mesh")]
    [SerializeField]
    private SkinnedMeshRenderer targetRenderer;

    [Header("BlendShape Animations")]
    [Tooltip("制御したいブレンドシェイプの数だけ登録してください")]
    [SerializeField]
    private List<AnimationSettings> animations = new List<AnimationSettings>();

    [Serializable]
    public class AnimationSettings
    {
        [Tooltip("操作するBlendShapeの正確な名称")]
        public string shapeName;

        [Range(0f, 100f)]
        public float minWeight = 0f;

        [Range(0f, 100f)]
        public float maxWeight = 100f;

        [Range(0.01f, 5.0f)]
        [Tooltip("片道にかかる時間(秒)")]
        public float halfDuration = 0.5f;

        [Tooltip("チェックを入れると無限ループ、外すと1往復で停止")]
        public bool loop = false;

        /// <summary>
        /// Runtime state: index is -1 when the shape is missing, currentTime runs between 0 and
        /// halfDuration, and direction is +1 on the way up and -1 on the way down.
        /// </summary>
        [HideInInspector] public int index = -1;
        [HideInInspector] public float currentTime = 0f;
        [HideInInspector] public int direction = 1;
        [HideInInspector] public bool isPlaying = false;
    }

    private void Awake()
    {
        if (targetRenderer == null)
        {
            if (!TryGetComponent(out targetRenderer))
            {
                Debug.LogError($"[{name}] SkinnedMeshRenderer is missing.");
                enabled = false;
                return;
            }
        }

        var mesh = targetRenderer.sharedMesh;
        if (mesh == null) return;

        for (var i = 0; i < animations.Count; i++)
        {
            var anim = animations[i];
            anim.index = mesh.GetBlendShapeIndex(anim.shapeName);
            if (anim.index == -1)
            {
                Debug.LogWarning($"[{name}] BlendShape '{anim.shapeName}' not found in Mesh.");
            }
        }
    }

    private void LateUpdate()
    {
        if (targetRenderer == null) return;

        var deltaTime = Time.deltaTime;

        for (var i = 0; i < animations.Count; i++)
        {
            var anim = animations[i];
            if (!anim.isPlaying || anim.index == -1) continue;

            anim.currentTime += deltaTime * anim.direction;

            if (anim.direction > 0 && anim.currentTime >= anim.halfDuration)
            {
                // Clamping to the turn point absorbs the overshoot from a long frame, so the peak
                // weight is exactly maxWeight.
                anim.currentTime = anim.halfDuration;
                anim.direction = -1;
            }
            else if (anim.direction < 0 && anim.currentTime <= 0f)
            {
                anim.currentTime = 0f;
                if (anim.loop)
                {
                    anim.direction = 1; // ループ継続
                }
                else
                {
                    // The weight write below still runs this frame, which leaves the shape at
                    // minWeight when a non-looping sweep ends.
                    anim.isPlaying = false; // 1往復で停止
                }
            }

            // Example: with halfDuration 0.5, min 0 and max 100, the weight is 50 at 0.25 s, 100
            // at 0.5 s, and 0 again at 1.0 s.
            var progress = anim.currentTime / anim.halfDuration;
            var currentWeight = Mathf.Lerp(anim.minWeight, anim.maxWeight, progress);
            targetRenderer.SetBlendShapeWeight(anim.index, currentWeight);
        }
    }

    public void Play(int listIndex)
    {
        if (listIndex >= 0 && listIndex < animations.Count)
        {
            var anim = animations[listIndex];
            // Restarts from the low end even if the entry is mid-sweep.
            anim.currentTime = 0f;
            anim.direction = 1;
            anim.isPlaying = true;
        }
    }

    public void PlayAll()
    {
        for (var i = 0; i < animations.Count; i++)
        {
            Play(i);
        }
    }

    public void Stop(int listIndex)
    {
        if (listIndex >= 0 && listIndex < animations.Count)
        {
            // Stopping freezes the shape at its current weight; a later Play restarts from
            // minWeight rather than resuming.
            animations[listIndex].isPlaying = false;
        }
    }

    public void StopAll()
    {
        for (var i = 0; i < animations.Count; i++)
        {
            animations[i].isPlaying = false;
        }
    }
}
