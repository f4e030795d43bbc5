using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class QuestPrepareController
{
    /// <summary>
    /// Builds the team strip the way renderBag builds the bags: the active team first, then the
    /// following ones up to 10, then 1 up to the one before it. teamKeyMapper maps each team ID to
    /// its child index, and the strip ends centred on the active team.
    /// </summary>
    public IEnumerator Render(Action cb)
    {
        ResourceRequest requestTeamPrototype = Resources.LoadAsync<GameObject>("Main/Team");
        yield return requestTeamPrototype;

        Utils.ClearGrid(TeamGrid);
        Teams = new Dictionary<string, GameObject>();
        teamKeyMapper.Clear();

        int activeTeamID = GameManager.instance.UserObj.ActiveTeamID;
        for (int i = activeTeamID - 1; i < 10; i++)
        {
            AddTeam(requestTeamPrototype.asset as GameObject, i + 1);
        }
        for (int i = 0; i < activeTeamID - 1; i++)
        {
            AddTeam(requestTeamPrototype.asset as GameObject, i + 1);
        }

        if (repositionGrid)
        {
            TeamGrid.Reposition();
            repositionGrid = false;
        }

        QuestPanel.LoadedTeamIndex = activeTeamID;
        // Set before centring, so the first centre on the active team does not count as a change.
        ActiveTeamIDBefore = activeTeamID;
        if (teamKeyMapper.ContainsKey(activeTeamID))
        {
            TeamGrid.GetComponent<UICenterOnChild>().CenterOn(TeamGrid.transform.GetChild(teamKeyMapper[activeTeamID]));
        }
        else
        {
            Paint();
            RenderReserve();
        }
        cb();
    }

    void AddTeam(GameObject prototype, int teamID)
    {
        string key = teamID.ToString();
        if (!GameManager.instance.UserObj.OUnit.Teams.ContainsKey(key))
        {
            return;
        }
        GameObject obj = Instantiate(prototype) as GameObject;
        TeamGrid.AddChild(obj.transform);
        obj.name = key;
        obj.GetComponent<TeamInfo>().SetQuestPrepare(GameManager.instance.UserObj.OUnit.Teams[key]);
        SetTeamScrollView(obj);
        teamKeyMapper.Add(teamID, TeamGrid.transform.childCount - 1);
        Teams.Add(key, obj);
    }
}
