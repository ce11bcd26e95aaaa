/*
 * Links UI input fields and sliders to shader properties on every material in the array, and keeps
 * the camera background in step with the first fog colour. Start calls reset to put default values
 * into both the controls and the materials, then attaches one listener per control. Each listener
 * passes its own control to inputChanged or sliderChanged. These methods find the matching
 * property name by reference comparison and write the new value to all materials. The two fog
 * colour sliders give a hue, which HSVToRGB turns into a colour with fixed saturation and value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnderwaterShaderExample
{
	// This class, editing the materials in real time, is not required
	// to use the underwater shaders. Just assign materials to the array
	// and have a look below to see the property names.
	// This script is by no means optimized code, it's just used to control
	// the example scene, fill up the UI and to edit the materials in one batch.
	
	public class MaterialEditor : MonoBehaviour 
	{
		// the camera should have a background color similar 
		// to the fog color of the shader
		public Camera cam;
		
		// caustics controls
		[Header("UI")]
		public InputField causticsSpeedInput;
		
		public Slider causticsIntensityASlider;
		public Slider causticsIntensityBSlider;
		
		public InputField causticsPositionAInput;
		public InputField causticsPositionBInput;
		
		// fog controls
		public Slider fogColorASlider;
		public Slider fogColorBSlider;
		
		public Slider fogIntensityASlider;
		public Slider fogIntensityBSlider;
		
		public InputField fogPositionAInput;
		public InputField fogPositionBInput;

		public InputField fogStartInput;
		public InputField fogEndInput;

		public Button resetButton;

        [Header("Materials")]
        public Material[] materials;
        
		/// <summary>
		/// Scales H from 0..1 into six sectors. sel is the sector and mod is the position inside
		/// it. v1 is the lowest channel, v2 falls and v3 rises across the sector. Example with the
		/// default hue 0.5662161, S 0.9843137 and V 0.30196: Hval ≈ 3.397, so sel is 3 and mod ≈
		/// 0.397. That is case 4, giving r ≈ 0.005, g ≈ 0.184 and b ≈ 0.302.
		/// </summary>
		Color HSVToRGB (float H, float S, float V)
		{
			if (S == 0f) 
			{
				return new Color (V, V, V);
			} 
			else if (V == 0f) 
			{
				return Color.black;
			} 
			else 
			{
				Color col = Color.black;
				float Hval = H * 6f;
				int sel = Mathf.FloorToInt (Hval);
				float mod = Hval - sel;
				float v1 = V * (1f - S);
				float v2 = V * (1f - S * mod);
				float v3 = V * (1f - S * (1f - mod));
				// The switch uses sel + 1, so case 0 (H just below 0) matches sector 5 and case 7
				// (H = 1) matches sector 0. A hue outside about -1/6 to 7/6 leaves col black.
				switch (sel + 1) 
				{
				case 0:
					col.r = V;
					col.g = v1;
					col.b = v2;
					break;
				case 1:
					col.r = V;
					col.g = v3;
					col.b = v1;
					break;
				case 2:
					col.r = v2;
					col.g = V;
					col.b = v1;
					break;
				case 3:
					col.r = v1;
					col.g = V;
					col.b = v3;
					break;
				case 4:
					col.r = v1;
					col.g = v2;
					col.b = V;
					break;
				case 5:
					col.r = v3;
					col.g = v1;
					col.b = V;
					break;
				case 6:
					col.r = V;
					col.g = v1;
					col.b = v2;
					break;
				case 7:
					col.r = V;
					col.g = v3;
					col.b = v1;
					break;
				}
				// Clamping keeps each channel within 0..1 when S or V is outside that range.
				col.r = Mathf.Clamp (col.r, 0f, 1f);
				col.g = Mathf.Clamp (col.g, 0f, 1f);
				col.b = Mathf.Clamp (col.b, 0f, 1f);
				return col;
			}
		}
		
		void inputChanged (InputField inputField)
		{
			float value;
			// Text that does not parse, such as an empty field or a lone "-" while typing, is
			// ignored, so the materials keep their last value.
			if (!float.TryParse(inputField.text, out value))
			{
				return;
			}
			
			string p = string.Empty;
			
			if (inputField == causticsSpeedInput)
			{
				p = "_CausticsSpeed";
			}
			else if (inputField == causticsPositionAInput)				
			{
				p = "_CausticsPosition0";
			}
			else if (inputField == causticsPositionBInput)				
			{
				p = "_CausticsPosition1";
			}
			else if (inputField == fogPositionAInput)				
			{
				p = "_FogPosition0";
			}
			else if (inputField == fogPositionBInput)				
			{
				p = "_FogPosition1";
			}
			else if (inputField == fogStartInput)
			{
				p = "_FogStart";
			}
			else if (inputField == fogEndInput)
			{
				p = "_FogEnd";
			}
			
			// Every material gets the same value, so they all stay in sync.
			foreach (Material m in materials)
			{
				m.SetFloat(p , value);
			}
		}
		
		void sliderChanged (Slider slider)
		{
			float value = slider.value;
			
			string p = string.Empty;

			if (slider == causticsIntensityASlider)				
			{
				p = "_CausticsIntensity0";
			}
			else if (slider == causticsIntensityBSlider)
			{
				p = "_CausticsIntensity1";
			}
		
			else if (slider == fogColorASlider)				
			{
				p = "_FogColor0";
			}
			else if (slider == fogColorBSlider)
			{
				p = "_FogColor1";
			}
			
			else if (slider == fogIntensityASlider)				
			{
				p = "_FogIntensity0";
			}
			else if (slider == fogIntensityBSlider)
			{
				p = "_FogIntensity1";
			}

			// The fog colour sliders give only a hue. Saturation and value are fixed, so the
			// colour changes hue but never brightness.
			if (slider == fogColorASlider ||
				slider == fogColorBSlider )
			{
				foreach (Material m in materials)
				{
					m.SetColor(p , HSVToRGB(value,0.9843137f,0.30196f));
				}

				// Only fog colour A changes the camera background, which keeps the background
				// close to that fog colour.
				if (slider == fogColorASlider)
				{
					cam.backgroundColor = HSVToRGB(value,0.9843137f,0.30196f);
				}
			}
			else
			{
				foreach (Material m in materials)
				{
					m.SetFloat(p , value);
				}	
			}
		}
		
		/// <summary>
		/// Sets the controls first and then writes the same defaults straight to the materials. The
		/// loop updates the materials whether or not the control listeners run.
		/// </summary>
		void reset ()
		{
			causticsSpeedInput.text = "1";
			
			causticsIntensityASlider.value = 1;
			causticsIntensityBSlider.value = 0;
			
			causticsPositionAInput.text = "2";
			causticsPositionBInput.text = "4";
			
			// This hue comes out as about (0.005, 0.184, 0.302) RGB, as traced in HSVToRGB.
			fogColorASlider.value = 0.5662161f;
			fogColorBSlider.value = 0.5662161f;
			
			fogIntensityASlider.value = 1;
			fogIntensityBSlider.value = 1;
			
			fogPositionAInput.text = "0";
			fogPositionBInput.text = "6";

            fogStartInput.text = "0";
            fogEndInput.text = "15";

			foreach (Material m in materials)
			{			
				m.SetFloat("_CausticsSpeed" , 1);
				
				m.SetFloat("_CausticsIntensity0" , 1);
				m.SetFloat("_CausticsIntensity1" , 0);
				
				m.SetFloat("_CausticsPosition0" , 2);
				m.SetFloat("_CausticsPosition1" , 4);
				
				m.SetColor("_FogColor0" , HSVToRGB(0.5662161f,0.9843137f,0.30196f));
				m.SetColor("_FogColor1" , HSVToRGB(0.5662161f,0.9843137f,0.30196f));
				
				m.SetFloat("_FogIntensity0" , 1);
				m.SetFloat("_FogIntensity1" , 1);
				
				m.SetFloat("_FogPosition0" , 0);
				m.SetFloat("_FogPosition1" , 6);

                m.SetFloat("_FogStart" , 0);
                m.SetFloat("_FogEnd" , 15);
            }
			
			cam.backgroundColor = HSVToRGB(0.5662161f,0.9843137f,0.30196f);
		}
		
		void Start () 
		{
			// reset runs before any listener is attached, so its control changes here start no
			// handlers. Only its own loop writes the materials.
			reset();
		
			// The listener runs on every text edit, so materials change while the user types.
			causticsSpeedInput.onValueChange.AddListener(delegate {inputChanged(causticsSpeedInput); });
			
			causticsIntensityASlider.onValueChanged.AddListener(delegate {sliderChanged(causticsIntensityASlider); });
			causticsIntensityBSlider.onValueChanged.AddListener(delegate {sliderChanged(causticsIntensityBSlider); });
			
			causticsPositionAInput.onValueChange.AddListener(delegate {inputChanged(causticsPositionAInput); });
			causticsPositionBInput.onValueChange.AddListener(delegate {inputChanged(causticsPositionBInput); });
			
			fogColorASlider.onValueChanged.AddListener(delegate {sliderChanged(fogColorASlider); });
			fogColorBSlider.onValueChanged.AddListener(delegate {sliderChanged(fogColorBSlider); });
			
			fogIntensityASlider.onValueChanged.AddListener(delegate {sliderChanged(fogIntensityASlider); });
			fogIntensityBSlider.onValueChanged.AddListener(delegate {sliderChanged(fogIntensityBSlider); });
			
			fogPositionAInput.onValueChange.AddListener(delegate {inputChanged(fogPositionAInput); });
			fogPositionBInput.onValueChange.AddListener(delegate {inputChanged(fogPositionBInput); });

            fogStartInput.onValueChange.AddListener(delegate { inputChanged(fogStartInput); });
            fogEndInput.onValueChange.AddListener(delegate { inputChanged(fogEndInput); });

            // The reset button calls the same method that Start uses for the defaults.
            resetButton.onClick.AddListener(reset);
		}
	}
}
