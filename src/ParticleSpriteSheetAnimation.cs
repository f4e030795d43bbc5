/*
 * Animates a sprite sheet on this object's renderer by moving the material's texture offset across
 * a uvX by uvY grid at fps frames per second, for circle passes. Awake shows the top-left cell and
 * scales the texture to one cell.
 */
using UnityEngine;

public class ParticleSpriteSheetAnimation : MonoBehaviour {
  
  public int uvX = 4;
  public int uvY = 4;
  public float fps = 24;
  public int circle = 1;

  private int currentIndex = 0;
  private int currentCircle = 1;
  private float startTime;
  private Material material;

  void Awake() {
    startTime = Time.time;
    material = gameObject.GetComponent<Renderer>().material;
    Vector2 uvPerImg = new Vector2(1f/uvX, 1f/uvY);
    int gridRow = 0;
    int gridColumn = 0;
    // Offsets count from the bottom, so the top row sits at y 1 minus one cell height: 0.75 on a 4
    // by 4 sheet.
    Vector2 currentUVOffset = new Vector2(gridRow * uvPerImg.x, 1 - uvPerImg.y - gridColumn * uvPerImg.y);
    material.SetTextureOffset("_MainTex", currentUVOffset);
    material.SetTextureScale ("_MainTex", uvPerImg);
  }

	void Update () {
    int index = Mathf.FloorToInt((Time.time - startTime) * fps);
    // With 16 cells, index 0..15 gives cycle 1 and 16 gives 2; once past circle cycles the last
    // cell shown stays.
    currentCircle = Mathf.FloorToInt(index*1.0f/(uvX*uvY)) + 1;
    if (currentCircle <= circle) {
      // The material is touched only when the visible cell changes, not every frame.
      if(index % (uvX*uvY) != currentIndex) {
        currentIndex = index % (uvX*uvY);
        Vector2 uvPerImg = new Vector2(1f/uvX, 1f/uvY);
        int gridRow = index%uvX;
        int gridColumn = index/uvX;
        Vector2 currentUVOffset = new Vector2(gridRow * uvPerImg.x, 1 - uvPerImg.y - gridColumn * uvPerImg.y);
        material.SetTextureOffset("_MainTex", currentUVOffset);
        material.SetTextureScale ("_MainTex", uvPerImg);
      }
    }
	}

}
