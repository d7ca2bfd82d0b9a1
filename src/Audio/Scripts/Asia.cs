/*
 * Builds the Asia scenery using secondSideScene instead of firstSideScene. After the shared
 * layers, it lays that prefab in a row along the dummyFlip marker, then closes each end with three
 * copies spread across z and a background turned by 90 degrees about the vertical. The row and one
 * background are collected in cloned, which FPSCamera shows and NormalCamera hides; the end pieces
 * stay visible either way.
 */
using UnityEngine;
using System.Collections;

public class Asia : Environment {
	
	
	[Header("SPECIFIC")]
	public GameObject dummyClose;
	public GameObject dummyFlip;
	
	GameObject firstFlip;
	GameObject lastFlip;
	
	ArrayList cloned = new ArrayList();

	public override void FPSCamera()
    {
		for(int i = 0; i < cloned.Count; i ++){
			GameObject go = cloned[i] as GameObject;
			go.SetActive(true);
		}
	}

	public override void NormalCamera()
    {
		for(int i = 0; i < cloned.Count; i ++){
			GameObject go = cloned[i] as GameObject;
			go.SetActive(false);
		}
	}

	public override void Clear(){
		base.Clear();
		cloned.Clear();
	}

	public override void Place (float fromX, float toX)
	{
		base.Place (fromX, toX);
		// PlaceCloseScene positions the caps from firstFlip and lastFlip, so it must follow
		// PlaceFlipScene.
		PlaceFlipScene (secondSideScene, fromX, toX, dummyFlip.transform);
		PlaceCloseScene (secondSideScene);
	}
	
	void PlaceFlipScene(SideScene ss, float fromX, float toX, Transform dummy){
		GameObject prefab = ss.prefab;
		if(prefab == null){
			return;
		}
		GameObject go;
		float sizeX = SizeX(prefab);
		float x = fromX;
		Vector3 v3 = dummy.position;
		Quaternion q = dummy.rotation;
		
		ArrayList ll = new ArrayList();
		while(x < toX){
			v3.x = x;
			go = Instantiate(prefab, v3, q);
			go.transform.SetParent(container);
			x += sizeX;
			ll.Add(go);
		}
		UpdateLightmap(prefab, ll, ss, false);
		
		for(int i = 0; i < ll.Count; i ++){
			cloned.Add(ll[i]);
		}
		// Needs at least one copy, so fromX must be below toX.
		firstFlip = ll[0] as GameObject;
		lastFlip = ll[ll.Count-1] as GameObject;
		// Fixed world position, not derived from the row; a zero-degree rotation equals
		// Quaternion.identity.
		cloned.Add(Spawn(backGround.prefab, new Vector3(0, 0, 200), Quaternion.AngleAxis(0, Vector3.up)));
	}
	
	void PlaceCloseScene(SideScene ss){
		if(ss.prefab == null){
			return;
		}
		ArrayList ll = new ArrayList();
		float s = SizeX(ss.prefab);
		Vector3 delta = dummyClose.transform.position - dummyFlip.transform.position;
		Vector3 pos = lastFlip.transform.position + delta;
		ll.Add(Spawn(ss.prefab, pos, dummyClose.transform.rotation));
		// Each cap is three copies: one at pos and one a prefab width to either side along z.
		ll.Add(Spawn(ss.prefab, pos + new Vector3(0, 0, +s), dummyClose.transform.rotation));
		ll.Add(Spawn(ss.prefab, pos + new Vector3(0, 0, -s), dummyClose.transform.rotation));
		Spawn(backGround.prefab, pos + new Vector3(-230, 0, 0), Quaternion.AngleAxis(+90, Vector3.up));
		// Negating x mirrors the marker offset for the opposite end, e.g. (5, 0, 3) becomes (-5,
		// 0, 3) added to firstFlip.
		delta.x *= -1;
		pos = firstFlip.transform.position + delta;
		ll.Add(Spawn(ss.prefab, pos, dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		ll.Add(Spawn(ss.prefab, pos + new Vector3(0, 0, +s), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		ll.Add(Spawn(ss.prefab, pos + new Vector3(0, 0, -s), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		Spawn(backGround.prefab, pos + new Vector3(+230, 0, 0), Quaternion.AngleAxis(-90, Vector3.up));
		UpdateLightmap(ss.prefab, ll, ss, false);
	}
}
