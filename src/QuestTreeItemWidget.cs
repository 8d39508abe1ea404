/*
 * Shows one quest as a tree item: its title, a background tinted by the quest's age, and the total
 * gem reward as a crown count. SetQuestInfo stores the quest and refreshes the UI straight away.
 */
using UnityEngine;

public class QuestTreeItemWidget : MonoBehaviour
{
    public UILabel _questTitle;
    public UILabel _crownCountLabel;

	public Quest _quest;
	public UISprite _backgroundSpriteToTint;
	public GameObject _crownSubWin;

	public void SetQuestInfo(Quest quest)
	{
		_quest = quest;

		UpdateUI();
	}

	private void UpdateUI()
	{
		_questTitle.text = _quest.GetDisplayTitle();

        int age = _quest.GetIntAttribute("age");
        int ageGate = QuestTreeDebugWinController.GetPrereqAge(_quest);
        // The age is raised to the prerequisite age, and any age-up value above zero then
        // overrides both. For example, age 2 with gate 3 and age-up 0 gives 3.
        age = Mathf.Max(ageGate, age);

        // If the quest is an age up quest, we trump and set the age to the "new" age as the
        // quest isn't technically the next age until it is completed.
        int ageUpValue = QuestTreeDebugWinController.GetAgeUpQuestValue(_quest);
        if (ageUpValue > 0)
        {
            age = ageUpValue;
        }

        _backgroundSpriteToTint.color = GetAgeBackgroundColor(age);

		int crownCount = 0;
		foreach (System.Collections.Generic.KeyValuePair<TagEnum, int> reward in _quest.rewards)
		{
		    // Only GEMS rewards are summed into the crown count. Every other reward is ignored.
		    if (reward.Key == TagEnum.GEMS) crownCount += reward.Value;
		}

		_crownSubWin.SetActive(true);
		_crownCountLabel.text = crownCount.ToString();

	}

    private static Color GetAgeBackgroundColor(int age)
    {
        Color[] ageColors = new Color[GlobalVars.NUM_AGES + 1];
        ageColors[0] = Color.white;
        ageColors[1] = Color.white;
        ageColors[2] = Color.gray;
        ageColors[3] = Color.red;
        ageColors[4] = Color.magenta;
        ageColors[5] = Color.green;
        ageColors[6] = Color.cyan;
        ageColors[7] = Color.blue;
        ageColors[8] = Color.yellow;

        // The age indexes the array directly, so it must lie between 0 and NUM_AGES. Any entries
        // above 8 keep the all-zero default color.
        return ageColors[age];
    }
}
