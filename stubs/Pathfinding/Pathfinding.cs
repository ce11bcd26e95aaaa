// Stand-in for the A* Pathfinding Project: AstarPath keeps the loaded graph bytes, Seeker hands back straight paths.
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class AstarData
    {
        public byte[] data { get; private set; }

        public void DeserializeGraphs(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException("bytes");
            // Only keeps a copy of the bytes, whereas the A* Pathfinding Project reads the graphs
            // out of them.
            data = (byte[])bytes.Clone();
        }
    }

    public enum PathState { Created, Processing, Returned }

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public PathState CompleteState { get; internal set; }
        public Vector3 startPoint { get; internal set; }
        public Vector3 endPoint { get; internal set; }
        public OnPathDelegate callback;
    }

    public class ABPath : Path
    {
        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath { startPoint = start, endPoint = end, callback = callback };
        }
    }

    [Serializable]
    public class StartEndModifier
    {
        public enum Exactness { SnapToNode, Original, Interpolate, ClosestOnNode, NodeConnection }

        public Exactness exactEndPoint = Exactness.ClosestOnNode;
    }
}

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData astarData = new AstarData();

    private void Awake() { active = this; }
    private void OnDestroy() { if (active == this) active = null; }
}

// Every path runs straight from start to end: the graph is not searched.
public class Seeker : MonoBehaviour
{
    public StartEndModifier startEndModifier = new StartEndModifier();
    public OnPathDelegate pathCallback;

    public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
    {
        return StartPath(ABPath.Construct(start, end, null), callback);
    }
    public Path StartPath(Path p, OnPathDelegate callback = null)
    {
        p.CompleteState = PathState.Processing;
        p.vectorPath.Clear();
        p.vectorPath.Add(p.startPoint);
        p.vectorPath.Add(p.endPoint);
        p.CompleteState = PathState.Returned;
        // Callbacks run before StartPath returns, and startEndModifier is not applied; the A*
        // Pathfinding Project finishes a path later and then calls back.
        if (p.callback != null) p.callback(p);
        if (callback != null) callback(p);
        if (pathCallback != null) pathCallback(p);
        return p;
    }
}
