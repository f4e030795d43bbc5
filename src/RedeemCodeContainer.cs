/*
 * Drives the redeem-code screen: it lists the redeem types, submits a typed code to the server and
 * fetches a code for a chosen type. Show marks the list dirty and blocks input, and Render
 * rebuilds the bars once before unblocking and showing the container. GetCode fills the header,
 * guide text and guide image for a type, then opens the REDEEM_INNER menu state. Both server calls
 * show a small loading indicator, hide it in their response callback and then update the UI. The
 * static instance is set in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using SimpleJSON;
using System;

public class RedeemCodeContainer: MonoBehaviour
{      
        public static RedeemCodeContainer instance;

        public GameObject Container;
        public UIInput SubmitCodeInput;
        public GameObject InnerContainer;
        public UILabel GetCodeHeaderLabel;
        public UILabel GetCodeLabel;
        public UITable RedeemTypeTable;
        public GameObject GuideImageContainer;
        public UILabel GetCodeGuideLabel;
        /// <summary>
        /// Index into RedeemCodeList for the next bar whose name is set; reset before each rebuild
        /// and advanced once per instantiation callback.
        /// </summary>
        int TypeIndex;

        [HideInInspector]
        public bool MustRender = true;

        void Awake()
        {
                instance = this;
        }

        public void Show()
        {
                MustRender = true;
                // Input stays blocked until Render unblocks it; if MustRender were false here the
                // block would never be lifted.
                LoadingPanel.instance.Block(true);
                Render();
        }

        void Render()
        {
                if (MustRender)
                {
                        TypeIndex = 0;
                        Utils.ClearTable(RedeemTypeTable);
                        for (int i = 0; i < GameManager.instance.GameData.RedeemCodeList.AsArray.Count; i++)
                        {
                                // Names come from TypeIndex rather than i, so each callback takes
                                // the next list entry in the order the callbacks run; with three
                                // entries, the bars get entries 0, 1 and 2.
                                Utils.InstantiateEasy(RedeemTypeTable.gameObject, "Main/Menu/RedeemBar", (GameObject redeemBarObj)=>{
                                        RedeemBar redeemBar = redeemBarObj.GetComponent<RedeemBar>();
                                        redeemBar.UpdateName(GameManager.instance.GameData.RedeemCodeList[TypeIndex].AsString.ToUpper());
                                        TypeIndex++;
                                        RedeemTypeTable.Reposition();
                                });
                        }
                        MustRender = false;
                        LoadingPanel.instance.Block(false);
                        Utils.Show(Container);
                }
        }

        public void SubmitCode()
        {
                LoadingPanel.instance.ShowSmall();
                RequestHelper.sendRequest(ConfigUrl.RedeemCodeSubmit(SubmitCodeInput.value), delegate(JSONNode data) { 
                        LoadingPanel.instance.Hide ();

                        // Any response whose "success" is not true, including a missing field,
                        // gets the failure message.
                        if(data["success"].AsBool) {
                                MessageBoxPanel.instance.Show(Localization.Get("success"), Localization.Get("your_reward_is_in_giftbox"));
                        } else {
                                MessageBoxPanel.instance.Show(Localization.Get("fail"), Localization.Get("cannot_submit_redeem_code"));
                        }
                });
        }

        public void GetCode(string type)
        {
                GetCodeHeaderLabel.text = Localization.Get("get_var_code", type);

                // The type fills both placeholders in the guide text.
                GetCodeGuideLabel.text = Localization.Get("redeem_code_guide", type, type);
                Transform guideTransform = GuideImageContainer.transform;
                foreach(Transform child in guideTransform)
                {
                        // Exactly the guide image whose name equals the type string is shown; if
                        // none matches, all are hidden.
                        if (child.name == type)
                        {
                                Utils.Show(child.gameObject);
                        }
                        else
                        {
                                Utils.Hide(child.gameObject);
                        }
                }

                // Below level 20 the inner view opens with no request, so GetCodeLabel keeps its
                // earlier text; at 20 or above the view opens only after the code arrives.
                if (GameManager.instance.UserObj.Level < 20)
                {
                        MenuPanel.instance.Show(MenuPanel.MenuState.REDEEM_INNER);
                }
                else
                {
                        LoadingPanel.instance.ShowSmall();
                        RequestHelper.sendRequest(ConfigUrl.RedeemCodeGet(type.ToLower()), delegate(JSONNode data) { 
                                LoadingPanel.instance.Hide ();

                                GetCodeLabel.text = data["code"].AsString.ToUpper();
                                MenuPanel.instance.Show(MenuPanel.MenuState.REDEEM_INNER);
                        });                        
                }
        }

        void OnDestroy()
        {
                instance = null;
        }
}
