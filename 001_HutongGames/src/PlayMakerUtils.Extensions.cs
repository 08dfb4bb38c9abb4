/*
 * Supplies ArrayList search helpers and scene-path string builders as static methods. The shorter
 * IndexOf and LastIndexOf overloads fill in a range and call the four-argument form, which checks
 * the range and then scans it, matching null entries by reference and others with Equals. GetPath
 * walks up the parent chain to build a slash-separated path, and GetActionPath adds the FSM, state
 * and action names to that path.
 */
using System;
using System.Collections;
using HutongGames.PlayMaker;
using UnityEngine;

public static class PlayMakerUtils_Extensions 
{
    #region Handle Missing 3.5 Extension method for Arraylist
    public static int IndexOf(ArrayList target, object value)
    {
        // Searches the whole list, so on an empty list the range is 0..0 and the result is -1.
        return IndexOf(target, value, 0, target.Count);
    }

    public static int IndexOf(ArrayList target, object value, int startIndex)
    {
        // Only the upper bound is checked here; a negative start is rejected by the four-argument
        // overload.
        if (startIndex > target.Count)
        {
            throw new ArgumentOutOfRangeException("startIndex", "ArgumentOutOfRange_Index");
        }
        return IndexOf(target, value, startIndex, target.Count - startIndex);
    }

    public static int IndexOf(ArrayList target, object value, int startIndex, int count)
    {
        if ((startIndex < 0) || (startIndex > target.Count))
        {
            throw new ArgumentOutOfRangeException("startIndex", "ArgumentOutOfRange_Index");
        }
        // The range must end inside the list: for Count 5 and startIndex 3, count may be at most
        // 2.
        if ((count < 0) || (startIndex > (target.Count - count)))
        {
            throw new ArgumentOutOfRangeException("count", "ArgumentOutOfRange_Count");
        }
        // Arguments are validated before this, so a bad range throws even on an empty list.
        if (target.Count == 0)
        {
            return -1;
        }
        int end = startIndex + count;
        if (value == null)
        {
            for (int j = startIndex; j < end; j++)
            {
                if (target[j] == null)
                {
                    return j;
                }
            }
            return -1;
        }
        for (int i = startIndex; i < end; i++)
        {
            if ((target[i] != null) && target[i].Equals(value))
            {
                return i;
            }
        }
        return -1;
    }

    public static int LastIndexOf(ArrayList target, object value)
    {
        return LastIndexOf(target, value, 0, target.Count);
    }

    public static int LastIndexOf(ArrayList target, object value, int startIndex)
    {
        // Searches from index 0 up to and including startIndex, for example indexes 0..3 when
        // startIndex is 3.
        return LastIndexOf(target, value, 0, startIndex + 1);
    }

    public static int LastIndexOf(ArrayList target, object value, int startIndex, int count)
    {
        // The empty case returns -1 before validation, so any arguments are accepted on an empty
        // list.
        if (target.Count == 0)
        {
            return -1;
        }
        if ((startIndex < 0) || (startIndex >= target.Count))
        {
            throw new ArgumentOutOfRangeException("startIndex", "ArgumentOutOfRange_Index");
        }
        if ((count < 0) || (startIndex > (target.Count - count)))
        {
            throw new ArgumentOutOfRangeException("count", "ArgumentOutOfRange_Count");
        }
        // Here startIndex is the low end of the range and the scan runs backward from the last
        // index, for example startIndex 1 and count 3 scan 3, 2, 1.
        int last = (startIndex + count) - 1;
        if (value == null)
        {
            for (int j = last; j >= startIndex; j--)
            {
                if (target[j] == null)
                {
                    return j;
                }
            }
            return -1;
        }
        for (int i = last; i >= startIndex; i--)
        {
            if ((target[i] != null) && target[i].Equals(value))
            {
                return i;
            }
        }
        return -1;
    }

    #endregion

    #region generic inspector helpers

    // Get the unique path name of the transform in the scene hierarchy
    public static string GetPath(this Transform current)
    {
        // A root object yields "/Name", and each parent adds a segment in front, for example
        // "/World/Player".
        if (current.parent == null)
            return "/" + current.name;
        return current.parent.GetPath() + "/" + current.name;
    }

    public static string GetPath(this Component component)
    {
        return GetPath(component.transform);
    }

    public static string GetActionPath(this FsmStateAction action)
    {
        // The result has the form "/World/Player/FsmName:StateName:ActionName", so two actions
        // with the same name in different states get different paths.
        return
            action.Fsm.GameObject.transform.GetPath() +
            "/"+
            action.Fsm.Name +
            ":" +
            action.State.Name +
            ":" +
            action.Name;
    }

    #endregion

}
