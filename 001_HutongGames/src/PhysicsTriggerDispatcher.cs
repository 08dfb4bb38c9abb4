/*
 * Runs a callback once, the first time a given collider enters this object's collider, which
 * Initialize switches to trigger mode. Clearing the stored callback before invoking it keeps later
 * or nested trigger entries from firing it again.
 */
using UnityEngine;
using System;

/// <summary>
/// 指定したコライダーへの接触を感知し、一度だけコールバックを実行して自身を破棄するクラス。
/// </summary>
[AddComponentMenu("")] // メニュー非表示
public class PhysicsTriggerDispatcher : MonoBehaviour
{
    private Collider _target;
    private Action _onHit;

    public void Initialize(Collider target, Action onHit)
    {
        _target = target;
        _onHit = onHit;

        // 確実にトリガー設定にする
        if (TryGetComponent<Collider>(out var col))
        {
            col.isTrigger = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_target == null || _onHit == null) return;

        if (other == _target)
        {
            var callback = _onHit;
            _onHit = null; // 二重発火防止
            callback.Invoke();
        }
    }
}
