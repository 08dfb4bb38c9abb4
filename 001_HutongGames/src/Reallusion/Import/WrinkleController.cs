/*
 * Defines serializable wrinkle setup records: a rule naming a mask set, side and index, a named
 * rule set carrying a weight and a min/max range, and a blend shape config holding a list of rule
 * sets.
 */
using Reallusion.Import.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Reallusion.Import
{
    [Serializable]
    public struct WrinkleRule
    {
        public MaskSet mask;
        public MaskSide side;
        public int index;

        public WrinkleRule(MaskSet ms, MaskSide s, int i)
        {
            mask = ms;
            side = s;
            index = i;
        }
    }

    [Serializable]
    public class WrinkleRuleSet
    {
        public string ruleName;
        public float weight;
        public bool enabled;
        public float min;
        public float max = 1;

        /// <summary>
        /// Weight starts at 1 and is replaced only when props is non-null and has an entry under
        /// rn; enabled is not set here, so it stays false.
        /// </summary>
        public WrinkleRuleSet(Dictionary<string, WrinkleProp> props, string rn, float min = 0, float max = 1.0f)
        {
            ruleName = rn;
            this.min = min;
            this.max = max;
            weight = 1.0f;

            if (props != null && props.TryGetValue(rn, out WrinkleProp wrinkleProp))
            {
                weight = wrinkleProp.weight;
            }
        }
    }

    [Serializable]
    public class WrinkleConfig
    {
        public string blendShapeName;
        public bool enabled;
        public int blendShapeIndex;
        public List<WrinkleRuleSet> ruleSets;
        /// <summary>
        /// Starts disabled with blendShapeIndex -1; the mappings list is kept by reference, so
        /// later changes to that list show here.
        /// </summary>
        public WrinkleConfig(string bsn, List<WrinkleRuleSet> mappings)
        {
            blendShapeName = bsn;
            enabled = false;
            blendShapeIndex = -1;
            ruleSets = mappings;
        }
    }
}
