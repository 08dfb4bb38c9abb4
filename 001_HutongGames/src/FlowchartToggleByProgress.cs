/*
 * Switches on only the flowchart object whose list index equals AdventureGameManager's current
 * progress index, and switches every other listed object off.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlowchartToggleByProgress : MonoBehaviour
{
    [Header("Flowchart Objects by Progress")]
    [Tooltip("Element 0: 進捗0(初回)の時にONにするオブジェクト\n" +
             "Element 1: 進捗1の時にONにするオブジェクト\n" +
             "Element 2: 進捗2の時にONにするオブジェクト...")]
    [SerializeField]
    private List<GameObject> _flowchartObjects = new List<GameObject>();

    public void ActivateCurrentFlowchart()
    {
        if (AdventureGameManager.Instance == null)
        {
            Debug.LogError("[FlowchartToggle] AdventureGameManagerが存在しません。");
            return;
        }

        // An index that matches no slot turns every listed object off. For example, index 3 with
        // three entries, or a negative index, leaves all of them inactive.
        int currentIndex = AdventureGameManager.Instance.GetCurrentIndex();
        int totalCount = _flowchartObjects.Count;
        for (int i = 0; i < totalCount; i++)
        {
            // Empty slots and destroyed objects are skipped, because Unity's object-to-bool
            // conversion treats both as false.
            if (!_flowchartObjects[i]) continue;
            bool isTarget = (i == currentIndex);
            _flowchartObjects[i].SetActive(isTarget);
        }

        Debug.Log($"[FlowchartToggle] 進行度[{currentIndex}]と一致するFlowchartオブジェクトをONにしました。");
    }
}
