/*
 * Runs an automated single-player campaign as a state machine. Start loads deploy locations per
 * map from one XML resource and permutation entries from another, registers the state callbacks
 * and enters SelectScenario. For each scenario of the current permutation, PopulateArmy gathers
 * the configured troops, LaunchScenario starts the map attack, PopulateBattleSlots reads the GUI
 * troop slots, and DeployTroops issues battle actions slot by slot before handing over to
 * DoBattle. The run ends when SelectScenario steps past the last permutation and Update destroys
 * the game object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

public class AutomationCampaign : AutomationStateMachine
{
    private const string PERMUTATIONDATA = "Automation/campaign_perms";
    private const string SCENARIOS = "Config/CTWAutomationLocations";

    /// <summary>
    /// Maps a map file name to its deploy locations. LoadScenarioData fills it, and it is then
    /// passed to each CampaignPermutationData.
    /// </summary>
    private Dictionary<string, List<Vector2>> m_scenarios;
    private AutomationGUI.BattleSlots m_battleSlots;
    private Vector2 m_currentDeployLoc;
    private DateTime m_battleStartTime;
    private StreamWriter m_battleCSVLog;
    private bool m_isDone = false;

    private CampaignPermutationData[] m_permutationData;
    /// <summary>
    /// Holds the next scenario to take within the current permutation, not the one being played.
    /// </summary>
    private int m_currentScenarioIndex = 0;
    /// <summary>
    /// SelectScenario advances this index and resets the scenario index. Selection begins at the
    /// permutation with index 2.
    /// </summary>
    private int m_currentPermutationIndex = 2;

    private string m_currentScenarioMap = string.Empty;

    public enum StateNames
    {
        PopulateArmy = 0,
        SelectScenario,
        LaunchScenario,
        PopulateBattleSlots,
        DeployTroops,
        DoBattle,
        CollectStats,
        Restart
    }

    public override void InitializeStates()
    {
        AutomationStateMachine.delStateEvent callBack = PopulateArmy;
        AddState((int)StateNames.PopulateArmy, callBack);     
        
        callBack = SelectScenario;
        AddState((int)StateNames.SelectScenario, callBack);    
        
        callBack = LaunchScenario;
        AddState((int)StateNames.LaunchScenario, callBack);
        
        callBack = PopulateBattleSlots;
        AddState((int)StateNames.PopulateBattleSlots, callBack);   
        
        callBack = DeployTroops;
        AddState((int)StateNames.DeployTroops, callBack);

        callBack = DoBattle;
        AddState((int)StateNames.DoBattle, callBack);
        
        callBack = CollectStats;
        AddState((int)StateNames.CollectStats, callBack);
        
        callBack = Restart;
        AddState((int)StateNames.Restart, callBack);
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start()
    {
        bool startSuccess = LoadScenarioData();
        // The && short-circuits, so permutations are only read once scenarios exist, because each
        // permutation is built against m_scenarios.
        startSuccess = startSuccess && LoadPermutationData();

        if (startSuccess == false)
        {
            // When either load fails, the object goes away before any state is registered.
            gameObject.SetActive(false);
            DestroyObject(gameObject);
            return;
        }

        // The file name starts with DateTime.Now.ToBinary(), a 64-bit value taken from the current
        // time, so each run gets its own file name.
        this.m_battleCSVLog = new StreamWriter(DateTime.Now.ToBinary() + "_campaignAutomation.csv");
        this.FrameSkips = 30;
        InitializeStates();
        
        // The machine starts at SelectScenario rather than PopulateArmy because the troop
        // configuration depends on which permutation is current.
        SetState((int)StateNames.SelectScenario);
    }

    /// <summary>
    /// Called once per frame
    /// </summary>
    void Update()
    {
        // SelectScenario sets this flag, and the teardown happens on the following frame.
        if (m_isDone == true)
        {
            gameObject.SetActive(false);
            DestroyObject(gameObject);
            return;
        }

        // The machine is only stepped on frames when no match search, battle return or player load
        // is in progress. Otherwise the state waits.
        if (GlobalVars.inFindingNextMatch == false && GlobalVars.returningFromBattle == false &&
            GlobalVars.isLoadingPlayer == false)
        {
            AutomationGUI.HandleOkCancelWin(true);
            StateExecuteResult result = UpdateAutomation();
            // A failed result stops the run only when it also asks to bail. In that case only this
            // component is disabled and destroyed, not its game object.
            if (result.m_success == false && result.m_bailOnFail == true)
            {
                enabled = false;
                DestroyObject(this);
            }
        }
    }

    private bool LoadScenarioData()
    {
        this.m_scenarios = new Dictionary<string, List<Vector2>>();
        XmlDocument doc = new XmlDocument();
        TextAsset textFile = Resources.Load(SCENARIOS) as TextAsset;
        doc.LoadXml(textFile.text);

        XmlNodeList levelNodes = doc.SelectNodes("//level");

        foreach (XmlNode level in levelNodes)
        {
            // A failure inside one level, such as a missing attribute, an unparsable coordinate or
            // a repeated mapFile rejected by Add, is logged and that level is skipped. Other
            // levels still load, and for a repeated map the first entry is kept.
            try
            {
                string map = level.Attributes["mapFile"].Value;
                List<Vector2> deployLocations = new List<Vector2>();

                foreach (XmlNode location in level.SelectNodes("location"))
                {
                    // The coordinates are written with a dot, so they are read with the invariant culture.
                    float x = float.Parse(location.Attributes["x"].Value, CultureInfo.InvariantCulture);
                    float y = float.Parse(location.Attributes["y"].Value, CultureInfo.InvariantCulture);
                    deployLocations.Add(new Vector2(x, y));
                }

                this.m_scenarios.Add(map, deployLocations);
            }            
            catch (Exception e)
            {
                DBG.Log(e.Message, DBG.LogSeverity.SEVERE);
                AutomationMaster.LogLine("Failed to Parse Scenario node", DBG.LogSeverity.ERROR);
            }
        }

        // The run only proceeds when at least one level parsed.
        return this.m_scenarios.Count != 0;
    }

    private bool LoadPermutationData()
    {
        bool success = true;
        XmlDocument doc = new XmlDocument();
        try
        {
            TextAsset textFile = Resources.Load(PERMUTATIONDATA) as TextAsset;
            doc.LoadXml(textFile.ToString());
            System.Xml.XmlNodeList nodeList = doc.SelectNodes("//permutation");
            // The array is sized to every permutation node. If any constructor throws, the method
            // returns false and Start abandons the run.
            m_permutationData = new CampaignPermutationData[nodeList.Count];
            for(int i = 0; i < nodeList.Count; i++)
            {
                m_permutationData[i] = new CampaignPermutationData(nodeList[i], m_scenarios);
            }
        }
        catch(Exception e)
        {
            DBG.Log(e.Message, DBG.LogSeverity.ERROR);
            success = false;
        }
        return success;
    }

    /// <summary>
    /// PopulateArmy
    /// </summary>
    private StateExecuteResult PopulateArmy()
    {
        StateExecuteResult results = new StateExecuteResult();
        TroopMgr troopMgr = Main.GetInstance().troopMgr;
        CampaignPermutationData.TroopsConfig troopRequest = m_permutationData[m_currentPermutationIndex].GetTroopConfig();
        // The troops come from the current permutation, not from the selected scenario.
        troopMgr.GatherTroopsPredefined(troopRequest.TroopsCount, troopRequest.TroopLevels, false);
        SetState((int)StateNames.LaunchScenario);
        return results;
    }

    /// <summary>
    /// SelectScenario
    /// </summary>
    private StateExecuteResult SelectScenario()
    {
        StateExecuteResult results = new StateExecuteResult();
        try
        {
            CampaignPermutationData permutation = m_permutationData[m_currentPermutationIndex];

            // For a permutation with two scenarios, visits one and two take indexes 0 and 1 and
            // leave the index at 2. On the third visit 2 is not below 2, so the permutation
            // advances and the index resets to 0.
            if (m_currentScenarioIndex < permutation.GetScenarioCounts())
            {
                m_currentScenarioMap = permutation.GetScenarioName(m_currentScenarioIndex);
                m_currentDeployLoc = permutation.GetScnearioDeployLoc(m_currentScenarioIndex);
                m_currentScenarioIndex++;
                SetState((int)StateNames.PopulateArmy);
            }
            else
            {
                m_currentPermutationIndex++;
                m_currentScenarioIndex = 0;
                SetState((int)StateNames.SelectScenario);
            }
        }
        catch (Exception)
        {
            // When m_currentPermutationIndex moves past the end of m_permutationData, the array
            // access throws, and that exception is what marks the run as done. Any other exception
            // from the permutation accessors ends the run the same way.
            m_isDone = true;
        }

        return results;
    }

    /// <summary>
    /// LaunchScenario
    /// </summary>
    private StateExecuteResult LaunchScenario()
    {
        StateExecuteResult results = new StateExecuteResult();
        Main.GetInstance().StartPredefinedSingleplayMapAttack_PredefinedTroops(m_currentScenarioMap, false, string.Empty);
        SetState((int)StateNames.PopulateBattleSlots);
        // The step interval is widened right after the attack is started, and PopulateBattleSlots
        // narrows it back to 5.
        this.FrameSkips = 300;
        return results;
    }

    /// <summary>
    /// PopulateBattleSlots
    /// </summary>
    private StateExecuteResult PopulateBattleSlots()
    {
        StateExecuteResult results = new StateExecuteResult();
        this.FrameSkips = 5;
        SetState((int)StateNames.DeployTroops);
        // The state is set before the slots are read. That is harmless, because the transition is
        // only taken on a later step.
        m_battleSlots = AutomationGUI.PopulateBattleSlots();
        if (m_battleSlots.TroopSlots.Count > 0)
        {
            m_battleSlots.CurrentTroopsRemainingInSlot = m_battleSlots.TroopSlots[0].slot.GetCount();
        }

        // Keeps the first wave and makes it active.
        SetTroopSlot(false);

        return results;
    }

    /// <summary>
    /// DeployTroops
    /// </summary>
    private StateExecuteResult DeployTroops()
    { 
        StateExecuteResult results = new StateExecuteResult();
        this.FrameSkips = 5;

        // An empty slot list means every wave has been used, so the state moves on to DoBattle.
        if (m_battleSlots.TroopSlots.Count == 0)
        {
            results.m_success = true;
            SetState((int)StateNames.DoBattle);
        }
        else
        {
            // For a slot of 3, three visits deploy a unit each and bring the count from 3 down to
            // 0. The fourth visit advances to the next slot. Once the last slot is removed, the
            // following visit goes to DoBattle.
            if (m_battleSlots.CurrentTroopsRemainingInSlot <= 0)
            {
                results.m_success = true;
                SetTroopSlot(true);
                SetState((int)StateNames.DeployTroops);
            }
            else
            {
                GameInputArbitrator gameInput = Main.GetInstance().GameInput;
                // Every unit in every slot is deployed at the single location chosen in
                // SelectScenario.
                gameInput.Automation_DoBattleAction(m_currentDeployLoc);
                SetState((int)StateNames.DeployTroops);
                m_battleSlots.CurrentTroopsRemainingInSlot -= 1;
            }
        }
        return results;
    }

    /// <summary>
    /// DoBattle
    /// </summary>
    private StateExecuteResult DoBattle()
    { 
        StateExecuteResult results = new StateExecuteResult();
        
        return results;
    }    

    /// <summary>
    /// CollectStats
    /// </summary>
    private StateExecuteResult CollectStats()
    {
        StateExecuteResult results = new StateExecuteResult();
        
        return results;
    }    

    /// <summary>
    /// Restart
    /// </summary>
    private StateExecuteResult Restart()
    {
        StateExecuteResult results = new StateExecuteResult();
        
        return results;
    }    

    /// <summary>
    /// Done
    /// </summary>
    private StateExecuteResult Done()
    {
        StateExecuteResult results = new StateExecuteResult();

        return results;
    }

    /// <summary>
    /// Remove the first troopslot, lowering the amount of waves, and making the next available wave the active one.
    /// </summary>
    /// <returns>True if there is more waves left in the deployment queue, false if not meaning we need to select our next scenario/mode</returns>
    private bool SetTroopSlot(bool remove)
    {
        // With 3 slots and remove true, 2 remain and the count resets to the new first slot's
        // count. With remove true and 0 or 1 slot the list is emptied and false is returned; with
        // remove false the first slot stays and becomes active, and only an empty list gives false.
        bool hasActiveWave = true;
        // With remove set, at least two slots are needed so that one is still left after the first
        // is removed. Without it, a single slot is enough.
        if(m_battleSlots.TroopSlots.Count > (remove ? 1 : 0))
        {
            if(remove)
            {
                m_battleSlots.TroopSlots.RemoveAt(0);
            }
            // The remaining count always comes from whichever slot is now first.
            m_battleSlots.CurrentTroopsRemainingInSlot = m_battleSlots.TroopSlots[0].slot.GetCount();
            
            // the hot spot needs to be in a non-deployingMode in order for the next slot to work correctly
            m_battleSlots.TroopSlots[0].slot.GetComponent<InputHandler>().ProcessClicks();
        }
        else
        {
            if (m_battleSlots.TroopSlots.Count > 0)
            {
                m_battleSlots.TroopSlots.RemoveAt(0);
            }
            hasActiveWave = false;
        }
        return hasActiveWave;
    }

    private void WriteLogHeaders()
    {

    }
}
