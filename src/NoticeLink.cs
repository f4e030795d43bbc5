/*
 * Shows a link as an underlined, colored label and opens it when clicked.
 */
using UnityEngine;

public class NoticeLink : MonoBehaviour {

  public UILabel Label;

  private string Link;

  void OnClick () {
    Application.OpenURL(Link);
  }

  public void SetLink(string link) {
    Label.text = "[u][8B008B]"+link+"[-][/u]";
    Link = link;
  }

}
