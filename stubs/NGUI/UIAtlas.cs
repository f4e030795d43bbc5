// Stand-in for NGUI (a Unity UI plug-in): UIAtlas, the sprite sheet that UISprites draw from.
// Written from the game's calls; not NGUI's code. The game only hands atlases around.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
