/*
 * Shows a hint by drawing a highlighted region over the camera image, then fading it in and out.
 * BeginShowInt places a hidden quad at the hint centre and adds a command buffer that copies the
 * frame into sceneRT after the skybox. While showingHint is set, OnPostRender builds a second
 * command buffer each frame. It draws the hint geometry and the cached collectibles into hintRT
 * and runs blurMat passes between the small and large region textures. It then composites the quad
 * onto the camera target. Start must run before Init, BeginShowInt or OnPostRender, because it
 * creates the textures, the quad and both materials they use.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;

public class HintSystem : MonoBehaviour 
{
	public PathGenerator pathGenerator;

	private MeshRenderer hintRenderer;
	private Material hintMaterial;
	private Material blurMat;
	private MeshRenderer quadRenderer;
	private Camera cam;
	/// <summary>
	/// The two screen-sized targets are sized once in Start, so they keep that size if the screen
	/// changes later; the three region textures are fixed at 128 and 1024 pixels square.
	/// </summary>
	public RenderTexture sceneRT;
	public RenderTexture hintRT;
	public RenderTexture hintRegion;
	public RenderTexture hintRegionHD;
	public RenderTexture tmpHintRegion;
	private CommandBuffer copyCB;
	/// <summary>
	/// Set as the fade-in starts and cleared only when the fade-out reaches zero, so rendering
	/// continues while the hint fades out.
	/// </summary>
	private bool showingHint;
	private float alpha;

	public Color outlineColor = Color.green;

	//Cache the renderers and materials of these objects so it is not necessary to find them every frame wich is very very heavy
	private Hashtable collectibles = new Hashtable();
	
	void Start () 
	{
		cam = GetComponent<Camera>();
        sceneRT = new RenderTexture(UnityEngine.Screen.width, UnityEngine.Screen.height, 24, RenderTextureFormat.Default); 
        hintRT = new RenderTexture(UnityEngine.Screen.width, UnityEngine.Screen.height, 24, RenderTextureFormat.Default); 
        hintRegion = new RenderTexture(128, 128, 0, RenderTextureFormat.Default); 
        tmpHintRegion = new RenderTexture(128, 128, 0, RenderTextureFormat.Default); 
        hintRegionHD = new RenderTexture(1024, 1024, 0, RenderTextureFormat.Default);

		GameObject quad = new GameObject("HintQuad");
		// Unit square from -1 to 1 in x and y; the scale of 13 set below makes it 26 world units
		// wide around the hint centre.
		Vector3[] vertices = new Vector3[4] 
		{ 
			new Vector3(-1, 1, 0), 
			new Vector3(-1, -1, 0),
			new Vector3(1, -1, 0),
			new Vector3(1, 1, 0)
		};		
		Vector2[] uvs = new Vector2[4] 
		{ 
			new Vector2(0,1), 
			new Vector2(0,0), 
			new Vector2(1,0), 
			new Vector2(1,1)
		};
				
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uvs;
		int[] indices = { 0, 2, 1, 0, 3, 2 };
		mesh.SetTriangles(indices, 0);
		// Passing true discards the CPU copy of the mesh, so its vertices can't be read or edited
		// from script after this.
		mesh.UploadMeshData(true);

		MeshFilter mf = quad.AddComponent<MeshFilter>();				
		mf.sharedMesh = mesh;
		
		quadRenderer = quad.AddComponent<MeshRenderer>();
		hintMaterial = new Material(Shader.Find("Rollercoaster/HintShader"));
		quadRenderer.material = hintMaterial;
		quadRenderer.material.SetTexture("_HintRegion", hintRegionHD);

		quad.transform.localScale = new Vector3(13, 13, 13);
		// Kept disabled so the quad never draws on its own; it is drawn only through DrawRenderer
		// calls in OnPostRender.
		quadRenderer.enabled = false;

		blurMat = new Material(Shader.Find("Rollercoaster/BlurHintShader"));
        copyCB = new CommandBuffer();
		// Replayed each frame while attached to the camera, copying what has been rendered up to
		// the skybox into sceneRT.
		copyCB.Blit(BuiltinRenderTextureType.CameraTarget, sceneRT);		
	}

	/// <summary>
	/// Hashtable.Add throws ArgumentException for a key already present, so a second call over the
	/// same tagged renderers fails partway through the collectibles cache.
	/// </summary>
	public void Init(Mesh mesh, Material[] materials)
	{
		GameObject go = new GameObject("HintGeometry");
		MeshFilter mf = go.AddComponent<MeshFilter>();
		mf.mesh = mesh;
		hintRenderer = go.AddComponent<MeshRenderer>();		
		hintRenderer.enabled = false;	
		hintRenderer.receiveShadows = false;
		hintRenderer.shadowCastingMode = ShadowCastingMode.Off;
		hintRenderer.materials = materials;

		//Initialize collectibles cache
		GameObject[] featureCollectibles = GameObject.FindGameObjectsWithTag("Collectibles");
		foreach(GameObject go1 in featureCollectibles)
		{
			MeshRenderer[] meshRendererCollectibles = go1.transform.GetComponentsInChildren<MeshRenderer>();
			// Each child renderer is keyed to its own material and later drawn with submesh 0
			// only.
			foreach(MeshRenderer meshR in meshRendererCollectibles)				
				collectibles.Add(meshR, meshR.material );			
		}		
	}

	public void BeginShowInt(Vector3 hintCenter)
	{
		StopAllCoroutines();
		quadRenderer.transform.position = hintCenter;	
		showingHint = true;		
		// Each call attaches copyCB again; DecrementAlpha removes every command buffer on the
		// camera, not only this one.
		cam.AddCommandBuffer(CameraEvent.AfterSkybox, copyCB);
		StartCoroutine(IncrementAlpha());
	}

	IEnumerator IncrementAlpha()
	{
		// Rises at 2 per second, so a full fade takes about half a second; at 60 fps alpha gains
		// roughly 0.033 a frame and crosses 1 after about 30 frames.
		while(alpha < 1.0f)
		{
			alpha += 2 * Time.deltaTime;
			hintMaterial.SetFloat("GlobalAlphaValue", alpha);
			yield return null;
		}
		// Clamps the final overshoot so the shader never receives a value above 1.
		alpha = 1;
	}

	IEnumerator DecrementAlpha()
	{
		while(alpha > 0.0f)
		{
			alpha -= 2 * Time.deltaTime;
			hintMaterial.SetFloat("GlobalAlphaValue", alpha);
			yield return null;
		}
		// The copy into sceneRT is only removed once the fade-out has fully finished.
		cam.RemoveAllCommandBuffers();
		showingHint = false;
		alpha = 0;
	}
	
	public void EndShowInt()
	{
		// Stops a running fade-in so the two coroutines never change alpha at the same time;
		// fading out starts from the current alpha.
		StopAllCoroutines();
		StartCoroutine(DecrementAlpha());
	}

	void OnDestroy()
	{
		Destroy(sceneRT);
		Destroy(hintRT);
		Destroy(hintRegion);
		Destroy(tmpHintRegion);
		Destroy(hintRegionHD);
	}

	void OnPostRender ()
	{	
		if(showingHint)
		{
			blurMat.SetTexture("_MainTex", sceneRT);
			
			// A fresh buffer is built and executed at once every frame, so its contents always
			// follow the current collectibles and hint position.
			CommandBuffer cb = new CommandBuffer();
			cb.SetRenderTarget(hintRT);
			// Cleared to transparent black so that only the hint geometry and collectibles carry
			// alpha in hintRT.
			cb.ClearRenderTarget(true, true, new Color(0,0,0,0));			

			//Draw Outline into hintRT
			cb.SetGlobalColor("OutlineColor", outlineColor);				
			// Pass 5 of blurMat runs once per submesh to draw the outline before the normal
			// materials are drawn on top.
			for (int i = 0; i < hintRenderer.materials.Length; i++)
				cb.DrawRenderer(hintRenderer, blurMat, i, 5);

			for (int i = 0; i < hintRenderer.materials.Length; i++)
				cb.DrawRenderer(hintRenderer, hintRenderer.materials[i], i, 0);			
							
			foreach (DictionaryEntry de in collectibles) 
			{
				MeshRenderer meshR = de.Key as MeshRenderer;
				Material mat = de.Value as Material;
				cb.DrawRenderer(meshR, mat, 0, 0);
			}
	
			//Dilate and blur
			cb.SetRenderTarget(tmpHintRegion);
			cb.ClearRenderTarget(true, true, Color.black);
			
			cb.SetGlobalTexture ("_InputTex", sceneRT);
			cb.DrawRenderer(quadRenderer, blurMat, 0, 0);			

			cb.SetRenderTarget(hintRegion);
			cb.ClearRenderTarget(true, true, Color.black);

			cb.SetGlobalTexture ("_InputTex", tmpHintRegion);
			cb.DrawRenderer(quadRenderer, blurMat, 0, 1);

			cb.SetRenderTarget(tmpHintRegion);			
			cb.SetGlobalTexture ("_InputTex", hintRegion);
			cb.DrawRenderer(quadRenderer, blurMat, 0, 2);	
		
			cb.SetRenderTarget(hintRegion);	
			cb.SetGlobalTexture ("_InputTex", tmpHintRegion);						
			cb.DrawRenderer(quadRenderer, blurMat, 0, 1);						

			// Pass 3 moves the small result into the 1024-pixel texture, and pass 4 then draws
			// hintRT over that same target.
			cb.SetRenderTarget(hintRegionHD);	
			cb.SetGlobalTexture ("_InputTex", hintRegion);						
			cb.DrawRenderer(quadRenderer, blurMat, 0, 3);		
			
			//Bleed Scene
			cb.SetRenderTarget(hintRegionHD);	
			cb.SetGlobalTexture ("_InputTex", hintRT);						
			cb.DrawRenderer(quadRenderer, blurMat, 0, 4);					

			cb.SetRenderTarget(BuiltinRenderTextureType.CameraTarget);
			cb.SetGlobalTexture("_HintRegion", hintRegionHD);			
			hintMaterial.SetTexture("_HintRegion", hintRegionHD);
			// The last draw uses hintMaterial, whose GlobalAlphaValue the fade coroutines set, to
			// put the region onto the camera image.
			cb.DrawRenderer (quadRenderer, hintMaterial);
			
			Graphics.ExecuteCommandBuffer(cb);
		}
	}	
}
