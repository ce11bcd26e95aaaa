// Stand-in for Mesh Baker's MB3_MultiMeshBaker: the combined mesh's source objects, whose renderers it can show or hide.
using System.Collections.Generic;
using UnityEngine;

public class MB3_MultiMeshBaker : MonoBehaviour
{
    public List<GameObject> objsToMesh = new List<GameObject>();

    public List<GameObject> GetObjectsToCombine() { return objsToMesh; }

    public void EnableDisableSourceObjectRenderers(bool show)
    {
        foreach (GameObject go in GetObjectsToCombine())
        {
            if (go == null) continue;
            Renderer r = go.GetComponent<Renderer>();
            if (r != null) r.enabled = show;
        }
    }
}
