/*
 * Scores how closely a brush tip follows a surface approximated by transforms. Each frame, the
 * listed transforms and all their descendants are searched for the one nearest the tip. Within
 * followRadius but farther than pressTooMuchDepth the score rises, nearer than pressTooMuchDepth
 * it falls, and beyond followRadius it stays the same.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarBrushPointCheck : MonoBehaviour
{
    [Header("アバター表面の近似点（親 or 個別Transform）")]
    public Transform[] surfacePointParentsOrPoints; // 親でも個別でもOK
    [Header("筆先のTransform")]
    public Transform brushTip;
    [Header("“沿ってる”判定距離（例:2cm）")]
    public float followRadius = 0.02f;
    [Header("“食い込み”判定距離（例:1cm）")]
    public float pressTooMuchDepth = 0.01f;
    [Header("加点値/フレーム")]
    public float pointPerFrame = 0.1f;
    [Header("減点値/フレーム")]
    public float minusPerFrame = 0.2f;
    [Header("現在ポイント")]
    public float point = 0;

    // 再帰取得する全子孫配列
    private List<Transform> _allSurfacePoints = new List<Transform>();
    private int _lastHash;

    void Update()
    {
        // 配列に変化があれば再収集（アバター変更時など）
        int hash = 0;
        foreach (var t in surfacePointParentsOrPoints)
            if (t != null) hash ^= t.GetInstanceID();

        // The point list is rebuilt when it is empty or when the XOR of the listed instance IDs
        // changes.
        if (_allSurfacePoints.Count == 0 || hash != _lastHash)
        {
            CollectAllSurfacePointsRecursive();
            _lastHash = hash;
        }

        if (_allSurfacePoints.Count == 0 || brushTip == null)
            return;

        // すべてのポイント（全ての子孫）から距離計算
        float minDist = float.MaxValue;
        foreach (var p in _allSurfacePoints)
        {
            if (p == null) continue;
            float dist = Vector3.Distance(p.position, brushTip.position);
            if (dist < minDist) minDist = dist;
        }

        // 判定
        if (minDist <= followRadius)
        {
            // Scaling by Time.deltaTime * 60 makes the rate per second independent of frame rate.
            // At 60 fps each frame adds 0.1, at 30 fps it adds 0.2, and both come to 6 points per
            // second with the default.
            if (minDist > pressTooMuchDepth)
                point += pointPerFrame * Time.deltaTime * 60f;
            else
                point -= minusPerFrame * Time.deltaTime * 60f;
        }
    }

    // 指定配列の全Transform＋その全子孫を収集
    private void CollectAllSurfacePointsRecursive()
    {
        _allSurfacePoints.Clear();
        foreach (var obj in surfacePointParentsOrPoints)
            if (obj != null) CollectRecursive(obj);
    }

    private void CollectRecursive(Transform t)
    {
        _allSurfacePoints.Add(t);
        foreach (Transform child in t)
            CollectRecursive(child);
    }
}
