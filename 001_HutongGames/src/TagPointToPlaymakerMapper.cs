/*
 * Builds a 0 to 100 point value per tag while an object with that tag overlaps a small sphere at
 * this object's position, and copies each value into a PlayMaker global float. The work runs on a
 * timer every updateInterval seconds instead of every frame, started in OnEnable and cancelled in
 * OnDisable. For each mapping, contact first waits out a delay, then adds points and may broadcast
 * an FSM event once at 100; losing contact resets the delay and, if enabled, decays the value.
 */
using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;

public class TagPointToPlaymakerMapper : MonoBehaviour
{
    [System.Serializable]
    public class TagPointMapping
    {
        public string tagName;
        public string playmakerGlobalFloatName;
        [Range(0f, 100f)]
        public float currentPoint = 0f;


        [Header("最大到達時にPlayMakerイベント発火")]
        public bool triggerFsmEventOnMax = false;
        public string fsmEventName;

        /// <summary>
        /// Nothing in this class clears this flag, so the max event fires at most once per mapping.
        /// </summary>
        [HideInInspector] public bool eventTriggered = false;

        [Header("減衰設定")]
        public bool enableDecay = false;

        [Header("ロック（加算無効）")]
        public bool isLocked = false;

        [Header("加算設定")]
        public float increasePerSecond = 10f;
        public float delayBeforeAdd = 0.5f;
        public float decayPerSecond = 5f;

        [HideInInspector] public float delayTimer = 0f;
        [HideInInspector] public bool isInContact = false;
    }

    [Header("タグの接触検出設定")]
    [SerializeField]
    private float detectionRadius = 0.1f;
    [SerializeField]
    private LayerMask targetLayer;     // 検出対象レイヤー

    [Header("ポイント管理設定")]
    [SerializeField]
    private List<TagPointMapping> tagMappings = new List<TagPointMapping>();

    [Header("更新間隔（秒）※負荷軽減")]
    [SerializeField]
    private float updateInterval = 0.1f;

    [Header("デバッグ表示")]
    [SerializeField]
    private bool enableDebugLog = false;

    private void OnEnable()
    {
        // updateInterval is read here to set the schedule, and again on each tick to scale the
        // per-second rates.
        InvokeRepeating(nameof(HandleDetectionAndUpdate), 0f, updateInterval);
    }

    private void OnDisable()
    {
        CancelInvoke(nameof(HandleDetectionAndUpdate));
    }

    private void HandleDetectionAndUpdate()
    {
        Collider[] hits = Physics.OverlapSphere(transform.position, detectionRadius, targetLayer);

        foreach (var mapping in tagMappings)
        {
            // A locked mapping skips everything below, including the global float write, so the
            // PlayMaker variable keeps its last value.
            if (mapping.isLocked)
                continue;

            bool contactThisFrame = false;
            foreach (var hitCol in hits)
            {
                if (hitCol.CompareTag(mapping.tagName))
                {
                    contactThisFrame = true;
                    break;
                }
            }

            if (contactThisFrame)
            {
                mapping.isInContact = true;

                // While waiting, the tick only advances delayTimer and continues, so decay and the
                // global write are skipped too; with delayBeforeAdd 0.5 and interval 0.1, about
                // five ticks pass before points start.
                if (mapping.delayTimer < mapping.delayBeforeAdd)
                {
                    mapping.delayTimer += updateInterval;
                    continue;
                }
                else
                {
                    // Per-second rate times interval: 10 per second at 0.1 s adds 1 per tick, so
                    // going from 0 to 100 takes about 10 seconds of contact after the delay.
                    float add = mapping.increasePerSecond * updateInterval;
                    mapping.currentPoint = Mathf.Clamp(mapping.currentPoint + add, 0f, 100f);

                    if (enableDebugLog)
                        Debug.Log($"[{mapping.tagName}] Point += {add:F1} → {mapping.currentPoint:F1}");

                    if (mapping.currentPoint >= 100f && !mapping.eventTriggered && mapping.triggerFsmEventOnMax)
                    {
                        mapping.eventTriggered = true;
                        PlayMakerFSM.BroadcastEvent(mapping.fsmEventName);
                        if (enableDebugLog)
                            Debug.Log($"[FSM Event] {mapping.fsmEventName} 発火（タグ:{mapping.tagName}）");
                    }
                }
            }
            else
            {
                mapping.isInContact = false;
                mapping.delayTimer = 0f;
            }

            // Decay runs only without contact; at 5 per second and 0.1 s it removes 0.5 per tick,
            // floored at 0.
            if (!mapping.isInContact && mapping.enableDecay && mapping.decayPerSecond > 0f)
            {
                mapping.currentPoint = Mathf.Clamp(mapping.currentPoint - mapping.decayPerSecond * updateInterval, 0f, 100f);
                if (enableDebugLog)
                    Debug.Log($"[{mapping.tagName}] 減衰 → {mapping.currentPoint:F1}");
            }

            var pmVar = FsmVariables.GlobalVariables.GetFsmFloat(mapping.playmakerGlobalFloatName);
            if (pmVar != null)
            {
                pmVar.Value = mapping.currentPoint;
            }
            else if (enableDebugLog)
            {
                Debug.LogWarning($"PlayMaker Global Float変数 '{mapping.playmakerGlobalFloatName}' が見つかりません");
            }
        }
    }
}
