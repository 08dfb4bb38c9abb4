/*
 * Keeps one scene-persistent instance that owns the player's progress, meaning the number of
 * cleared stages. The progress is stored in PlayerPrefs under _saveKey, along with opening and
 * per-stage conversation flags under keys built from it. Stage requests map a stage index to an
 * entry of _stageBuildIndices, whose element 0 is the hub room. _isTransitioning is set before
 * each async load and cleared only by OnSceneLoaded, so overlapping requests are refused.
 * IsNewClearTriggered and IsReturnedFromStage are set here and cleared by other code through the
 * Consume methods. Shift-key shortcuts, context-menu entries and a repeated-press secret command
 * rewrite the saved state and reload the hub.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

/// <summary>
/// アドベンチャー冒険ゲームの総合進行管理システム（最高位マスター）
/// </summary>
public class AdventureGameManager : MonoBehaviour
{
    [Header("Debug Settings")]
    [Tooltip("【デバッグモード】未クリアのステージへの自由な遷移と、途中ステージからの飛び級クリアを許可します。")]
    [SerializeField] private bool _isDebugMode = false;
    
    [Header("Debug Save Management (Read/Write)")]
    [Tooltip("現在の進行度（＝クリア済みのステージ数）。0:初期部屋状態, 1:Stage1クリア, 2:Stage2クリア...")]
    [SerializeField] private int _currentProgressIndex = 0;
    /// <summary>
    /// Set by the first instance to wake. Later duplicates destroy themselves and leave it
    /// unchanged.
    /// </summary>
    public static AdventureGameManager Instance { get; private set; }

    /// <summary>全シーンを通じてアプリケーション起動中ずっと維持される、絶対的なデバッグモードスイッチ</summary>
    public static bool GlobalDebugModeEnabled { get; private set; } = false;

    [Header("Secret Command Settings")]
    [Tooltip("隠しコマンド用のアクション参照（初期部屋で有効になっている必要があります）")]
    [SerializeField] private InputActionReference _secretCommandAction;
    [Tooltip("必要連続入力回数")]
    [SerializeField] private int _requiredPressCount = 10;
    [Tooltip("連続入力の受付時間制限（秒）。この時間を超えるとカウントがリセットされます。")]
    [SerializeField] private float _commandTimeout = 3.0f;
    
    /// <summary>
    /// Counts presses toward _requiredPressCount. It resets after a gap longer than _commandTimeout
    /// or after a press outside the hub.
    /// </summary>
    private int _secretCommandPressCount = 0;
    private float _lastPressTime = 0f;
    /// <summary>
    /// Blocks new load requests from the moment a load starts until OnSceneLoaded fires.
    /// </summary>
    private bool _isTransitioning = false;

    /// <summary>
    /// Set by a completion that raised progress or by a debug return state, and cleared only
    /// through ConsumeNewClearFlag or later assignments here.
    /// </summary>
    public bool IsNewClearTriggered { get; private set; } = false;
    public bool IsReturnedFromStage { get; private set; } = false;

    private void Awake()
    {
        // Runs before the duplicate check, so every copy that wakes also resets the window size.
        Screen.SetResolution(640, 360, FullScreenMode.Windowed);
        // すでにインスタンスが存在していれば自身を破棄する（二重登録防止）
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // 全シーンをまたいでシーン破棄されないように永続化
        DontDestroyOnLoad(gameObject);

        // 起動時（アプリ起動時）にセーブデータから進行状況を復帰
        LoadProgress();

        // 起動時はまだ帰還判定を行わない
        IsReturnedFromStage = false;
        _isTransitioning = false;

        // 進捗が0のとき、以前の起動でOPを見終わったかどうかをチェック
        if (_currentProgressIndex == 0 && !HasSeenOpening())
        {
            // 未読状態での新規起動だという判定
            Debug.Log("[AdventureGameManager] 🔄 OP未読・進捗0での起動を検知。完全初回状態としてフラグを初期化します。");
            // Clears only the keys for indices 0 to _stageBuildIndices.Count - 1, so it depends on
            // the list already being filled in the Inspector.
            ClearAllPreConvFlags();
        }
    }

    private void OnEnable()
    {
        // シーンが切り替わるたびに呼ばれるイベントに紐付け
        SceneManager.sceneLoaded += OnSceneLoaded;

        // 入力システムのPerformedを購読して隠しコマンドの入力監視を開始
        if (_secretCommandAction != null)
        {
            _secretCommandAction.action.performed += OnSecretActionTriggered;
            _secretCommandAction.action.Enable(); // 初期部屋で監視開始
        }
    }

    private void OnDisable()
    {
        // 無効化時は購読解除
        SceneManager.sceneLoaded -= OnSceneLoaded;

        if (_secretCommandAction != null)
        {
            _secretCommandAction.action.performed -= OnSecretActionTriggered;
        }
    }

    /// <summary>
    /// シーンがロード（シーン開始）した直後に実行される共通処理
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // 目標シーンへ到着した時点で、遷移中ロックを確実に解除する
        _isTransitioning = false; 
        // Any scene load clears the lock, including loads started by code outside this class.
        Debug.Log($"[AdventureGameManager] 🏁 シーン({scene.name})のロード完了イベント検知。遷移ブロックを解除しました。");
    }

    /// <summary>
    /// 現在の進行度に応じたステージ（またはオープニング・初期部屋）を呼び出す
    /// </summary>
    public void LoadCurrentStage()
    {
        // Progress equals the next unplayed stage index. For example, progress 1 (Stage 1 cleared)
        // loads index 1, which is list element 2.
        LoadSpecificStage(_currentProgressIndex);
    }

    /// <summary>
    /// 指定のインデックスのシーンをロードする（クリアステージへの再トライ等）
    /// </summary>
    public void LoadSpecificStage(int index)
    {
        Debug.Log($"[AdventureGameManager] 🔍 シーン遷移要求を受信: 要求インデックス={index}");

        // すでにロード処理中ならブロック
        if (_isTransitioning)
        {
            Debug.LogWarning("[AdventureGameManager] ❌ 遷移失敗: すでにシーン遷移処理中のためブロックされました。");
            return;
        }

        // An empty list would make every list index below out of range, so this is checked first.
        int listCount = _stageBuildIndices.Count;
        if (listCount == 0)
        {
            Debug.LogError("[AdventureGameManager] ❌ 遷移失敗: インスペクターの【Stage Build Indices】のリストが空っぽです！");
            return;
        }

        // index -1 を渡したら、リストの Element 0 の初期部屋へ
        int listIndex = index + 1;

        // Example with a list of 5 entries: index -1 gives list index 0 (hub), index 0 gives 1,
        // and index 4 gives 5, which is rejected.
        if (listIndex < 0 || listIndex >= listCount)
        {
            Debug.LogError($"[AdventureGameManager] ❌ 遷移失敗: 要求されたインデックスに基づくシーン要素({listIndex})が、リスト登録数の範囲外です！");
            return;
        }

        // ---- 安全チェック: 進行度条件（クリア済みまたは次のステージ、もしくはデバッグモードか） ----
        bool canPlayAlways = _isDebugMode || GlobalDebugModeEnabled;
        // With progress 1, indices -1, 0 and 1 pass and index 2 is locked, so the first uncleared
        // stage is always playable.
        bool isUnlocked = index <= _currentProgressIndex;

        Debug.Log($"[AdventureGameManager] 📝 進行度ステータス確認 -> 現在のクリア数:{_currentProgressIndex}, デバッグモード:{_isDebugMode}, GlobalDebug:{GlobalDebugModeEnabled}, 判定(常時解放:{canPlayAlways} / 進行度解放:{isUnlocked})");

        if (!canPlayAlways && !isUnlocked)
        {
            Debug.LogWarning("[AdventureGameManager] ❌ 遷移失敗: 進行度ロックがかかっています。");
            return;
        }

        int buildIndex = _stageBuildIndices[listIndex];

        // Guards against a list entry that does not match a scene in Build Settings, which
        // LoadSceneAsync could not load.
        if (buildIndex < 0 || buildIndex >= SceneManager.sceneCountInBuildSettings)
        {
            Debug.LogError($"[AdventureGameManager] ❌ 遷移失敗: リストに設定されたBuild Index ({buildIndex}) は、Unityの【Build Settings】に登録されていません！");
            return;
        }

        Debug.Log($"[AdventureGameManager] 🟢 全チェック通過。シーン非同期ロードを開始します。目標のBuild Index = {buildIndex}");
        // The lock goes on before the coroutine starts, so a second call in the same frame is
        // refused.
        _isTransitioning = true;
        StartCoroutine(LoadAsyncRoutine(buildIndex));
    }

    /// <summary>
    /// ステージ完了画面から呼ばれ、進行度を保存して初期画面に戻る
    /// </summary>
    public void CompleteStageAndReturn(int finishedStageIndex)
    {
        // すでに遷移中なら二重遷移を防止
        if (_isTransitioning) return;

        // --- 【全ステージクリア特別判定（オールクリア）】 ---
        if (finishedStageIndex == _stageBuildIndices.Count - 2)
        {
            // finishedStageIndex is zero-based, so with 5 entries (hub plus 4 stages) finishing
            // stage 3 sets progress to 4, the all-cleared value. Both flags stay false, so the hub
            // does not treat this as an ordinary return.
            _currentProgressIndex = _stageBuildIndices.Count - 1;
            PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
            // Marks every conversation key from 0 to Count - 1 as seen, one more than the number
            // of stages.
            for (int i = 0; i < _stageBuildIndices.Count; i++)
            {
                PlayerPrefs.SetInt($"{_saveKey}_PreConv_{i}", 1);
            }
            IsNewClearTriggered = false;
            IsReturnedFromStage = false;
            Debug.Log("[AdventureGameManager] 🏆 ラストステージクリア検知！強制的に全ステージクリア（オールクリア）状態に移行しました。");
        }
        else
        {
            // 常時進行を許可する（デバッグモードまたはグローバルデバッグモード）
            bool canPlayAlways = _isDebugMode || GlobalDebugModeEnabled;

            // 通常プレイの場合は、まだ解放されていない未来のステージを上書きして不正解放されるのを防ぐ（常時許可される場合は制限しない）
            // また、すでにクリア済みのステージを再挑戦してクリアした場合も進行度を下げず、最高到達度を維持する
            if (finishedStageIndex == _currentProgressIndex || (canPlayAlways && finishedStageIndex >= _currentProgressIndex))
            {
                // With progress 1, finishing stage 1 gives 2, while replaying stage 0 leaves
                // progress at 1. In debug mode, finishing stage 3 at progress 1 jumps to 4, and
                // the clamp keeps the value at most Count - 1.
                _currentProgressIndex = finishedStageIndex + 1;

                // 🌟 念のため、リストの最大値を超えて保存されないようガードをかける
                _currentProgressIndex = Mathf.Min(_currentProgressIndex, _stageBuildIndices.Count - 1);
                
                // ---- ニューゲームフラグをオン！ ----
                IsNewClearTriggered = true;
                Debug.Log($"[AdventureGameManager] 🚨 ステージ{finishedStageIndex}を新規クリア！進行度が【{_currentProgressIndex}】に更新されました。");
            }

            // ステージ完了を通った時点で帰還フラグをオンにする。
            IsReturnedFromStage = true;
        }

        // Writes the progress even when it did not change. PlayerPrefs.Save also flushes the flag
        // keys set above.
        SaveProgress();

        // 必ず初期画面に戻る（エレメント0番の初期画面へロードする）
        if (_stageBuildIndices.Count > 0)
        {
            // This path sets the lock and loads the hub directly, without the index and progress
            // checks of LoadSpecificStage.
            _isTransitioning = true;
            StartCoroutine(LoadAsyncRoutine(_stageBuildIndices[0]));
        }
    }

    /// <summary>
    /// オープニング演出・会話を見たことがあるかどうか
    /// </summary>
    public bool HasSeenOpening()
    {
        // Every saved key starts with _saveKey, so changing that field makes earlier saves
        // unreadable here.
        return PlayerPrefs.GetInt(_saveKey + "_HasSeenOpening", 0) == 1;
    }

    /// <summary>
    /// オープニング演出・会話を『既読』としてセーブする（スキップ時に使用）
    /// </summary>
    public void MarkOpeningAsSeen()
    {
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        PlayerPrefs.Save();
        Debug.Log("[AdventureGameManager] オープニングを『既読』としてセーブしました。");
    }

    /// <summary>
    /// ステージの事前会話を見たことがあるか
    /// </summary>
    public bool HasSeenPreConversation(int stageIndex)
    {
        // Keyed by stage index, the same numbering that LoadSpecificStage and
        // CompleteStageAndReturn use.
        return PlayerPrefs.GetInt($"{_saveKey}_PreConv_{stageIndex}", 0) == 1;
    }

    /// <summary>
    /// ステージの事前会話を『既読』としてセーブする
    /// </summary>
    public void MarkPreConversationAsSeen(int stageIndex)
    {
        PlayerPrefs.SetInt($"{_saveKey}_PreConv_{stageIndex}", 1);
        PlayerPrefs.Save();
        Debug.Log($"[AdventureGameManager] ステージ{stageIndex} の事前会話を『既読』としてセーブしました。");
    }

    /// <summary>
    /// Callers clear the flag after reacting to it, so one clear is handled only once.
    /// </summary>
    public void ConsumeNewClearFlag()
    {
        IsNewClearTriggered = false;
    }

    /// <summary>
    /// Same pattern as ConsumeNewClearFlag, for the return-from-stage flag.
    /// </summary>
    public void ConsumeReturnFlag()
    {
        IsReturnedFromStage = false;
    }

    /// <summary>
    /// Gives callers the number of cleared stages, the same value that LoadCurrentStage uses as its
    /// stage index.
    /// </summary>
    public int GetCurrentIndex() => _currentProgressIndex;

    private void SaveProgress()
    {
        // PlayerPrefs.Save writes every pending key to storage, not only this one.
        PlayerPrefs.SetInt(_saveKey, _currentProgressIndex);
        PlayerPrefs.Save();
    }

    private void LoadProgress()
    {
        // Returns 0 when no save exists, which is the first-launch state that Awake checks.
        _currentProgressIndex = PlayerPrefs.GetInt(_saveKey, 0);
    }

    /// <summary>
    /// 非同期でシーンをロードするコルーチン
    /// </summary>
    private IEnumerator LoadAsyncRoutine(int targetBuildIndex)
    {
        // The coroutine only waits for the load to finish. The lock is released by OnSceneLoaded,
        // not here.
        AsyncOperation op = SceneManager.LoadSceneAsync(targetBuildIndex);
        op.allowSceneActivation = true;

        while (!op.isDone)
        {
            yield return null;
        }
    }

    // ---- デバッグショートカットキー (Left Shift / Right Shift + [1 ~ 9]) ----
    private void Update()
    {
        // 左Shiftまたは右Shiftが押されているか
        bool isModifierHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        // Shift+P toggles the global debug mode even while it is off. Every other shortcut below
        // works only once it is on.
        if (isModifierHeld)
        {
            // デバッグモードのON/OFF切り替え（Shift + P）
            if (Input.GetKeyDown(KeyCode.P))
            {
                GlobalDebugModeEnabled = !GlobalDebugModeEnabled;
                Debug.Log($"[AdventureGameManager] 🛠 Global Debug Mode is now {(GlobalDebugModeEnabled ? "ON" : "OFF")}");
            }
        }

        // Because this is a static property, the toggle also affects LoadSpecificStage and
        // CompleteStageAndReturn.
        if (!GlobalDebugModeEnabled) return;

        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            // Keys 1 to 9 each rewrite the save to a fixed scenario and reload the hub. Each
            // return lets only one shortcut act per frame.
            if (Input.GetKeyDown(KeyCode.Alpha1)) { DebugState_FirstLaunch(); return; }
            if (Input.GetKeyDown(KeyCode.Alpha2)) { DebugState_MidStage1(); return; }
            if (Input.GetKeyDown(KeyCode.Alpha3)) { DebugState_UnlockStage2(); return; }
            if (Input.GetKeyDown(KeyCode.Alpha4)) { DebugState_MidStage2(); return; }
            if (Input.GetKeyDown(KeyCode.Alpha5)) { DebugState_UnlockStage3(); return; }
            if (Input.GetKeyDown(KeyCode.Alpha6)) { DebugState_MidStage3(); return; }
            if (Input.GetKeyDown(KeyCode.Alpha7)) { DebugState_ReturnStage1(); return; }
            if (Input.GetKeyDown(KeyCode.Alpha8)) { DebugState_ReturnStage2(); return; }
            if (Input.GetKeyDown(KeyCode.Alpha9)) { DebugState_AllCleared(); return; }

            // ---- 予備ワープキー（シーンステート再現を介さず直接遷移） ----
            if (Input.GetKeyDown(KeyCode.Q)) { WarpToStage(-1); return; }
            // W to Y pass stage indices 0 to 4, and Q above passes -1 for the hub.
            if (Input.GetKeyDown(KeyCode.W)) { WarpToStage(0); return; }
            if (Input.GetKeyDown(KeyCode.E)) { WarpToStage(1); return; }
            if (Input.GetKeyDown(KeyCode.R)) { WarpToStage(2); return; }
            if (Input.GetKeyDown(KeyCode.T)) { WarpToStage(3); return; }
            if (Input.GetKeyDown(KeyCode.Y)) { WarpToStage(4); return; }
        }
    }

    /// <summary>
    /// Forces _isDebugMode on so the progress check in LoadSpecificStage passes, then restores it.
    /// LoadSpecificStage only starts the coroutine before returning, so the old value is back
    /// before the scene loads.
    /// </summary>
    private void WarpToStage(int stageIndex)
    {
        bool wasDebugMode = _isDebugMode;
        _isDebugMode = true; // ワープ中は強制的にデバッグルール（任意の場所へのジャンプ許可）にする

        if (stageIndex == -1)
        {
            // -1 は初期部屋（Element 0）
            Debug.Log("[AdventureGameManager] 🛠 デバッグワープ: 初期部屋へ戻ります。");
            if (_stageBuildIndices.Count > 0)
            {
                // Clears the lock so a warp goes ahead even during another transition. This branch
                // loads directly and does not set the lock again.
                _isTransitioning = false;
                StartCoroutine(LoadAsyncRoutine(_stageBuildIndices[0])); // Element 0
            }
        }
        else
        {
            Debug.Log($"[AdventureGameManager] 🛠 デバッグワープ: ステージ {stageIndex + 1} へ直接遷移します。");
            // 遷移中状態を安全にリセットして直接指定のシーンをロード
            _isTransitioning = false;

            // デバッグ実行時にオープニング終了済みの状態にしておく
            if (GlobalDebugModeEnabled && !HasSeenOpening())
            {
                // Writes the opening flag so the stage is entered as if the opening had already
                // been seen.
                MarkOpeningAsSeen();
            }

            LoadSpecificStage(stageIndex);
        }

        _isDebugMode = wasDebugMode;
    }

    [ContextMenu("▶ 1: 完全初回 (OP未読・進捗0)")]
    private void DebugState_FirstLaunch()
    {
        // Deleting the key makes HasSeenOpening return false, which reproduces a first launch.
        _currentProgressIndex = 0;
        PlayerPrefs.DeleteKey(_saveKey + "_HasSeenOpening");
        ClearAllPreConvFlags();
        ApplyDebugStateAndReload("完全初回（ゲーム起動時にOP Fungusから開始）", false, false);
    }

    [ContextMenu("▶ 2: [再起動] Stage 1 途中 (OP既読・進捗0)")]
    private void DebugState_MidStage1()
    {
        _currentProgressIndex = 0;
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        ClearAllPreConvFlags();
        // Only Stage 1's conversation flag (index 0) is marked seen, so Stage 1 starts without its
        // conversation.
        PlayerPrefs.SetInt(_saveKey + "_PreConv_0", 1);
        ApplyDebugStateAndReload("Stage 1 攻略中の再起動（初期部屋メニューUI表示から開始）", false, false);
    }

    [ContextMenu("▶ 3: [再起動] 各ステージの解放・途中状態の再現...")]
    private void DummyDivider1() { }

    [ContextMenu("   └ Stage 2解放直後 (進捗1・未読)")]
    private void DebugState_UnlockStage2()
    {
        _currentProgressIndex = 1;
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        ClearAllPreConvFlags(); // Stage 2 は未読
        ApplyDebugStateAndReload("Stage 2 解放（メニューからStage 2を選ぶと会話開始）", false, false);
    }

    [ContextMenu("   └ Stage 2途中 (進捗1・既読)")]
    private void DebugState_MidStage2()
    {
        _currentProgressIndex = 1;
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        ClearAllPreConvFlags();
        PlayerPrefs.SetInt(_saveKey + "_PreConv_1", 1); // Stage 2 は既読
        ApplyDebugStateAndReload("Stage 2 途中再起動（メニューからボタン押すと直ロード）", false, false);
    }

    [ContextMenu("   └ Stage 3解放直後 (進捗2・未読)")]
    private void DebugState_UnlockStage3()
    {
        _currentProgressIndex = 2;
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        ClearAllPreConvFlags();
        PlayerPrefs.SetInt(_saveKey + "_PreConv_1", 1); // Stage 2済
        ApplyDebugStateAndReload("Stage 3 解放（メニューからStage 3を選ぶと会話開始）", false, false);
    }

    [ContextMenu("   └ Stage 3途中 (進捗2・既読)")]
    private void DebugState_MidStage3()
    {
        _currentProgressIndex = 2;
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        ClearAllPreConvFlags();
        PlayerPrefs.SetInt(_saveKey + "_PreConv_1", 1);
        PlayerPrefs.SetInt(_saveKey + "_PreConv_2", 1); // Stage 3 は既読
        ApplyDebugStateAndReload("Stage 3 途中再起動（メニューからボタン押すと直ロード）", false, false);
    }

    [ContextMenu("▶ 4: [そのままプレイ継続] 各ステージクリア直後の再現...")]
    private void DummyDivider2() { }

    [ContextMenu("   └ Stage 1をクリアして初期部屋に戻ってきた直後")]
    private void DebugState_ReturnStage1()
    {
        _currentProgressIndex = 1;
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        ClearAllPreConvFlags();
        // Passing true for both flags makes the hub see a return together with a new clear, as
        // after a real first completion.
        ApplyDebugStateAndReload("Stage 1 クリア直後（メニューを出さず、クリア後会話へ）", true, true);
    }

    [ContextMenu("   └ Stage 2をクリアして初期部屋に戻ってきた直後")]
    private void DebugState_ReturnStage2()
    {
        _currentProgressIndex = 2;
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        ClearAllPreConvFlags();
        PlayerPrefs.SetInt(_saveKey + "_PreConv_1", 1);
        ApplyDebugStateAndReload("Stage 2 クリア直後（メニューを出さず、クリア後会話へ）", true, true);
    }

    [ContextMenu("▶ 5: 完全完結 (全ステージクリア済)")]
    private void DebugState_AllCleared()
    {
        // Max keeps the value at 0 when the list is empty. Otherwise Count - 1 is the all-cleared
        // value.
        _currentProgressIndex = Mathf.Max(0, _stageBuildIndices.Count - 1);
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        ApplyDebugStateAndReload("全編完全完結（🏆ALL WEEKS COMPLETED表示）", false, false);
    }

    private void ClearAllPreConvFlags()
    {
        for (int i = 0; i < _stageBuildIndices.Count; i++)
        {
            PlayerPrefs.DeleteKey($"{_saveKey}_PreConv_{i}");
        }
    }

    /// <summary>
    /// When called from the context menu outside Play mode, it only saves. The flags and the hub
    /// reload apply only while playing.
    /// </summary>
    private void ApplyDebugStateAndReload(string stateName, bool isReturned, bool isFreshClear)
    {
        SaveProgress();
        Debug.Log($"[AdventureGameManager] 🛠 デバッグ状態を【{stateName}】にセットしました。");

        if (Application.isPlaying && _stageBuildIndices.Count > 0)
        {
            IsReturnedFromStage = isReturned;
            IsNewClearTriggered = isFreshClear; // ここで明示的に設定する
            _isTransitioning = true;
            StartCoroutine(LoadAsyncRoutine(_stageBuildIndices[0])); // Element 0
        }
    }

    // ---- 隠しコマンド用のイベントハンドラー ----
    private void OnSecretActionTriggered(InputAction.CallbackContext context)
    {
        if (_stageBuildIndices == null || _stageBuildIndices.Count == 0) return;
        
        // 初期部屋以外での入力は無視する
        if (SceneManager.GetActiveScene().buildIndex != _stageBuildIndices[0])
        {
            // Presses outside the hub scene reset the count, so all the required presses must
            // happen in the hub.
            _secretCommandPressCount = 0;
            return;
        }

        // 前回の入力から制限時間を超えていたらリセット
        if (Time.time - _lastPressTime > _commandTimeout)
        {
            // With a timeout of 3, presses at 1.0 s and 4.5 s are 3.5 s apart, so the count
            // restarts and the later press counts as 1.
            _secretCommandPressCount = 0;
        }

        _lastPressTime = Time.time;
        _secretCommandPressCount++;

        Debug.Log($"[AdventureGameManager] 🤫 隠しコマンド入力検知: {_secretCommandPressCount}/{_requiredPressCount}");

        // The count is reset before triggering, so further presses start a new sequence.
        if (_secretCommandPressCount >= _requiredPressCount)
        {
            _secretCommandPressCount = 0;
            TriggerSecretCommand();
        }
    }

    // ---- 隠しコマンド発動（ローカル完全クリア処理） ----
    private void TriggerSecretCommand()
    {
        Debug.Log("[AdventureGameManager] 🏆 隠しコマンド成立！完全クリア状態（全ステージクリア済）へ移行します。");
        
        // 全ステージクリア済みにセット
        _currentProgressIndex = Mathf.Max(0, _stageBuildIndices.Count - 1);
        // Opening is marked seen, but conversation flags are left as they were.
        PlayerPrefs.SetInt(_saveKey + "_HasSeenOpening", 1);
        SaveProgress();

        // 即時反映のため初期部屋をロード
        if (Application.isPlaying && _stageBuildIndices.Count > 0)
        {
            // Both flags are cleared so the hub shows the completed state rather than a return
            // sequence.
            IsReturnedFromStage = false;
            IsNewClearTriggered = false;
            _isTransitioning = true;
            StartCoroutine(LoadAsyncRoutine(_stageBuildIndices[0]));
        }
    }

#region Inspector Settings
    [Header("Build Index Settings")]
    [Tooltip("Element 0: 初期部屋 (0), Element 1: ステージ1, Element 2: ステージ2, Element 3: ステージ3, Element 4: ステージ4...")]
    [SerializeField] private List<int> _stageBuildIndices = new List<int>();

    [Header("Save Settings")]
    [SerializeField] private string _saveKey = "QuestVR_Progress_v1";
#endregion
}
