using System;
using StandIn;
using UnityEngine;

// Builds objects as a scene file would: the component is added to an inactive object, its
// Inspector fields are set, then the object is activated (Awake, OnEnable).
static class Scene
{
    public static T Add<T>(Action<T> setup = null, string name = null) where T : Component =>
        On(new GameObject(name ?? typeof(T).Name), setup);

    public static T On<T>(GameObject go, Action<T> setup = null) where T : Component
    {
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    public static void Set(object target, string field, object value) => Host.Set(target, field, value);
}
