using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Persists across scenes; LoadLevel waits out the fade, then loads the scene.
/// </summary>
public class FadeManager : MonoBehaviour
{
	public static FadeManager Instance;

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void LoadLevel(string scene, float interval)
	{
		StartCoroutine(Fade(scene, interval));
	}

	IEnumerator Fade(string scene, float interval)
	{
		yield return new WaitForSeconds(interval);
		SceneManager.LoadScene(scene);
	}
}
