/*
 * Exercises the path system by building scenes in code on the EngineTest host: Bezier and waypoint
 * paths, travellers, event zones, a path swapper, lofts, a trail, a waypoint rebuilder and a pose
 * recorder. The helpers name control point children by index, add them to the path's list and,
 * through Loaded, set inspector fields while the object is inactive so Awake already sees them.
 * Each fact steps the host with Step or Run and a time step, then checks positions and directions
 * with Near, lengths with a precision, and counts of events or messages.
 */
using System;
using System.Linq;
using PA;
using PAT;
using UnityEngine;
using Xunit;

public class PathTests : EngineTest
{
    /// <summary>
    /// Three points 10 apart along z: a 20-unit open path made of two 10-unit segments.
    /// </summary>
    static readonly Vector3[] Line = { V(0, 0, 0), V(0, 0, 10), V(0, 0, 20) };
    /// <summary>
    /// Corners of a 10-unit square in the xz plane, so the open path is 30 units long and the
    /// closed one 40.
    /// </summary>
    static readonly Vector3[] Square = { V(0, 0, 0), V(10, 0, 0), V(10, 0, 10), V(0, 0, 10) };

    static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
    /// <summary>
    /// Passes only when the distance is strictly below the tolerance, which defaults to 0.01; the
    /// message shows both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + " got " + actual);
    }

    // A Bezier path as a scene holds it: control point children in order, each handle a third of the
    // way to its neighbour (broken handles), so every curve is a straight segment.
    static PABezierPath Bezier(bool loop, params Vector3[] points)
    {
        var path = Make("Bezier").AddComponent<PABezierPath>();
        // Each control point is a child of the path, named with its index and placed at its point;
        // the list order is the point order.
        var cps = points.Select((p, i) => Make("BezierControlPoint_" + i, p, path.transform).AddComponent<PABezierControlPoint>()).ToArray();
        foreach (var cp in cps) path.controlPointsObjects.Add(cp.gameObject);
        int n = points.Length;
        // Both handles lie on the chords at one third, so the four Bezier control points are
        // evenly spaced on a line and the parameter advances at a constant rate along each
        // segment; this is why a normalised position maps straight to distance in the asserts.
        for (int i = 0; i < n; i++)
        {
            cps[i].broken = true;
            // Indices wrap, so the first point's handle1 aims at the last point and the last
            // point's handle2 aims at the first, as a closed path needs.
            cps[i].handle1Position = (points[(i + n - 1) % n] - points[i]) / 3f;
            cps[i].handle2Position = (points[(i + 1) % n] - points[i]) / 3f;
        }
        path.loopPath = loop;
        return path;
    }

    static PAWaypointPath Waypoints(params Vector3[] points)
    {
        var path = Make("Waypoints").AddComponent<PAWaypointPath>();
        for (int i = 0; i < points.Length; i++)
            path.controlPointsObjects.Add(Make("WaypointControlPoint_" + i, points[i], path.transform).AddComponent<PAWaypointControlPoint>().gameObject);
        // Builds the path data at once from the control point children just added.
        path.UpdatePath();
        return path;
    }

    static TravelAlongPath Traveler(PAPath path, float speed, bool loop)
    {
        var traveler = Add<TravelAlongPath>("Traveler");
        traveler.path = path;
        traveler.speed = speed;
        traveler.loop = loop;
        // Orientation is on so transform.forward can be checked against the path direction.
        traveler.orientToPath = true;
        return traveler;
    }

    // Inspector fields are set before Awake, as a scene load does.
    static T Loaded<T>(Action<T> fields) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // An inactive object gets no Awake when a component is added; Awake runs at the
        // SetActive(true) below, after the callback has set the fields.
        go.SetActive(false);
        T component = go.AddComponent<T>();
        fields(component);
        go.SetActive(true);
        return component;
    }

    [Fact]
    public void G1_BezierPathFromControlPointsAndHandles()
    {
        // Three points on an open path give two curves; 0.25 of 20 units is 5 units, so the point
        // is (0,0,5) and faces +z.
        var path = Bezier(false, Line);
        Host.Step();
        Assert.Equal(2, path.curveCount);
        Assert.Equal(20f, path.pathLength, 3);
        var point = path.CalculatePathPoint(0.25f);
        Near(V(0, 0, 5), point.position);
        Near(Vector3.forward, point.direction.normalized);
        // The closest point to (3,0,12) is its projection onto the z axis, (0,0,12); the looser
        // 0.1 tolerance allows for the search.
        Near(V(0, 0, 12), path.GetClosestPoint(V(3, 0, 12)).position, 0.1f);

        // Turning the middle point's outgoing handle to +x makes the second curve leave sideways,
        // so its direction at t 0 is +x while its start stays at (0,0,10); the bend makes the path
        // longer than 21. No step runs between the change and the reads.
        var middle = path.controlPointsObjects[1].GetComponent<PABezierControlPoint>();
        middle.handle2Position = V(5, 0, 0);
        Near(Vector3.right, path.GetDirectionAtPoint(1, 0).normalized);
        Near(V(0, 0, 10), path.GetPositionAtPoint(1, 0));
        Assert.True(path.pathLength > 21f);
    }

    [Fact]
    public void G1_ZeroHandleLeavesTheMirroredHandleAsItIs()
    {
        var cp = Add<PABezierControlPoint>("BezierControlPoint_0");
        // With unequal handle lengths allowed, neither setting of handle1 changes handle2: a zero
        // handle is not mirrored onto it, and (0,0,-1) already points opposite (0,0,2).
        cp.equalLengthHandles = false;
        cp.handle2Position = V(0, 0, 2);
        cp.handle1Position = Vector3.zero;
        Assert.Equal(V(0, 0, 2), cp.handle2Position);
        cp.handle1Position = V(0, 0, -1);
        Assert.Equal(V(0, 0, 2), cp.handle2Position);
    }

    [Fact]
    public void G1_LostControlPointsAreRegainedFromTheirNames()
    {
        var path = Make("Bezier").AddComponent<PABezierPath>();
        // Created points are numbered from 1, as the asserted names show; RegainLostControlPoints
        // rebuilds the list in that order, and three points on an open path give two curves.
        for (int i = 0; i < 3; i++) path.CreateControlPoint();
        path.RegainLostControlPoints();
        Assert.Equal(new[] { "BezierControlPoint_1", "BezierControlPoint_2", "BezierControlPoint_3" }, path.controlPointsObjects.Select(o => o.name));
        Assert.Equal(2, path.curveCount);
    }

    [Fact]
    public void G2_WaypointSegmentsAndReversedImposter()
    {
        // The imposter mimics the waypoint square in reverse, and the walker travels the imposter
        // at 10 units per second without looping.
        var path = Waypoints(Square);
        var imposter = Make("Imposter").AddComponent<PAPathImposter>();
        imposter.mimicPath = path;
        var walker = Traveler(imposter, 10f, false);
        Host.Step(0.02f);
        Assert.Equal(30f, path.pathLength, 3);
        // 0.5 of 30 is 15 units, halfway up the second side from (10,0,0) to (10,0,10); 5/6 is 25
        // units, on the third side, which runs toward -x.
        Near(V(10, 0, 5), path.CalculatePathPoint(0.5f).position);
        Near(Vector3.right, path.CalculatePathPoint(0f).direction);
        Near(Vector3.left, path.CalculatePathPoint(5f / 6f).direction);
        // At the very end, and at t 1 of segment 2, the direction is still that of the last side
        // rather than a turn back toward the start.
        Near(Vector3.left, path.CalculatePathPoint(1f).direction);
        Near(Vector3.left, path.GetDirectionAtPoint(2, 1f));
        // Reversed, the imposter starts at the mimic's end (0,0,10) and first runs back along the
        // last side, toward +x.
        Near(V(0, 0, 10), imposter.CalculatePathPoint(0f).position);
        Near(Vector3.right, imposter.CalculatePathPoint(0.1f, 0.1f).direction);

        // 5 of 30 units walked on the imposter are the mimic's 25th unit, on its last side.
        Host.Run(0.5f, 0.02f);
        // The first 0.02 s step adds about 0.2 units to the 5 units walked, which the 0.3
        // tolerance covers.
        Near(V(5, 0, 10), walker.transform.position, 0.3f);
        Near(Vector3.right, walker.transform.forward);
    }

    [Fact]
    public void G3_TravelLoopsWithSpeedOrientationAndBanking()
    {
        // Closed square Bezier: four curves and 40 units; at 10 units per second the traveller is
        // 5 units along the first side after 0.5 s.
        var path = Bezier(true, Square);
        var traveler = Traveler(path, 10f, true);
        traveler.bank = true;
        traveler.bankValue = 0.5f;
        traveler.bankSmoothing = 0.05f;
        int ends = 0;
        traveler.onReachedEnd += () => ends++;
        Host.Run(0.5f, 0.02f);
        Near(V(5, 0, 0), traveler.transform.position, 0.05f);
        Near(Vector3.right, traveler.transform.forward);

        // 50 units on a loop of 40: one lap ended, now at the second corner, banked toward the centre.
        Host.Run(4.5f, 0.02f);
        // Exactly one onReachedEnd for the one lap completed, and positionOnPath is in path units,
        // wrapped from 50 to 10.
        Assert.Equal(1, ends);
        Assert.True(Math.Abs(traveler.positionOnPath - 10f) < 0.3f, "at " + traveler.positionOnPath);
        Near(V(10, 0, 0), traveler.transform.position, 0.3f);
        // The dot product only needs to exceed 0.3, so a partial lean toward the square's centre
        // passes.
        Assert.True(Vector3.Dot(traveler.transform.up, V(-1, 0, 1).normalized) > 0.3f, "leans into the turn: " + traveler.transform.up);
    }

    [Fact]
    public void G3_NoPathYet_ObjectAndControlPointRunOn()
    {
        // The private serialized position is set through reflection before Awake while no path is
        // assigned; this step, and moving a waypoint control point that belongs to no path, must
        // run through the steps without throwing.
        var placed = Loaded<ObjectOnPath>(o => typeof(ObjectOnPath).GetField("NormalizedPositionOnPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(o, 0.5f));
        var loose = Add<PAWaypointControlPoint>("Loose", V(0, 0, 1));
        Host.Step();
        loose.transform.position = V(0, 0, 2);
        Host.Step();
        // Once a path is assigned, 0.5 of the 20-unit line places the object at (0,0,10) with no
        // step in between.
        placed.path = Waypoints(Line);
        placed.normalizedPositionOnPath = 0.5f;
        Near(V(0, 0, 10), placed.transform.position);
    }

    /// <summary>
    /// Counts ZoneEntered messages; the method name has to match the event's BroadcastMessage
    /// string.
    /// </summary>
    class ZoneProbe : MonoBehaviour { public int entered; void ZoneEntered() { entered++; } }

    [Fact]
    public void G4_PathEventZonesEaseValuesAndBroadcastOncePerPass()
    {
        var traveler = Traveler(Bezier(true, Square), 10f, true);
        var probe = traveler.gameObject.AddComponent<ZoneProbe>();
        var events = traveler.gameObject.AddComponent<TravelAlongPathEvents>();
        // The zone starts 5 units along and eases over the next 10, so between 5 and 15 the speed
        // blends from 10 toward 6 and the x angle from 0 toward 30.
        events.events = new[] { new TravelAlongPathEvents.TAPEvent { startDistance = 5, transitionDistance = 10, speed = 6, bankValue = 0.3f,
            angle = 30, modifySpeed = true, modifyBankValue = true, modifyXOrientation = true, BroadcastMessage = "ZoneEntered" } };
        // Just past 10 units the values are partway, strictly between the traveller's own values
        // and the zone's.
        RunUntil(() => traveler.positionOnPath > 10f);
        Assert.InRange(traveler.speed, 6.1f, 9.9f);
        Assert.InRange(traveler.selfXAngle, 1f, 29f);
        Assert.Equal(1, probe.entered);

        // Past 15 units the zone's values hold exactly, and the message has still been sent only
        // once, not once per frame.
        RunUntil(() => traveler.positionOnPath > 16f);
        Assert.Equal(6f, traveler.speed);
        Assert.Equal(0.3f, traveler.bankValue);
        Assert.Equal(30f, traveler.selfXAngle);
        Assert.Equal(1, probe.entered);

        // Waiting for the wrap below 5 and then passing 10 again counts one broadcast per lap.
        RunUntil(() => traveler.positionOnPath < 5f);
        RunUntil(() => traveler.positionOnPath > 10f);
        Assert.Equal(2, probe.entered);
    }

    [Fact]
    public void G5_SwapperTakesAlternativePathInsideExitWindowAndRestores()
    {
        var square = Bezier(true, Square);
        // The branch starts at the square's second node (10,0,0) and runs on along +x.
        var branch = Bezier(false, V(10, 0, 0), V(20, 0, 0), V(30, 0, 0));
        var traveler = Traveler(square, 10f, true);
        traveler.bankValue = 0.2f;
        var swapper = Loaded<BezierPathSwapper>(s => { s.traveler = traveler; s.alternativePath = branch; s.exitNode = 1; });
        // About 2 units along when the swap is asked for; 0.6 s later, at about 8 units, the
        // traveller is still on the square because node 1 at 10 units has not been reached.
        Host.Run(0.2f, 0.02f);
        swapper.SwapPath(true);
        Host.Run(0.6f, 0.02f);
        Assert.Same(square, traveler.path);

        // By about 12 units it has taken the branch, with looping and banking off, and is a little
        // past x 10.
        Host.Run(0.4f, 0.02f);
        Assert.Same(branch, traveler.path);
        Assert.False(traveler.loop);
        Assert.Equal(0f, traveler.bankValue);
        Assert.InRange(traveler.transform.position.x, 10f, 13f);

        // Swapping back restores the square, looping and the 0.2 bank at once, and puts the
        // traveller at the square's start.
        swapper.SwapPath(false);
        Assert.Same(square, traveler.path);
        Assert.True(traveler.loop);
        Assert.Equal(0.2f, traveler.bankValue);
        Near(V(0, 0, 0), traveler.transform.position);
    }

    [Fact]
    public void G6_LoftsTrailRebuilderAndVelocityTracker()
    {
        var path = Bezier(false, Line);
        var shape = Waypoints(V(-1, 0, 0), V(0, 1, 0), V(1, 0, 0));
        // The loft sweeps the three-point open shape along the 20-unit line.
        var loft = Loaded<PAPathLoft>(l => { l.loftShape = shape; l.loftingPath = path; l.loft = true; });
        var loft2 = Loaded<PAPathLoft2>(l => { l.divisions = 3; l.uvMode = PAPathLoft2.UVMode.NormalizedCropped; l.twist = AnimationCurve.Linear(0, 0, 1, 90); l.width = AnimationCurve.Linear(0, 1, 1, 2); });
        loft2.path = path;
        loft2.shape = shape;
        var traveler = Traveler(path, 5f, false);
        var tracker = traveler.gameObject.AddComponent<PAVelocityTracker>();
        var trail = Loaded<PAPathTrailRenderer>(t => { t.trailObject = traveler; t.trailShape = shape; t.distance = -2; });
        var resampled = Waypoints(V(0, 0, 0), V(5, 0, 0));
        var rebuilder = Loaded<PAWaypointRebuilder>(r => { r.originalPath = path; r.newWaypointPath = resampled; r.distanceBetweenPoints = 1; r.BuildNewBezierCurve = true; });
        Host.Run(1f, 0.02f);

        var mesh = loft.GetComponent<MeshFilter>().sharedMesh;
        // 33 vertices are 11 rings of 3, one every 2 units; each of the 10 gaps has 2 quads of 2
        // triangles, so 10*2*2*3 = 120 indices. Vertex 3*5+1 is the middle shape point of ring 5,
        // at z 10.
        Assert.Equal(33, mesh.vertices.Length);
        Assert.Equal(10 * 2 * 2 * 3, mesh.triangles.Length);
        Near(V(-1, 0, 0), mesh.vertices[0]);
        Near(V(0, 1, 10), mesh.vertices[3 * 5 + 1]);
        Near(V(1, 0, 20), mesh.vertices[32]);

        var mesh2 = loft2.GetComponent<MeshFilter>().sharedMesh;
        // 15 vertices are 5 rings of 3 and 4 gaps give 2*6*4 indices. Ring 1 sits at z 5, a
        // quarter of the way, where width is 1.25 and twist 22.5 degrees: (-1,0) becomes
        // (-1.155,-0.478).
        Assert.Equal(3 * 5, mesh2.vertices.Length);
        Assert.Equal(2 * 6 * 4, mesh2.triangles.Length);
        Near(V(-1.155f, -0.478f, 5), mesh2.vertices[3]);
        // Vertex 13 is the middle point of the last ring: (0,1) scaled by 2 and turned 90 degrees
        // gives (-2,0) at z 20, and the cropped UV reaches 1 there.
        Near(V(-2, 0, 20), mesh2.vertices[13]);
        Assert.Equal(1f, mesh2.uv[13].y, 3);

        // The tracker reports the 5 units per second the traveller moves, then 0 once it is
        // stopped.
        Assert.Equal(5f, tracker.velocity, 2);
        traveler.Stop();
        Host.Run(0.1f, 0.02f);
        var trailVertices = trail.GetComponent<MeshFilter>().sharedMesh.vertices;
        // The trail's second vertex is the shape's middle point at the object, and the second-last
        // one is the same point 2 units behind it along -z, from distance -2.
        Near(traveler.transform.position + V(0, 1, 0), trailVertices[1]);
        Near(traveler.transform.position + V(0, 1, -2), trailVertices[trailVertices.Length - 2]);

        Assert.Equal(0f, tracker.velocity);
        // The rebuilder clears its flag after building; resampling the 20-unit line every unit
        // replaces the two placeholder points with about 20 to 22 points, the second at (0,0,1).
        Assert.False(rebuilder.BuildNewBezierCurve);
        Assert.InRange(resampled.controlPointsObjects.Count, 20, 22);
        Assert.Equal(20f, resampled.pathLength, 1);
        Near(V(0, 0, 1), resampled.controlPoints[1], 0.05f);
    }

    [Fact]
    public void G6_LoftsLeaveAMeshTheyDidNotBuildAlone()
    {
        var path = Bezier(false, Line);
        var shape = Waypoints(V(-1, 0, 0), V(0, 1, 0), V(1, 0, 0));
        // A shared mesh is on each MeshFilter before Awake; both lofts end with meshes of their
        // own sizes and the Rock mesh keeps its single vertex.
        var rock = new Mesh { name = "Rock", vertices = new[] { V(1, 2, 3) } };
        var loft = Loaded<PAPathLoft>(l => { l.gameObject.AddComponent<MeshFilter>().sharedMesh = rock; l.loftShape = shape; l.loftingPath = path; l.loft = true; });
        var loft2 = Loaded<PAPathLoft2>(l => { l.gameObject.AddComponent<MeshFilter>().sharedMesh = rock; l.divisions = 3; });
        loft2.path = path;
        loft2.shape = shape;
        Host.Run(0.1f, 0.02f);
        Assert.Equal(33, loft.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Assert.Equal(15, loft2.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Assert.Equal(new[] { V(1, 2, 3) }, rock.vertices);
    }

    [Fact]
    public void G7_RecordedPosesBecomeCurvesOnReturn()
    {
        var root = Make("Ragdoll");
        var arm = Make("Arm", V(0, 0, 0), root.transform);
        Make("Hand", V(0, 0, 1), arm.transform);
        var tool = root.AddComponent<PhysicsToAnimationTool>();
        tool.FramesPerSecond = 10;
        tool.MaximumNumberOfPoints = 100;
        // The arm's x follows 2 * Time.time each frame, so every recorded key should satisfy value
        // = 2 * time.
        for (int frame = 0; frame < 30; frame++)
        {
            arm.transform.localPosition = V(2 * Time.time, 0, 0);
            Host.Step();
        }
        // Pressing Return ends the recording and builds the clip.
        Host.SetKey(KeyCode.Return, true);
        Host.Step();

        // Two recorded objects, Arm and Hand, give 14 curves, seven per object.
        Assert.Equal(2, tool.CurrentNumberObjects);
        Assert.Equal(14, tool.Clip.curves.Count);
        var armX = tool.Clip.curves.Single(c => c.path == "Arm" && c.propertyName == "localPosition.x").curve;
        Assert.All(armX.keys, k => Assert.Equal(2 * k.time, k.value, 3));
        Assert.InRange(armX.keys.Max(k => k.time), 0.4f, 0.5f);
        // Key times are all distinct, and the hand's local z stays 1 to the last key.
        Assert.Equal(armX.keys.Select(k => k.time).Distinct().Count(), armX.keys.Length);
        var handZ = tool.Clip.curves.Single(c => c.path == "Arm/Hand" && c.propertyName == "localPosition.z").curve;
        Assert.Equal(1f, handZ.keys.Last().value);
    }

    [Fact]
    public void PathEnds_LastCurveAndLoopClosingCurve()
    {
        // Open square, Bezier and waypoints: 30 units, and t 1 is the last corner, still facing
        // along the last side (-x).
        var bezier = Bezier(false, Square);
        var waypoints = Waypoints(Square);
        Host.Step();
        Assert.Equal(30f, bezier.pathLength, 3);
        Near(V(0, 0, 10), bezier.CalculatePathPoint(1f).position);
        Near(Vector3.left, bezier.CalculatePathPoint(1f).direction.normalized);
        Near(V(0, 0, 10), waypoints.CalculatePathPoint(1f).position);

        // Turning loopPath on adds the closing curve with no step: four curves and 40 units. 0.875
        // of 40 is 35, 5 units down the closing side from (0,0,10), facing -z; t 1 is back at the
        // start.
        bezier.loopPath = true;
        waypoints.loopPath = true;
        Assert.Equal(4, bezier.curveCount);
        Assert.Equal(40f, bezier.pathLength, 3);
        Near(V(0, 0, 5), bezier.CalculatePathPoint(0.875f).position);
        Near(Vector3.back, bezier.CalculatePathPoint(0.875f).direction.normalized);
        Near(V(0, 0, 0), bezier.CalculatePathPoint(1f).position);
        Assert.Equal(40f, waypoints.pathLength, 3);
        Near(V(0, 0, 5), waypoints.CalculatePathPoint(0.875f).position);
    }

    [Fact]
    public void ReachingTheEndWithoutLoopingStopsOnce()
    {
        // At 3 units per second on the 20-unit line, 6 s reach 18 with no end yet; 2 s more would
        // reach 24 but the traveller stops at 20 and fires onReachedEnd once.
        var traveler = Traveler(Bezier(false, Line), 3f, false);
        int ends = 0;
        traveler.onReachedEnd += () => ends++;
        Host.Run(6f, 0.02f);
        Assert.Equal(0, ends);
        Near(V(0, 0, 18), traveler.transform.position, 0.1f);
        Host.Run(2f, 0.02f);
        Assert.Equal(1, ends);
        Near(V(0, 0, 20), traveler.transform.position);
        float stoppedAt = traveler.positionOnPath;
        // After stopping, both positionOnPath and the end count stay unchanged.
        Host.Run(1f, 0.02f);
        Assert.Equal(stoppedAt, traveler.positionOnPath);
        Assert.Equal(1, ends);
    }
}
