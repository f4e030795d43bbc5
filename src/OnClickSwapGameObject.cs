/*
 * Each click hides the current object in aGameObj and shows the next one, wrapping from the last
 * back to the first.
 */
using UnityEngine;

public class OnClickSwapGameObject : MonoBehaviour {
   
    public GameObject[] aGameObj;
    int CurrentIndex = 0;

    void OnClick()
    {
        if (aGameObj.Length < 1) return;
        // Hiding and setting CurrentIndex
        int OldIndex = CurrentIndex;
        // With three objects the index goes 0, 1, 2, 0.
        if (CurrentIndex < aGameObj.Length - 1)        
            CurrentIndex += 1;
        else CurrentIndex = 0;

        // Hiding and Showing
        Utils.Hide(aGameObj[OldIndex]);
        Utils.Show(aGameObj[CurrentIndex]);
    }
}
