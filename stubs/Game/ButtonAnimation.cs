// Stand-in for the game's ButtonAnimation: the hover/press animation on its buttons (drawing only, so nothing here).
using UnityEngine;

public class ButtonAnimation : MonoBehaviour
{
}
