/*
 * Makes the head of a PuppetMaster ragdoll go limp or recover by writing one weight into both the
 * pin weight and the muscle weight of the head's muscle and, if includeNeck is set, of its parent
 * bone's muscle. Start looks up both muscle indices once. KillHead and ReviveHead pass 0 or 1 to
 * SetHeadWeight, which applies the weight at once or blends toward it in a coroutine, stopping any
 * blend already running.
 */
using UnityEngine;
using RootMotion.Dynamics;

/// <summary>
/// PuppetMasterのHeadボーンの物理的な拘束力（Weight）を制御するスクリプト。
/// 打ち首などの表現で「頭だけ完全に脱力させる」ために使用する。
/// </summary>
public class PuppetHeadController : MonoBehaviour
{
    [Header("References")]
    [Tooltip("操作対象のPuppetMasterコンポーネント")]
    [SerializeField] private PuppetMaster puppetMaster;

    [Tooltip("アバターのHeadボーンのTransform")]
    [SerializeField] private Transform headBone;

    [Header("Settings")]
    [Tooltip("Headだけでなく、その親（首）も一緒に脱力させるか")]
    [SerializeField] private bool includeNeck = true;

    [Tooltip("脱力/復帰にかける時間（秒）。0なら即時")]
    [SerializeField] private float transitionDuration = 0.2f;

    /// <summary>
    /// -1 means no muscle was found or the lookup was skipped, and ApplyWeight then leaves that
    /// muscle untouched.
    /// </summary>
    private int _headMuscleIndex = -1;
    private int _neckMuscleIndex = -1;
    private Coroutine _currentCoroutine;

    private void Start()
    {
        InitializeMuscles();
    }

    /// <summary>
    /// 初期化処理。PuppetMaster内のどのMuscleがHeadに対応しているか探します。
    /// </summary>
    private void InitializeMuscles()
    {
        if (puppetMaster == null)
        {
            Debug.LogError("PuppetMasterが割り当てられていません。", this);
            return;
        }

        if (headBone == null)
        {
            Debug.LogError("Head Boneが割り当てられていません。", this);
            return;
        }

        _headMuscleIndex = puppetMaster.GetMuscleIndex(headBone);
        if (_headMuscleIndex == -1)
        {
            Debug.LogWarning($"PuppetMaster内にHeadボーン({headBone.name})に対応するMuscleが見つかりません。");
        }

        // 首の制御を有効にしている場合、親ボーン（一般的にはNeck）のMuscle Indexを探す
        if (includeNeck && headBone.parent != null)
        {
            // The neck is taken to be the head bone's direct parent.
            _neckMuscleIndex = puppetMaster.GetMuscleIndex(headBone.parent);
        }
    }

    /// <summary>
    /// 頭部の物理拘束を解除し、完全な脱力状態（打ち首表現）にします。
    /// </summary>
    public void KillHead()
    {
        SetHeadWeight(0f);
    }

    /// <summary>
    /// 頭部の物理拘束を復帰させ、元の姿勢を取らせます。
    /// </summary>
    public void ReviveHead()
    {
        SetHeadWeight(1f);
    }

    private void SetHeadWeight(float targetWeight)
    {
        if (_currentCoroutine != null)
        {
            // Stopping the running blend keeps KillHead and ReviveHead from writing competing
            // weights on the same frames.
            StopCoroutine(_currentCoroutine);
        }

        if (transitionDuration <= 0f)
        {
            ApplyWeight(targetWeight);
        }
        else
        {
            _currentCoroutine = StartCoroutine(TransitionWeight(targetWeight));
        }
    }

    private System.Collections.IEnumerator TransitionWeight(float targetWeight)
    {
        // Without a head muscle the blend does nothing, neck included, while the instant path in
        // SetHeadWeight still sets the neck.
        if (_headMuscleIndex == -1) yield break;

        // Blending starts from the head's current pin weight, so an interrupted blend resumes from
        // where it stopped. Example: with a 0.2 s duration, start 1, target 0 and 0.05 s frames,
        // the weights are 0.75, 0.5, 0.25 and then 0.
        float startWeight = puppetMaster.muscles[_headMuscleIndex].props.pinWeight;
        float time = 0f;

        while (time < transitionDuration)
        {
            time += Time.deltaTime;
            float t = time / transitionDuration;
            float currentWeight = Mathf.Lerp(startWeight, targetWeight, t);
            
            ApplyWeight(currentWeight);
            yield return null;
        }

        ApplyWeight(targetWeight);
    }

    private void ApplyWeight(float weight)
    {
        // Headのウェイトを設定
        if (_headMuscleIndex != -1)
        {
            SetMuscleProps(_headMuscleIndex, weight);
        }

        // 首のウェイトを設定（ONの場合）
        if (includeNeck && _neckMuscleIndex != -1)
        {
            SetMuscleProps(_neckMuscleIndex, weight);
        }
    }

    private void SetMuscleProps(int index, float weight)
    {
        // Out-of-range indices are ignored instead of throwing.
        if (index < 0 || index >= puppetMaster.muscles.Length) return;

        // 基本となるピンの重さ
        puppetMaster.muscles[index].props.pinWeight = weight;
        
        // 筋肉の追従力も同じ値にして垂れ下がらせる
        puppetMaster.muscles[index].props.muscleWeight = weight; 
    }
}
