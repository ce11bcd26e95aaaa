using UnityEngine;
using UnityEngine.VR;

namespace VRStandardAssets.Utils
{
    // The VRDeviceManager manages different VR platforms.
    // Supports: Oculus, Morpheus and Google Cardboard.
    public class VRDeviceManager : MonoBehaviour
    {
        /// <summary>
        /// This works even before this object's Awake has run.
        /// </summary>
        public static VRDeviceManager Instance
        {
            get
            {
                // A VRDeviceManager must be in the scene on first access; the one found is kept
                // across scene loads.
                if (s_Instance == null)
                {
                    s_Instance = FindObjectOfType<VRDeviceManager>();
                    DontDestroyOnLoad(s_Instance.gameObject);
                }

                return s_Instance;
            }
        }


        private static VRDeviceManager s_Instance;


        [SerializeField] private float m_RenderScale = 1.4f; // Increases the render resolution, supersampling if over 1. 
                                                             // Ideally, each headset should have its own value
        

        private void Awake ()
        {
            // Make sure that there is only one instance of this manager 
            if (s_Instance == null)
            {
                s_Instance = this;
                DontDestroyOnLoad (this);
            }
            else if (this != s_Instance)
            {
                // A later copy removes its whole GameObject, so only the first manager survives
                // scene loads.
                Destroy (gameObject);
            }

            SetupVR();            
        }


        private void SetupVR()
        {
            // Just make sure that VR is enabled
            VRSettings.enabled = true;
        }
    }
}
