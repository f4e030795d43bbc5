using UnityEngine;

/// <summary>
/// Runs onClick when the object is clicked, handing Parameters to the called method in order;
/// a parameter with no value given is the clicked object.
/// </summary>
public class UIOnClick : MonoBehaviour
{
	public EventDelegate onClick = new EventDelegate();
	public Object[] Parameters = new Object[0];

	void OnClick()
	{
		EventDelegate.Parameter[] parameters = onClick.parameters;
		for (int i = 0; i < parameters.Length; i++)
		{
			parameters[i].obj = i < Parameters.Length ? Parameters[i] : gameObject;
		}
		onClick.Execute();
	}
}
