/*
 * Lays out one ScrollViewItem per data element in a grid inside a ScrollRect's content, and turns
 * short taps into item clicks that animate the content toward the view finder. CreateList drives
 * the build in a fixed order: Collect fills elementsList and counts it, CreateGrid derives rows
 * and columns, CreateItems instantiates prefabs, InitializeContent sizes the content, and Populate
 * places each item and hands it its element. InitializeContent and Populate take every cell size
 * from instanceItem, so they must run after CreateItems. Each frame, UpdateLogic checks taps and
 * advances the centering lerp.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[System.Serializable]
public class ScrollView : MonoBehaviour {

	public enum TYPE		{ FREE, HORIZONTAL, VERTICAL };
	public TYPE type;

	/// <summary>
	/// Row count for HORIZONTAL and column count for VERTICAL; CreateGrid does not read it for
	/// FREE.
	/// </summary>
	public int value;

	// Margin respect other elements content
	public float horizontalSpace;
	// Margin respect the boundings of the scroll view
	public float horizontalMargin;

	public float verticalSpace;
	public float verticalMargin;
	
	// Item to instantiate
	public GameObject itemPrefab;
	
	// Where the pointer need to stay in order to activate an option
	public RectTransform viewFinder;

	// Time and limit to activate a click
	public float timeDrag;
	public float limitDrag;

	// Speed for make a transition between elements
	public float speedLerp;
	
	// std list of behaviour
	protected ArrayList items = new ArrayList();
	// std list of handled elements
	protected ArrayList elementsList = new ArrayList();
	
	// Other stuff
	protected ScrollViewItem instanceItem;
	protected ScrollViewDB db;
	int elementsLoaded;
	int row;
	int column;

	RectTransform scrollRectTransform;
	Vector2 viewFinderTarget;

	RectTransform content;
	
	#region Timers
	// Timer to make the transition to center the logic
	Timer timerCenter = new Timer();
	Vector2 fromCenterContent;
	Vector2 toCenterContent;
	
	float timerClick;
	Vector2 lastClick;
	#endregion

	#region MonoBehaviour
	void Awake(){
		Initialize();
	}

	protected void Initialize(){
		ScrollRect scrollRect = gameObject.GetComponent<ScrollRect>();
		scrollRectTransform = scrollRect.GetComponent<RectTransform>();

		// Without a view finder, the target is the scroll rect's centre, with y negated because
		// Populate places items at negative y going down.
		if(viewFinder != null){
			viewFinderTarget = viewFinder.anchoredPosition;
		}else{
			viewFinderTarget = scrollRectTransform.sizeDelta * 0.5f;
			viewFinderTarget.y *= -1f;
		}

		content = scrollRect.content;
	}

	void Update(){
		UpdateLogic();
	}

	protected virtual void UpdateLogic ( ){
		// A release counts as a click only if it comes within timeDrag of the press and within
		// limitDrag of where the press began. It is checked before the press handling below, so a
		// new press in the same frame cannot reset the timer first.
		if (INPUT.GetTouchUp()){
			if(timerClick < timeDrag){
				if( ( (Vector3) (lastClick - INPUT.MousePosition())).magnitude < limitDrag ){
					// Only the first item that reports a hit gets the click.
					for (int i = 0; i < items.Count; i++) {
						ScrollViewItem svi = items[i] as ScrollViewItem;
						if(svi.CheckClick(this, INPUT.MousePosition() )){
						    break;
						}
					}
				}
			}
		}

		if (INPUT.GetTouchDown()){
			lastClick = INPUT.MousePosition();
			timerClick = 0;
		}
		
		// Keeps counting every frame, so timerClick holds the time since the last press.
		timerClick += Time.deltaTime;

		if(timerCenter.running){
			timerCenter.Update();
			content.anchoredPosition = Vector2.Lerp(fromCenterContent, toCenterContent, timerCenter.progress);
		}
	}
	#endregion

	#region API
	/// <summary>
	/// Creates the list.
	/// </summary>
	/// <param name="_db">_db.</param>
	public virtual void CreateList(ScrollViewDB _db){
		db = _db;

		Collect();
		CreateGrid();
		CreateItems();

		InitializeContent();
		Populate();
	}

	/// <summary>
	/// Clears the list.
	/// </summary>
	public void ClearList(){
		elementsList.Clear();
		for (int i = 0; i < items.Count; i++) {
			ScrollViewItem svi = items[i] as ScrollViewItem;
			DestroyImmediate(svi.gameObject);
		}
		// With no elements, instanceItem was created but never added to items, so it has to be
		// destroyed here separately.
		if (instanceItem != null && !items.Contains(instanceItem))
			DestroyImmediate(instanceItem.gameObject);

		items.Clear();
	}

	/// <summary>
	/// Centers the view to the logic desired
	/// </summary>
	/// <param name="svi">Svi.</param>
	public void CenterView(ScrollViewItem svi){
		RectTransform tran = svi.rectTransform;

        Vector2 diff_pos = tran.anchoredPosition;

        // The content offset that would bring the item's bounding-box centre under the view finder
        // target.
        Vector2 diff = viewFinderTarget - diff_pos - svi.toRealCenter;

		// The offset is clamped so the content never scrolls past its edges. If the content is no
		// larger than the view on an axis, that axis stays at 0.
		if(content.sizeDelta.x > scrollRectTransform.sizeDelta.x){
			diff.x = Mathf.Clamp(diff.x, scrollRectTransform.sizeDelta.x - content.sizeDelta.x, 0);
		}else{
			diff.x = 0;
		}
		
		if(content.sizeDelta.y > scrollRectTransform.sizeDelta.y){
			diff.y = Mathf.Clamp(diff.y, 0, content.sizeDelta.y - scrollRectTransform.sizeDelta.y);
		}else{
			diff.y = 0;
		}

		fromCenterContent = content.anchoredPosition;
		toCenterContent = diff;

		float dist = (toCenterContent - fromCenterContent).magnitude;

		// The duration grows with the distance: moving 300 units with speedLerp 600 passes 0.5 to
		// the timer.
		timerCenter.Start( dist / speedLerp );
	}

	public object element{
		// Write-only. Each assignment appends one element, so assigning the same object twice
		// lists it twice.
		set{elementsList.Add(value);}
	}
	#endregion
	
	#region private fucntions
	
	protected void Collect(){
		elementsList.Clear();
		db.CollectElement(this);
		// Counts whatever reached elementsList during the db call, since the list was cleared
		// first.
		elementsLoaded = elementsList.Count;
	}
	
	private ScrollViewItem CreateItem(){
		GameObject go = Instantiate(itemPrefab);

		// Parents the item under the content, then resets its local scale to one so it keeps the
		// prefab's size.
		go.transform.SetParent(content.transform, true);
		go.transform.localScale = Vector3.one;
		
		ScrollViewItem svi = go.GetComponent<ScrollViewItem>();
		svi.Initialize();
		
		return svi;
	}
	
	protected void CreateItems(){
		// The first item is also the template whose width and height size every grid cell. It is
		// created even with zero elements, but is then deactivated and left out of items.
		instanceItem = CreateItem();

		if(elementsLoaded == 0){
			instanceItem.gameObject.SetActive(false);
			return;
		}

		items.Add(instanceItem);
		for (int i = 1; i < elementsLoaded; i++) {
			items.Add(CreateItem());
		}
	}
	
	protected void  CreateGrid (){
		switch (type) {
			case ScrollView.TYPE.FREE:
				// For a perfect square, such as 9 elements, rows and columns are both 3. For 10
				// elements, the remainder 1 is not above 3, so there are 3 columns and 4 rows. For
				// 14 elements, the remainder 5 exceeds 3, so the side grows to 4; the new
				// remainder is -2, giving 4 by 4.
				float fila = Mathf.Sqrt(elementsLoaded);
				int _fila = Mathf.FloorToInt(fila);
	        
		        if(fila - _fila == 0){
		            row = column = _fila;
		        }else{
		            int resto = elementsLoaded - _fila * _fila;
		            if( resto > _fila ) {
		                _fila ++;
		                resto = elementsLoaded - _fila * _fila;
		            } 
	            
		            column = _fila;
		            row = _fila + (resto < 0 ? 0 : 1);
		        }
		        break;
			case ScrollView.TYPE.HORIZONTAL:
				row = value;
				// The columns are the ceiling of elements divided by rows: 7 elements in 3 rows
				// gives 2.33, which becomes 3 columns.
				float tmpC = ((float)elementsLoaded) / value;
				column = Mathf.FloorToInt(tmpC) + ( (tmpC - Mathf.FloorToInt(tmpC)) > 0 ? 1 : 0 );
				break;
			case ScrollView.TYPE.VERTICAL:
				column = value;
				float tmpR = ((float)elementsLoaded) / value;
				row = Mathf.FloorToInt(tmpR) + ( (tmpR - Mathf.FloorToInt(tmpR)) > 0 ? 1 : 0 );
				break;
		}
	}
	
	protected void InitializeContent(){
		// Margins on both sides plus cells plus the gaps between them: a margin of 10, cell width
		// 100, 3 columns and a spacing of 5 give 20 + 300 + 10 = 330.
		float w = horizontalMargin * 2 + instanceItem.width * column + horizontalSpace * (column - 1);
		float h = verticalMargin * 2 + instanceItem.height * row + verticalSpace * (row - 1);
		
		Vector2 s = new Vector2(w, h);
		content.sizeDelta = s;
	}
	
	protected void Populate (){
		bool allPlaced = false;

		for (int r = 0; r < row; r++) {
			if(allPlaced){ break; }
			for (int c = 0; c < column; c++) {

				// Fills row by row. The loops stop at the first index past the item count, so a
				// partly filled last row stays short.
				int i = r * column + c;
				allPlaced = i >= items.Count;
				if(allPlaced){ break; }

                var _x = horizontalMargin + c * ( instanceItem.width + horizontalSpace );
                // Y is negated so the rows run downward from the top; with a margin of 10, a
                // height of 100 and a spacing of 5, row 2 sits at -220.
                var _y = -(verticalMargin + r * ( instanceItem.height + verticalSpace ));
				Vector3 pos = new Vector3(_x, _y, 0);
				
				ScrollViewItem svi = items[ i ] as ScrollViewItem;
				svi.AssignLogic( elementsList[ i ] );
				svi.pos = pos;
			}
		}
	}
	#endregion
}
