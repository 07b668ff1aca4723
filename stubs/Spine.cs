// Stand-in for Spine's SkeletonAnimation: it only holds the name of the animation to play.
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour
{
    public string animationName;
}
