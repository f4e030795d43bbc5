using UnityEngine;

/// <summary>
/// Marker component on comic page prefab instances.
/// </summary>
public class KomaObject : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
