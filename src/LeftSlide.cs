/*
 * Logs the attached UILabel's hasVertices flag to the console every frame.
 */
using UnityEngine;

public class LeftSlide : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        Debug.Log(gameObject.GetComponent<UILabel>().hasVertices);
    }
}
