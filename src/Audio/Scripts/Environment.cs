/*
 * Base for the region scenery. It tiles SideScene prefabs along x under one container transform,
 * copies each prefab's baked lightmap data onto the copies, and starts their idle animations at
 * random points. Subclasses add pieces through Spawn and SizeX, and Clear destroys everything
 * under the container.
 */
using UnityEngine;
using System.Collections;

public class Environment : MonoBehaviour {
	
	[Header("GFX")]
	public SideScene baseLayer;
	public SideScene firstSideScene;
	public SideScene secondSideScene;
	public SideScene backGround;

	[Header("MUSIC")]
	public AudioClip music;

	protected Transform container;

	/// <summary>
	/// Place, Spawn and Clear all use container, so they must not run before Start.
	/// </summary>
	void Start(){
		container = new GameObject("CONTAINER").transform;
		container.SetParent(transform);
	}

	public virtual void Place(float fromX, float toX){
		PlaceSideScene(baseLayer, fromX, toX, Quaternion.identity, true);
		PlaceSideScene(firstSideScene, fromX, toX, Quaternion.identity, true);
		PlaceSideScene(secondSideScene, fromX, toX, Quaternion.identity, false);
	}

	public virtual void FPSCamera(){

	}

	public virtual void NormalCamera(){
		
	}

	public virtual void Clear(){
		foreach(Transform t in container){
			Destroy(t.gameObject);
		}
	}

	public void PlayAnimations(Transform t){
		Animator anim = t.GetComponent<Animator>();
		if(anim != null){
			// Starts "idle" on layer 0 at a random normalized time in [0, 0.9); the recursion
			// stops at the first Animator on each branch.
			anim.Play("idle", 0, Random.Range(0f, .9f));
		}
		else{
			foreach(Transform tt in t){
				PlayAnimations(tt);
			}
		}
	}
	
	protected void PlaceSideScene(SideScene ss, float fromX, float toX, Quaternion rotation, bool shadows){
		GameObject prefab = ss.prefab;
		if(prefab == null){
			return;
		}
		// The first tile is the prefab object itself, moved and reparented into container; go is
		// nulled after each pass, so the later tiles are instantiated.
		GameObject go = prefab;
		float sizeX = SizeX(prefab);
		float x = fromX;
		Vector3 v3 = prefab.transform.position;
		Quaternion q = prefab.transform.rotation;

		ArrayList ll = new ArrayList();
		while(x < toX){
			Vector3 pos = v3;
			pos.x = x;
			pos.y -= 2f;
			Quaternion qq = rotation * q;
			if(go == null){
				go = Instantiate(prefab, pos, qq); 
			}
			else{
				go.transform.position = pos;
				go.transform.rotation = qq;
			}
			go.transform.SetParent(container);
			x += sizeX;
			ll.Add(go);
			go = null;
		}
		UpdateLightmap(prefab, ll, ss, shadows);
	}

	protected float SizeX(GameObject prefab){

		BoxCollider bc = prefab.GetComponentInChildren<BoxCollider>();
		// Width in world units; e.g. collider size.x 10 on a child scaled 1.5, under a prefab
		// scaled 2, gives 10 * 2 * 1.5 = 30. The prefab or a child of it needs a BoxCollider.
		return bc.size.x * prefab.transform.localScale.x * (bc.gameObject != prefab ? bc.gameObject.transform.localScale.x : 1);
	}

	protected GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion q){
		GameObject go = Instantiate(prefab, pos, q);
		go.transform.SetParent(container);
		go.SetActive(true);		
		return go;
	}
	
	protected void UpdateLightmap(GameObject prefab, ArrayList ll, SideScene ss, bool shadows){
		for(int i = 0; i < prefab.transform.childCount; i ++){
			Transform child = prefab.transform.GetChild(i);
			MeshRenderer mr = child.GetComponent<MeshRenderer>();
			if(mr){
				for(int j = 0; j < ll.Count; j ++){
					GameObject go = ll[j] as GameObject;
					// Children are matched by index, so each copy must keep the prefab's child
					// order.
					Transform ttf = go.transform.GetChild(i);
					// With onlyOne set, a child named like it survives only in the copy at index
					// Count/2, e.g. index 2 of both 4 and 5 copies.
					if(ss.onlyOne != null && j != Mathf.FloorToInt(ll.Count/2) && ss.onlyOne.name == ttf.gameObject.name){
						Destroy(ttf.gameObject);
					}
					else{
						MeshRenderer mr2 = ttf.GetComponent<MeshRenderer>();
						mr2.lightmapIndex = mr.lightmapIndex;
						mr2.lightmapScaleOffset = mr.lightmapScaleOffset;
						mr2.receiveShadows = shadows;
						mr2.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
						PlayAnimations(go.transform);
					}
				}
			}
		}
	}
	[System.Serializable]
	public class SideScene{
		public GameObject prefab;
		public GameObject onlyOne;
	}
}
