/*
 * Fades a Renderer's _Color alpha from its material value to zero over fadeDuration through a
 * MaterialPropertyBlock. When the fade ends it raises a completion event and can deactivate the
 * GameObject. The component turns itself off in Awake, so Update does no work until StartFade
 * enables it, and it turns off again when the fade ends.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// MaterialPropertyBlock (MPB) を使用して、
/// lilToonシェーダーの色（アルファ値）をフェードアウトさせるコンポーネント。
/// エフェクト数に比例したマテリアルの複製を回避します。
/// </summary>
[RequireComponent(typeof(Renderer))]
public class LilToonParticleFader : MonoBehaviour
{
    [Header("Fade Settings")]
    [Tooltip("消滅までの時間（秒単位）")]
    [SerializeField, Range(0.1f, 10f)] private float fadeDuration = 3.0f;

    [Header("Optimization")]
    [Tooltip("フェード終了時にオブジェクトを非アクティブにするか")]
    [SerializeField] private bool deactivateOnComplete = true;

    [Header("Events")]
    [SerializeField] private UnityEvent onFadeComplete;

    private Renderer targetRenderer;
    private MaterialPropertyBlock propertyBlock;
    private int colorPropertyId;

    // 色の初期値記憶用
    private Color originalColor = Color.white;
    
    private float elapsedTime;
    private bool isFading;

    private void Awake()
    {
        if (!TryGetComponent(out targetRenderer))
        {
            Debug.LogError($"[LilToonParticleFader] Renderer component is missing on {gameObject.name}.", this);
            enabled = false;
            return;
        }

        // プロパティブロックの初期化とキャッシュ
        propertyBlock = new MaterialPropertyBlock();
        
        // lilToonの色プロパティは通常 "_Color"
        colorPropertyId = Shader.PropertyToID("_Color");

        // 元の色情報を取得（sharedMaterialから取得してインスタンス化を避ける）
        if (targetRenderer.sharedMaterial != null)
        {
            originalColor = targetRenderer.sharedMaterial.GetColor(colorPropertyId);
        }

        // 初期状態はコンポーネントを無効化
        enabled = false;
    }

    /// <summary>
    /// 外部から呼び出される再生・フェード開始メソッド。
    /// </summary>
    public void StartFade()
    {
        // Calling this mid-fade resets the timer, so the alpha jumps back to the original value on
        // the next frame.
        elapsedTime = 0f;
        isFading = true;
        enabled = true; // Updateを有効化
    }

    private void Update()
    {
        if (!isFading) return;

        elapsedTime += Time.deltaTime;
        // Example: fadeDuration 3 with 1.5 s elapsed gives ratio 0.5, so an original alpha of 0.8
        // becomes 0.4.
        float ratio = elapsedTime / fadeDuration;

        // 透明度の算出
        if (ratio >= 1f)
        {
            ratio = 1f;
            isFading = false;
            // Turning the component off here does not end the current Update. The final zero alpha
            // below is still written, and the completion branch still runs.
            enabled = false; // フェード完了後はコンポーネントを無効化
        }

        // 元の色情報を維持しつつ、Aチャンネルのみを計算
        Color currentColor = originalColor;
        currentColor.a = Mathf.Lerp(originalColor.a, 0f, ratio);

        // プロパティブロックを更新（マテリアルのインスタンス化を伴わない）
        targetRenderer.GetPropertyBlock(propertyBlock);
        // The block was read back first, so other overrides on this renderer survive this write.
        propertyBlock.SetColor(colorPropertyId, currentColor);
        targetRenderer.SetPropertyBlock(propertyBlock);

        // フェード完了時の処理
        if (!isFading)
        {
            onFadeComplete?.Invoke();

            if (deactivateOnComplete)
            {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 無効化時にフェード状態をリセットします。
    /// </summary>
    private void OnDisable()
    {
        // Clears the flag, so re-enabling the component without StartFade does not resume the
        // fade.
        isFading = false;
    }
}
