/*
 * Moves an AutoHand player up or down each frame by shifting its position according to a float
 * input action. While there is input it turns the player's grounding off and remembers the earlier
 * value in groundingBackup. It puts that value back when the input drops to near zero or the
 * component is disabled. Turning isMovementEnabled off forces the input to zero, which also
 * restores grounding.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Autohand;

public class AutoHandPlayerVerticalMover : MonoBehaviour
{
    public AutoHandPlayer player;
    public InputActionReference verticalInput;

    [Range(0.001f, 0.1f)]
    public float moveFactor = 0.03f;

    public bool debugLog;

    [Header("Runtime State")]
    [Tooltip("チェックが外れていると上下移動機能が一時停止します")]
    public bool isMovementEnabled = true;

    private bool groundingBackup;

    public void SetMovementEnabled(bool enabled)
    {
        isMovementEnabled = enabled;
    }
    public void DisableMovement()
    {
        isMovementEnabled = false;
    }
    public void EnableMovement()
    {
        isMovementEnabled = true;
    }

    void Awake()
    {
        // Falls back to the AutoHandPlayer.Instance singleton when no player is assigned in the
        // Inspector; the error below is logged only when both are missing.
        if (player == null)
            player = AutoHandPlayer.Instance;

        if (verticalInput != null)
            verticalInput.action.Enable();

        if (player == null)
            Debug.LogError("[AutoHandPlayerVerticalMover] AutoHandPlayer が見つかりません");
    }

    void Update()
    {
        if (player == null || !player)
            return;
        if (verticalInput == null || verticalInput.action == null)
            return;

        float value = verticalInput.action.ReadValue<float>();

        // ★フラグがオフのときは入力を無視
        if (!isMovementEnabled) value = 0f;

        // 入力が無いなら上下移動なし
        if (Mathf.Abs(value) < 0.01f)
        {
            // Grounding is restored only while it is off; groundingBackup holds the last stored
            // value and stays false until input has turned grounding off once.
            if (!player.useGrounding)
            {
                player.useGrounding = groundingBackup;
                if (debugLog) Debug.Log("[VerticalMover] Grounding 復帰");
            }
            return;
        }

        // 入力がある → 床挙動無効
        if (player.useGrounding)
        {
            groundingBackup = player.useGrounding;
            player.useGrounding = false;
            if (debugLog) Debug.Log("[VerticalMover] Grounding OFF");
        }

        // 「移動したい距離」をそのまま採用して補正もしない
        float upDist = value * moveFactor;

        // AutoHand に目標位置を渡す
        Vector3 newPos = player.transform.position + Vector3.up * upDist;
        // With full input 1.0 and moveFactor 0.03, each Update moves the player 0.03 units up;
        // there is no deltaTime factor, so this is a distance per frame.
        player.SetPosition(newPos);
    }

    void OnEnable()
    {
        if (verticalInput != null)
            verticalInput.action.Enable();
    }

    void OnDisable()
    {
        if (verticalInput != null)
            verticalInput.action.Disable();

        if (player != null && !player.useGrounding)
            player.useGrounding = groundingBackup;
    }
}
