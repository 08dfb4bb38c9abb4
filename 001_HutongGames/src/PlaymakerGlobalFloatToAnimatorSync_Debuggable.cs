/*
 * Copies a PlayMaker global float, divided by divideValue, into an Animator float parameter. Awake
 * finds the global by reflection on the loaded PlayMaker assembly and caches the variable object
 * and its Value property; with settings missing or the variable not found, the component disables
 * itself. ManualSyncValue does the copy, once on each enable and whenever OnSyncValue is invoked.
 * Update repeats the copy every frame only while enableDebugLog is on, logging each value, and
 * dryRun suppresses the writes on both paths.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Reflection;



    public class PlaymakerGlobalFloatToAnimatorSync_Debuggable : MonoBehaviour
    {
        [Header("Playmakerグローバル変数設定")]
        public string playmakerGlobalFloatName;

        [Header("変換係数")]
        public float divideValue = 1f;

        [Header("Animator設定")]
        public Animator targetAnimator;
        public string animatorParameterName;

        [Header("同期イベント（外部から呼び出し可）")]
        public UnityEvent OnSyncValue = new UnityEvent();

        [Header("【デバッグ用】監視モード")]
        [Tooltip("ONにすると毎フレームPlaymaker値・Animator値・セット値をログ出力します")]
        public bool enableDebugLog = false;

        [Tooltip("ONならSetFloat()を無効化（ログ出力のみ）")]
        public bool dryRun = false;

        private object playmakerFloatRef;
        private PropertyInfo valueProp;

        void Awake()
        {
            // Zero is replaced by 1 so the division stays finite; e.g. a global of 50 with
            // divideValue 100 sends 0.5.
            if (divideValue == 0f)
                divideValue = 1f;

            if (targetAnimator == null || string.IsNullOrEmpty(animatorParameterName) || string.IsNullOrEmpty(playmakerGlobalFloatName))
            {
                enabled = false;
                return;
            }

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var asm in assemblies)
            {
                // Matches the assembly by simple name, and the first match ends the loop whether
                // or not the variable is found.
                if (asm.GetName().Name == "PlayMaker")
                {
                    Type fsmVariablesType = asm.GetType("HutongGames.PlayMaker.FsmVariables");
                    var globalVariablesProp = fsmVariablesType.GetProperty("GlobalVariables");
                    // GlobalVariables is read as a static property, then FindFsmFloat is called on
                    // that instance with the configured name.
                    var globalVariables = globalVariablesProp.GetGetMethod().Invoke(null, null);
                    MethodInfo findFloatMethod = fsmVariablesType.GetMethod("FindFsmFloat");

                    playmakerFloatRef = findFloatMethod.Invoke(globalVariables, new object[] { playmakerGlobalFloatName });

                    if (playmakerFloatRef == null)
                        break;

                    valueProp = playmakerFloatRef.GetType().GetProperty("Value");
                    break;
                }
            }

            if (playmakerFloatRef == null)
            {
                enabled = false;
            }
        }

        void OnEnable()
        {
            // OnSyncValue にリスナー登録
            OnSyncValue.AddListener(ManualSyncValue);
            // Added on each enable and removed on disable, so repeated enable cycles don't stack
            // the listener.
            ManualSyncValue(); // 一度即時反映
        }

        void OnDisable()
        {
            // 登録解除
            OnSyncValue.RemoveListener(ManualSyncValue);
        }

        void Update()
        {
            // Without debug logging, Update does nothing and the Animator changes only through
            // ManualSyncValue.
            if (!enableDebugLog)
                return;

            float value = (playmakerFloatRef != null && valueProp != null)
                ? (float)valueProp.GetValue(playmakerFloatRef, null)
                : 0f;

            float convertedValue = value / divideValue;
            float animatorCurrentValue = targetAnimator != null
                ? targetAnimator.GetFloat(animatorParameterName)
                : 0f;

            Debug.Log($"[DebugSync] Playmaker: {value:F4} / {divideValue:F2} = {convertedValue:F4} | Animator(Current): {animatorCurrentValue:F4}");

            if (!dryRun && targetAnimator != null)
            {
                targetAnimator.SetFloat(animatorParameterName, convertedValue);
            }
        }

        // 手動もしくは外部から呼ぶ用
        public void ManualSyncValue()
        {
            if (playmakerFloatRef == null || valueProp == null || targetAnimator == null)
                return;

            float value = (float)valueProp.GetValue(playmakerFloatRef, null);
            float convertedValue = value / divideValue;
            if (!dryRun)
                targetAnimator.SetFloat(animatorParameterName, convertedValue);

            if (enableDebugLog)
            {
                Debug.Log($"[ManualSync] Playmaker: {value:F4} → Animator: {convertedValue:F4}");
            }
        }
    }
