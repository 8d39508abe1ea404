/*
 * Builds a debug window that lays out quest widgets in three rows (military, economy, exploration)
 * from a shared quest XML node. The static InitXml stores the XML, and the Start coroutine waits
 * for it, sorts parsed quests into per-category lists, then spawns one widget per frame row by
 * row. The static helpers read the same XML to report the highest level among a quest's
 * prerequisites or its town-hall level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class QuestTreeDebugWinController: MonoBehaviour {
    #region Vars
    #region Nested classes and enums.
    #endregion Nested classes and enums.

    #region Public constants.
    #endregion Public constants.

    #region Public statics/singletons.
    #endregion Public statics/singletons.

    #region Public fields.
    public GameObject _dupeAndMoveObj;
    public Transform _questTreeLineAnchorUpper;
    public Transform _questTreeLineAnchorMid;
    public Transform _questTreeLineAnchorBottom;
    public GameObject _closeButton;
    #endregion Public fields.

    #region Private constants.
    #endregion Private constants.

    #region Private statics/singletons.
    /// <summary>
    /// Shared by every instance and by the static helpers; stays null until InitXml runs, which
    /// AddAllQuests waits for.
    /// </summary>
    private static XmlNode _questXML;
    private static UIEventListener.VoidDelegate bam;
    #endregion Private statics/singletons.

    #region Private fields.
    /// <summary>
    /// Filled only by AddAllQuests; each list becomes one row of widgets.
    /// </summary>
    private List<Quest> _militaryQuests = new List<Quest>();
    private List<Quest> _economyQuests = new List<Quest>();
    private List<Quest> _explorationQuests = new List<Quest>();
    #endregion Private fields.
    #endregion Vars

    #region Methods
    #region Static/public methods
    /// <summary>
    /// Can be called before or after the window starts, because AddAllQuests polls until this value
    /// is set.
    /// </summary>
    public static void InitXml(XmlNode config)
    {
        _questXML = config;
    }

    #endregion Static/public methods

    #region Non-static/public methods
    public void Init() {
    }
    #endregion Non-static/public methods

    #region Non-static/private methods
    private void Start() {
        StartCoroutine(AddAllQuests());

        // Closing goes through WinMgr's toggle rather than destroying the window here.
        UIEventListener.Get(_closeButton).onClick += delegate {
            WinMgr.GetInstance().ToggleQuestTreeWin();
        };
    }

    /// <summary>
    /// Clones the template, parents it under the row anchor and sets local x to offsetIndex * 550
    /// (index 1 → 550, index 3 → 1650). Local y and z keep the template's world y and z.
    /// </summary>
    private QuestTreeItemWidget AddQuestWidget(Transform widgetParent, int offsetIndex, Quest quest)
    {
        Vector3 worldPos = _dupeAndMoveObj.transform.position;
        Quaternion worldRot = _dupeAndMoveObj.transform.rotation;

        GameObject newItem = (GameObject)Instantiate(_dupeAndMoveObj, worldPos, worldRot);

        worldPos.x = offsetIndex * 550;

        newItem.transform.parent = widgetParent;
        newItem.transform.localPosition = worldPos;
        newItem.transform.localScale = Vector3.one;

        QuestTreeItemWidget widgetController = newItem.GetComponent<QuestTreeItemWidget>();
        widgetController.SetQuestInfo(quest);
        return widgetController;
    }

    private IEnumerator AddMilitaryQuests()
    {
        int offset = 0;
        foreach (var quest in _militaryQuests)
        {
            // Index starts at 1, so the first widget in a row sits at x 550, one step right of
            // zero.
            AddQuestWidget(_questTreeLineAnchorUpper, offset + 1, quest);
            offset++;
            // Spawning one widget per frame spreads the instantiation cost across frames.
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator AddEconomyQuests()
    {
        int offset = 0;
        foreach (var quest in _economyQuests)
        {
            AddQuestWidget(_questTreeLineAnchorMid, offset + 1, quest);
            offset++;
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator AddExplorationQuests()
    {
        int offset = 0;
        foreach (var quest in _explorationQuests)
        {
            AddQuestWidget(_questTreeLineAnchorBottom, offset + 1, quest);
            offset++;
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator AddAllQuests()
    {
        while (_questXML == null)
        {
            yield return new WaitForEndOfFrame();
        }

        // Quests whose category is not one of the three strings match no branch and get no widget.
        foreach (XmlNode questConfig in _questXML.SelectNodes("quest")) {
            Quest _quest = new Quest();
            _quest.Init(questConfig);
            string quest_cat = _quest.GetCategory();
            if (quest_cat == "military")
            {
                _militaryQuests.Add(_quest);
            }
            else if (quest_cat == "exploration")
            {
                _explorationQuests.Add(_quest);
            }
            else if (quest_cat == "economy")
            {
                _economyQuests.Add(_quest);
            }
        }
        yield return new WaitForEndOfFrame();
        // Each yield waits for the previous row to finish, so rows fill in order: military,
        // economy, then exploration.
        yield return StartCoroutine(AddMilitaryQuests());
        yield return StartCoroutine(AddEconomyQuests());
        yield return StartCoroutine(AddExplorationQuests());
    }

    /// <summary>
    /// Finds the quest by its name attribute, then looks up each prereq's "value" by name and keeps
    /// the highest "level". For example, prereqs at levels 2 and 4 give 4, and no prereqs give 0.
    /// It needs _questXML to be set.
    /// </summary>
    public static int GetPrereqAge(Quest _quest)
    {
        int minimumAge = 0;
        int curLevelAge = 0;
        string questxpath = "//quest[@name='" + _quest.name + "']";
        XmlNode checkQuest = _questXML.SelectSingleNode(questxpath);
        XmlNodeList prereqList = checkQuest.SelectNodes(".//prereqs/prereq");
        if (prereqList != null)
        {
            foreach (XmlNode prereqNode in prereqList)
            {
                string check_name = prereqNode.Attributes["value"].Value;
                questxpath = "//quest[@name='" + check_name + "']";
                XmlNode prereqQuest = _questXML.SelectSingleNode(questxpath);

                //Need to get the age of this node and keep the highest one found.
                curLevelAge = Util.XmlInt(prereqQuest, "level");
                minimumAge = Mathf.Max(minimumAge, curLevelAge);
            }
        }
        return minimumAge;
    }

    /// <summary>
    /// Returns the quest's level attribute only when its tag is exactly "town_hall". For example,
    /// tag town_hall with level "3" returns 3, and any other tag or a missing level returns 0.
    /// </summary>
    public static int GetAgeUpQuestValue(Quest _quest)
    {
        string questxpath = "//quest[@name='" + _quest.name + "']";
        XmlNode checkQuest = _questXML.SelectSingleNode(questxpath);

        string questTagVal = (checkQuest.Attributes["tag"] == null ? null : checkQuest.Attributes["tag"].Value.ToString());
        string questLevelVal = (checkQuest.Attributes["level"] == null ? null : checkQuest.Attributes["level"].Value.ToString());

        if (questTagVal != null && questTagVal == "town_hall" && questLevelVal != null)
        {
            // int.Parse throws if the level text is not an integer.
            return int.Parse(questLevelVal);
        }
        return 0;
    }

    #endregion Non-static/private methods
    #endregion Methods
}
