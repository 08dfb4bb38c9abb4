using UnityEngine;

/// <summary>
/// Fungus UI Template Manager の DialogPosition から Invoke する用の
/// 「リセットボタンアクション」として、
/// DialogPositionSettingsManager.ResetToDefault() を呼ぶだけのクラス。
///
/// 配置するプレハブ例：
///   - DialogPositionCanvas（VR 2D UI用シンプルモード） のツールバーの一つ
/// 
/// ツールバーの Reset ボタンの OnClick に、
/// このコンポーネントの ResetDialogPosition() を登録してください。
/// </summary>
[AddComponentMenu("VR Helpers/Dialog Position Reset Button Action")]
public class DialogPositionResetButtonAction : MonoBehaviour
{
    /// <summary>
    /// Button.onClick などから Invoke で呼び出す。
    /// </summary>
    public void ResetDialogPosition()
    {
        var manager = DialogPositionSettingsManager.Instance;
        // Without a manager only a warning is logged and nothing is reset.
        if (manager == null)
        {
            Debug.LogWarning("[DialogPositionResetButtonAction] DialogPositionSettingsManager が見つかりません。" +
                             "BrightnessManager Prefab に追加してください。", this);
            return;
        }

        manager.ResetToDefault();
    }
}
