/*
 * Turns trigger contacts into points. On entry, the first TagPointConfig whose triggerTag matches
 * the other collider adds its increment to its own score, clamped to 0–100. It passes the same
 * unclamped amount to every listed MultiTagOverlapPointAccumulator, plays its particle for
 * particleDuration seconds and invokes its event. Locked configs ignore both contacts and external
 * adds. Stop timers are kept per triggerTag, so a new hit restarts the countdown instead of
 * stacking. Queries, resets, adds and locks by pointTag act on the first config with that tag.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class BonusAreaTrigger : MonoBehaviour
{
    [Header("デバッグログ出力")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("ポイント設定")]
    [SerializeField] private System.Collections.Generic.List<TagPointConfig> tagConfigs = new();

    [Tooltip("パーティクルを何秒後に止めるか")]
    [SerializeField] private float particleDuration = 2f;

    [Header("対象PointAccumulator（同じシーンに複数可）")]
    [SerializeField] private System.Collections.Generic.List<MultiTagOverlapPointAccumulator> accumulators = new();

    [System.Serializable]
    public class TagPointConfig
    {
        public string triggerTag = "Target";
        public string pointTag = "Default";
        public float pointIncrease = 10f;

        /// <summary>
        /// Every add in this class keeps the value within 0 to 100; Range only limits the Inspector
        /// slider.
        /// </summary>
        [Range(0, 100)]
        public float currentPoint = 0;

        public ParticleSystem associatedParticle;

        [Tooltip("このTagに触れた時に発火するイベント群")]
        public UnityEvent onTriggerEvent;

        [Tooltip("このタグ設定が一時的に無効な場合は true（加算・イベント発火・パーティクルなし）")]
        public bool isLocked = false;

        public void SetLock(bool state) => isLocked = state;
    }

    /// <summary>
    /// Keyed by triggerTag; each value is the pending stop coroutine, or null once it has finished.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, Coroutine> particleCoroutines = new();

    private void OnTriggerEnter(Collider other)
    {
        foreach (var config in tagConfigs)
        {
            if (other.CompareTag(config.triggerTag))
            {
                // A locked match returns from the whole method, so later configs with the same
                // triggerTag are not tried.
                if (config.isLocked)
                {
                    if (enableDebugLog) Debug.Log($"[BonusTrigger] 無視（ロック中）: {config.triggerTag}");
                    return;
                }

                // Example: 95 plus 10 stores 100 here, while the accumulators still receive the
                // full 10.
                float newPoint = config.currentPoint + config.pointIncrease;
                config.currentPoint = Mathf.Clamp(newPoint, 0, 100);

                if (enableDebugLog)
                {
                    Debug.Log($"[BonusTrigger] 接触: {config.triggerTag} → Point: {config.pointTag}, 値: {config.currentPoint}");
                }

                AddToExternalAccumulator(config.pointTag, config.pointIncrease);
                PlayParticleWithAutoStop(config);

                if (config.onTriggerEvent != null)
                {
                    if (enableDebugLog)
                        Debug.Log($"[BonusTrigger] UnityEvent 発火: {config.triggerTag}");
                    config.onTriggerEvent.Invoke();
                }

                // Only one config is processed per contact.
                break;
            }
        }
    }

    private void AddToExternalAccumulator(string pointTag, float amount)
    {
        foreach (var acc in accumulators)
        {
            if (acc == null) continue;
            acc.AddPoint(pointTag, amount);
        }
    }

    private void PlayParticleWithAutoStop(TagPointConfig config)
    {
        // Nothing plays for a locked config or for one with no particle assigned.
        if (config.isLocked || config.associatedParticle == null)
            return;

        if (!config.associatedParticle.isPlaying)
        {
            config.associatedParticle.Play();
        }

        // Cancelling the pending stop keeps the particle running until particleDuration after the
        // last contact.
        if (particleCoroutines.TryGetValue(config.triggerTag, out Coroutine existing) && existing != null)
        {
            StopCoroutine(existing);
        }

        particleCoroutines[config.triggerTag] = StartCoroutine(StopParticleAfterDelay(config));
    }

    private System.Collections.IEnumerator StopParticleAfterDelay(TagPointConfig config)
    {
        yield return new WaitForSeconds(particleDuration);

        if (config.associatedParticle != null && config.associatedParticle.isPlaying)
        {
            config.associatedParticle.Stop();
        }

        // Clearing the slot lets the next call skip StopCoroutine for a coroutine that has already
        // finished.
        particleCoroutines[config.triggerTag] = null;
    }

    public float GetPoint(string pointTag)
    {
        foreach (var config in tagConfigs)
        {
            if (config.pointTag == pointTag)
                return config.currentPoint;
        }
        // Unknown tags read as 0 instead of failing.
        return 0f;
    }

    public void ResetPoint(string pointTag)
    {
        foreach (var config in tagConfigs)
        {
            if (config.pointTag == pointTag)
            {
                config.currentPoint = 0f;
                return;
            }
        }
    }

    /// <summary>
    /// Unlike a contact, this changes only this component's score and particle; accumulators and
    /// events are left untouched.
    /// </summary>
    public void AddPoint(string pointTag, float amount)
    {
        foreach (var config in tagConfigs)
        {
            if (config.pointTag == pointTag)
            {
                if (config.isLocked)
                {
                    if (enableDebugLog) Debug.Log($"[外部加算] 無視（ロック中）: {pointTag}");
                    return;
                }

                config.currentPoint = Mathf.Clamp(config.currentPoint + amount, 0, 100);

                if (enableDebugLog)
                {
                    Debug.Log($"[外部加算] {pointTag} に {amount} → {config.currentPoint}");
                }

                PlayParticleWithAutoStop(config);
                return;
            }
        }
    }

    // ============================
    // ▼ Lock/解除API
    // ============================

    public void LockPointByTag(string pointTag, bool locked)
    {
        foreach (var config in tagConfigs)
        {
            if (config.pointTag == pointTag)
            {
                config.SetLock(locked);
                if (enableDebugLog)
                {
                    Debug.Log($"[Lock切替] {pointTag} ロック: {locked}");
                }
                return;
            }
        }
    }

    /// <summary>
    /// Parameterless wrappers that can be wired to UnityEvents; each one locks or unlocks the first
    /// config with a fixed pointTag.
    /// </summary>
    public void Lock_BrushPointL() => LockPointByTag("Brush_Point(L)", true);
    public void Unlock_BrushPointL() => LockPointByTag("Brush_Point(L)", false);

    public void Lock_BrushPointR() => LockPointByTag("Brush_Point(R)", true);
    public void Unlock_BrushPointR() => LockPointByTag("Brush_Point(R)", false);

    public void Lock_BrushPointM() => LockPointByTag("Brush_Point(M)", true);
    public void Unlock_BrushPointM() => LockPointByTag("Brush_Point(M)", false);
}
