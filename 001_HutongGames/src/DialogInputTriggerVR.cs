/*
 * Turns input actions, such as VR controller buttons, into advances of a Fungus say dialog.
 * OnEnable subscribes each inspector action. Each performed event, and the debug auto-skip in
 * Update, goes through AdvanceDialogInput. That method debounces the input, then either asks the
 * running SayNoClick to skip its text or flags a click on the DialogInput found among the
 * children. Successful advances raise onDialogAdvance, and logging stays silent unless
 * enableDebugLog is set.
 */
using Fungus;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// InputActionReference対応 / VRトリガー / デバッグ高速進行トグル対応
/// 進行は必ず DialogInput を参照先だけにする
/// </summary>
public class DialogInputTriggerVR : MonoBehaviour
{
    /// <summary>
    /// Null entries, and references without an action, are skipped on subscribe and unsubscribe, so
    /// the array may contain gaps.
    /// </summary>
    [Header("進行トリガーに使うInputActionReference")]
    public InputActionReference[] dialogAdvanceActionReferences;

    /// <summary>
    /// Minimum gap in seconds between two accepted advances; it is shared by controller input and
    /// the debug auto-skip.
    /// </summary>
    [Header("設定")]
    [Tooltip("一度クリックしてから次の入力を受け付けるまでの待機時間（秒）")]
    [SerializeField] private float debounceTime = 0.2f;
    [Header("Debug")]
    public bool enableDebugLog = false;

    [Header("外部用UnityEvent")]
    public UnityEvent onDialogAdvance;

    /// <summary>
    /// Looked up only once in Awake, so a DialogInput created later in the hierarchy is never
    /// picked up.
    /// </summary>
    private DialogInput dialogInput;
    /// <summary>
    /// Time.time of the last accepted advance; starts at zero, so with a 0.2 s debounce nothing is
    /// accepted during the first 0.2 s of play.
    /// </summary>
    private float lastClickTime;

    // デバッグ高速進行
    private bool isAutoSkipActive = false;
    /// <summary>
    /// Seconds since the last forced advance while auto-skip is on; reset when the mode is toggled.
    /// </summary>
    private float autoSkipTimer = 0f;

    void Awake()
    {
        // DialogInput は同階層ではなく、
        // SayDialogForVR生成後に生成されるため子階層を探す
        dialogInput = GetComponentInChildren<DialogInput>();

        if (dialogInput == null)
        {
            Log("DialogInput が見つかりません。子階層にも配置してください。", true);
        }
    }

    /// <summary>
    /// Enables each action as well as subscribing, so the bindings work without any other code
    /// enabling them.
    /// </summary>
    void OnEnable()
    {
        if (dialogAdvanceActionReferences != null)
        {
            for (int i = 0; i < dialogAdvanceActionReferences.Length; i++)
            {
                InputActionReference reference = dialogAdvanceActionReferences[i];

                if (reference != null && reference.action != null)
                {
                    reference.action.performed += OnAdvancePerformed;
                    reference.action.Enable();
                }
            }
        }
    }

    /// <summary>
    /// Removes the same handler that OnEnable added, so repeated enable and disable cycles do not
    /// stack duplicate callbacks.
    /// </summary>
    void OnDisable()
    {
        if (dialogAdvanceActionReferences != null)
        {
            for (int i = 0; i < dialogAdvanceActionReferences.Length; i++)
            {
                InputActionReference reference = dialogAdvanceActionReferences[i];

                if (reference != null && reference.action != null)
                {
                    reference.action.performed -= OnAdvancePerformed;
                }
            }
        }
    }

    /// <summary>
    /// Only while the global debug mode is on: Shift+O toggles auto-skip, which then forces an
    /// advance every 0.5 s, still subject to the debounce.
    /// </summary>
    void Update()
    {
        if (AdventureGameManager.GlobalDebugModeEnabled)
        {
            if (UnityEngine.Input.GetKey(KeyCode.RightShift) || UnityEngine.Input.GetKey(KeyCode.LeftShift))
            {
                if (UnityEngine.Input.GetKeyDown(KeyCode.O))
                {
                    isAutoSkipActive = !isAutoSkipActive;
                    autoSkipTimer = 0f;
                }
            }

            if (isAutoSkipActive)
            {
                autoSkipTimer += Time.deltaTime;

                // 0.5秒毎に次の進行を強制実行
                if (autoSkipTimer >= 0.5f)
                {
                    autoSkipTimer = 0f;
                    AdvanceDialogInput();
                }
            }
        }
    }

    /// <summary>
    /// Input callbacks can arrive while the object is inactive in the hierarchy, so those are
    /// dropped here.
    /// </summary>
    private void OnAdvancePerformed(InputAction.CallbackContext ctx)
    {
        // 非アクティブ時は無視する
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        AdvanceDialogInput();
    }

    /// <summary>
    /// Example: with debounceTime 0.2 and an advance accepted at 10.0, calls before 10.2 return
    /// early and leave lastClickTime unchanged.
    /// </summary>
    public void AdvanceDialogInput()
    {
        if (Time.time < lastClickTime + debounceTime)
        {
            return;
        }

        // A running SayNoClick takes priority: its text is skipped and the DialogInput flag is not
        // set in the same call.
        SayNoClick currentSay = SayNoClick.CurrentExecutingInstance;

        if (currentSay != null)
        {
            // テキスト表示中ならスキップ
            lastClickTime = Time.time;
            currentSay.RequestDebugSkip();
            onDialogAdvance?.Invoke();
            return;
        }

        // DialogInput参照がある場合のみ進行させる
        if (dialogInput != null)
        {
            lastClickTime = Time.time;
            dialogInput.SetButtonClickedFlag();
            onDialogAdvance?.Invoke();
            Log("DialogInput進行トリガー実行");
        }
        else
        {
            Log("DialogInput未設定のため進行できません", true);
        }
    }

    /// <summary>
    /// Warnings are also suppressed while enableDebugLog is off, including the missing-DialogInput
    /// warning from Awake.
    /// </summary>
    private void Log(string msg, bool warning = false)
    {
        if (!enableDebugLog)
        {
            return;
        }

        if (warning)
        {
            Debug.LogWarning("[DialogInputTriggerVR] " + msg, this);
        }
        else
        {
            Debug.Log("[DialogInputTriggerVR] " + msg, this);
        }
    }
}
