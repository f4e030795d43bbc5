using UnityEngine;

/// <summary>
/// Kunai rotation.
/// </summary>
public class KunaiRotation : MonoBehaviour
{
	public float xSpeed;
	public float ySpeed;
	public float zSpeed;
	
	// Use this for initialization
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
		// Rotate
		transform.Rotate(xSpeed * Time.deltaTime, ySpeed * Time.deltaTime, zSpeed * Time.deltaTime);
	}
}
