using UnityEngine;

using System.Collections.Generic;

public class TouchGestureRecognizer : MonoBehaviour {
	public delegate void GestureDelegate(Vector2 position);
	public event GestureDelegate OnTap;
	public event GestureDelegate OnSwipe;
	public Rect screenRect;
	private Vector2 mouseStartPosition;
	private bool isMousePressed;
	private Dictionary<int, TouchInfo> observedTouches = new Dictionary<int, TouchInfo>();
	public float swipeThresholdScreenPercentage = 0.15f;
	public float swipeThresholdMaxTime = 0.2f;

	// This structure holds information about a finger touch
	private struct TouchInfo {
		public Vector2 position;
		public float timePassed;

		
		public void Update(float deltaTime){
			timePassed += deltaTime;
		}
	}
	
	// Turn the rectangle that designates the touch sensitive area from relative to absulte coordinates
	private void Start() {
		screenRect.x *= Screen.width;
		screenRect.y *= Screen.height;
		screenRect.width *= Screen.width;
		screenRect.height *= Screen.height;
	}

	// Loop through the touches, add new touches or update existing
	void Update() {
		//dealing with touches (finger)
		foreach (Touch touch in Input.touches) {
			bool wasTouchInDictionnary = observedTouches.ContainsKey(touch.fingerId);      

			// Touches that begin outside the area are never tracked, even if they later move into
			// it.
			if (!wasTouchInDictionnary && screenRect.Contains(touch.position)) {
				NewTouchAppeared(touch);
			} else if (wasTouchInDictionnary) {
				UpdateTouch(touch);
			}
		}

		//dealing with mouse
		UpdateMouse ();
	}

	// Handle new touches
	void NewTouchAppeared(Touch newTouch) {
		if (newTouch.phase != TouchPhase.Began) {
			// Sorry, no fashionably late taps allowed!
			return;
		}

		TouchInfo newTouchInfo;
		newTouchInfo = new TouchInfo();
		newTouchInfo.position = newTouch.position;
		newTouchInfo.timePassed = 0;

		observedTouches[newTouch.fingerId] = newTouchInfo;
		if (OnTap != null) {
			Debug.Log("on tap " + newTouch.fingerId);
			OnTap(newTouch.position);
		}
	}

	// Handle finger movements
	void UpdateTouch(Touch touch) {
		// TouchInfo is a struct, so it is copied out of the dictionary, updated and stored back.
		// A swipe must also end within swipeThresholdMaxTime.
		TouchInfo info = observedTouches[touch.fingerId];
		info.Update(Time.deltaTime);
		observedTouches[touch.fingerId] = info;

		float distance = Vector2.Distance(touch.position, observedTouches[touch.fingerId].position);

		if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
			// A swipe needs the finger to travel a share of the screen width. With 0.15 on a
			// 1080-pixel screen, that is at least 162 pixels.
			if (distance >= swipeThresholdScreenPercentage * Screen.width && info.timePassed <= swipeThresholdMaxTime && OnSwipe != null) {
				Debug.Log("onSwipe " + touch.fingerId);
				OnSwipe(touch.position - observedTouches[touch.fingerId].position);
			}
			observedTouches.Remove(touch.fingerId);
		}
	}

	void UpdateMouse (){
		if (isMousePressed) {
			if(Input.GetMouseButtonUp(0)){
				if(Vector2.Distance(mouseStartPosition, Input.mousePosition) >= swipeThresholdScreenPercentage * Screen.width){
					Debug.Log("onSwipe(mouse) " + ((Vector2)Input.mousePosition - mouseStartPosition).ToString());
					if (OnSwipe != null){
						OnSwipe((Vector2)Input.mousePosition - mouseStartPosition);
					}
				}
				isMousePressed = false;
			}
		} else if (Input.GetMouseButtonDown (0)) {
			if(screenRect.Contains(Input.mousePosition)){
				if (OnTap != null) {
					Debug.Log("on tap(mouse)");
					OnTap((Vector2)Input.mousePosition);
				}
				mouseStartPosition = Input.mousePosition;
				isMousePressed = true;
			}
		}
	}
}
