/*
 * Opens UI panels by instantiating prefabs under the UI root and, once each instance is ready,
 * anchoring it, setting its depth above a parent panel and then calling an optional callback. The
 * team panel also takes thumbnail arrays from an open prepare panel before it is shown.
 */
using System;
using System.Linq;
using UnityEngine;

public class Loader : MonoBehaviour
{
    public static void teamPanel(GameObject parent, Action cb) {
        Utils.InstantiateEasy(GameManager.instance.UIRoot, "Main/TeamPanel", (GameObject Panel) => {
            UIPanel uiPanel = Panel.GetComponent<UIPanel>();
            Navigation.instance.BringToFront(uiPanel);
            uiPanel.SetAnchor(GameObject.FindGameObjectWithTag("ContainerExcludeMenuAndNavigate"), 0, 0, 0, 0);
            // Depth is one above the parent's panel so it draws on top of it; the parent must be
            // non-null and carry a UIPanel.
            uiPanel.depth = parent.GetComponent<UIPanel>().depth + 1;
            if (PreparePanel.instance)
            {
                TeamPanel.instance.TeamManage.aJobThumbnail = Utils.Merge(TeamPanel.instance.TeamManage.aJobThumbnail, PreparePanel.instance.Prepare.aJobThumbnail);
                TeamPanel.instance.TeamManage.aUnitThumbnail = Utils.Merge(TeamPanel.instance.TeamManage.aUnitThumbnail, PreparePanel.instance.Prepare.aUnitThumbnail);
            }
            TeamPanel.instance.Show();
            // The scroll view sits one step higher, so with a parent depth of 3 the panel gets 4
            // and the scroll view 5.
            TeamPanel.instance.TeamManage.TeamScrollView.GetComponent<UIPanel>().depth = parent.GetComponent<UIPanel>().depth + 2;

            if(cb != null) {
                cb();
            }

            return;
        });
    }

    public static void preparePanel(GameObject parent, Action cb) {
        Utils.InstantiateEasy(GameManager.instance.UIRoot, "Main/PreparePanel", (GameObject Panel) => {
            UIPanel uiPanel = Panel.GetComponent<UIPanel>();
            Navigation.instance.BringToFront(uiPanel);
            uiPanel.SetAnchor(GameObject.FindGameObjectWithTag("ContainerExcludeMenuAndNavigate"), 0, 0, 0, 0);
            uiPanel.depth = parent.GetComponent<UIPanel>().depth + 1;

            if(cb != null) {
                cb();
            }

            return;
        });
    }

    public static void plotPanel(GameObject parent, Action cb) {
        Utils.InstantiateEasy(GameManager.instance.UIRoot, "Quest/PlotPanel", (GameObject Panel) => {
            UIPanel uiPanel = Panel.GetComponent<UIPanel>();
            uiPanel.SetAnchor(GameObject.FindGameObjectWithTag("SizeReferenceContainer"), 0, 0, 0, 0);
            // A null parent gives depth 1; otherwise it is the parent depth plus one, capped at
            // 98, so a parent at 98 still yields 98.
            uiPanel.depth = Mathf.Min(98, parent == null ? 1 : parent.GetComponent<UIPanel>().depth + 1);

            if(cb != null) {
                cb();
            }

            return;
        });
    }
}
