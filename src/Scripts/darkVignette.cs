/*
 * Darkens everything around one screen rectangle with four black RawImage blocks and a center
 * Image, all sharing one alpha that fades, and reports taps inside that rectangle to the tutorial
 * system. Show lays out the blocks, the center and the click zone, then starts a fade to 0.75;
 * Hide fades back to 0. Update applies the alpha each frame, turns the five GameObjects off while
 * the alpha is about zero, and forwards a touch-up inside the click zone. Awake starts the alpha
 * at zero and sets it to run on unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;

public class DarkVignette : MonoBehaviour
{
	public RawImage _top_left;
	public RawImage _top_right;
	public RawImage _bottom_right;
	public RawImage _bottom_left;
	public Image _center;
	public RectTransform _click_zone;
	public float _margin;
	
	GradualValue _alpha = new GradualValue();
	
	void Awake()
	{
		_alpha.updateUsingUnscaledTime = true;
		
		_alpha.SetValue( 0 );
		SetBlocksActive( false );
	}

	// Update is called once per frame
	void Update ()
	{
		var color = Color.black;
		color.a = _alpha.Update();
		
		_top_left.color = color;
		_top_right.color = color;
		_bottom_right.color = color;
		_bottom_left.color = color;
		_center.color = color;
		
		if( Mathf.Approximately( color.a, 0 ) )
		{
			SetBlocksActive( false );
		}
		else
		{
			SetBlocksActive( true );
		}


		// Checking _top_left alone is enough because SetBlocksActive switches all five objects
		// together, so taps count only while the vignette is showing.
		if (_top_left.gameObject.activeInHierarchy && INPUT.GetTouchUp() && RectTransformUtility.RectangleContainsScreenPoint(_click_zone, INPUT.MousePositionWithoutOffset()))
		{
			TutorialSystem.GetTutorialSystem().ClickedDesiredZone();
		}
	}
	
	public void Hide()
	{
		_alpha.TransitionToValue( 0, 0.2f );
	}
	
	public void Show( RectTransform rt )
	{
		var rectSize = Vector2.Scale(rt.rect.size, rt.lossyScale);
					
		// I don't know why this is necessary.
		rectSize.x += _margin;
		rectSize.y += _margin;
		
		// Treats rt.position as the rect's center and flips y so the rect has a top-down origin.
		// For example, a center of (400,300), a size of 100x50, margin 0 and Screen.height 800
		// give the rect (350, 475, 100, 50).
		var r = new Rect(rt.position.x - (rectSize.x * 0.5f), (Screen.height - rt.position.y) - (rectSize.y * 0.5f), rectSize.x, rectSize.y);
		Show( r );
	}
	
	public void Show( Rect r )
	{
		// Turns screen pixels into canvas units. A scaleFactor of 2 gives 0.5.
		float screenScale = 1.0f/GetComponentInParent<Canvas>().scaleFactor;

		// With r=(350,475,100,50) on a 1000x800 screen at scale 1, the block sizes are: top-left
		// 450x475, top-right 550x525, bottom-left 350x325, bottom-right 650x275.
		_top_left.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, r.xMax * screenScale);
		_top_left.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, (r.yMax - r.height) * screenScale );

		_top_right.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal,  (Screen.width - r.xMax) * screenScale);
		_top_right.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, r.yMax * screenScale );
		
		_bottom_left.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, r.xMin * screenScale);
		_bottom_left.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, (Screen.height - r.yMin) * screenScale );

		_bottom_right.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, (Screen.width - r.xMin) * screenScale );
		_bottom_right.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, (Screen.height - r.yMax) * screenScale );
		
		// The click zone.
		Vector2 center = Vector2.zero;
		center.x = r.center.x * screenScale;
		// Flips y back to bottom-up for anchoredPosition.
		center.y = ( Screen.height - r.center.y ) * screenScale;

		_click_zone.anchoredPosition = center;
		// Subtracts _margin to undo what Show(RectTransform) added, so clicks match the target's
		// own size.
		_click_zone.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, ( r.width - _margin) * screenScale );
		_click_zone.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, ( r.height - _margin) * screenScale );

		_center.rectTransform.anchoredPosition = center;
		_center.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, r.width * screenScale );
		_center.rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, r.height * screenScale );

		_alpha.TransitionToValue( 0.75f, 0.4f );
	}
	
	void SetBlocksActive( bool active )
	{
		_top_left.gameObject.SetActive( active );
		_top_right.gameObject.SetActive( active );
		_bottom_right.gameObject.SetActive( active );
		_bottom_left.gameObject.SetActive( active );
		_center.gameObject.SetActive( active );
	}

	public bool IsVisible()
	{
		// Stays true during a fade-out until the value reaches zero.
		return _alpha.value > 0;
	}
}
