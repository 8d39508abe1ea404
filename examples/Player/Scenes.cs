using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the game's scene files would hold: each scene is a function that creates its objects.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene("boot", Boot);
		Engine.RegisterScene("main", MainScene);
		Engine.RegisterScene("http", Http);
	}

	/// <summary>
	/// The boot screen: the expansion-file checker with its progress label and bar.
	/// </summary>
	public static void Boot()
	{
		var checker = new GameObject("OBBChecker");
		UILabel label = Child(checker, "progressLabel").AddComponent<UILabel>();
		UISlider bar = Child(checker, "progressBar").AddComponent<UISlider>();
		OBBChecker obbChecker = checker.AddComponent<OBBChecker>();
		Serialize(obbChecker, "progressLabel", label);
		Serialize(obbChecker, "progressBar", bar);
	}

	/// <summary>
	/// Sets a [SerializeField] field, as the scene file's data does.
	/// </summary>
	static void Serialize(object component, string field, object value)
	{
		component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
	}

	/// <summary>
	/// The game's main scene: the camera, Main and WinMgr, the loading overlays (inactive), the
	/// quest tree debug window (inactive) with its template widget, and a button that opens it.
	/// </summary>
	public static void MainScene()
	{
		new GameObject("Camera").AddComponent<Camera>().orthographicSize = 10f;
		new GameObject("Main").AddComponent<Main>();
		WinMgr winMgr = new GameObject("WinMgr").AddComponent<WinMgr>();

		GameObject globe = Inactive("LoadingGlobeWin");
		globe.AddComponent<Collider>();
		LoadingGlobeWinController globeWin = globe.AddComponent<LoadingGlobeWinController>();
		globeWin.battle = Panel(globe, "battle", out globeWin.battleLoadingImage);
		globeWin.game = Panel(globe, "game", out globeWin.gameLoadingImage);
		globeWin.searchingContainer = Child(globe, "searchingContainer");
		globeWin.searchingLabel = Child(globeWin.searchingContainer, "searchingLabel").AddComponent<UILabel>();
		globeWin.versionLabel = Child(globe, "versionLabel").AddComponent<UILabel>();
		globeWin.versionLabel.text = "v1.0";
		globeWin.ageBadge = Child(globe, "ageBadge");
		winMgr.loadinGlobeWin = globeWin;

		GameObject worldWar = Inactive("LoadingWorldWarWin");
		worldWar.AddComponent<Collider>();
		LoadingWorldWarWinController worldWarWin = worldWar.AddComponent<LoadingWorldWarWinController>();
		worldWarWin.battle = Panel(worldWar, "battle", out UITexture unused);
		worldWarWin.searchingContainer = Child(worldWar, "searchingContainer");
		winMgr.loadingWorldWarWin = worldWarWin;

		GameObject questTree = Inactive("QuestTreeWin");
		QuestTreeDebugWinController questTreeWin = questTree.AddComponent<QuestTreeDebugWinController>();
		questTreeWin._questTreeLineAnchorUpper = Child(questTree, "militaryRow", 300f).transform;
		questTreeWin._questTreeLineAnchorMid = Child(questTree, "economyRow", 0f).transform;
		questTreeWin._questTreeLineAnchorBottom = Child(questTree, "explorationRow", -300f).transform;
		questTreeWin._closeButton = Child(questTree, "CloseButton");
		questTreeWin._closeButton.AddComponent<Collider>();
		GameObject template = Child(questTree, "QuestWidget");
		QuestTreeItemWidget widget = template.AddComponent<QuestTreeItemWidget>();
		widget._backgroundSpriteToTint = Child(template, "background").AddComponent<UISprite>();
		widget._questTitle = Child(template, "title").AddComponent<UILabel>();
		widget._crownSubWin = Child(template, "crownSubWin");
		widget._crownSubWin.SetActive(false);
		widget._crownCountLabel = Child(widget._crownSubWin, "crownCount").AddComponent<UILabel>();
		questTreeWin._dupeAndMoveObj = template;
		winMgr.questTreeWin = questTreeWin;

		// The debug button's click target, as the scene file's event delegate names it.
		GameObject button = new GameObject("QuestTreeButton");
		button.AddComponent<Collider>();
		UIEventListener.Get(button).onClick += delegate { WinMgr.GetInstance().ToggleQuestTreeWin(); };
	}

	static GameObject Inactive(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	static GameObject Child(GameObject parent, string name, float y = 0f)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(0f, y, 0f);
		return go;
	}

	/// <summary>
	/// A loading panel: a tweener with its loading image.
	/// </summary>
	static GameObject Panel(GameObject parent, string name, out UITexture image)
	{
		GameObject panel = Child(parent, name);
		panel.AddComponent<UITweener>();
		image = Child(panel, name + "LoadingImage").AddComponent<UITexture>();
		return panel;
	}

	/// <summary>
	/// The HTTP server with its two handlers, and the keep-alive example. Its requests for a fixed
	/// host go to this server, as a proxy, unless HTTP_PROXY is set.
	/// </summary>
	public static void Http()
	{
		new GameObject("HttpServer").AddComponent<HTTP.Server.HttpServer>();
		new GameObject("HelloWorld").AddComponent<HelloWorldHandler>().path = "/";
		new GameObject("AnotherHelloWorld").AddComponent<AnotherHelloWorldHandler>().path = "/json";
		new GameObject("KeepAliveExample").AddComponent<KeepAliveExample>();
		if (Environment.GetEnvironmentVariable("HTTP_PROXY") == null)
			Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + Engine.Setting("HTTP_SERVER_PORT", "8080"));
	}

	/// <summary>
	/// The active objects, each under its parents' path.
	/// </summary>
	public static void PrintScreen()
	{
		Console.WriteLine("== screen ==");
		foreach (GameObject go in Engine.Objects)
		{
			if (go.activeInHierarchy)
				Console.WriteLine(Path(go.transform));
		}
		Console.WriteLine("== labels ==");
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
			Console.WriteLine(Path(label.transform) + ": " + label.text);
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
