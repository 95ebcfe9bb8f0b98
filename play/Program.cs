// The host: plays Unity's part and no more. Creates the managers once, as the first scene would,
// builds each scene's objects from the scripts' public fields, wires the buttons' OnClick, loads
// StageSelect, then reads commands: tap NAME, wait SECONDS, finish SECONDS (in Main).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

new GameObject("AdmobManager").AddComponent<AdmobManager>();
new GameObject("BGMManager").AddComponent<BGMManager>();
new GameObject("FadeManager").AddComponent<FadeManager>();

Engine.scenes["StageSelect"] = () =>
{
	var select = Scene<StageSelect>();
	for (int i = 1; i <= 5; i++)
	{
		var btn = Child(i + "", select.Btns, false);
		btn.AddComponent<Button>();
		Child("Text", btn).AddComponent<Text>();
	}
	new GameObject("BackBtn").AddComponent<Button>().onClick.AddListener(() => select.PushUIBtn(0));
};
Engine.scenes["Tutorial"] = () =>
{
	var tutorial = Scene<Tutorial>("OKBtn");
	tutorial.OKBtn.AddComponent<Button>().onClick.AddListener(tutorial.PushUIBtn);
};
Engine.scenes["Count"] = () => Scene<CountManager>().CountText.AddComponent<Text>();
Engine.scenes["Main"] = () => { };
Engine.scenes["Result"] = () =>
{
	var result = Scene<Result>("NewText", "NewRecordEffect", "RankImg");
	result.RodSideText.AddComponent<Text>();
	result.LoadingObjs.AddComponent<Text>();
	Child("LoadingImg", result.LoadingObjs);
	result.RankImg.AddComponent<SpriteRenderer>().bounds.size = new Vector2(0, 10);
	result.RetryBtn.onClick.AddListener(() => result.PushUIBtn(1));
	result.OutBtn.onClick.AddListener(() => result.PushUIBtn(0));
};
Engine.scenes["Title"] = () => { };

SceneManager.LoadScene("StageSelect");
Engine.Frame();
for (string line; (line = Console.ReadLine()) != null; Engine.Frame())
{
	var words = line.Split(' ');
	if (words[0] == "wait")
		Engine.Wait(float.Parse(words[1]));
	else if (words[0] == "tap")
	{
		var btn = GameObject.Find(words[1])?.GetComponent<Button>();
		if (btn && btn.enabled) btn.onClick.Invoke();
	}
	else if (words[0] == "finish" && Engine.scene == "Main")
	{
		GameDirector.score = float.Parse(words[1]);
		Engine.Wait(GameDirector.score);
		SceneManager.LoadScene("Result");
	}
}
// Unity saves PlayerPrefs when the application quits.
PlayerPrefs.Save();

// The scene's object for script T, with an AudioSource, its clips and an object for each public
// field, named after the field; those named in hidden start inactive.
static T Scene<T>(params string[] hidden) where T : MonoBehaviour
{
	var script = new GameObject(typeof(T).Name).AddComponent<T>();
	script.gameObject.AddComponent<AudioSource>();
	foreach (var field in typeof(T).GetFields().Where(f => !f.IsStatic && f.DeclaringType == typeof(T)))
	{
		if (field.FieldType == typeof(AudioClip))
		{
			field.SetValue(script, new AudioClip { name = field.Name });
			continue;
		}
		var obj = new GameObject(field.Name, !hidden.Contains(field.Name));
		field.SetValue(script, field.FieldType == typeof(GameObject) ? obj : obj.AddComponent(field.FieldType));
	}
	return script;
}

static GameObject Child(string name, GameObject parent, bool active = true)
{
	var obj = new GameObject(name, active);
	obj.transform.SetParent(parent.transform);
	return obj;
}
