/*
 * Builds the Europe scenery without calling base.Place. It tiles the base and first layers, widens
 * the second layer by one tile at each end, then adds a firstSideScene row along dummyFlip with
 * two-piece caps at both ends. It then moves the start and end markers just past the bounds and
 * lines up barchetta copies between them. The row and one background go into cloned for FPSCamera
 * to show and NormalCamera to hide.
 */
using UnityEngine;
using System.Collections;

public class Europa : Environment {


	[Header("SPECIFIC")]
	public GameObject dummyClose;
	public GameObject dummyFlip;

	public GameObject barchetta;
	public Transform start;
	public Transform end;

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
		PlaceSideScene(baseLayer, fromX, toX, Quaternion.identity, true);
		PlaceSideScene(firstSideScene, fromX, toX, Quaternion.identity, true);
		float s = SizeX(secondSideScene.prefab);
		// E.g. fromX 0, toX 100 and width 20: tiles start at -20 and stop once x reaches 120,
		// giving seven copies from -20 through 100.
		PlaceSideScene(secondSideScene, fromX - s, toX + s, Quaternion.identity, false);

		PlaceFlipScene (firstSideScene, fromX, toX, dummyFlip.transform);
		
		PlaceCloseScene (firstSideScene);

		// Lowered from each marker's current y, so every Place call drops start and end another 2
		// units.
		start.position = new Vector3(fromX - 60, start.position.y - 2, start.position.z);
		end.position = new Vector3(toX + 10, end.position.y - 2, end.position.z);

		SpawnBarchette(start, end);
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
		firstFlip = ll[0] as GameObject;
		lastFlip = ll[ll.Count-1] as GameObject;
		cloned.Add(Spawn(backGround.prefab, new Vector3(0, 0, -200), Quaternion.AngleAxis(-90, Vector3.right)));
	}
	
	void PlaceCloseScene(SideScene ss){
		if(ss.prefab == null){
			return;
		}
		
		ArrayList ll = new ArrayList();

		float s = SizeX(ss.prefab);
		Vector3 delta = dummyClose.transform.position - dummyFlip.transform.position;
		// A fixed height offset replaces the markers' own vertical difference.
		delta.y = -2.1f;
		Vector3 pos = lastFlip.transform.position + delta;
		ll.Add(Spawn(ss.prefab, pos, dummyClose.transform.rotation));
		// Each cap here is two copies, at z offset 0 and plus one width.
		ll.Add(Spawn(ss.prefab, pos + new Vector3(0, 0, +s), dummyClose.transform.rotation));
		Spawn (backGround.prefab, 
		       pos + new Vector3 (120, 0, 0), 
		       Quaternion.AngleAxis (-90, Vector3.up) * Quaternion.AngleAxis (-90, Vector3.right));

		delta.x *= -1;
		pos = firstFlip.transform.position + delta;
		ll.Add(Spawn(ss.prefab, pos, dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		ll.Add(Spawn(ss.prefab, pos + new Vector3(0, 0, +s), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
		Spawn (backGround.prefab, 
		       pos + new Vector3 (-120, 0, 0), 
		       Quaternion.AngleAxis (+90, Vector3.up) * Quaternion.AngleAxis (-90, Vector3.right));

		UpdateLightmap(ss.prefab, ll, ss, false);
	}

	void SpawnBarchette(Transform from, Transform to){

		float distance = (from.position - to.position).magnitude;
		Vector3 direction = (to.position - from.position).normalized;
		// One boat for each 60 units, counting a partial stretch: a distance of 150 gives n = 2.5,
		// so i runs 0, 1, 2 and boats land 0, 60 and 120 units from start. They are not parented
		// to container, so Clear leaves them in place.
		float n = distance / 60;
		float offset = 0;
		for(int i = 0; i < n; i ++){
			Vector3 pos = from.position + direction * distance * offset;
			GameObject go = Instantiate(barchetta, pos, Quaternion.identity);
			BarchettaRemi rb = go.GetComponent<BarchettaRemi>();
			rb.from = from;
			rb.to = to;
            rb.Init();
			offset += 1f / n;
		}
	}
}
