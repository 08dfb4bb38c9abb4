// Stand-in for the Reallusion importer's utility types (Reallusion.Import.Utility) that WrinkleController uses.
using System;

namespace Reallusion.Import.Utility
{
    public enum MaskSet { }

    public enum MaskSide { }

    [Serializable]
    public class WrinkleProp
    {
        public float weight;
    }
}
