/*
 * Fungus command that waits until an observer collider contacts a target collider. OnEnter reuses
 * or adds a PhysicsTriggerDispatcher on the observer's object and passes it the target and
 * OnDetection, which continues the block. If either collider is unassigned, the block continues at
 * once.
 */
using UnityEngine;
using Fungus;

[CommandInfo("Physics",
             "Wait For Physics Trigger",
             "指定した2つのTrigger/Colliderが接触するまで実行を待機します。",
             0)]
[AddComponentMenu("")]
public class WaitForPhysicsTrigger : Command
{
    [Header("Detection Settings")]
    [Tooltip("判定の起点となるオブジェクト（Rigidbody推奨）")]
    [SerializeField] protected Collider observerCollider;

    [Tooltip("接触対象となるターゲット（Is Trigger ONでも可）")]
    [SerializeField] protected Collider targetCollider;

    // このブロック（Fungusコマンド）専用の監視員を保持
    protected PhysicsTriggerDispatcher _dispatcher;

    public override void OnEnter()
    {
        if (observerCollider == null || targetCollider == null)
        {
            Continue();
            return;
        }

        // 監視オブジェクトにディスパッチャーアドオンを追加
        if (!observerCollider.TryGetComponent(out _dispatcher))
        {
            // Added only when the observer has none; an existing dispatcher, possibly placed by
            // another command, is reused and initialized again with this command's target and
            // callback.
            _dispatcher = observerCollider.gameObject.AddComponent<PhysicsTriggerDispatcher>();
        }

        // 監視員に接触相手と、接触時に実行する動作（Continue）を登録
        _dispatcher.Initialize(targetCollider, OnDetection);
    }

    // 衝突と判定された際のコールバック
    protected virtual void OnDetection()
    {
        Continue(); 
    }

    public override string GetSummary()
    {
        if (observerCollider == null || targetCollider == null) 
            return "Error: Colliders not assigned";
            
        return $"{observerCollider.name} (Trigger) -> {targetCollider.name}";
    }

    public override Color GetButtonColor()
    {
        return new Color32(235, 191, 103, 255);
    }
}
