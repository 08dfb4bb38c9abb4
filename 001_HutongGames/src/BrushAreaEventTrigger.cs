/*
 * Polls the coordinator's accumulator every frame for any touching tag config that matches the
 * chosen mode, and turns the result into edge events. onTriggerEnter fires once when a match
 * appears and onTriggerExit fires once when it disappears. isTriggered holds the last result
 * between frames. If SetActive turns the component off, or the coordinator or accumulator is
 * missing, an exit event is forced when a match was active.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// ブラシの当たり判定領域に入ったかどうかを監視し、
/// 条件（IDまたはレベル）を満たした時にイベントを発火する
/// </summary>
public class BrushAreaEventTrigger : MonoBehaviour
{
    public enum TriggerMode
    {
        SpecificTag,        // 特定のIDのタグ（目・口など）に当たったとき
        AnyHigherLevel,     // ブラシ以上の硬さの場所に当たったとき
        AnyEqualLevel       // ブラシと同じ硬さの場所に当たったとき
    }

    [Header("連携設定")]
    [SerializeField] private BrushLevelCoordinator3Way coordinator;
    [SerializeField] private bool enableDebugLog = false;
    
    [SerializeField] private bool isActive = true;

    [Header("トリガー条件")]
    [SerializeField] private TriggerMode mode = TriggerMode.SpecificTag;
    [Tooltip("mode が SpecificTag の時のみ使用")]
    [SerializeField] private string targetTag = "";

    [Header("イベント")]
    [SerializeField] private UnityEvent onTriggerEnter;
    [SerializeField] private UnityEvent onTriggerExit;

    private bool isTriggered = false;

    public void SetActive(bool active)
    {
        isActive = active;
    }

    private void Update()
    {
        if (!isActive || coordinator == null || coordinator.Accumulator == null)
        {
            if (isTriggered) ResetState();
            return;
        }

        bool currentCondition = CheckCondition();

        // Events fire only on a change, so a contact that stays matched for many frames raises
        // onTriggerEnter a single time.
        if (currentCondition != isTriggered)
        {
            isTriggered = currentCondition;
            if (isTriggered)
            {
                onTriggerEnter?.Invoke();
            }
            else
            {
                onTriggerExit?.Invoke();
            }
        }
    }

    /// <summary>
    /// Returns true on the first touching config that matches and skips null or non-touching
    /// entries. With a brush level of 2, a body level of 3 satisfies AnyHigherLevel, 2 satisfies
    /// AnyEqualLevel, and 1 satisfies neither.
    /// </summary>
    private bool CheckCondition()
    {
        var accumulator = coordinator.Accumulator;
        var configs = accumulator.tagConfigs;
        int currentLevel = accumulator.GetCurrentSensitivityLevel();

        for (int i = 0; i < configs.Length; i++)
        {
            var config = configs[i];
            if (config == null || !config.isTouching) continue;

            bool matchFound = false;

            switch (mode)
            {
                case TriggerMode.SpecificTag:
                    // タグが完全一致するか（ID指定）
                    matchFound = (config.targetTag == targetTag);
                    break;

                case TriggerMode.AnyHigherLevel:
                    // 問答無用でブラシより硬い物に当たっていればOK (Level 0込み)
                    matchFound = (config.bodyLevel > currentLevel);
                    break;

                case TriggerMode.AnyEqualLevel:
                    // ブラシと同じ硬さのものに当たっていればOK
                    matchFound = (config.bodyLevel == currentLevel);
                    break;
            }

            if (matchFound)
            {
                if (enableDebugLog)
                {
                    Debug.Log($"[AreaEvent] Match! Mode={mode} Tag={config.targetTag} (Body:{config.bodyLevel} vs Brush:{currentLevel})", this);
                }
                return true;
            }
        }
        return false;
    }

    private void ResetState()
    {
        isTriggered = false;
        onTriggerExit?.Invoke();
    }
}
