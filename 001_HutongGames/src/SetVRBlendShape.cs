/*
 * A Fungus command that passes a blend shape name and weight to a VRBlendShapeAnimatorLinker
 * through its SetWeight method, then continues the block.
 */
using UnityEngine;
using Fungus;

[CommandInfo("Visual Novel", 
             "Set VR BlendShape", 
             "指定した VRBlendShapeAnimatorLinker のウェイトを更新します")]
[AddComponentMenu("")]
public class SetVRBlendShape : Command
{
    [Tooltip("対象の Linker スクリプト")]
    [SerializeField] protected VRBlendShapeAnimatorLinker targetLinker;
    
    [Tooltip("操作したい BlendShape の名称")]
    [SerializeField] protected string shapeName;
    
    /// <summary>
    /// Passed to SetWeight unchanged; this command applies no clamping of its own.
    /// </summary>
    [Tooltip("設定するウェイト値 (0-100)")]
    [SerializeField] protected float targetWeight;

    public override void OnEnter()
    {
        if (targetLinker != null)
        {
            targetLinker.SetWeight(shapeName, targetWeight);
        }
        else
        {
            Debug.LogWarning("Target Linker is not set in Fungus Command.");
        }
        // Continue runs in both branches, so a missing linker only warns and the flowchart carries
        // on.
        Continue();
    }

    public override string GetSummary()
    {
        if (targetLinker == null) return "Error: No Linker Selected";
        // Editor summary, for example "Face : Smile to 80", built from the linker object's name
        // and the two fields.
        return $"{targetLinker.name} : {shapeName} to {targetWeight}";
    }
    
    public override Color GetButtonColor()
    {
        return new Color32(184, 210, 235, 255);
    }
}
