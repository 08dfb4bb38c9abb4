/*
 * PlayMaker action that replaces the alpha of _Color2nd on a GameObject's renderer, keeping its
 * RGB, either once or on every frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[ActionCategory("LilToon")]
public class SetLilToonMainColor2ndTransparency : FsmStateAction
{
    [RequiredField]
    [CheckForComponent(typeof(Renderer))]
    public FsmOwnerDefault gameObject;

    [RequiredField]
    public FsmFloat transparency;

    public bool everyFrame;

    public override void Reset()
    {
        gameObject = null;
        // The default of 1 leaves _Color2nd fully opaque unless a value is assigned.
        transparency = 1f;
        everyFrame = false;
    }

    public override void OnEnter()
    {
        DoSetTransparency();
        if (!everyFrame)
        {
            Finish();
        }
    }

    public override void OnUpdate()
    {
        if (everyFrame)
        {
            DoSetTransparency();
        }
    }

    private void DoSetTransparency()
    {
        GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
        if (go == null) return;

        Renderer renderer = go.GetComponent<Renderer>();
        // A missing object, renderer or material ends quietly without writing anything.
        if (renderer == null || renderer.sharedMaterial == null)
            return;

        // 元のColorを取得
        Color originalColor = renderer.sharedMaterial.GetColor("_Color2nd");

        // RGBはそのままで、Alphaだけを置き換える
        float targetAlpha = Mathf.Clamp01(transparency.Value);
        Color newColor = new Color(originalColor.r, originalColor.g, originalColor.b, targetAlpha);

        // 適用
        renderer.sharedMaterial.SetColor("_Color2nd", newColor);
    }
}
