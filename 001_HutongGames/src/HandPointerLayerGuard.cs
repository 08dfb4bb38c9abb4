/*
 * Hides a HandCanvasPointer beam whenever the object under the pointer is on a layer outside
 * allowedLayers. Awake caches the pointer, an optional LineRenderer on the same object and the
 * pointer's starting autoShowTarget. Each LateUpdate then checks currTarget and either forces the
 * beam off or restores that starting value. The high execution order runs this LateUpdate after
 * scripts with a lower order, so its result wins each frame.
 */
using UnityEngine;
using Autohand;

/// <summary>
/// HandCanvasPointer等で直接ポインター先（オブジェクト）のレイヤーを判定し、
/// 設定されたレイヤー以外の場合は強制的にビームを非表示にする。
/// </summary>
[DefaultExecutionOrder(9000)] // HandPointerLayerControllerよりも後に実行させる
[RequireComponent(typeof(HandCanvasPointer))]
public class HandPointerLayerGuard : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("ここで指定したレイヤー以外へのビームは全て無効化されます。\nEverythingにすると全てのレイヤーに反応します。")]
    [SerializeField] private LayerMask allowedLayers;

    private HandCanvasPointer _pointer;
    private LineRenderer _lineRenderer;
    private bool _defaultAutoShowTarget;

    private void Awake()
    {
        _pointer = GetComponent<HandCanvasPointer>();
        _lineRenderer = GetComponent<LineRenderer>();
        _defaultAutoShowTarget = _pointer.autoShowTarget;
    }

    private void LateUpdate()
    {
        // 1. Raycastの結果取得
        GameObject target = _pointer.currTarget;
        bool isViolated = false;

        // With no target, the beam is suppressed only when the mask is empty; any non-empty mask
        // allows pointing at empty space.
        if (target == null)
        {
            // 空中を狙っている時
            if (allowedLayers.value == 0) 
            {
                isViolated = true; // どのレイヤーも許可されていない場合は無効化する
            }
        }
        else
        {
            // ★レイヤーのビットマスク判定★
            // (ターゲットのレイヤーの1 << レイヤー数値) が allowedLayers に含まれていなければ違反
            int layerBit = 1 << target.layer;
            // Example: a target on layer 5 gives bit 32; with Everything (all bits set) the AND is
            // non-zero, so the beam stays allowed.
            if ((layerBit & allowedLayers) == 0)
            {
                isViolated = true;
            }
        }

        // 2. 前回のスクリプトによって再表示された値も、ここで強制的に上書きする
        if (isViolated)
        {
            _pointer.autoShowTarget = false;

            // 既に表示状態になっている場合は強制的に非表示(OFF)にする
            if (_pointer.hitPointMarker != null)
                _pointer.hitPointMarker.SetActive(false);
            if (_lineRenderer != null)
                _lineRenderer.enabled = false;
        }
        else
        {
            _pointer.autoShowTarget = _defaultAutoShowTarget;
        }
    }

    /// <summary>
    /// The new mask takes effect from the next LateUpdate.
    /// </summary>
    public void SetAllowedLayers(LayerMask mask)
    {
        allowedLayers = mask;
    }
}
