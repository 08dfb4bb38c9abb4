/*
 * Subscribes to one Grabbable's grab and release events and, for the selected phase, turns each
 * event into OnLeft or OnRight followed by OnAny according to which hand caused it. The Grabbable
 * comes from a direct reference or a search from an anchor transform, optionally cached; OnEnable
 * binds, OnDisable unbinds, and the public Rebind and Set methods rebind at runtime. The side is
 * taken from a HandIdentity above the hand, then a bool field named left, then the hand's name.
 * Per-side once-only and cooldown gates keep their state until ResetState.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// AutoHand Grabbable のイベントを片手ずつUnityEventで受け取り、
/// AutoHandEventRelay3Way（ToLeft/ToRight/AnyToBoth + 偶奇交互）へ配線するルーター。
/// Left/Right は「Grab中に掴んでいるHandの側（Hand本体名/左右フラグ/親から判定）」に基づく。
/// </summary>
[AddComponentMenu("AutoHand/Helpers/AutoHand Grab Hand UnityEvent Router")]
public class AutoHandGrabHandUnityEventRouter : MonoBehaviour
{
    public enum GrabPhase { OnGrabbed, OnReleased }
    /// <summary>
    /// DirectReference uses directGrabbable, FromThis checks only the start transform, and the rest
    /// search parents, children, or parents then children, including inactive objects.
    /// </summary>
    public enum ResolveMode
    {
        DirectReference,
        FromThis,
        ParentsUpward,
        ChildrenDownward,
        ParentsThenChildren
    }

    [Header("Events")]
    public UnityEvent OnLeft = new UnityEvent();
    public UnityEvent OnRight = new UnityEvent();
    public UnityEvent OnAny = new UnityEvent();   // Right の後ろでも発火

    [Header("Phase")]
    [Tooltip("どのタイミングで発火させるか")]
    public GrabPhase phase = GrabPhase.OnGrabbed;

    [Header("Behavior")]
    [Tooltip("片手につき一度だけ発火（Resetで再度有効に）")]
    public bool triggerOncePerSide = false;
    [Min(0)][Tooltip("片手ごとに発火後、再発火までの待機秒数（0で無効）")]
    public float cooldownSecondsPerSide = 0f;

    [Header("Resolve (Grabbable 自動解決)")]
    [Tooltip("Grabbable をどこから探すか")]
    public ResolveMode resolveMode = ResolveMode.FromThis;
    [Tooltip("探索開始のアンカー。未設定なら this.transform")]
    public Transform resolveAnchor;
    [Tooltip("DirectReference モードで明示指定する Grabbable")]
    public Grabbable directGrabbable;
    [Tooltip("見つけた Grabbable をキャッシュ（次回以降の探索を省略）")]
    public bool cacheResolvedTarget = true;

    [Header("Debug")]
    public bool enableDebugLogs = false;

    // 内部状態
    private Grabbable _boundGrabbable;
    /// <summary>
    /// The fired flags feed triggerOncePerSide; the NextReady values are Time.time points before
    /// which that side is ignored, 0 meaning ready.
    /// </summary>
    private bool _leftHasFired, _rightHasFired;
    private float _leftNextReady, _rightNextReady;

    // ---------- Unity ----------
    void OnEnable() { Rebind(); }
    void OnDisable() { UnsubscribeFromBound(); }

    // ---------- Binding ----------
    /// <summary>解決（またはキャッシュ）した Grabbable に購読。</summary>
    public void Rebind()
    {
        // Unsubscribing first keeps handlers from being attached twice; with caching on, the same
        // Grabbable is returned again and re-subscribed.
        UnsubscribeFromBound();
        var g = ResolveGrabbable(null);
        if (g == null) { LogW("Grabbable の解決に失敗しました。resolveMode/resolveAnchor/directGrabbable を確認してください。"); return; }
        SubscribeTo(g);
    }

    /// <summary>
    /// リレー側の senderAnchor を“最優先の起点”として解決してから購読。
    /// resolveMode=DirectReference のときは senderAnchor では解決できません。
    /// </summary>
    public void RebindFrom(Transform senderAnchor)
    {
        UnsubscribeFromBound();
        // Clearing the bound target forces a fresh search from senderAnchor even when caching is
        // on.
        _boundGrabbable = null;
        var g = ResolveGrabbable(senderAnchor);
        if (g == null) { LogW("RebindFrom: Grabbable の解決に失敗しました。senderAnchor/resolve設定を確認してください。"); return; }
        SubscribeTo(g);
    }

    /// <summary>外部から直接指定（prefabルートに置いていない構成向け）。解決を自動でリバインド。</summary>
    public void SetDirectGrabbable(Grabbable g)
    {
        directGrabbable = g;
        // Rebinds only while active and enabled, otherwise OnEnable picks it up; the new reference
        // is used only in DirectReference mode, since other modes return the cached or searched
        // target.
        if (isActiveAndEnabled) Rebind();
    }

    /// <summary>解決の起点transformを変更（シーン構築時などで生成後に差し替えたい場合）。</summary>
    public void SetResolveAnchor(Transform t)
    {
        resolveAnchor = t;
        UnsubscribeFromBound();
        _boundGrabbable = null;
        if (isActiveAndEnabled) Rebind();
    }

    // ---------- Internal callbacks ----------
    void OnGrabbedInternal(Hand hand, Grabbable grab)
    {
        // Events of the other phase, or arriving while this component is disabled, are dropped.
        if (!enabled) return;
        if (phase != GrabPhase.OnGrabbed) return;
        RouteByHand(hand);
    }
    void OnReleasedInternal(Hand hand, Grabbable grab)
    {
        if (!enabled) return;
        if (phase != GrabPhase.OnReleased) return;
        RouteByHand(hand);
    }

    /// <summary>Grab/Releaseで受け取った Hand が左右どちらかを判定して片手処理へ振り分け。</summary>
    void RouteByHand(Hand hand)
    {
        if (hand == null) { LogW("Hand が null です"); return; }

        // 優先：親を上に辿って HandIdentity を最優先（1) 手本体、2) HandIdentity、3) ReleaseAll 親）
        var hi = hand.GetComponentInParent<HandIdentity>();
        // A HandIdentity on the hand or any ancestor decides the side outright.
        if (hi != null) { HandleSide(hi.handType); return; }

        // 次点：Hand の公開フィールド left（bool）を読む（リフレクションでゼロ依存）
        try
        {
            // Reads a public instance field named left by reflection; any exception is swallowed
            // and the name check runs instead.
            var f = hand.GetType().GetField("left");
            if (f != null && f.FieldType == typeof(bool))
            {
                bool isLeft = (bool)f.GetValue(hand);
                HandleSide(isLeft ? HandIdentity.HandType.Left : HandIdentity.HandType.Right);
                return;
            }
        }
        catch { }

        // 最終手段：名前（Hand本体）から判定
        string n = hand.transform.name;
        // Case-insensitive and tests Left first, so a name containing both words counts as left.
        if (n.IndexOf("Left", System.StringComparison.OrdinalIgnoreCase) >= 0) HandleSide(HandIdentity.HandType.Left);
        else if (n.IndexOf("Right", System.StringComparison.OrdinalIgnoreCase) >= 0) HandleSide(HandIdentity.HandType.Right);
        else LogW("左右判定に失敗しました。HandIdentity を手に追加してください。");
    }

    void HandleSide(HandIdentity.HandType side)
    {
        float now = Time.time;

        if (side == HandIdentity.HandType.Left)
        {
            // The once-only gate holds until ResetState; the cooldown is separate, e.g. 2 seconds
            // after firing at time 10 ignores this side until 12, and negative cooldowns act as
            // zero.
            if (triggerOncePerSide && _leftHasFired) return;
            if (now < _leftNextReady) return;

            OnLeft?.Invoke();
            OnAny?.Invoke();
            _leftHasFired = true;
            _leftNextReady = now + Mathf.Max(0f, cooldownSecondsPerSide);
            Log("Left fired");
        }
        else
        {
            if (triggerOncePerSide && _rightHasFired) return;
            if (now < _rightNextReady) return;

            OnRight?.Invoke();
            OnAny?.Invoke();
            _rightHasFired = true;
            _rightNextReady = now + Mathf.Max(0f, cooldownSecondsPerSide);
            Log("Right fired");
        }
    }

    // ---------- Resolve ----------
    Transform GetStartAnchor(Transform senderAnchor)
    {
        if (senderAnchor != null) return senderAnchor;
        if (resolveAnchor != null) return resolveAnchor;
        return transform;
    }

    Grabbable ResolveGrabbable(Transform senderAnchor)
    {
        // DirectReference skips both the cache and the anchor.
        if (resolveMode == ResolveMode.DirectReference) return directGrabbable;

        // With caching on, a bound target is reused; SetResolveAnchor and RebindFrom clear it
        // first.
        if (cacheResolvedTarget && _boundGrabbable != null) return _boundGrabbable;

        var start = GetStartAnchor(senderAnchor);
        if (start == null) { LogW("起点Transformがありません"); return null; }

        Grabbable found = null;
        switch (resolveMode)
        {
            case ResolveMode.FromThis:
                found = start.GetComponent<Grabbable>();
                break;

            case ResolveMode.ParentsUpward:
                found = start.GetComponentInParent<Grabbable>(true);
                break;

            case ResolveMode.ChildrenDownward:
                found = start.GetComponentInChildren<Grabbable>(true);
                break;

            case ResolveMode.ParentsThenChildren:
                found = start.GetComponentInParent<Grabbable>(true);
                if (found == null) found = start.GetComponentInChildren<Grabbable>(true);
                break;
        }

        // A null result is stored too, leaving _boundGrabbable null so the next call searches
        // again.
        if (cacheResolvedTarget) _boundGrabbable = found;

        if (found != null) Log($"Resolved Grabbable: {found.name}");
        else LogW("Grabbable が見つかりませんでした");

        return found;
    }

    // ---------- Subscribe / Unsubscribe ----------
    void SubscribeTo(Grabbable g)
    {
        if (g == null) return;
        UnsubscribeFromBound(); // 重複登録防止
        _boundGrabbable = g;
        _boundGrabbable.OnGrabEvent += OnGrabbedInternal;
        _boundGrabbable.OnReleaseEvent += OnReleasedInternal;
        Log($"Subscribed to: {_boundGrabbable.name}");
    }

    void UnsubscribeFromBound()
    {
        if (_boundGrabbable != null)
        {
            _boundGrabbable.OnGrabEvent -= OnGrabbedInternal;
            _boundGrabbable.OnReleaseEvent -= OnReleasedInternal;
            Log($"Unsubscribed from: {_boundGrabbable.name}");

            // With caching on, the reference survives unsubscription so a later Rebind reuses it
            // without searching.
            if (!cacheResolvedTarget)
                _boundGrabbable = null;
        }
    }

    // ---------- Utility ----------
    public void ResetState()
    {
        _leftHasFired = false;
        _rightHasFired = false;
        _leftNextReady = 0f;
        _rightNextReady = 0f;
        Log("ResetState");
    }

    void Log(string msg)
    {
        if (enableDebugLogs) Debug.Log("[AutoHandGrabHandUnityEventRouter] " + msg, this);
    }
    void LogW(string msg)
    {
        if (enableDebugLogs) Debug.LogWarning("[AutoHandGrabHandUnityEventRouter] " + msg, this);
    }
}
