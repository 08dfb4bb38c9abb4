/*
 * Shows only the variant GameObject at the given index and hides the others, skipping null
 * entries; an out-of-range index hides every variant. SetActive is only called when the active
 * state actually differs, so an already-correct variant is left untouched.
 */
using UnityEngine;
public class MagicaSafeSwitcher : MonoBehaviour {
    [Header("Cloth Variants")]
    [SerializeField, Tooltip("切り替える揺れ方パターンのオブジェクトリスト")]
    private GameObject[] _variants;

    /// <summary>
    /// 指定したインデックスの揺れ方に切り替える
    /// </summary>
    public void Switch(int index) {
        for (int i = 0; i < _variants.Length; i++) {
            if (_variants[i] == null) continue;

            bool isTarget = (i == index);

            if (_variants[i].activeSelf != isTarget) {
                _variants[i].SetActive(isTarget);
            }
        }
    }
}
