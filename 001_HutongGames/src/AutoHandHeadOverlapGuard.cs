/*
 * Guards an AutoHand player at startup. Awake finds a player if none is assigned, fills any
 * missing head follower or head collider reference by searching the player's hierarchy by name,
 * and then checks the references once. If either reference is still missing and the option is on,
 * it turns the player's bodyFollowsHead off and remembers that it did so. The setter methods let
 * other code supply references later, and EnableBodyFollow then restores the saved flag. The
 * fields _temporarilyDisabled and _originalBodyFollowsHead connect the startup check to that later
 * restore.
 */
using UnityEngine;

/// <summary>
/// AutoHand Player と「HeadPhysicsFollower / HeadCollider」が未設定のときに
/// bodyFollowsHead を一時的に無効化して Null 例外を避けるための“自己診断＋保険”。
/// 追加だけで問題を止められます。
/// </summary>
[DisallowMultipleComponent]
public class AutoHandHeadOverlapGuard : MonoBehaviour
{
    /// <summary>
    /// Both head references may be left empty in the Inspector. Awake tries to fill them before
    /// validation, and a field that is already assigned is kept.
    /// </summary>
    [Header("必須参照（空なら自動探索）")]
    [Tooltip("シーン内の AutoHandPlayer（未指定なら最初に見つかったものを使用）")]
    public Autohand.AutoHandPlayer player;

    [Tooltip("プレイヤーの頭部物理フォロワ（HeadPhysicsFollower 相当）。AutoHandの標準では player.headPhysicsFollower が参照します")]
    public Component headPhysicsFollower;

    [Tooltip("頭部の Collider（HeadPhysicsFollower.headCollider 相当）")]
    public Collider headCollider;

    [Header("起動時の挙動")]
    [Tooltip("未設定が見つかったとき、一時的に bodyFollowsHead を無効化して例外を回避する")]
    public bool disableBodyFollowsHeadOnMissing = true;

    [Header("デバッグ出力（Inspectorで切替）")]
    public bool enableDebugLog = true;

    /// <summary>
    /// _checked limits ValidateOrGuard to one check per component, however many times it is called.
    /// </summary>
    private bool _checked;
    /// <summary>
    /// _originalBodyFollowsHead holds the player's flag as read just before the guard changes it.
    /// _temporarilyDisabled is set only when the guard actually turned the flag off, so
    /// EnableBodyFollow restores nothing unless the guard acted.
    /// </summary>
    private bool _originalBodyFollowsHead;
    private bool _temporarilyDisabled;

    void Awake() {
        if (player == null) {
            // FindObjectOfType returns whichever AutoHandPlayer Unity finds first, so with several
            // players in the scene this code does not control which one is chosen.
            player = FindObjectOfType<Autohand.AutoHandPlayer>();
            if (enableDebugLog && player == null) Debug.LogWarning("[AutoHandHeadOverlapGuard] AutoHandPlayer が見つかりません。シーンに配置してください。");
        }

        // Autofill must run before validation so that references found by name count toward the
        // check. If player is still null, both steps return early.
        TryAutofillFromHierarchy();
        ValidateOrGuard();
    }

    /// <summary>階層から HeadPhysicsFollower/HeadCollider の候補を探すフォールバック</summary>
    private void TryAutofillFromHierarchy() {
        if (player == null) return;

        // すでに外部参照済みならスキップ
        if (headPhysicsFollower != null && headCollider != null) return;

        // Player配下から “Head” “Camera” を探してフォロワ候補を拾う簡易探索
        Transform playerT = player.transform;

        // 1) Head という名の子がいれば、その子配下から Collider と FollowComponent 的なものを探す
        //    ※AutoHandの正式フィールドは player.headPhysicsFollower / player.headCollider を使用
        //      なので、こちらは“補助的に拾う”だけ（外部のMonoBehaviourで代入されていればそちらが使われます）
        Transform headT = FindFirst(playerT, "Head");
        // The search tries Head, then Camera, then HMD, each as a case-insensitive substring match
        // over the whole subtree. For example, an object named "CameraRig" matches the Camera
        // step.
        if (headT == null) headT = FindFirst(playerT, "Camera");
        if (headT == null) headT = FindFirst(playerT, "HMD");

        if (headT != null) {
            if (headCollider == null) {
                // まずHeadにColliderがあるか、配下から最初のColliderを拾う
                var colAtHead = headT.GetComponentInChildren<Collider>();
                if (colAtHead != null) headCollider = colAtHead;
            }

            if (headPhysicsFollower == null) {
                // headT 配下に“HeadPhysicsFollower”相当っぽい名前のコンポーネントがあれば拾う
                // （実プロジェクトで独自に HeadPhysicsFollower を挟んでいる場合）
                foreach (var comp in headT.GetComponentsInChildren<Component>(true)) {
                    if (comp == null) continue;
                    var name = comp.GetType().Name;
                    if (name.IndexOf("Head", System.StringComparison.OrdinalIgnoreCase) >= 0
                     && name.IndexOf("Follow", System.StringComparison.OrdinalIgnoreCase) >= 0) {
                        headPhysicsFollower = comp;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Searches depth-first, testing each node before its children and visiting children in sibling
    /// order. The root is tested too, so a player object whose own name contains the keyword is
    /// returned itself.
    /// </summary>
    private Transform FindFirst(Transform root, string keyword) {
        if (root == null) return null;
        if (root.name.IndexOf(keyword, System.StringComparison.OrdinalIgnoreCase) >= 0) return root;
        int count = root.childCount;
        for (int i = 0; i < count; i++) {
            var r = FindFirst(root.GetChild(i), keyword);
            if (r != null) return r;
        }
        return null;
    }

    private void ValidateOrGuard() {
        // _checked is set before the null-player return, so a call made with no player still uses
        // up the single check.
        if (_checked) return;
        _checked = true;

        if (player == null) return;

        bool hasFollower = (headPhysicsFollower != null);
        bool hasCollider = (headCollider != null);

        if (hasFollower && hasCollider) {
            if (enableDebugLog) Debug.Log("[AutoHandHeadOverlapGuard] HeadPhysicsFollower & HeadCollider が見つかりました。");
            return;
        }

        // 必須参照がない場合は例外回避の保険を発動
        if (disableBodyFollowsHeadOnMissing) {
            // The flag is saved before it is changed. If it was already false, nothing is modified
            // and _temporarilyDisabled stays false.
            _originalBodyFollowsHead = player.bodyFollowsHead;
            if (player.bodyFollowsHead) {
                player.bodyFollowsHead = false;
                _temporarilyDisabled = true;

                if (enableDebugLog) {
                    // Builds the list of missing names. With both missing it reads
                    // "HeadPhysicsFollower / HeadCollider"; with only the collider missing it
                    // reads just "HeadCollider".
                    string missing = (hasFollower ? "" : "HeadPhysicsFollower")
                                   + ((!hasFollower && !hasCollider) ? " / " : "")
                                   + (hasCollider ? "" : "HeadCollider");
                    Debug.LogWarning("[AutoHandHeadOverlapGuard] 必須参照が未設定のため一時的に bodyFollowsHead をOFFにしました。未設定: " + missing +
                                     "\n→ AutoHand Player の Inspector で 'Head Physics Follower' と 'Head Collider' を設定してください。設定後、EnableBodyFollow を呼ぶと元に戻せます。");
                }
            }
        } else if (enableDebugLog) {
            Debug.LogWarning("[AutoHandHeadOverlapGuard] 必須参照が未設定ですが、bodyFollowsHead は変更しません。例外発生の可能性があります。");
        }
    }

    /// <summary>
    /// 後から正しい参照を代入した際に使う任意のAPI（Inspector/他スクリプトから呼べます）
    /// </summary>
    public void SetHeadPhysicsFollower(Component follower) {
        // The setters only store the reference and log. They do not re-run validation or restore
        // the flag, so EnableBodyFollow must be called afterwards.
        headPhysicsFollower = follower;
        if (enableDebugLog) Debug.Log("[AutoHandHeadOverlapGuard] HeadPhysicsFollower を設定しました。");
    }

    public void SetHeadCollider(Collider col) {
        headCollider = col;
        if (enableDebugLog) Debug.Log("[AutoHandHeadOverlapGuard] HeadCollider を設定しました。");
    }

    /// <summary>
    /// 参照がそろったタイミングで呼ぶと、一時無効化を解除します。
    /// （必要性はオプション。不要なら無視OK）
    /// </summary>
    public void EnableBodyFollow() {
        // The flag is restored only when both references are now present and the guard itself
        // turned the flag off. _temporarilyDisabled is cleared on restore, so a second call
        // changes nothing.
        if (player == null) return;
        if (headPhysicsFollower != null && headCollider != null) {
            if (_temporarilyDisabled) {
                player.bodyFollowsHead = _originalBodyFollowsHead;
                _temporarilyDisabled = false;
                if (enableDebugLog) Debug.Log("[AutoHandHeadOverlapGuard] bodyFollowsHead を再度有効化しました。");
            }
        } else {
            if (enableDebugLog) Debug.LogWarning("[AutoHandHeadOverlapGuard] 必須参照が未設定のため bodyFollowsHead をONにできません。HeadPhysicsFollower と HeadCollider を割り当ててください。");
        }
    }
}
