using UnityEngine;

/// <summary>
/// Sits on an item inside a vertical scroll view that is itself a page of a horizontal one: each
/// drag goes to one of the two, the one along whose axis the drag started.
/// </summary>
public class UIDragScrollViewOneAxisAtATime : MonoBehaviour
{
	public UIScrollView horizontalScrollView;
	public UIScrollView verticalScrollView;

	// The scroll view taking the current drag; null until the drag's first move.
	private UIScrollView dragging;

	void OnPress(bool isPressed)
	{
		dragging = null;
	}

	void OnDrag(Vector2 delta)
	{
		if (dragging != null)
		{
			return;
		}
		dragging = Mathf.Abs(delta.x) >= Mathf.Abs(delta.y) ? horizontalScrollView : verticalScrollView;
		if (dragging != null && dragging.onDragStarted != null)
		{
			dragging.onDragStarted();
		}
	}
}
