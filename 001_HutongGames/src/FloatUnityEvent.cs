using UnityEngine.Events;

/// <summary>
/// Inspector / EventTrigger から値(float)を渡せる UnityEvent
/// （例: MultiSourceGaugeSlider の AddValueFromSource1 を Float 引数で呼び出す用途）
/// </summary>
[System.Serializable]
public class FloatUnityEvent : UnityEvent<float> { }
