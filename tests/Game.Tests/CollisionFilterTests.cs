/*
 * Exercises the collision-filtering components against Unity's pair-wise ignore table. Each test
 * builds boxes through Boxes, attaches a component with Scene.On, then either moves objects into
 * contact or steps the host. It reads the result back with Physics.GetIgnoreCollision through the
 * Ignored helper. CollisionFilter, FlexibleColliderFilter and SpecificGroupColliderFilter act when
 * contact happens, while the other components set ignore pairs at start-up or on a call. Setup and
 * error paths are checked through Host.LogEntries.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

public class CollisionFilterTests
{
    static Collider Col(GameObject go) => go.GetComponent<Collider>();
    static bool Ignored(GameObject a, GameObject b) => Physics.GetIgnoreCollision(Col(a), Col(b));

    /// <summary>
    /// Clears isKinematic after Boxes.Box so the box has a dynamic Rigidbody, which is how the
    /// contact-driven filters below are fed.
    /// </summary>
    static GameObject Solid(string name, float x, int layer = 0)
    {
        var go = Boxes.Box(name, x, layer: layer);
        go.GetComponent<Rigidbody>().isKinematic = false;
        return go;
    }

    [Fact]
    public void CollisionFilter_ignores_contacts_from_non_targets_once_they_touch()
    {
        Host.Reset();
        // T is the explicit target, L sits on layer 8 to match TargetLayer 1 << 8, and S matches
        // neither, so only S should end up ignored.
        GameObject t = Solid("T", 5f), l = Solid("L", 5f, 8), s = Solid("S", 5f);
        var self = Boxes.Box("Self", body: false);
        var f = Scene.On<CollisionFilter>(self);
        // An ignore set before ApplyFilter on a listed target is undone: the assert after
        // ApplyFilter shows collision with T is re-enabled.
        Physics.IgnoreCollision(Col(self), Col(t));
        // The null entry in TargetObjects checks that empty slots are skipped without failing.
        f.ApplyFilter(new CollisionFilter.FilterSettings { TargetObjects = new[] { null, t }, TargetLayer = 1 << 8, IgnoreOthersPhysically = true });
        Assert.False(Ignored(self, t));
        // Moving all three to x = 0 puts them in contact with the filter, and the ignoring is
        // applied on that contact rather than at ApplyFilter time.
        foreach (var go in new[] { t, l, s }) Boxes.Move(go, 0f);
        Assert.True(Ignored(self, s));
        Assert.False(Ignored(self, t) || Ignored(self, l));
        var s2 = Solid("S2", 5f);
        // Reapplying with only TargetObjects leaves IgnoreOthersPhysically at its default, and the
        // later contact with S2 is not ignored, so new settings replace the old ones.
        f.ApplyFilter(new CollisionFilter.FilterSettings { TargetObjects = new[] { t } });
        Boxes.Move(s2, 0f);
        Assert.False(Ignored(self, s2));
        // An object with no Collider still gets the component, and the expected outcome is an
        // error log naming that object.
        Scene.On<CollisionFilter>(new GameObject("NoCol"));
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error && e.text.Contains("NoCol"));
    }

    [Fact]
    public void CollisionFilterGroup_ignores_every_collider_but_its_list_then_reopens_a_new_list()
    {
        Host.Reset();
        GameObject a = Boxes.Box("A", 3f), b = Boxes.Box("B", 6f);
        var self = Boxes.Box("Self", body: false);
        // The settings field is written during setup, before the component is active, and the
        // ignoring is only observed after Host.Step.
        var g = Scene.On<CollisionFilterGroup>(self, x =>
            Scene.Set(x, "settings", new CollisionFilterGroup.FilterSettings { targetColliders = new List<Collider> { Col(a) }, ignoreAllOthers = true }));
        Host.Step();
        Assert.True(Ignored(self, b));
        Assert.False(Ignored(self, a));
        // Late is created after the first pass, so it shows whether the rebuilt list reaches
        // colliders made since.
        var late = Boxes.Box("Late", 9f);
        // ignoreAllOthers is left unset, so the update clears the ignore on B and leaves Late
        // colliding as well.
        g.UpdateTargetList(new CollisionFilterGroup.FilterSettings { targetColliders = new List<Collider> { Col(b) } });
        Assert.False(Ignored(self, b));
        Assert.False(Ignored(self, late));
    }

    [Fact]
    public void FlexibleColliderFilter_allows_descendants_of_its_parents_only()
    {
        Host.Reset();
        Transform p = new GameObject("P").transform, q = new GameObject("Q").transform;
        // Mid sits under Q, so Deep is a grandchild of an additional allowed parent and shows the
        // ancestor check goes more than one level up; Stranger has no allowed ancestor.
        var mid = new GameObject("Mid").transform;
        mid.SetParent(q);
        GameObject kid = Boxes.Box("Kid", 5f), deep = Boxes.Box("Deep", 5f), stranger = Boxes.Box("Stranger", 5f);
        kid.transform.SetParent(p, true);
        deep.transform.SetParent(mid, true);
        // The filter is a trigger box without a body, and the null in additionalAllowedParents
        // checks that empty entries are skipped.
        Scene.On<FlexibleColliderFilter>(Boxes.Box("F", trigger: true, body: false), f =>
        {
            f.commonParent = p;
            f.additionalAllowedParents = new[] { null, q };
        });
        // The result is only observed through Host.Log, one line per object with its name after
        // the allow or ignore prefix.
        foreach (var go in new[] { kid, deep, stranger }) Boxes.Move(go, 0f);
        Assert.Contains("[FlexibleFilter] 許可: Kid", Host.Log);
        Assert.Contains("[FlexibleFilter] 許可: Deep", Host.Log);
        Assert.Contains("[FlexibleFilter] 無視: Stranger", Host.Log);
    }

    [Fact]
    public void SpecificGroupColliderFilter_tells_group_members_from_others_on_collision()
    {
        Host.Reset();
        Transform a = new GameObject("GA").transform, b = new GameObject("GB").transform;
        GameObject inA = Solid("InA", 5f), inB = Solid("InB", 5f), other = Solid("Other", 5f);
        inA.transform.SetParent(a, true);
        inB.transform.SetParent(b, true);
        // Unlike the flexible filter, this one is fed dynamic solids, and belonging to either
        // groupA or groupB is enough to be let through.
        Scene.On<SpecificGroupColliderFilter>(Boxes.Box("F", body: false), f => { f.groupA = a; f.groupB = b; });
        foreach (var go in new[] { inA, inB, other }) Boxes.Move(go, 0f);
        Assert.Contains("[Filter] 許可: InA", Host.Log);
        Assert.Contains("[Filter] 許可: InB", Host.Log);
        Assert.Contains("[Filter] 無視: Other", Host.Log);
    }

    [Fact]
    public void GrabbableCollisionExcluder_ignores_its_target_while_enabled()
    {
        Host.Reset();
        var hand = Boxes.Box("Hand", 3f);
        var self = Boxes.Box("Item", body: false);
        // targetCollider is set during setup, so the ignore is already in place once the component
        // first enables.
        var ex = Scene.On<GrabbableCollisionExcluder>(self, x => Scene.Set(x, "targetCollider", Col(hand)));
        Assert.True(Ignored(self, hand));
        // Disabling the component undoes the ignore for the same pair.
        ex.enabled = false;
        Assert.False(Ignored(self, hand));
        // Without a targetCollider the component turns itself off and logs an error naming its
        // object.
        var bad = Scene.On<GrabbableCollisionExcluder>(Boxes.Box("Bad", body: false));
        Assert.False(bad.enabled);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error && e.text.Contains("Bad"));
    }

    [Fact]
    public void GrabbableHandCollisionExcluder_toggles_ignoring_for_every_hand()
    {
        Host.Reset();
        GameObject l = Boxes.Box("L", 3f), r = Boxes.Box("R", 6f);
        var self = Boxes.Box("Item", body: false);
        // The null between the two hand colliders checks that missing entries are skipped while
        // both real hands are still toggled.
        var ex = Scene.On<GrabbableHandCollisionExcluder>(self, x => Scene.Set(x, "targetColliders", new[] { Col(l), null, Col(r) }));
        ex.ToggleCollision(true);
        Assert.True(Ignored(self, l) && Ignored(self, r));
        ex.ToggleCollision(false);
        Assert.False(Ignored(self, l) || Ignored(self, r));
        // With no targetColliders the toggle logs a warning naming the object.
        Scene.On<GrabbableHandCollisionExcluder>(Boxes.Box("Empty", body: false)).ToggleCollision(true);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("Empty"));
    }

    [Fact]
    public void IgnoreCollisionBetweenObjects_ignores_every_cross_pair_and_same_group_pairs()
    {
        Host.Reset();
        GameObject a1 = Boxes.Box("A1"), a2 = Boxes.Box("A2"), b1 = Boxes.Box("B1"), b2 = Boxes.Box("B2");
        int applied = 0;
        var ig = Scene.On<IgnoreCollisionBetweenObjects>(new GameObject("Ig"), x =>
        {
            Scene.Set(x, "groupA", new[] { Col(a1), null, Col(a2) });
            Scene.Set(x, "groupB", new[] { Col(b1), Col(b2) });
            Scene.Set(x, "ignoreSameGroupCollision", true);
            // The listener counts how often the apply pass reports completion.
            x.OnApplyIgnoreCollision.AddListener(() => applied++);
        });
        Host.Step();
        // After one Step all four A×B pairs are ignored, and the null in groupA is skipped.
        Assert.True(Ignored(a1, b1) && Ignored(a1, b2) && Ignored(a2, b1) && Ignored(a2, b2));
        // ignoreSameGroupCollision adds the A1–A2 and B1–B2 pairs.
        Assert.True(Ignored(a1, a2) && Ignored(b1, b2));
        Assert.Equal(1, applied);
        // With groupB cleared, a manual ApplyIgnoreCollision does not raise OnApplyIgnoreCollision
        // again, so the count stays at 1.
        Scene.Set(ig, "groupB", null);
        ig.ApplyIgnoreCollision();
        Assert.Equal(1, applied);
    }

    [Fact]
    public void IgnoreCollisionWithinList_ignores_all_collider_pairs_across_listed_objects()
    {
        Host.Reset();
        GameObject x = Boxes.Box("X"), xChild = Boxes.Box("XC", body: false), y = Boxes.Box("Y");
        // XC becomes a child collider of X, so X contributes two colliders.
        xChild.transform.SetParent(x.transform);
        Scene.On<IgnoreCollisionWithinList>(new GameObject("List"), l => l.objectsToIgnore = new List<GameObject> { x, y });
        Host.Step();
        // Pairs are formed across listed objects, including X's child against Y, but never between
        // colliders of the same listed object.
        Assert.True(Ignored(x, y) && Ignored(xChild, y));
        Assert.False(Ignored(x, xChild));
        // A list with a single object has no pair to form, and a warning is expected.
        Scene.On<IgnoreCollisionWithinList>(new GameObject("One"), l => l.objectsToIgnore = new List<GameObject> { x });
        Host.Step();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void IgnoreCollisionWithinList_skips_an_unassigned_entry()
    {
        Host.Reset();
        GameObject x = Boxes.Box("X"), y = Boxes.Box("Y");
        // The null between X and Y is skipped without stopping the pairing of the two real
        // entries.
        Scene.On<IgnoreCollisionWithinList>(new GameObject("List"), l => l.objectsToIgnore = new List<GameObject> { x, null, y });
        Host.Step();
        Assert.True(Ignored(x, y));
    }

    [Fact]
    public void SelectiveColliderCollisionEnabler_reenables_listed_pairs_and_reports_their_contacts()
    {
        Host.Reset();
        // A and B are body-less boxes whose collision is ignored up front, and C is the only
        // dynamic solid and isn't listed.
        GameObject a = Boxes.Box("A", 5f, body: false), b = Boxes.Box("B", body: false), c = Solid("C", -5f);
        Physics.IgnoreCollision(Col(a), Col(b));
        var log = new List<string>();
        Scene.On<SelectiveColliderCollisionEnabler>(new GameObject("En"), e =>
        {
            // A null and a GameObject with no Collider sit among the two real entries, and neither
            // stops the A–B pair from being re-enabled.
            e.targetObjects = new[] { a, null, b, new GameObject("NoCol") };
            e.onCollisionEnterEvent.AddListener(() => log.Add("in"));
            e.onCollisionExitEvent.AddListener(() => log.Add("out"));
        });
        Assert.False(Ignored(a, b));
        // C touching A raises no events, since only contacts among the listed objects are
        // reported.
        Boxes.Move(c, 0f);
        Assert.Empty(log);
        // Moving A onto B and away again yields exactly one enter followed by one exit.
        Boxes.Move(a, 0f);
        Boxes.Move(a, 5f);
        Assert.Equal(new[] { "in", "out" }, log);
    }
}
