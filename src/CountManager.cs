/*
 * Hides the ad banner and, for any stage other than 0, shows the stage label and rule text. It
 * then counts down 3, 2, 1 with a sound every 0.8 seconds before loading the Main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class CountManager : MonoBehaviour
{

    public GameObject CountText;
	public Text StageText;
	public Text RuleText;
	private int CountNum = 3;

	private AudioSource AS;
	public AudioClip CountClip;

    // Use this for initialization
    void Start()
    {

		if (StageSelect.stageNum != 0) {
			RuleText.text = "请在10秒内完成所有配对！";
			StageText.text = "【Stage" + StageSelect.stageNum + "】";
		}

		AS = GetComponent<AudioSource>();

        StartCoroutine("CountDown");

		if(GameObject.Find("AdmobManager")){
			GameObject.Find("AdmobManager").GetComponent<AdmobManager>().BannerShowHide(1);
		}
    }

	//カウントの数を動的に変更させるモジュール
    IEnumerator CountDown()
    {
		for (int i = 0; i < 3; i++){ 
			AS.PlayOneShot(CountClip);
			CountText.GetComponent<Text>().text = CountNum.ToString("F0");
			yield return new WaitForSeconds(0.8f);
			CountNum--;

			// Trace: the loop shows 3, 2 and 1 in turn, and after the third wait CountNum becomes
			// 0, so Main loads as the loop ends.
			if(CountNum == 0){
				SceneManager.LoadScene("Main");
			}
		}
    }
}
