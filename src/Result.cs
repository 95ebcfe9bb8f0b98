/*
 * Runs the result screen after a run: it shows the time, saves it as the new best when it is lower
 * than the stored best, and places a ranking rod at the player's percentile fetched from a ranking
 * server. Start calls SetScores before SetRanking, because SetRanking compares the just-updated
 * BestScore with the last posted score kept in PlayerPrefs. A new best between 1 and 90 seconds is
 * posted and then its rank is pulled. An already posted best is pulled once per process, guarded
 * by the static PullRankFlag, and later visits reuse the rank cached in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

using System;
using System.Collections.Generic;

public class Result : MonoBehaviour
{

    public Text scoreText;
    public Text BestScoreText;
    float BestScore;
    public GameObject NewText;
    public GameObject NewRecordEffect;

    public GameObject RankImg;
    public GameObject rankingRod;
    public GameObject RodSideText;
    public GameObject LoadingObjs;

    /// <summary>
    /// Static, so it survives scene reloads; it is set when the first rank request starts and is
    /// never reset here.
    /// </summary>
    static bool PullRankFlag = false;

    /// <summary>
    /// Percentile the rod shows; 100 puts the rod at the bottom of the bar, and lower values are
    /// better.
    /// </summary>
    float RankNum = 100f;

    /// <summary>
    /// Best times above this many seconds are not posted.
    /// </summary>
    float PostMaxNum = 90f;

    AudioSource AS;
    public AudioClip BtnClip;

    public Button RetryBtn;
    public Button OutBtn;

    /// <summary>
    /// Static count of results without a new record, kept across scene loads.
    /// </summary>
    static int instNum = 0;

    // Use this for initialization
    void Start()
    {
        AS = this.gameObject.GetComponent<AudioSource>();

        // 555 acts as the best when nothing is stored, so any first finished run below it counts
        // as a record.
        BestScore = PlayerPrefs.GetFloat("BestScore", 555.0f);

        SetScores();

        SetRanking();

        if (GameObject.Find("AdmobManager"))
        {
            GameObject.Find("AdmobManager").GetComponent<AdmobManager>().BannerShowHide(0);
        }
    }

    void SetScores()
    {

        scoreText.text = "Time：" + GameDirector.score.ToString("F2") + "s";

        // Lower times are better, so a smaller score is a new record.
        if (GameDirector.score < BestScore)
        {
            // The old best is kept so PostRankData can send both values.
            PlayerPrefs.SetFloat("PreBestScore", BestScore);
            BestScore = GameDirector.score;
            

            PlayerPrefs.SetFloat("BestScore", BestScore);

            NewText.SetActive(true);
            NewRecordEffect.SetActive(true);

            RetryBtn.enabled = false;
            OutBtn.enabled = false;

            // せっかく新記録が出たら➣を表示した瞬間以降タップが有効ありませえん
            Invoke("TrueRetryBtn", 2.0f);

        }
        else
        {
            instNum = instNum + 1;


            // Shows an interstitial on the 4th, 8th, 12th and later results without a record.
            if (instNum % 4 == 0)
            {
                if (GameObject.Find("AdmobManager"))
                {
                    GameObject.Find("AdmobManager").GetComponent<AdmobManager>().InsteShow();
                }
            }
        }

        BestScoreText.text = "BEST：" + BestScore.ToString("F2") + "s";

        PlayerPrefs.Save();
    }

    void SetRanking()
    {

        if (PlayerPrefs.GetFloat("PostDoneScore", 0.0f) != BestScore)   //2. ベスト更新時 1<=temp<=90のときのみ ポストおよびランキング情報の受信
        {
            if (BestScore >= 1.0f && BestScore <= PostMaxNum)
            {
                StartCoroutine(PostRankData());
            }
            else   //投稿対象外なら他のランキングも同時に受信しない
            {
                SetRod();
            }
        }
        else
        {

            if (PullRankFlag == true)　 //3.1.っとベスト更新時ただし既投稿. すでに受信処理中なのでfalse.
            {
                RankNum = PlayerPrefs.GetFloat("RankNum", 100.0f);
                SetRod();
            }
            else //3. おそらくロード時 受信
            {
                PullRankFlag = true;
                // Passes the best in hundredths of a second, the same unit PostRankData sends.
                StartCoroutine("PullRankData", BestScore * 100);
            }
        }
    }

    void SetRod()
    {
        RankImg.SetActive(true);
        LoadingObjs.SetActive(false);

        // Times at or below 1 s or at or above PostMaxNum are never posted, so they get fixed
        // ranks instead of a server value.
        if (BestScore <= 1.0f)
        {
            RankNum = 0.1f;
        }
        else if (BestScore >= PostMaxNum)
        {
            RankNum = 100f;
        }

        float ImgSizeY = RankImg.GetComponent<SpriteRenderer>().bounds.size.y;

        // rankingRodを移動させる  ロッドは-0.38〜0.58が有効範囲
        float RodMoveRK = (100f - RankNum) * 0.01f;
        // Maps rank to a fraction of the image height: rank 100 gives -0.38, rank 25 gives
        // RodMoveRK 0.75 and -0.38 + 0.72 = 0.34, and rank 0.1 gives about 0.579.
        float RodMoveHeight = -0.38f + 0.96f * RodMoveRK;
        rankingRod.transform.position = new Vector2(rankingRod.transform.position.x, ImgSizeY * RodMoveHeight);

        // ロッドの値を書き換える
        RodSideText.GetComponent<Text>().text = RankNum.ToString("F1") + "%";


        // Ranks of 100 and above are shown as whole numbers, and a zero rank is shown as 0.1%.
        if (RankNum >= 100)
        {
            RodSideText.GetComponent<Text>().text = RankNum.ToString("F0") + "%";
        }
        if (RankNum == 0)
        {
            RodSideText.GetComponent<Text>().text = "0.1%";
        }
    }

    // 投稿する・HTTP POST する
    IEnumerator PostRankData()
    {
        // Stored best in hundredths of a second, turned into a whole-number string by F0.
        float PostBestScore = PlayerPrefs.GetFloat("BestScore", 61.0f) * 100;
        string bestStr = PostBestScore.ToString("F0");

        float PostPreBestScore = PlayerPrefs.GetFloat("PreBestScore", 61.0f) * 100;
        string preBestStr = PostPreBestScore.ToString("F0");

        // PreBestScore is sent as 0 until some post has been recorded as done.
        if (PlayerPrefs.GetFloat("PostDoneScore", 0.0f) == 0.0f)
        {
            preBestStr = "0";

        }

        string url = "http://ranking.example/pairRanking/times/add"; // 固定でいい...
        WWWForm wwwForm = new WWWForm(); // WWW用のフォームを用意
        wwwForm.AddField("BestScore", bestStr); // フォームにデータを追加する
        wwwForm.AddField("PreBestScore", preBestStr); // フォームにデータを追加する

        WWW www = new WWW(url, wwwForm); // 投げる
        yield return www;

        //ローカルでも使われたのでこの位置に入れておく
        yield return new WaitForSeconds(2.0f);


        // PostDoneScore changes only when the server answers postResult true, so otherwise the
        // next visit to this screen posts the same best again.
        if (www.error == null)
        {
            var o = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;

            //"postResult" が "true" だったら...
            if (Convert.ToString(o["postResult"]) == "true")
            {
                PlayerPrefs.SetFloat("PostDoneScore", BestScore);
            }

        }

        //都度ランキングを受け取るからこっちへ移動かな
        StartCoroutine("PullRankData", PostBestScore);
    }

    // ランキングデータを受信する
    IEnumerator PullRankData(float PostBestScore)
    {
        string url2 = "http://ranking.example/pairRanking/times/?best=" + PostBestScore;
        WWW www = new WWW(url2);
        yield return www;



        if (www.error == null)
        {
            var o = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;

            // Cached so later results with the same best can reuse it without a request.
            RankNum = Convert.ToSingle(o["rank"]);

            PlayerPrefs.SetFloat("RankNum", RankNum);

            SetRod();
        }
        else
        {
            Debug.Log("失败:" + www.error);
            // RankImg is not activated on failure; the loading text is replaced with an error
            // message and its LoadingImg child is hidden.
            LoadingObjs.GetComponent<Text>().text = "未能获取排名信息。\n请过段时间再重新尝试。";
            LoadingObjs.transform.FindChild("LoadingImg").gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Re-enables both buttons, two seconds after a new record is shown.
    /// </summary>
    void TrueRetryBtn()
    {
        RetryBtn.enabled = true;
        OutBtn.enabled = true;
    }

    /// <summary>
    /// Key 0 fades to Title, key 1 loads Count directly, and any other key only plays the sound.
    /// </summary>
    public void PushUIBtn(int key)
    {
        //INGAMEと違い、インスタは消えそうなのでOKボタンはない
        AS.PlayOneShot(BtnClip);

        if (key == 0)
        {
            FadeManager.Instance.LoadLevel("Title", 0.2f);
        }
        else if (key == 1)
        {
            SceneManager.LoadScene("Count");
        }
    }
}
