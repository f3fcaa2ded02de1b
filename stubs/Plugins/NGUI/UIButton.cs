// Stand-in for NGUI's UIButton: marks a clickable widget; its clicks reach the game through UIEventListener.
using UnityEngine;

public class UIButton : MonoBehaviour
{
}
