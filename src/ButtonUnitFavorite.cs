using UnityEngine;

/// <summary>
///   Represents a button to favorite a unit
/// </summary>
public class ButtonUnitFavorite : MonoBehaviour {
  /// <summary>
  ///   Associated unit storage id
  /// </summary>
  public int UnitStorageID;

  /// <summary>
  ///   Called when button is clicked
  /// </summary>
  private void OnClick() {
    // Show the loading overlay
    LoadingPanel.instance.ShowSmall();

    // Tell the server we want to toggle the unit's favorite status
    RequestHelper.sendRequest(ConfigUrl.GetUnitToggleFavorite(UnitStorageID), UpdateUnitFavorite);
  }

  /// <summary>
  ///   Called when the server responds with the unit favorite status
  /// </summary>
  /// <param name="data">Callback parameters from the server in JSON convertible format</param>
  private void UpdateUnitFavorite(SimpleJSON.JSONNode data) {
    // This is the favorite status for the unit
    bool favorite = data["favorite"].AsBool;

    // Update the local user data
    GameManager.instance.UserObj.OUnit.Unit(UnitStorageID).IsFavorite = favorite;

    // Set the sprite to match the local status
    gameObject.GetComponent<UISprite>().spriteName = favorite ? "unit_fav_yes" : "unit_fave_no";

    // Hide the overlay
    LoadingPanel.instance.Hide();

    // Analytics
    if (PlayerPrefs.GetInt ("NewUserFirstTime", 0) == 0) {
      // Logged only while the NewUserFirstTime preference is 0 or unset. The same check guards the
      // screen log in ConfigUrl.CharacterRaceSelectAndJob. The local flag and sprite are already
      // set by this point, so the analytics call cannot hold them back.
      GoogleAnalyticsV4.instance.LogScreen ("UnitFavorite");
    }
  }
}
