/*
 * Locks the aspect ratio of the attached widget or 2D sprite, once at start, by comparing the
 * screen's width-to-height ratio with a target ratio. Start calls Render a single time, so later
 * screen resizes are not followed. The target is the forced ratio when both force fields are
 * positive, else the default 2:3.
 */
using UnityEngine;

public class ContainerAdjust : MonoBehaviour
{
	/// <summary>
	/// Both fields must be positive for the forced ratio to apply; a zero in either falls back to
	/// defaultAspect.
	/// </summary>
	public int forceWidthRatio = 0;
	public int forceHeightRatio = 0;

	float defaultAspect = 2f/3f;

	public void Start()
	{
		Render ();
	}
	void Update() 
	{
	}


	void Render()
	{
		//Variable Battle height & width
		float currentHeight	= 1f*Screen.height;
		float currentWidth	= 1f*Screen.width;
		float currentBattleStartValue = currentWidth/currentHeight;
		float adaptingRatio = 1f;

		if (forceWidthRatio > 0 && forceHeightRatio > 0) {
			// Swaps so the smaller value is the width, giving a portrait ratio, and the public
			// fields keep the swapped values; 16 and 9 become 9:16, ratio 0.5625.
			if(forceWidthRatio > forceHeightRatio) {
				int templ = forceHeightRatio;
				forceHeightRatio = forceWidthRatio;
				forceWidthRatio = templ;
			}
			adaptingRatio = (1f * forceWidthRatio) / forceHeightRatio;
		} else {
			adaptingRatio = defaultAspect;
		}

		if (gameObject.GetComponent<UIWidget>() != null)
		{
			if (currentBattleStartValue > adaptingRatio)
			{
				gameObject.GetComponent<UIWidget>().keepAspectRatio	=	UIWidget.AspectRatioSource.BasedOnHeight;
			}else 
			{
				gameObject.GetComponent<UIWidget>().keepAspectRatio	=	UIWidget.AspectRatioSource.BasedOnWidth;
			}	

			if (forceWidthRatio > 0 && forceHeightRatio > 0) {
				gameObject.GetComponent<UIWidget>().aspectRatio		=	(1f*forceWidthRatio) / forceHeightRatio;
			} else {
				// With no forced ratio, a screen narrower than 2:3, such as 720x1280 at 0.5625,
				// keeps its own ratio and the lock is freed.
				if (currentBattleStartValue > adaptingRatio){
					gameObject.GetComponent<UIWidget>().aspectRatio		=	adaptingRatio;
				} else {
					gameObject.GetComponent<UIWidget>().aspectRatio		=	currentBattleStartValue;
					gameObject.GetComponent<UIWidget>().keepAspectRatio	=	UIWidget.AspectRatioSource.Free;
				}	
			}
		} else if (gameObject.GetComponent<UI2DSprite>() != null) {
			if (currentBattleStartValue > adaptingRatio) {
				gameObject.GetComponent<UI2DSprite>().keepAspectRatio	=	UIWidget.AspectRatioSource.BasedOnHeight;
			} else {
				gameObject.GetComponent<UI2DSprite>().keepAspectRatio	=	UIWidget.AspectRatioSource.BasedOnWidth;
			}	
			
			if (forceWidthRatio > 0 && forceHeightRatio > 0) {
				gameObject.GetComponent<UI2DSprite>().aspectRatio		=	(1f*forceWidthRatio) / forceHeightRatio;
			} else {
				if (currentBattleStartValue > adaptingRatio){
					gameObject.GetComponent<UI2DSprite>().aspectRatio		=	adaptingRatio;
				} else {
					gameObject.GetComponent<UI2DSprite>().aspectRatio		=	currentBattleStartValue;
					gameObject.GetComponent<UI2DSprite>().keepAspectRatio	=	UIWidget.AspectRatioSource.Free;
				}	
			}
		}
	}
}
