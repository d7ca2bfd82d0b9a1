/*
 * Gives a scroll item a bounding box that covers its own rect and all descendant rects, and uses
 * it for layout, centering and tap tests. Initialize has to run before any other member, because
 * it caches the RectTransform, builds the box and records offsetPosition. That offset is how far
 * the box reaches left of and above the item's own rect.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewItem : MonoBehaviour {
	
	protected RectTransform rt;
	protected Rect boundingRect = new Rect();
	protected Vector3 offsetPosition = new Vector3();
	
	#region MonoBehaviour
	public virtual void Initialize(){
		rt = gameObject.GetComponent<RectTransform>();
		rt.anchoredPosition = Vector2.zero;

		boundingRect.max = rt.rect.max;
		boundingRect.min = rt.rect.min;

		// The first call covers rt itself, whose anchoredPosition was just zeroed, so the offset
		// only changes when a child reaches past the item.
		CalculateBoundingRT(rt);
	}

	private void CalculateBoundingRT ( RectTransform rt ) {
		Vector2 tmpMx = rt.rect.max + rt.anchoredPosition;
		Vector2 tmpMn = rt.rect.min + rt.anchoredPosition;

		Vector2 oldMx = boundingRect.max;
		Vector2 oldMn = boundingRect.min;

		Vector2 max = new Vector2(Mathf.Max(oldMx.x, tmpMx.x), Mathf.Max(oldMx.y, tmpMx.y));
		Vector2 min = new Vector2(Mathf.Min(oldMn.x, tmpMn.x), Mathf.Min(oldMn.y, tmpMn.y));
		
		boundingRect.max = max;
		boundingRect.min = min;

		// Adds how far the minimum x moved left and the maximum y moved up. A rect spanning ±50
		// with a child spanning ±20 at x -60 pushes the minimum x to -80, which adds 30 to
		// offsetPosition.x.
		offsetPosition = new Vector3(offsetPosition.x + (oldMn.x - min.x), offsetPosition.y + (oldMx.y - max.y), offsetPosition.z);

		foreach( RectTransform child in rt ) {
			CalculateBoundingRT(child);	
		}
	}
	#endregion
	
	#region API
	
	public Vector2 toRealCenter{
		get{
			// The item's bounding-box centre relative to its own rect, used by CenterView to aim
			// at the whole item.
			return new Vector2(  (width - rt.rect.size.x) * 0.5f  - offsetPosition.x , -( height - rt.rect.size.y ) * 0.5f - offsetPosition.y  );
		}
	}

	public Vector3 pos{
		set{
			// Shifts by half the own rect right and down, plus offsetPosition, so the whole
			// bounding box starts at the grid cell corner Populate computed.
			rt.localPosition = value + new Vector3(rt.rect.size.x * 0.5f, -rt.rect.size.y * 0.5f, 0) + offsetPosition;
		}
	}

	public RectTransform rectTransform{
		get{return rt;}
	}
	
	public float width{
		get{return boundingRect.size.x;}
	}
	
	public float height{
		get{return boundingRect.size.y;}
	}
	
	public bool CheckClick( ScrollView sv, Vector3 tapPosition ) {
		// These offsets move from the item's world position to the bounding box's left and bottom
		// edges, so the tested rect spans the full width and height.
		float offX = -(Mathf.Abs(  offsetPosition.x ) + rt.rect.size.x * 0.5f );
		float offY = -height + rt.rect.size.y * 0.5f + Mathf.Abs(  offsetPosition.y );

		Rect _b = new Rect(rt.position.x + offX, rt.position.y + offY, width, height);			
		
		tapPosition.z = 0;
		if (_b.Contains(tapPosition)) {
			OnClick(sv);
			return true;
		}
		return false;
	}

	protected virtual void OnClick (ScrollView sv){
		Debug.Log(gameObject.name);

		sv.CenterView(this);
	}
	
	public virtual void AssignLogic( object obj ) {
	}
	#endregion
}
