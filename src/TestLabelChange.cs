/*
 * Logs a UILabel's text on Awake, then again whenever Update finds it different from the last
 * logged value. With LogAnchor set, it also snapshots the four anchors and logs each one's target
 * object and its absolute and relative offsets.
 */
using UnityEngine;

public class TestLabelChange : MonoBehaviour {
  public bool LogAnchor;

  private string Current;
  private UIRect.AnchorPoint Top;
  private UIRect.AnchorPoint Bottom;
  private UIRect.AnchorPoint Left;
  private UIRect.AnchorPoint Right;

  void Awake() {
		Current = GetComponent<UILabel>().text;
    Debug.Log(Current);
    if (LogAnchor) {
      Top = GetComponent<UILabel>().topAnchor;
      Bottom = GetComponent<UILabel>().bottomAnchor;
      Left = GetComponent<UILabel>().leftAnchor;
      Right = GetComponent<UILabel>().rightAnchor;

      // Every anchor needs a target, because the log line reads target.gameObject.
      new System.Collections.Generic.List<UIRect.AnchorPoint>(){Top, Bottom, Left, Right}.ForEach((each)=>{Debug.Log(string.Format("Object:{0} ABS:{1} REL:{2}", each.target.gameObject, each.absolute, each.relative));});
    }
  }
	void Update () {
		if (GetComponent<UILabel>().text != Current) {
			Current = GetComponent<UILabel>().text;
			Debug.Log(Current);
		}
    // With LogAnchor on, all four anchors are logged every frame whether or not they changed; the
    // comparisons only refresh the cached copies.
    if (LogAnchor) {
      if (GetComponent<UILabel>().topAnchor != Top) {
        Top = GetComponent<UILabel>().topAnchor;
      }
      if (GetComponent<UILabel>().bottomAnchor != Bottom) {
        Bottom = GetComponent<UILabel>().bottomAnchor;
      }
      if (GetComponent<UILabel>().leftAnchor != Left) {
        Left = GetComponent<UILabel>().leftAnchor;
      }
      if (GetComponent<UILabel>().rightAnchor != Right) {
        Right = GetComponent<UILabel>().rightAnchor;
      }
      new System.Collections.Generic.List<UIRect.AnchorPoint>(){Top, Bottom, Left, Right}.ForEach((each)=>{Debug.Log(string.Format("Object:{0} ABS:{1} REL:{2}", each.target.gameObject, each.absolute, each.relative));});
    }
	}
}
