/*
 * Loads a small quest config into QuestTreeDebugWinController and checks the debug window it
 * builds in the main scene, along with its static prereq-age and age-up helpers. The config gives
 * each quest a category, age and level, plus optional prereqs, rewards and tag. Tests open the
 * window through WinMgr or a button click, then find its widgets by row name.
 */
using System;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The quest tree debug window, in the Player's main scene, with a small config.
/// </summary>
public class QuestTreeTests : IDisposable
{
	/// <summary>
	/// raid_camp has two GEMS rewards, 5 and 10, and the window is expected to show them summed as
	/// 15.
	/// </summary>
	const string CONFIG = @"<quests>
		<quest name='raid_camp' category='military' age='2' level='2'>
			<prereqs><prereq value='scout_hills'/><prereq value='build_forge'/></prereqs>
			<rewards><reward tag='GEMS' amount='5'/><reward tag='GEMS' amount='10'/></rewards>
		</quest>
		<quest name='build_forge' category='economy' age='1' level='4'/>
		<quest name='bronze_age' category='economy' tag='town_hall' age='1' level='3'>
			<prereqs><prereq value='build_forge'/></prereqs>
		</quest>
		<quest name='scout_hills' category='exploration' age='1' level='1'/>
		<quest name='welcome' category='tutorial' age='0' level='0'/>
	</quests>";

	public QuestTreeTests()
	{
		Engine.Reset();
		Engine.LoadScene(Scenes.MainScene);
		var doc = new XmlDocument();
		doc.LoadXml(CONFIG);
		// InitXml is static and runs after the scene loads, so every test sees this config.
		QuestTreeDebugWinController.InitXml(doc.DocumentElement);
	}

	public void Dispose()
	{
		Engine.Reset();
	}

	static QuestTreeItemWidget[] Row(string row)
	{
		// Widgets come back in hierarchy order, and the economy assertions rely on that order for
		// title, x and tint.
		return GameObject.Find(row).GetComponentsInChildren<QuestTreeItemWidget>();
	}

	static Quest Quest(string name)
	{
		// Only the name is set, so the helper results below can depend only on the quest name and
		// the loaded config.
		var quest = new Quest();
		quest.name = name;
		return quest;
	}

	[Fact]
	public void OpenedWindowBuildsAWidgetPerQuestInItsCategoryRow()
	{
		WinMgr.GetInstance().ToggleQuestTreeWin();
		// Underscores in titles become spaces, and widgets sit at x 550 and 1100 in config order.
		// build_forge, which has no rewards, shows 0, and welcome, in the tutorial category, gets
		// no label.
		Frames.Run(1f);
		QuestTreeItemWidget raid = Row("militaryRow").Single();
		Assert.Equal(("raid camp", "15", 550f), (raid._questTitle.text, raid._crownCountLabel.text, raid.transform.localPosition.x));
		Assert.Equal(Color.magenta, raid._backgroundSpriteToTint.color);
		Assert.True(raid._crownSubWin.activeSelf);

		QuestTreeItemWidget[] economy = Row("economyRow");
		Assert.Equal(new[] { "build forge", "bronze age" }, economy.Select(w => w._questTitle.text));
		Assert.Equal(new[] { 550f, 1100f }, economy.Select(w => w.transform.localPosition.x));
		Assert.Equal(new[] { Color.white, Color.red }, economy.Select(w => w._backgroundSpriteToTint.color));
		Assert.Equal("0", economy[0]._crownCountLabel.text);
		Assert.Single(Row("explorationRow"));
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<UILabel>(), l => l.text == "welcome");
	}

	[Fact]
	public void TapOnTheCloseButtonHidesTheWindow()
	{
		GameObject.Find("QuestTreeButton").SendMessage("OnClick");
		GameObject window = WinMgr.GetInstance().questTreeWin.gameObject;
		Assert.True(window.activeSelf);
		Engine.Step(1f / 30f);
		GameObject.Find("CloseButton").SendMessage("OnClick");
		Assert.False(window.activeSelf);
	}

	[Fact]
	public void PrereqAgeAndAgeUpValueFollowTheConfig()
	{
		// raid_camp's prereqs have levels 1 and 4, and its expected prereq age is 4. build_forge
		// has no prereqs and gets 0. bronze_age, the only tagged quest, gets its level 3 as age-up
		// value, while build_forge gets 0.
		Assert.Equal(4, QuestTreeDebugWinController.GetPrereqAge(Quest("raid_camp")));
		Assert.Equal(0, QuestTreeDebugWinController.GetPrereqAge(Quest("build_forge")));
		Assert.Equal(3, QuestTreeDebugWinController.GetAgeUpQuestValue(Quest("bronze_age")));
		Assert.Equal(0, QuestTreeDebugWinController.GetAgeUpQuestValue(Quest("build_forge")));
	}
}
