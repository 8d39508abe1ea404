using UnityEngine;

/// <summary>
/// Holds the game's windows and opens and closes them.
/// </summary>
public class WinMgr : MonoBehaviour
{
	private static WinMgr s_instance;

	public LoadingGlobeWinController loadinGlobeWin;
	public LoadingWorldWarWinController loadingWorldWarWin;
	public QuestTreeDebugWinController questTreeWin;

	public static WinMgr GetInstance()
	{
		return s_instance;
	}

	private void Awake()
	{
		s_instance = this;
	}

	/// <summary>
	/// Closes the open windows; the loading windows are not among them. The windows of this part
	/// have no HUD and no closing animation, so both flags close everything at once.
	/// </summary>
	public void CloseUIs(bool closeHud, bool immediate)
	{
		if (questTreeWin.gameObject.activeSelf)
		{
			questTreeWin.gameObject.SetActive(false);
		}
	}

	public void ToggleQuestTreeWin()
	{
		questTreeWin.gameObject.SetActive(!questTreeWin.gameObject.activeSelf);
	}
}
