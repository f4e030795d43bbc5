/*
 * Shows another player's profile and up to five team members, with buttons to fight, remove,
 * favorite and message. Show fills the labels and button states, starts LoadImage, and navigates
 * to the UserInfo page. LoadImage keeps the loader open until every sprite has loaded. Remove and
 * Favorite send server requests. Favorite flips the local flag and restyles the button only after
 * the server answers. UserInfoUnit stores each slot's JSON so a click opens the matching character
 * or unit info.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;
using GlobalEnum;

public class UserInfoPanel : MonoBehaviour
{
  public static UserInfoPanel instance;
  public GameObject Container;
  public UI2DSprite Background;
  public UISprite Flag;
  public UILabel NameLabel;
  public UILabel IDLabel;
  public GameObject TextBox;
  public UILabel DescriptionLabel;
  public UI2DSprite[] UnitSprites;
  public UIButton ButtonRemove;
  public UIButton ButtonFight;
  public UIButton ButtonFavorite;
  public UIButton ButtonMessage;
  private long CurrentID;
  private bool CurrentIsFavorite;
  void Awake()
  {
    instance = this;
  }
  /// <summary>
  /// Fight is enabled only for a friend who can fight. For friends, messaging is disabled. For
  /// non-friends, the remove, favorite and message buttons are hidden.
  /// </summary>
  public void Show(long ID, string Country, int Level, string Name, string Description, bool isFriend, bool CanFight,
      bool isFavorite, JSONArray Units, int CharacterPosition)
  {
    Background.bottomAnchor.Set(GameObject.FindGameObjectWithTag("MenuBarContainerBackground").transform, 1, 0);
    Background.topAnchor.Set(GameObject.FindGameObjectWithTag("NavigationPanelBackground").transform, 1, 0);
    Background.ResetAndUpdateAnchors();
    CurrentID = ID;
    CurrentIsFavorite = isFavorite;
    Utils.Show(Container);
    Flag.spriteName = Country;
    NameLabel.text = Localization.Get("lv") + Level.ToString() + " " + Name;
    IDLabel.text = "ID " + ID.ToString();
    // An empty or null description hides the whole text box.
    if (String.IsNullOrEmpty(Description))
      Utils.Hide(TextBox);
    else
      DescriptionLabel.text = Description;
    ButtonFight.isEnabled = isFriend && CanFight;
    if (isFriend)
      ButtonMessage.isEnabled = false;
    else
      Utils.Hide(new GameObject[] { ButtonRemove.gameObject, ButtonFavorite.gameObject, ButtonMessage.gameObject });
    Render();
    StartCoroutine(LoadImage(Units, CharacterPosition));
    Navigation.instance.GoTo(Navigation.GamePage.UserInfo);
    Navigation.instance.setLabel(Localization.Get("user_information"));
    if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
    {
      GoogleAnalyticsV4.instance.LogScreen("FriendInfo");
    }
  }
  /// <summary>
  /// Reads slots 0–4; slot CharacterPosition is the player character, the rest are units. sum
  /// counts loads started and each load's callback increments progress. With three filled slots the
  /// loop waits frame by frame until progress reaches 3. With all slots empty sum is 0 and the
  /// loader hides at once.
  /// </summary>
  private IEnumerator LoadImage(JSONArray Units, int CharacterPosition)
  {
    int sum = 0;
    int progress = 0;
    for (int i = 0; i < 5; i++)
    {
      JSONClass unitData = Units[i].AsObject;
      if (unitData != null)
      {
        if (i == CharacterPosition)
        {
          UnitSprites[i].transform.GetChild(1).GetComponent<UserInfoUnit>().SetData(GlobalEnum.MaterialType.CHARACTER, unitData);
          // Builds the character from the slot's gender, race_id and job_id so its idle sprite can
          // load.
          Character character = new Character(
              GlobalEnum.GenderExtensions.Parse(unitData["gender"].Value),
              unitData["race_id"].AsInt,
              unitData["job_id"].AsInt
              );
          GameManager.instance.UserObj.Character.SetShadow(
              UnitSprites[i].transform.GetChild(0).GetComponent<UISprite>()
              );
          sum++;
          StartCoroutine(UnitSprites[i].gameObject.GetComponent<SpriteHelper>().LoadCharacterIdle(character, () => progress++));
        }
        else
        {
          UnitSprites[i].transform.GetChild(1).GetComponent<UserInfoUnit>().SetData(GlobalEnum.MaterialType.UNIT, unitData);
          // Units are looked up in the local UnitData table by the slot's unit_id.
          UnitData unit = GameManager.instance.UnitData[unitData["unit_id"].AsInt];
          unit.SetShadow(
              UnitSprites[i].transform.GetChild(0).GetComponent<UISprite>()
              );
          sum++;
          StartCoroutine(UnitSprites[i].gameObject.GetComponent<SpriteHelper>().LoadUnitIdle(unit, () => progress++));
        }
      }
      else
        Utils.Hide(UnitSprites[i].gameObject);
    }
    while (progress < sum)
      yield return null;
    LoadingPanel.instance.Hide();
  }
  private void Render()
  {
    UILabel ButtonFavoriteLabel = ButtonFavorite.transform.GetChild(0).GetComponent<UILabel>();
    // A favorited friend gets the red button, and Remove is disabled until unfavorited.
    if (CurrentIsFavorite)
    {
      ButtonFavorite.normalSprite = "button_130x80_red";
      ButtonFavorite.pressedSprite = "button_130x80_red_down";
      ButtonFavoriteLabel.color = Color.white;
      ButtonFavoriteLabel.BBCodeBold = true;
      ButtonFavoriteLabel.text = Localization.Get("remove_favorite");
      ButtonRemove.isEnabled = false;
    }
    else
    {
      ButtonFavorite.normalSprite = "button_130x80_white";
      ButtonFavorite.pressedSprite = "button_130x80_white_down";
      ButtonFavoriteLabel.color = Color.black;
      ButtonFavoriteLabel.BBCodeBold = false;
      ButtonFavoriteLabel.text = Localization.Get("add_to_favorite");
      ButtonRemove.isEnabled = true;
    }
  }
  public void Hide()
  {
    Utils.Hide(Container);
    GameObject.Destroy(this.gameObject);
  }
  public void Remove()
  {
    SoundManager.SFX.Play(SoundManager.SFX.OK);
    LoadingPanel.instance.ShowSmall();
    // The body's "json" field holds a JSON array string with this player's ID. On success the
    // panel navigates back and the loader closes.
    RequestHelper.sendRequest(ConfigUrl.friend_remove, (JSONNode data) =>
    {
      RemoveLoading();
      GoogleAnalyticsV4.instance.LogEvent("Friend", "Remove", "FriendInfoRemove", 1);
    }
    , new JSONClass {
                    { "json", new JSONArray {
                        { CurrentID.ToString()}
                    }.ToString() }});
  }
  private void RemoveLoading()
  {
    Navigation.instance.BackButton();
    LoadingPanel.instance.Hide();
  }
  public void Fight()
  {
    LoadingPanel.instance.ShowSmall();
    SoundManager.SFX.Play(SoundManager.SFX.OK);
    GameManager.instance.BattleMode = "friend";
    GameManager.instance.lastFightedFriendID = CurrentID;
    GameManager.instance.LoadBattle();
    GoogleAnalyticsV4.instance.LogEvent("Friend", "Battle", "FriendBattle", 1);
  }
  public void Favorite()
  {
    SoundManager.SFX.Play(SoundManager.SFX.OK);
    LoadingPanel.instance.ShowSmall();
    RequestHelper.sendRequest(
        ConfigUrl.friend_favorite(CurrentID),
        (JSONNode data) =>
        {
          SendFavoriteRequestComplete();
          if (PlayerPrefs.GetInt("NewUserFirstTime", 0) == 0)
          {
            GoogleAnalyticsV4.instance.LogScreen("FriendFavorite");
          }
          GoogleAnalyticsV4.instance.LogEvent("Friend", "Favorite", "FriendFavorite", 1);
        }
    );
  }
  private void SendFavoriteRequestComplete()
  {
    // The flag flips only in the success callback, so the button style follows the server's
    // accepted state.
    this.CurrentIsFavorite = !(this.CurrentIsFavorite);
    Render();
    LoadingPanel.instance.Hide();
  }
  void OnDestroy()
  {
    instance = null;
  }
}

/// <summary>
/// Sits on each team slot's second child. LoadImage fills it so a click opens that member's
/// details.
/// </summary>
public class UserInfoUnit : MonoBehaviour
{

    [HideInInspector]
    public GlobalEnum.MaterialType mType;
    public JSONClass mData;

    public void SetData(MaterialType type, JSONClass data)
    {
        mType = type;
        mData = data;
    }

    /// <summary>
    /// CHARACTER opens character info for a Friend.Avatar built from the slot JSON. UNIT passes the
    /// JSON to LoadUnitInfo.
    /// </summary>
    void OnClick()
    {
        switch (mType)
        {
            case MaterialType.CHARACTER:
                GameManager.instance.LoadCharacterInfo(new Friend.Avatar(mData));
                break;

            case MaterialType.UNIT:
                GameManager.instance.LoadUnitInfo(mData);
                break;
        }
    }
}
