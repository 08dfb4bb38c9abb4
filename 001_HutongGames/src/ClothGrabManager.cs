/*
 * Turns a set of MagicaCloth components off while at least one hand is registered as grabbing and
 * back on once none remain; OnDisable empties the set and re-enables them.
 */
using System.Collections.Generic;
using Autohand;
using MagicaCloth2;
using UnityEngine;

/// <summary>
/// いずれかの手で掴まれている間、クロスシミュレーションを停止する。
/// </summary>
public class ClothGrabManager : MonoBehaviour
{
    [Header("Targets")]
    [SerializeField] private MagicaCloth[] magicaCloths;

    private HashSet<Hand> grabbingHands = new HashSet<Hand>();

    public void OnGrab(Hand hand)
    {
        // A hand already in the set is ignored, so repeated grab calls need only one release.
        if (grabbingHands.Add(hand))
        {
            UpdateClothState();
        }
    }

    public void OnRelease(Hand hand)
    {
        if (grabbingHands.Remove(hand))
        {
            UpdateClothState();
        }
    }

    private void UpdateClothState()
    {
        bool clothEnabled = grabbingHands.Count == 0;
        foreach (var cloth in magicaCloths)
        {
            if (cloth)
            {
                cloth.enabled = clothEnabled;
            }
        }
    }

    private void OnDisable()
    {
        grabbingHands.Clear();
        UpdateClothState();
    }
}
