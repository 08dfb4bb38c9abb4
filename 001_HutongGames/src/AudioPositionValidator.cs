using UnityEngine;

/// <summary>
/// Audio再生位置の異常値を検出するユーティリティ
/// </summary>
public static class AudioPositionValidator
{
	/// <summary>
	/// Audio再生用の位置が有効かを検証する。
	/// 無限値またはNaNを含む場合は false を返す。
	/// </summary>
	public static bool IsValid(Vector3 position)
	{
		// Rejects NaN and both infinities on any axis; very large finite values still pass.
		return float.IsFinite(position.x)
				&& float.IsFinite(position.y)
				&& float.IsFinite(position.z);
	}

	/// <summary>
	/// 無効な位置を検知した場合にエラーログを出力する。
	/// </summary>
	public static void ValidateOrLog(Vector3 position, UnityEngine.Object context)
	{
		// Only logs; the caller still decides whether to use the position.
		if (!IsValid(position))
		{
			Debug.LogError(
					$"[Audio位置異常] 無効な位置: {position}",
					context);
		}
	}
}
