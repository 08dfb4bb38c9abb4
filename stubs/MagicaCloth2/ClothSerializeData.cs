// Stand-in for MagicaCloth2's ClothSerializeData: the cloth's settings as plain fields; ImportJson
// fills the fields named in a JSON object.
using System;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace MagicaCloth2
{
    [Serializable]
    public class ClothSerializeData
    {
        public float gravity;
        public Vector3 gravityDirection;
        public float gravityFalloff;
        public float damping;
        public float radius;
        public float blendWeight;

        public ConstraintSettings inertiaConstraint = new ConstraintSettings();
        public ConstraintSettings tetherConstraint = new ConstraintSettings();
        public ConstraintSettings distanceConstraint = new ConstraintSettings();
        public ConstraintSettings triangleBendingConstraint = new ConstraintSettings();
        public ConstraintSettings angleRestorationConstraint = new ConstraintSettings();
        public ConstraintSettings angleLimitConstraint = new ConstraintSettings();
        public ConstraintSettings motionConstraint = new ConstraintSettings();
        public ConstraintSettings selfCollisionConstraint = new ConstraintSettings();
        public ConstraintSettings wind = new ConstraintSettings();
        public ConstraintSettings springConstraint = new ConstraintSettings();
        public ColliderCollisionSettings colliderCollisionConstraint = new ColliderCollisionSettings();

        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        // Sets each public field whose name is a key of the JSON object; other keys are skipped.
        public void ImportJson(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                foreach (var property in doc.RootElement.EnumerateObject())
                {
                    var field = GetType().GetField(property.Name, BindingFlags.Public | BindingFlags.Instance);
                    if (field == null) continue;
                    field.SetValue(this, JsonSerializer.Deserialize(property.Value.GetRawText(), field.FieldType, options));
                }
            }
        }
    }

    // A sub-setting the callers copy as a whole; its values are not modelled.
    [Serializable]
    public class ConstraintSettings
    {
    }

    [Serializable]
    public class ColliderCollisionSettings
    {
        public enum Mode { None, Point, Edge }

        public Mode mode;
        public float friction;
        public float limitDistance;
    }
}
