using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slider/ゲージの『% 増加（＝回復扱い）』を検出して、一定時間だけ白っぽく光らせるコンポーネント。
/// - lambda(UnityEvent.AddListener) の“おまじない”は使わず、ヘルパー公開メソッドで受ける方式
///   （例: PulseByPercentDelta(float delta%) / PulseRaw(float 0..1)）
/// - UI(Graphic.color) と 3Dオブジェクト(Renderer.Emission) の両対応
/// - 出現規模は「増加量(%)」に比例（設定で係数/上限/カーブ調整）
///
/// 使い方（最小）:
/// 1) ゲージの Slider があるGOに本スクリプトを付ける（同GO or 親階層）
/// 2) Inspector の Extra Graphics(任意)で光らせたい Image を追加（Slider の Fill 側は自動で取れる）
/// 3) 受信側から PulseXxx() を呼ぶ（Named＝リスナー登録は必要なら従来どおり可）
/// </summary>
[DisallowMultipleComponent]
[AddComponentMenu("Game/UI/Gauge Pulse On Increase")]
public class GaugePulseOnIncrease : MonoBehaviour
{
    // --- Inspector ---
    [Header("Source (どこから増加を検出するか)")]
    [SerializeField] private Slider slider;                 // ゲージのSlider（無ければ手動でPulse系を呼ぶ）
    [Tooltip("スライダーがなくても、このGOの Graphic/Renderer を対象にしてパルス可能")]
    [SerializeField] private bool workWithoutSlider = true;

    [Header("Targets (光らせる対象)")]
    [Tooltip("自動収集: Slider.fillRect / handleRect の Graphic を拾う")]
    [SerializeField] private bool includeSliderFill = true;
    [SerializeField] private bool includeSliderHandle = false;

    [Tooltip("追加で光らせたい UI Graphic")]
    [SerializeField] private List<Graphic> extraGraphics = new List<Graphic>();
    [Tooltip("追加で光らせたい 3D Renderer（MeshRenderer/SkinnedMeshRenderer 等）")]
    [SerializeField] private List<Renderer> extraRenderers = new List<Renderer>();

    [Header("Visuals (UI の色パルス)")]
    [Tooltip("ベース色→この色へ補間（強度に応じてミックス）")]
    public Color pulseTint = Color.white;
    [Min(0.01f)] public float pulseDuration = 0.12f;     // パルスの基本時間
    public AnimationCurve pulseCurve = AnimationCurve.EaseInOut(0, 1, 1, 0); // 終盤に向けて減衰
    public bool useUnscaledTime = true;                  // Timescale不依存で動かす

    [Header("強度 = 増加量(%) × 係数")]
    [Tooltip("“1%の増加”あたりの強度")]
    [Min(0f)] public float intensityPerPercent = 0.04f;
    [Min(0f)] public float minIntensity;                 // 強度の下限
    [Min(0f)] public float maxIntensity = 2.0f;          // 強度の上限（見た目が吹き飛ばない範囲）
    [Tooltip("これ未満の微小増加は無視（%単位）")]
    [Min(0f)] public float ignoreDeltaBelowPercent = 0.05f;

    [Header("Emission (任意)")]
    public bool enableEmission = false;
    [Tooltip("Emission の基本色（元色に戻すが、初期ベースとして使用）")]
    public Color emissionBaseFallback = new Color(0, 0, 0, 0);
    public Color emissionPulseColor = Color.cyan;
    [Min(0f)] public float emissionIntensityScale = 1.0f;

    // --- Internal state ---
    private readonly List<Graphic> _uiTargets = new List<Graphic>();
    private readonly List<Color> _uiBaseColors = new List<Color>();

    private readonly List<Renderer> _renTargets = new List<Renderer>();
    private readonly List<Color> _renBaseEmission = new List<Color>();
    private readonly List<MaterialPropertyBlock> _renMpbs = new List<MaterialPropertyBlock>();

    private float _lastSliderValue;
    private float _timer;         // 残り秒
    private float _peakIntensity; // 直近で加算された強度の最大値（パルス終盤まで持たせるため保持）

    private readonly int _propEmission = Shader.PropertyToID("_EmissionColor");

    // --- Unity lifecycle ---
    private void Reset()
    {
        slider = GetComponentInParent<Slider>();
    }

    private void OnEnable()
    {
        if (!slider) slider = GetComponentInParent<Slider>();
        BuildTargets();
        CacheBaseState();
        if (slider)
        {
            _lastSliderValue = slider.value;
            slider.onValueChanged.AddListener(OnSliderValueChanged); // ★受信はリスナー。発火側はNamedでもOK
        }
        else
        {
            _lastSliderValue = 0f;
        }
    }

    private void OnDisable()
    {
        if (slider) slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        // 念のため色・エミッションを戻す
        RestoreBaseState();
        // 参照解放
        _uiTargets.Clear();
        _uiBaseColors.Clear();
        _renTargets.Clear();
        _renBaseEmission.Clear();
        _renMpbs.Clear();
    }

    private void Update()
    {
        if (_timer <= 0f) return;

        // 経過
        float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        _timer -= dt;

        // 0..1 に正規化した進行度
        float progress01 = Mathf.Clamp01(1f - (_timer / Mathf.Max(0.001f, pulseDuration)));
        float curveV = Mathf.Clamp01(pulseCurve.Evaluate(progress01));
        float k = Mathf.Clamp01(_peakIntensity) * curveV; // 実際に使う強度（0..1）

        // ---- UI へ適用（ベース色と混ぜる）----
        for (int i = 0; i < _uiTargets.Count; i++)
        {
            var g = _uiTargets[i];
            if (!g) continue;
            var baseCol = _uiBaseColors[i];
            // 強度kでベース→pulseTintに補間（軽くブレンド）
            var col = Color.Lerp(baseCol, pulseTint, k);
            // アルファはベースのアルファを保持（UIの透明度は維持）
            col.a = baseCol.a;
            g.color = col;
        }

        // ---- Emission 対応（3Dなど）----
        if (enableEmission)
        {
            for (int i = 0; i < _renTargets.Count; i++)
            {
                var r = _renTargets[i];
                if (!r) continue;
                var mpb = _renMpbs[i];
                var baseEmi = _renBaseEmission[i];
                var emi = Color.Lerp(baseEmi, emissionPulseColor, k) * emissionIntensityScale;
                mpb.SetColor(_propEmission, emi);
                r.SetPropertyBlock(mpb);
            }
            // UI の material 持ち（素材式でもEmission使いたい場合は material 直接弄る）
            for (int i = 0; i < _uiTargets.Count; i++)
            {
                var g = _uiTargets[i];
                if (!g) continue;
                var m = g.material;
                if (!m) continue;
                if (m.HasProperty(_propEmission))
                {
                    var baseEmi = m.GetColor(_propEmission); // 現在のEmissionを基準に取得
                    var emi = Color.Lerp(baseEmi, emissionPulseColor, k) * emissionIntensityScale;
                    m.EnableKeyword("_EMISSION");
                    m.SetColor(_propEmission, emi);
                }
            }
        }

        // 終了判定：戻す（クリーン）
        if (_timer <= 0f)
        {
            RestoreBaseState();
            _peakIntensity = 0f;
        }
    }

    // --- Slider hook (listener) ---
    private void OnSliderValueChanged(float newValue)
    {
        if (!slider && !workWithoutSlider) return;

        // 前回値との差（増加分）を%に
        float delta = newValue - _lastSliderValue;
        _lastSliderValue = newValue;
        if (delta <= 0f) return; // 増加したときだけ

        float range = Mathf.Max(0.0001f, slider.maxValue - slider.minValue);
        float deltaPercent = (delta / range) * 100f;   // 増加量(%)
        if (deltaPercent < ignoreDeltaBelowPercent) return;

        // 増加量に比例して強度を決定
        float intensity = Mathf.Clamp(minIntensity + (deltaPercent * intensityPerPercent), minIntensity, maxIntensity);
        StartOrStackPulse(intensity);
    }

    // --- 外部公開（Named＝リスナー登録不要）---
    public void PulseByPercentDelta(float deltaPercent)
    {
        if (!workWithoutSlider && !slider) return;
        if (deltaPercent <= 0f) return;
        if (deltaPercent < ignoreDeltaBelowPercent) return;

        float intensity = Mathf.Clamp(minIntensity + (deltaPercent * intensityPerPercent), minIntensity, maxIntensity);
        StartOrStackPulse(intensity);
    }

    // 0..1 の“野生度/強さ”を直接渡すAPI（任意）
    public void PulseRaw(float intensity01)
    {
        if (!workWithoutSlider && !slider) return;
        StartOrStackPulse(Mathf.Clamp01(intensity01) * maxIntensity);
    }

    // --- パルス開始/積み増し ---
    private void StartOrStackPulse(float intensity)
    {
        // 積み増しはピーク値で持つ（強い方に寄せる）
        _peakIntensity = Mathf.Max(_peakIntensity, intensity);
        // 寿命は“最後のトリガー”から再計算
        _timer = pulseDuration;
    }

    // --- Targets 構築 ---
    private void BuildTargets()
    {
        _uiTargets.Clear();
        _renTargets.Clear();

        // Slider 由来
        if (!slider)
        {
            // Slider がなくても動きたい時は、この GO 上の Graphic/Renderer を拾う
            var selfG = GetComponent<Graphic>();
            if (selfG) _uiTargets.Add(selfG);

            var selfR = GetComponent<Renderer>();
            if (selfR) _renTargets.Add(selfR);
        }
        else
        {
            if (includeSliderFill && slider.fillRect)
            {
                var g = slider.fillRect.GetComponent<Graphic>();
                if (g) _uiTargets.Add(g);
            }
            if (includeSliderHandle && slider.handleRect)
            {
                var g = slider.handleRect.GetComponent<Graphic>();
                if (g) _uiTargets.Add(g);
            }
        }

        // 追加ターゲット
        foreach (var g in extraGraphics)
            if (g && !_uiTargets.Contains(g)) _uiTargets.Add(g);
        foreach (var r in extraRenderers)
            if (r && !_renTargets.Contains(r)) _renTargets.Add(r);
    }

    private void CacheBaseState()
    {
        _uiBaseColors.Clear();
        foreach (var g in _uiTargets) _uiBaseColors.Add(g ? g.color : Color.white);

        _renBaseEmission.Clear();
        _renMpbs.Clear();
        foreach (var r in _renTargets)
        {
            if (!r)
            {
                _renBaseEmission.Add(emissionBaseFallback);
                _renMpbs.Add(null);
                continue;
            }
            var mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(mpb);
            // 初期EmissionColorを材質から拾う（なければフォールバック）
            var baseC = emissionBaseFallback;
            foreach (var m in r.sharedMaterials)
            {
                if (!m) continue;
                if (m.HasProperty(_propEmission))
                {
                    baseC = m.GetColor(_propEmission);
                    break;
                }
            }
            _renBaseEmission.Add(baseC);
            _renMpbs.Add(mpb);
        }
    }

    private void RestoreBaseState()
    {
        // UI 色
        for (int i = 0; i < _uiTargets.Count; i++)
        {
            var g = _uiTargets[i];
            if (!g) continue;
            if (_uiBaseColors.Count > i) g.color = _uiBaseColors[i];

            if (enableEmission)
            {
                var m = g.material;
                if (m && m.HasProperty(_propEmission))
                    m.SetColor(_propEmission, emissionBaseFallback);
            }
        }

        // Emission（3D）
        if (enableEmission)
        {
            for (int i = 0; i < _renTargets.Count; i++)
            {
                var r = _renTargets[i];
                if (!r) continue;
                var mpb = _renMpbs[i];
                if (mpb == null)
                {
                    mpb = new MaterialPropertyBlock();
                    _renMpbs[i] = mpb;
                }
                mpb.SetColor(_propEmission, _renBaseEmission[i]);
                r.SetPropertyBlock(mpb);
            }
        }
    }

#if UNITY_EDITOR
    [ContextMenu("DEBUG: Test Heal 10%")]
    private void DebugTestHeal10()
    {
        PulseByPercentDelta(10f);
    }
#endif
}
