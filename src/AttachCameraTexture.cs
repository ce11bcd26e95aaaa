/*
 * Each frame, copies the camera's render target into the material's _MainTex once all three
 * references exist.
 */
using UnityEngine;

public class AttachCameraTexture : MonoBehaviour {
    public Material mat;
    public Camera cam;

    private void Update()
    {
        if(cam != null && cam.targetTexture != null && mat != null)
        {
            mat.SetTexture("_MainTex", cam.targetTexture);
        }
    }
}
