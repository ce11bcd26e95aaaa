/*
 * Component holding a target MeshFilter, two private meshes and a private path reference.
 */
using PA;
using UnityEngine;

public class PAPathDeformer : MonoBehaviour {
    public MeshFilter target;
    private Mesh targetSharedMesh;
    private Mesh deformedMesh;

    private PAPath path;

    void Deform()
    {
        
    }
}
