// Stand-in for NGUI's UISprite: a widget naming the atlas sprite it shows.
using UnityEngine;

public class UISprite : MonoBehaviour
{
    public string spriteName = string.Empty;
}
