/*
 * Copies inspector-set skybox, ambient light and fog values into the global render settings when
 * Set is called. Set uses the last instance to run Awake, so one must have awoken first.
 */
using UnityEngine;

public class EnvironmentSettings : MonoBehaviour {


	[Space(15)]
	public Material skybox;

	[Space(5)]
	public UnityEngine.Rendering.AmbientMode ambientMode;
	public float ambientIntensity;
	public Color ambientLight;

	[Space(5)]
	public FogMode fogMode;
	public Color fogColor;
	public float fogStartDistance;
	public float fogEndDistance;

	static EnvironmentSettings setting;

	void Awake(){
		setting = this;
	}

	public static void Set(){

		setting.Setup();
	}

	void Setup(){
		RenderSettings.skybox = skybox;
		RenderSettings.ambientIntensity = ambientIntensity;
		RenderSettings.ambientMode = ambientMode;
		RenderSettings.ambientLight = ambientLight;

		// Fog is always turned on, whatever the other values.
		RenderSettings.fog = true;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogMode = fogMode;
		RenderSettings.fogStartDistance = fogStartDistance;
		RenderSettings.fogEndDistance = fogEndDistance;
	}
}
