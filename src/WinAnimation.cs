/*
 * Plays the victory music and, on click, routes the player onward by battle mode. The tutorial is
 * checked first, then friend mode. Otherwise the result flow runs only after the battle's request
 * is sent, and only once per showing, guarded by canClick.
 */
using System;
using UnityEngine;

/// <summary>
/// What gets pressed when the win screen is triggered.
/// </summary>
public class WinAnimation : MonoBehaviour {
    /// <summary>
    /// Rearmed in OnEnable, so each showing of a pooled instance accepts one click.
    /// </summary>
    private bool canClick = true;

    private void Awake() {
        // Awake runs once per object, so a recycled instance does not restart the music here.
        SoundManager.BGM.Play(SoundManager.BGM.Victory, true, false, false);
    }

    private void OnEnable() {
        canClick = true;
    }

    private void OnClick() {
        if (TutorialController.instance) {
            Utils.Hide(TutorialController.instance.Battle1Controller.gameObject);
            TutorialPlotPanel.instance.Init(2);
        } else if (GameManager.instance.BattleMode == "friend") {
            MyObjectPool.instance.Recycle(gameObject);
            BattleManager.instance.Clean();
            SceneController.instance.LoadLevel("Main", "friend");
        } else if (BattleManager.instance.RequestSent) {
			if (canClick) {
				// Cleared first, so later clicks during the same showing do nothing.
				canClick = false;
				switch (GameManager.instance.BattleMode) {
				case "arena":
					{
						MyObjectPool.instance.Recycle(gameObject);
						BattleManager.instance.Clean();
						ArenaResultContainer.instance.Show("win");
						break;
					}
				default:
					{
						if (GameManager.instance.BattleMode == "quest") {
                            // An ID above 0 that is not yet in CompleteCutscene plays the
                            // cutscene, and the result panel opens only when the plot panel is
                            // destroyed.
                            if (GameManager.instance.UserObj.CurrentDungeon.PostCutsceneID > 0) {
								if (!GameManager.instance.UserObj.CompleteCutscene.Contains(GameManager.instance.UserObj.CurrentDungeon.PostCutsceneID)) {
									MyObjectPool.instance.Recycle(gameObject);
									BattleManager.instance.Clean ();
                                    Loader
                                        .plotPanel(GameManager.instance.UIRoot.transform.FindChild("BoundPanel").gameObject,
                                                   () => {
											PlotPanel.instance.OnDestroyCb = () => {
												ResultPanel.instance.Show(BattleManager.instance.CurrentMoney, BattleManager.instance.CurrentStarDust, BattleManager.instance.ExpDrop, () => {});
											};

											PlotPanel.instance.Init(GameManager.instance.UserObj.CurrentDungeon.PostCutsceneID);
										});
									// Skips the result panel below, which the cutscene callback
									// shows instead.
									return;
								}
								
							}
						}

					    // Unity's bool check on self is false once the object is destroyed, so the
					    // callbacks skip recycling and cleaning then.
					    var self = this;
						if (GameManager.instance.BattleMode == "event_sp")
						{
						
							SpecialEventResultPanel.instance
								.Show(BattleManager.instance.CurrentMoney,
								      BattleManager.instance.CurrentStarDust,
								      BattleManager.instance.ExpDrop,
						      		() => {
										if (self) {
									MyObjectPool.instance.Recycle(gameObject);
									BattleManager.instance.Clean();
								}
						});
						} else {
							ResultPanel.instance
							.Show(BattleManager.instance.CurrentMoney,
							      BattleManager.instance.CurrentStarDust,
							      BattleManager.instance.ExpDrop,
								() => {
									if (self) {
										MyObjectPool.instance.Recycle(gameObject);
										BattleManager.instance.Clean();
									}
							});
						}
						break;
					}
					}
				}
			} else {
				// Reached while the request is not yet sent; canClick stays set, so a later click
				// can still go on.
				LoadingPanel.instance.ShowSmall();
			}
		}
	}
