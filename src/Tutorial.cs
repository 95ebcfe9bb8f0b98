/*
 * Shows the tutorial screen, calls the ad manager's BannerShowHide with 1 when one is found,
 * reveals the OK button after ten seconds and loads Count when pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Tutorial : MonoBehaviour
{

    public GameObject OKBtn;

    void Start()
    {
        Invoke("ShowBtn", 10.0f);

        if (GameObject.Find("AdmobManager"))
        {
            GameObject.Find("AdmobManager").GetComponent<AdmobManager>().BannerShowHide(1);
        }
    }

    void ShowBtn()
    {
        OKBtn.SetActive(true);
    }

    public void PushUIBtn()
    {
        SceneManager.LoadScene("Count");
    }

}
