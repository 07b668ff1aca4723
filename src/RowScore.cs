/*
 * Holds a leaderboard row's avatar sprite and position, name and score labels.
 */
using UnityEngine;

public class RowScore : MonoBehaviour {
	
	public dfWebSprite	RemoteAvatar;
	public dfLabel 		PositionLabel;
	public dfLabel 		NameLabel;
	public dfLabel 		ScoreLabel;
}
