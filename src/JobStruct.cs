/*
 * Holds every job template keyed by its id as a string, built from a JSON object whose keys are
 * those ids; the int lookup converts to string, and an unknown id throws.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public struct JobStruct
{
    public Dictionary<string, JobData> ByID;

    public JobStruct(JSONNode data)
    {
        ByID = new Dictionary<string, JobData>();

        foreach (string id in data.AsObject.Keys)
        {
            ByID.Add(id, new JobData(data[id]));
        }
    }

    public JobData get(int id)
    {
        return get(id.ToString());
    }

    public JobData get(string id)
    {
        if (ByID.ContainsKey(id))
        {
            return ByID[id];
        }
        // An unknown id throws rather than giving back a default struct.
        throw new UnityException("Cannot find job data for id:" + id);
    }

    /// <summary>
    /// The job's name as the player's character is called: male or female.
    /// </summary>
    public string GetJobName(string id)
    {
        return get(id).JobName(GameManager.instance.UserObj.Character.Gender);
    }
}
