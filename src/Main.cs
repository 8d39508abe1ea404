using System.Xml;
using UnityEngine;

/// <summary>
/// The program's start: loads the game's data and plays the loading overlay's app-enter animation.
/// </summary>
public class Main : MonoBehaviour
{
	private static Main s_instance;

	public MiscMessagesMgr miscMessagesMgr;
	public bool isInReplay;
	public bool isInFriendlyBattle;

	public static Main GetInstance()
	{
		return s_instance;
	}

	private void Awake()
	{
		s_instance = this;
		miscMessagesMgr = new MiscMessagesMgr(LoadXml("messages"));
		QuestTreeDebugWinController.InitXml(LoadXml("quests"));
	}

	private static XmlNode LoadXml(string resource)
	{
		var document = new XmlDocument();
		document.LoadXml(Resources.Load<TextAsset>(resource).text);
		return document.DocumentElement;
	}

	private void Start()
	{
		WinMgr.GetInstance().loadinGlobeWin.OnAppEnterAnimation(delegate
		{
			DBG.Log("[Main] App enter animation done");
		});
	}

	public bool IsInReplay()
	{
		return isInReplay;
	}

	public bool IsInFriendlyBattle()
	{
		return isInFriendlyBattle;
	}

	/// <summary>
	/// Restarts the game without reloading: the loading overlay goes to its soft-reset state.
	/// </summary>
	public void SoftReset()
	{
		DBG.Log("[Main] Soft reset");
		WinMgr.GetInstance().loadinGlobeWin.OnSoftReset();
	}

	/// <summary>
	/// The battle's missile scan is not in this part of the game; its start is logged.
	/// </summary>
	public void StartOffensiveMissileScan()
	{
		DBG.Log("[Main] Offensive missile scan started");
	}
}
