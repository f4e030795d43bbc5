/*
 * Keeps downloaded WWW objects in a string-keyed table reachable through a static instance that
 * Awake sets and OnDestroy clears. Save replaces any existing entry for a key, and Get returns
 * null for unknown keys. On destruction every stored object is disposed and the table is dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleKeeper : MonoBehaviour {

    public static AssetBundleKeeper instance;

    private Dictionary<string, WWW> Buffer = new Dictionary<string, WWW>();

    private void Awake()
    {
        instance = this;
    }

    public void Save(string key, WWW value)
    {
        if (Buffer.ContainsKey(key))
        {
            Buffer[key] = value;
        }
        else
        {
            Buffer.Add(key, value);
        }
    }

    public WWW Get(string key)
    {
        if (Buffer.ContainsKey(key))
        {
            return Buffer[key];
        }

        return null;
    }
    
    private void OnDestroy()
    {
        instance = null;

        // 안에 컨텐츠 파기
        if (Buffer != null)
        {
            // Keys are copied into a list first, because assigning through the indexer while
            // enumerating Buffer.Keys would invalidate that enumerator.
            List<string> Keys = new List<string>();

            foreach (string key in Buffer.Keys)
            {
                Keys.Add(key);
            }

            foreach (string key in Keys)
            {
                Buffer[key].Dispose();
                Buffer[key] = null;
            }

            Buffer.Clear();
            Buffer = null;
        }
    }
}
