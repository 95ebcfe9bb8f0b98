using UnityEngine;

public class GameDirector : MonoBehaviour
{
	// The round's time in seconds, read by Result; lower is better.
	public static float score;
}
