/*
 * Builds the stage menu. It reads the highest unlocked stage from PlayerPrefs (default 1),
 * activates the buttons up to that stage, labels each one and wires it to PushStageBtn. Stage 1
 * fades to Tutorial, and every other stage loads Count directly. Either way the chosen stage goes
 * into the static stageNum, which CountManager reads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class StageSelect : MonoBehaviour
{
	public static int stageNum;
	public static int ClearedStageNum = 0;

	public GameObject Btns;
  
    private AudioSource AS;
	public AudioClip BtnClip;

    void Start()
    {
        ClearedStageNum = PlayerPrefs.GetInt("ClearedStageNum", 1);
        for (int i = 1; i < Btns.transform.childCount +1; i++)
        {
			// Children are looked up by the names "1", "2" and so on, so every index up to
			// childCount needs a child with that name.
			GameObject obj = Btns.transform.FindChild(i + "").gameObject;
			Button btn = Btns.transform.FindChild(i + "").GetComponent<Button>();
			Text btnText = btn.transform.Find("Text").GetComponent<Text>();

			// Buttons above ClearedStageNum keep whatever active state the scene gives them.
			if (ClearedStageNum >= i) {
				obj.SetActive (true);
			}

			btnText.text = i.ToString("F0"); //forの繰り返しの数を表示します

			int btnN = i;  //これをしないと正しい値がイベントの数に送られない
			btn.onClick.AddListener (delegate {
				PushStageBtn (btnN);
			});                 
        }

		AS = GetComponent<AudioSource>();

		if(GameObject.Find("AdmobManager")){
			GameObject.Find("AdmobManager").GetComponent<AdmobManager>().BannerShowHide(0);
		}
    }

	public void PushStageBtn(int key){
		if (key == 1) {
			AS.PlayOneShot(BtnClip);
			FadeManager.Instance.LoadLevel("Tutorial", 0.2f);
			stageNum = key;
		} 

		else
		{
			AS.PlayOneShot(BtnClip);
			// LoadScene finishes in a later frame, so setting stageNum after this call still comes
			// before CountManager reads it.
			SceneManager.LoadScene ("Count");
			stageNum = key;
		}


	}

	public void PushUIBtn(int key){
		AS.PlayOneShot(BtnClip);
		FadeManager.Instance.LoadLevel("Title", 0.2f);
	}
}
