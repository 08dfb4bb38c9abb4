/*
 * Keeps this object at a fixed offset from a wrist Transform every LateUpdate and toggles a menu
 * GameObject from an Input System action. The menu's starting visibility is applied in Awake. The
 * wrist is searched for in Start when auto-find is on and none is assigned, and the toggle handler
 * is attached in OnEnable and detached in OnDisable.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Autohand;

/// <summary>
/// VRコントローラー（手首）にメニューUIを追従させるコンポーネント。
/// 有効化時にボタンのアクションイベントを購読し、手首の位置と回転に同期してメニューを配置します。
/// </summary>
[AddComponentMenu("VR Helpers/Wrist Menu Follower")]
public class WristMenuFollower : MonoBehaviour
{
	[Header("追従ターゲット")]
	[Tooltip("ON にすると Start() 時に自動で左手 Hand を検索します。\n手動で指定する場合は OFF にして targetWrist を割り当ててください。")]
	[SerializeField] private bool autoFindHand = true;
	[Tooltip("autoFindHand = false のとき使用。追従する手首ボーン or Hand GameObject を手動で指定。")]
	[SerializeField] private Transform targetWrist;

	[Header("オフセット（手首からの相対位置・角度）")]
	[Tooltip("手首ローカル座標系でのオフセット位置")]
	[SerializeField] private Vector3 positionOffset = new Vector3(0f, 0.05f, 0f);
	[Tooltip("追加する回転オフセット（Euler角）。表裏が逆なら Y=180 など）")]
	[SerializeField] private Vector3 rotationOffset = Vector3.zero;

	[Header("メニュー")]
	[Tooltip("ON/OFF する対象の GameObject")]
	[SerializeField] private GameObject menuCanvas;

	[Header("入力")]
	[Tooltip("メニューON/OFFに使うInputAction（任意のボタン可）")]
	[SerializeField] private InputActionReference toggleAction;

	[Header("初期状態")]
	[Tooltip("起動時にメニューを表示するか")]
	[SerializeField] private bool startVisible = false;

	[Header("デバッグ")]
	[SerializeField] private bool enableDebugLog = false;

	// ----------------------------------------------------------
	// ライフサイクル
	// ----------------------------------------------------------

	private void Awake()
	{
		// 初期状態のメニュー表示を即座に反映
		if (menuCanvas != null)
			menuCanvas.SetActive(startVisible);
	}

	/// <summary>
	/// 左手 Hand の自動検索は Start() で行う。
	/// </summary>
	private void Start()
	{
		// Searching in Start lets every object active at scene load finish its Awake first.
		if (autoFindHand)
			FindLeftHand();
	}

	private void OnEnable()
	{
		if (toggleAction == null) return;
		// The action must be enabled for its performed callback to fire.
		toggleAction.action.Enable();
		toggleAction.action.performed += OnTogglePerformed;
	}

	private void OnDisable()
	{
		if (toggleAction == null) return;
		toggleAction.action.performed -= OnTogglePerformed;
	}

	/// <summary>
	/// 手首の位置と回転にオフセットを加えてメニューを配置する。
	/// </summary>
	private void LateUpdate()
	{
		if (targetWrist == null) return;

		// TransformPoint applies the wrist's rotation and scale to the offset, so the default sits
		// 0.05 local units along the wrist's up axis.
		Vector3 pos = targetWrist.TransformPoint(positionOffset);
		// The extra rotation is applied in the wrist's own frame; for example, Y 180 turns the
		// menu around the wrist's local up axis.
		Quaternion rot = targetWrist.rotation * Quaternion.Euler(rotationOffset);

		transform.SetPositionAndRotation(pos, rot);
	}

	// ----------------------------------------------------------
	// メニュー制御
	// ----------------------------------------------------------

	private void OnTogglePerformed(InputAction.CallbackContext ctx)
	{
		if (menuCanvas == null) return;
		// Reading activeSelf flips the menu's own flag even when a parent is hidden.
		bool next = !menuCanvas.activeSelf;
		menuCanvas.SetActive(next);

		if (enableDebugLog)
			Debug.Log($"[WristMenuFollower] メニュー → {(next ? "表示" : "非表示")}", this);
	}

	// ----------------------------------------------------------
	// 左手 Hand 自動検索
	// ----------------------------------------------------------

	private void FindLeftHand()
	{
		// An assigned wrist always takes priority over auto-detection.
		if (targetWrist != null) return;

		// The search is unsorted and returns the first Hand marked left, so with several left
		// hands the choice is not fixed.
		Hand[] hands = FindObjectsByType<Hand>(FindObjectsSortMode.None);
		foreach (Hand h in hands)
		{
			if (h.left)
			{
				targetWrist = h.transform;
				if (enableDebugLog)
					Debug.Log($"[WristMenuFollower] 左手を自動検出: {h.gameObject.name}", this);
				return;
			}
		}

		Debug.LogWarning("[WristMenuFollower] 左手の Hand が見つかりませんでした。targetWrist を手動で設定するか、Hand がシーンに存在するか確認してください。", this);
	}

	// ----------------------------------------------------------
	// 公開メソッド
	// ----------------------------------------------------------
	public void ShowMenu()   => menuCanvas?.SetActive(true);
	public void HideMenu()   => menuCanvas?.SetActive(false);
	/// <summary>
	/// This uses the same activeSelf flip as the input handler.
	/// </summary>
	public void ToggleMenu() => menuCanvas?.SetActive(!menuCanvas.activeSelf);
}
