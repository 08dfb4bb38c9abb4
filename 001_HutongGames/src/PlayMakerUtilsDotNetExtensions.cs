using HutongGames.PlayMaker;

// generic extension methods used by other Extensions.
public static class PlayMakerUtilsDotNetExtensions
{
    #region .Net Extension method for arrays

    /// <summary>
    /// check if an array of types contains a specific type - created to avoid converting to an ArrayList
    /// </summary>
    /// <param name="target"></param>
    /// <param name="vType"></param>
    /// <returns></returns>
    public static bool Contains(this VariableType[] target, VariableType vType)
    {
        // A null array counts as containing nothing, so callers need no null check.
        if (target == null) return false;

        for (int i = 0; i < target.Length; i++) if (target[i] == vType) return true;
        return false;
    }

    #endregion


}
