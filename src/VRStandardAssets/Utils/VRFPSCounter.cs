using UnityEngine;
using UnityEngine.UI;

namespace VRStandardAssets.Utils
{
    // This class takes care of counting the frames per second and displaying the number in a text UI element
    public class VRFPSCounter : MonoBehaviour
    {
        private const float k_SmoothingCoef = 0.1f;

        private float m_DeltaTime;

        private Text m_Text;


        void Start()
        {
            // Find text component
            m_Text = GetComponent<Text>();
        }
      

        void Update()
        {
            // Smooth the frame time towards the latest frame's delta time
            m_DeltaTime += (Time.deltaTime - m_DeltaTime) * k_SmoothingCoef;

            // Calculate how many frames can be shown in one second
            float fps = 1f / m_DeltaTime;

            m_Text.text = Mathf.FloorToInt(fps).ToString() + " fps";

            // Toggle FPS counter
            if (Input.GetKeyDown(KeyCode.F))
            {
                // Hiding only disables the Text; the averaging goes on.
                m_Text.enabled = !m_Text.enabled;
            }
        }
    }
}
