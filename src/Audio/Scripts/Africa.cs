/*
 * Builds the Africa scenery. After the shared base layers, it lays a row of firstSideScene copies
 * along the dummyFlip marker, then caps each end of that row with one closing piece, five
 * second-layer pieces and a background. The flip row and one extra background go into cloned, so
 * FPSCamera shows them and NormalCamera hides them, while the end pieces are left alone.
 */
using UnityEngine;
using System.Collections;

public class Africa : Environment {
	
	
	[Header("SPECIFIC")]
	public GameObject dummyClose;
	public GameObject dummyFlip;
	
	GameObject firstFlip;
	GameObject lastFlip;
	
	ArrayList cloned = new ArrayList();

	public override void FPSCamera(){
		for(int i = 0; i < cloned.Count; i ++){
			GameObject go = cloned[i] as GameObject;
			go.SetActive(true);
		}
	}

	public override void NormalCamera(){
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

		// PlaceFlipScene must come first, because PlaceCloseScene positions the caps from
		// firstFlip and lastFlip.
		PlaceFlipScene (firstSideScene, fromX, toX, dummyFlip.transform);

		PlaceCloseScene (firstSideScene);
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
		// Steps one prefab width at a time, so the last copy starts below toX and may overhang it;
		// fromX must be below toX, or ll[0] below is out of range.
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
		firstFlip = ll[0] as GameObject;
		lastFlip = ll[ll.Count-1] as GameObject;

		// Background copy placed 455 units toward -z from the prefab's own position and turned 180
		// degrees about the forward axis; the camera toggles show and hide it with the row.
		cloned.Add(Spawn(backGround.prefab, backGround.prefab.transform.position + new Vector3(0, 0, -455), backGround.prefab.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
	}
	
	void PlaceCloseScene(SideScene ss)
	{
		if(ss.prefab == null){
			return;
		}
		ArrayList ll = new ArrayList();
		ArrayList secondLayer = new ArrayList();

		float s = SizeX(ss.prefab);
		// Offset from the flip marker to the close marker, e.g. (5, 0, 3) puts the right cap at
		// lastFlip + (5, 0, 3) and, once x is negated below, the left cap at firstFlip + (-5, 0,
		// 3).
		Vector3 delta = dummyClose.transform.position - dummyFlip.transform.position;
		Vector3 pos = lastFlip.transform.position + delta;
		ll.Add(Spawn(ss.prefab, pos, dummyClose.transform.rotation));

		// Around the right cap there are two pieces 10 units back toward the row, at plus and
		// minus one firstSideScene width in z, and three more 80 units out across the same z
		// spread.
		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(-10, 0, +s), dummyClose.transform.rotation));
		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(-10, 0, -s), dummyClose.transform.rotation));

		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(+80, 0, 0), dummyClose.transform.rotation));
		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(+80, 0, s), dummyClose.transform.rotation));
		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(+80, 0, -s), dummyClose.transform.rotation));

		// Neither lightmapped nor in cloned; its y adds the prefab's own height to the cap's.
		Spawn (backGround.prefab, 
		       pos + new Vector3 (+195, backGround.prefab.transform.position.y, 0), 
		       Quaternion.AngleAxis (-90, Vector3.up) * Quaternion.AngleAxis (-90, Vector3.right));

		delta.x *= -1;
		pos = firstFlip.transform.position + delta;
		ll.Add(Spawn(ss.prefab, pos, dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(+10, 0, +s), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(+10, 0, -s), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		
		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(-80, 0, 0), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(-80, 0, +s), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		secondLayer.Add(Spawn(secondSideScene.prefab, pos + new Vector3(-80, 0, -s), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		
		Spawn (backGround.prefab, 
		       pos + new Vector3 (-195, backGround.prefab.transform.position.y, 0), 
		       Quaternion.AngleAxis (+90, Vector3.up) * Quaternion.AngleAxis (-90, Vector3.right));

		UpdateLightmap(ss.prefab, ll, ss, false);
		// These copies take secondSideScene's lightmaps but firstSideScene's onlyOne rule.
		UpdateLightmap(secondSideScene.prefab, secondLayer, ss, false);
	}
}
