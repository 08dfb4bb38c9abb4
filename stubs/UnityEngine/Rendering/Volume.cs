// Stand-in for the Unity engine's Volume framework and URP's ColorAdjustments: profiles hold components whose parameters store what is set. No post-processing is applied.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public VolumeProfile sharedProfile { get; set; }

        // Unity gives the volume its own copy of the shared profile on first read.
        VolumeProfile own;
        public VolumeProfile profile
        {
            get
            {
                if (own == null && sharedProfile != null) own = sharedProfile.Copy();
                return own;
            }
            set => own = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            c.SetAllOverridesTo(overrides);
            components.Add(c);
            return c;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }

        internal VolumeProfile Copy()
        {
            var p = CreateInstance<VolumeProfile>();
            p.name = name;
            foreach (var c in components) p.components.Add(c.Copy());
            return p;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        /// <summary>
        /// Unity finds a component's parameters by reflecting over its fields; here only those a
        /// subclass yields from this override count, so SetAllOverridesTo and Copy pass over any
        /// other parameter field.
        /// </summary>
        internal virtual IEnumerable<VolumeParameter> Parameters { get { yield break; } }

        public void SetAllOverridesTo(bool state)
        {
            foreach (var p in Parameters) p.overrideState = state;
        }

        internal VolumeComponent Copy()
        {
            var c = (VolumeComponent)CreateInstance(GetType());
            c.active = active;
            using (var a = Parameters.GetEnumerator())
            using (var b = c.Parameters.GetEnumerator())
                while (a.MoveNext() && b.MoveNext()) b.Current.CopyFrom(a.Current);
            return c;
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
        internal abstract void CopyFrom(VolumeParameter other);
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public T value { get; set; }

        public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }

        public void Override(T x) { overrideState = true; value = x; }

        internal override void CopyFrom(VolumeParameter other)
        {
            var o = (VolumeParameter<T>)other;
            value = o.value;
            overrideState = o.overrideState;
        }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);

        /// <summary>
        /// Only postExposure exists here; Unity's ColorAdjustments also has contrast, colorFilter,
        /// hueShift and saturation.
        /// </summary>
        internal override System.Collections.Generic.IEnumerable<VolumeParameter> Parameters { get { yield return postExposure; } }
    }
}
