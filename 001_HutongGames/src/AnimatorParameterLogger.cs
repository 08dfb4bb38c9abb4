/*
 * Logs a float Animator parameter once at start if logStartValue is set, then in Update either
 * every frame or only when it differs from the last logged value. It uses the Animator on this
 * GameObject when none is assigned.
 */
using UnityEngine;

/// <summary>
/// Animatorのパラメーター確認用スクリプト。
/// Animatorのパラメーター（Trigger_Rなど）の値の推移を監視し、指定したAnimatorから値をログ出力します。
/// </summary>
public class AnimatorParameterLogger : MonoBehaviour
{
	[Tooltip("監視するAnimator")]
	public Animator animator;

	[Tooltip("監視したいパラメータ名（例：Trigger_R）")]
	public string parameterName = "Trigger_R";

	[Tooltip("連続変化ログを減らすため、値変化時のみログ出力する（推奨）")]
	public bool logOnlyOnChange = true;

	[Tooltip("起動時に現在値も表示する")]
	public bool logStartValue = true;

	/// <summary>
	/// NaN never equals any float, so the first Update logs even when Start recorded nothing.
	/// </summary>
	private float lastValue = float.NaN;

	void Start()
	{
		if (animator == null)
		{
			animator = GetComponent<Animator>();
		}

		if (logStartValue)
		{
			float v = animator.GetFloat(parameterName);
			Debug.Log($"[AnimatorParameterLogger] 起動時：{parameterName} = {v}");
			lastValue = v;
		}
	}

	void Update()
	{
		if (animator == null || string.IsNullOrEmpty(parameterName))
		{
			return;
		}

		float v = animator.GetFloat(parameterName);

		// 値変化時だけログ（通常はこちら推奨）
		if (!logOnlyOnChange || v != lastValue)
		{
			Debug.Log($"[AnimatorParameterLogger] {Time.time:F2}秒  {parameterName} = {v}");
			lastValue = v;
		}
	}
}
