using System.Collections.Generic;
using UnityEngine;

public class GameObjectToggler : MonoBehaviour
{
    [System.Serializable]
    public class ToggleTarget
    {
        [Tooltip("トグル対象の GameObject")]
        public GameObject target;

        [Tooltip("ON にするか OFF にするかを反転させる（他のオブジェクトと逆の動きをさせたい場合に使用）")]
        public bool invertToggle = false;
    }

    [Header("トグル対象")]
    [Tooltip("ON/OFF をトグルしたい GameObject を登録してください")]
    [SerializeField] private List<ToggleTarget> targets = new List<ToggleTarget>();

    [Header("イベント")]
    [Tooltip("このイベントを呼び出すと全オブジェクトがトグルされます")]
    public UnityEngine.Events.UnityEvent OnToggle;

    /// <summary>
    /// Holds the state the next Toggle applies, so true means the next Toggle turns targets on;
    /// Awake overwrites this when the first target is set.
    /// </summary>
    private bool _nextState = true; // 初期状態は OFF にして、最初の実行で ON に

    /// <summary>
    /// 外部から呼ばれるトグル処理
    /// </summary>
    public void Toggle()
    {
        foreach (var t in targets)
        {
            if (t.target == null) continue;

            // invertToggle targets always get the opposite of the shared state, so with one normal
            // and one inverted target exactly one is on after each Toggle.
            bool doActive = t.invertToggle ? !_nextState : _nextState;
            t.target.SetActive(doActive);

            if (logOnToggle)
                Debug.Log($"[GameObjectToggler] {t.target.name} → {(doActive ? "ON" : "OFF")}");
        }

        // Flipped after applying, so two Toggle calls in a row return targets to their first
        // applied state.
        _nextState = !_nextState;
        OnToggle?.Invoke();
    }

    /// <summary>強制的に ON</summary>
    public void ForceOn()
    {
        SetAll(true);
        // After ForceOn the stored state must be off, otherwise the next Toggle would apply on
        // again and appear to do nothing.
        _nextState = false; // 次のトグルで OFF が入るように
    }

    /// <summary>強制的に OFF</summary>
    public void ForceOff()
    {
        SetAll(false);
        _nextState = true; // 次のトグルで ON が入るように
    }

    private void SetAll(bool state)
    {
        foreach (var t in targets)
        {
            if (t.target == null) continue;
            bool doActive = t.invertToggle ? !state : state;
            t.target.SetActive(doActive);
        }
    }

    [Header("デバッグ")]
    [SerializeField] private bool logOnToggle = false;

    /// <summary>
    /// Awake時に既存の状態から次の反転状態を同期する。
    /// これにより、状態読み込み後や連続トグル時の「初回のみ反転しない」バグを防ぎます。
    /// </summary>
    private void Awake()
    {
        // 最初のターゲットの状態に基づいて、次の反転状態を決定する
        if (targets != null && targets.Count > 0 && targets[0].target != null)
        {
            // Only the first entry is read (its inversion undone), so if it is null the remaining
            // list is not consulted.
            _nextState = targets[0].invertToggle ? targets[0].target.activeSelf : !targets[0].target.activeSelf;
        }
    }
}
