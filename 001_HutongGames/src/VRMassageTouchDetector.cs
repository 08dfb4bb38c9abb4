/*
 * Accumulates points per tag while this object's sphere overlaps colliders with that tag, and
 * feeds a shared awake gauge while touching any of them. Each frame Update collects the colliders
 * on the target layer within the radius. For each configured tag it waits delayBeforeAdding
 * seconds of continuous contact, then adds pointIncreaseRate per second up to 100, firing the max
 * event once. Losing contact restarts the delay but keeps the points. ResetSensitivity clears a
 * tag's points and re-arms its max event.
 */
using UnityEngine;

public class VRMassageTouchDetector : MonoBehaviour
{
    [System.Serializable]
    public class TagPointConfig
    {

        [Range(0f, 100f)]
        public float currentPoint = 0f;

        public UnityEngine.Events.UnityEvent onMaxPointReached;

        /// <summary>
        /// Remaining delay in seconds, set when contact begins.
        /// </summary>
        [HideInInspector] public float delayTimer = 0f;
        /// <summary>
        /// True while contact is continuous. False means the next contact restarts the delay.
        /// </summary>
        [HideInInspector] public bool isAddingPoints = false;
        [HideInInspector] public bool hasTriggeredMaxEvent = false;

        public string targetTag = "Target";
        public float pointIncreaseRate = 10f;
        public float delayBeforeAdding = 1f;
    }

    [Header("接触判定の設定")]
    [SerializeField] private float detectionRadius = 0.1f;
    [SerializeField] private LayerMask targetLayer;

    [Header("部位ごとの感度ゲージ")]
    [SerializeField] private System.Collections.Generic.List<TagPointConfig> tagConfigs = new System.Collections.Generic.List<TagPointConfig>();

    [Header("共通：目覚めゲージ加算量")]
    [SerializeField] private float awakeIncreasePerSecond = 5f;

    private void Update()
    {
        Collider[] colliders = Physics.OverlapSphere(transform.position, detectionRadius, targetLayer);
        bool touchingAnyTarget = false;

        foreach (var config in tagConfigs)
        {
            bool touching = false;
            foreach (var col in colliders)
            {
                if (col.CompareTag(config.targetTag))
                {
                    touching = true;
                    touchingAnyTarget = true;
                    break;
                }
            }

            if (touching)
            {
                if (!config.isAddingPoints)
                {
                    // Example: with delayBeforeAdding 1 at 60 fps, about 60 frames of contact pass
                    // before points grow. Leaving early restarts the full delay.
                    config.delayTimer = config.delayBeforeAdding;
                    config.isAddingPoints = true;
                }

                // The frame that brings the timer to zero or below adds no points; gaining starts
                // on the next frame.
                if (config.delayTimer > 0f)
                {
                    config.delayTimer -= Time.deltaTime;
                }
                else
                {
                    // At rate 10, points go from 0 to 100 in about 10 seconds after the delay.
                    float gain = config.pointIncreaseRate * Time.deltaTime;
                    config.currentPoint = Mathf.Clamp(config.currentPoint + gain, 0f, 100f);

                    // Fires once per reset; staying at 100 does not fire it again.
                    if (config.currentPoint >= 100f && !config.hasTriggeredMaxEvent)
                    {
                        config.hasTriggeredMaxEvent = true;
                        config.onMaxPointReached?.Invoke();
                    }
                }
            }
            else
            {
                config.isAddingPoints = false;
            }
        }

        // Added at most once per frame, however many tags are touched.
        if (touchingAnyTarget)
        {
            // Skipped when there is no AwakeGaugeManager instance.
            AwakeGaugeManager.Instance?.Add(awakeIncreasePerSecond * Time.deltaTime);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
    }

    // -----------------------
    // 感度取得
    // -----------------------
    public float GetSensitivity(string tag)
    {
        foreach (var config in tagConfigs)
        {
            if (config.targetTag == tag)
            {
                return config.currentPoint;
            }
        }
        return 0f;
    }

    /// <summary>
    /// 指定タグの感度だけをリセット
    /// </summary>
    public void ResetSensitivity(string tag)
    {
        foreach (var config in tagConfigs)
        {
            // Resets every config with this tag, while GetSensitivity returns only the first
            // match.
            if (config.targetTag == tag)
            {
                config.currentPoint = 0f;
                config.hasTriggeredMaxEvent = false;
            }
        }
    }
}
