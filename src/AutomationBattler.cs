/*
 * Drives an automated play loop as a state machine. It selects a barracks and trains random troops
 * until troop space is full, then queues random tactics at a war academy, searches for an
 * opponent, deploys each troop slot and casts spells. After returning home it checks the outcome.
 * Each handler does one step per call and picks the next state with SetState, and Update only runs
 * the machine while no match search, return from battle or player load is in progress. A
 * VerificationData snapshot taken before and after the battle is compared against the player's new
 * totals, the server's attack history and a replay of the same fight, and any mismatch is logged
 * as a warning.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AutomationBattler : AutomationStateMachine
{
    /// <summary>
    /// Snapshot of one attack: the player's resources, trophies and troops before battle, what the
    /// opponent offers, and the loot, bonuses, trophy change and replay id afterwards, plus flags
    /// recording which history and replay comparisons matched.
    /// </summary>
    private struct VerificationData
    {
        public int m_attackerId;
        public int m_defenderId;
        public int m_playerFood;
        public int m_playerGold;
        public int m_playerOil;
        public int m_playerTrophies;
        public int m_opponentFoodAvailable;
        public int m_opponentGoldAvailable;
        public int m_opponentOilAvailable;
        public int[] m_opponentTrophiesOnWin;
        public int m_opponentTrophiesOnLoss;
        public int m_trophiesReported;
        public int m_trophiesFromBattle;
        public int m_playerFoodLooted;
        public int m_playerGoldLooted;
        public int m_playerOilLooted;
        public int m_bonusGoldLooted;
        public int m_bonusFoodLooted;
        public int m_playerDiamonds;
        public int m_playerCider;
        public int m_playerMetal;
        public int m_playerLeather;
        public int m_playerFur;
        public int m_playerDiamondsLooted;
        public int m_playerCiderLooted;
        public int m_playerMetalLooted;
        public int m_playerLeatherLooted;
        public int m_playerFurLooted;
        public int m_playerTroops;
        public int m_playerTroopsLeft;
        public int m_opponentKillsDuringBattle;
        public int m_opponentKillsReported;
        public bool m_battleVictory;
        public int m_replayId;
        public bool m_replayFoodMatch;
        public bool m_replayGoldMatch;
        public bool m_historyFoodMatch;
        public bool m_historyGoldMatch;

        /// <summary>
        /// Sets every count to -1 so an unfilled value stays apart from a real zero, but gold, which
        /// starts at 0 like oil because the search costs and the pre-battle count are added to it.
        /// The match flags start true and are only cleared when a check fails.
        /// </summary>
        public void Init()
        {
            m_attackerId = -1;
            m_defenderId = -1;
            m_playerFood = -1;
            m_playerGold = 0;
            m_playerTrophies = -1;
            m_opponentFoodAvailable = -1;
            m_opponentGoldAvailable = -1;
            m_opponentTrophiesOnWin = null;
            m_opponentTrophiesOnLoss = -1;
            m_trophiesReported = -1;
            m_trophiesFromBattle = -1;
            m_playerFoodLooted = -1;
            m_playerGoldLooted = -1;
            m_bonusGoldLooted = -1;
            m_bonusFoodLooted = -1;
            m_playerDiamonds = -1;
            m_playerCider = -1;
            m_playerMetal = -1;
            m_playerLeather = -1;
            m_playerFur = -1;
            m_playerDiamondsLooted = -1;
            m_playerCiderLooted = -1;
            m_playerMetalLooted = -1;
            m_playerLeatherLooted = -1;
            m_playerFurLooted = -1;
            m_playerTroops = -1;
            m_playerTroopsLeft = -1;
            m_opponentKillsDuringBattle = -1;
            m_opponentKillsReported = -1;
            m_battleVictory = false;
            m_replayId = -1;
            m_replayFoodMatch = true;
            m_replayGoldMatch = true;
            m_historyFoodMatch = true;
            m_historyGoldMatch = true;
        }
    }

    /// <summary>
    /// State ids, cast to int when passed to AddState and SetState; that int is the key linking an
    /// id to the handler registered for it.
    /// </summary>
    public enum StateNames
    {
        SelectBarracks,
        InvokeTrainWin,
        QueueTroops,
        FinishTroops,
        SelectWarAcademy,
        InvokeTacticWin,
        QueueTactics,
        FinishTactics,
        InvokeBattleWin,
        InvokeBattleSearch,
        SearchMore,
        DeployTroops,
        CastOffensiveSpells,
        CastDefensiveSpells,
        CastRally,
        ReturnHome,
        SyncPlayer,
        LoadAttackHistory,
        VerifyAttackHistory,
        LaunchReply,
        WatchReply,
        VerifyReplayData,
        SwitchPlayer
    }

    /// <summary>
    /// Bounds on both axes of the area handed to PopulateDeployLocations when a battle starts;
    /// troop drop points are drawn from the resulting list.
    /// </summary>
    private const float    XYMAX     =     25f;
    private const float    XYMIN     =    -25f;
    private const int      LOADTIMEOUTMS   =   120000; //2 minutes in ms

    private short m_troopSlotsAvailable;
    /// <summary>
    /// Where the next troop is dropped; it starts as the default zero vector and is replaced by a
    /// random deploy location whenever Util.CanPlaceTroops reports a failure for it, and again each
    /// time a slot is used up.
    /// </summary>
    private Vector3 m_currentDeployPos;
    private List<Vector3> m_deployLocations = new List<Vector3>();
    /// <summary>
    /// Set once post-battle data is captured and cleared by the replay check, so
    /// VerifyBattleResults runs once per battle.
    /// </summary>
    private bool m_verifyData;
    /// <summary>
    /// Troop slot being deployed and spell slot being cast; they are chosen by SetTroopSlot and
    /// SetSpellSlot.
    /// </summary>
    private DeployTroopsSlotController m_currentTroopSlot;
    private AutomationGUI.BattleSlotInfo m_currentSpellSlot;
    /// <summary>
    /// Troops in the current slot when it was selected, and how many deploy actions have been sent
    /// for it; the slot counts as finished once the second reaches the first.
    /// </summary>
    private int m_totalTroopsInSlot;
    private int m_deployedTotal;
    /// <summary>
    /// Attack history loaded from the server and the entry whose replay id matches this battle;
    /// both are cleared at each barracks selection, and a null entry makes LaunchReplay skip the
    /// replay.
    /// </summary>
    private List<AttackHistoryData> m_attackHistory;
    private AttackHistoryData m_attackHistoryEntry;
    /// <summary>
    /// Battle slots sorted by type for the current battle; the troop and spell lists are consumed
    /// from the front as slots run out.
    /// </summary>
    private List<AutomationGUI.BattleSlotInfo> m_troopSlots;
    private List<AutomationGUI.BattleSlotInfo> m_offensiveSpellSlots;
    private List<AutomationGUI.BattleSlotInfo> m_defensiveSpellSlots;
    private List<AutomationGUI.BattleSlotInfo> m_uniqueSlots;
    /// <summary>
    /// Current battle's snapshot; SelectBarracks replaces it with a freshly initialised copy at the
    /// start of every cycle.
    /// </summary>
    private VerificationData m_verificationData;

	public AutomationBattler()
    {
    }

    /// <summary>
    /// Registers one handler per state id with AddState; Start calls this before the first
    /// SetState.
    /// </summary>
    public override void InitializeStates()
    {
        delStateEvent selectBarracks = new delStateEvent(SelectBarracks);
        AddState((int)StateNames.SelectBarracks, selectBarracks);

        delStateEvent trainTroops = new delStateEvent(InvokeTrainTroopWin);
        AddState((int)StateNames.InvokeTrainWin, trainTroops);

        delStateEvent queueTroops = new delStateEvent(QueueTroops);
        AddState((int)StateNames.QueueTroops, queueTroops);

        delStateEvent finishTroops = new delStateEvent(FinishTroops);
        AddState((int)StateNames.FinishTroops, finishTroops);

        delStateEvent selectWarAcademy = new delStateEvent(SelectWarAcademy);
        AddState((int)StateNames.SelectWarAcademy, selectWarAcademy);

        delStateEvent invokeTacticsWin = new delStateEvent(InvokeTacticsWin);
        AddState((int)StateNames.InvokeTacticWin, invokeTacticsWin);

        delStateEvent queueTactics = new delStateEvent(QueueTactics);
        AddState((int)StateNames.QueueTactics, queueTactics);

        delStateEvent finishTactics = new delStateEvent(FinishTactics);
        AddState((int)StateNames.FinishTactics, finishTactics);

        delStateEvent invokeBattleWin = new delStateEvent(InvokeBattleWin);
        AddState((int)StateNames.InvokeBattleWin, invokeBattleWin);

        delStateEvent invokeBattleSearch = new delStateEvent(InvokeBattleSearch);
        AddState((int)StateNames.InvokeBattleSearch, invokeBattleSearch);

        delStateEvent searchForMore = new delStateEvent(SearchForMoreBattles);
        AddState((int)StateNames.SearchMore, searchForMore);

        delStateEvent castOffensiveSpells = new delStateEvent(CastOffensiveSpells);
        AddState((int)StateNames.CastOffensiveSpells, castOffensiveSpells);

        delStateEvent castDefensiveSpells = new delStateEvent(CastDefensiveSpells);
        AddState((int)StateNames.CastDefensiveSpells, castDefensiveSpells);

        delStateEvent deployTroops = new delStateEvent(DeployTroops);
        AddState((int)StateNames.DeployTroops, deployTroops);

        delStateEvent returnHome = new delStateEvent(ReturnHomeFromBattle);
        AddState((int)StateNames.ReturnHome, returnHome);

        delStateEvent syncPlayer = new delStateEvent(SyncPlayer);
        AddState((int)StateNames.SyncPlayer, syncPlayer);

        delStateEvent loadAttackHistory = new delStateEvent(PopulateAttackHistory);
        AddState((int)StateNames.LoadAttackHistory, loadAttackHistory);

        delStateEvent verifyAttackHistory = new delStateEvent(VerifyAttackHistory);
        AddState((int)StateNames.VerifyAttackHistory, verifyAttackHistory);

        delStateEvent launchReplay = new delStateEvent(LaunchReplay);
        AddState((int)StateNames.LaunchReply, launchReplay);

        delStateEvent watchReplay = new delStateEvent(WatchReplay);
        AddState((int)StateNames.WatchReply, watchReplay);

        delStateEvent switchPlayer = new delStateEvent(SwitchPlayer);
        AddState((int)StateNames.SwitchPlayer, switchPlayer);
    }

    /// <summary>
    /// Unity calls Start once before the first Update, so the handlers and the initial verification
    /// data exist before SelectBarracks is set as the first state.
    /// </summary>
    void Start()
    {
        FrameSkips = 300;
        InitializeStates();
        m_verificationData.Init();
        SetState((int)StateNames.SelectBarracks);
    }

    private void Update()
    {
        // Steps are held back while a match is being found, the player is returning from battle or
        // a player is loading.
        if (!GlobalVars.inFindingNextMatch && !GlobalVars.returningFromBattle && !GlobalVars.isLoadingPlayer)
        {
            // Pending OK/Cancel windows are handled before the step runs.
            AutomationGUI.HandleOkCancelWin( true );

            StateExecuteResult result = UpdateAutomation();
            // A failed step stops automation only when its handler set m_bailOnFail; the component
            // then disables and destroys itself, so no further steps run.
            if( !result.m_success && result.m_bailOnFail )
            {
                DBG.Log( "Automation Panic Attack! Short Circuit in 3...2..1.", DBG.LogSeverity.SEVERE );
                enabled = false;
                Object.Destroy( this );
            }
        }
        else
        {
            //Waiting for Model?
        }
    }

    private bool IsPastLoadingThreshold()
    {
        return false;
    }

    //#########################################
    //STATE MACHINE HERE
    //#########################################
    private StateExecuteResult SelectWarAcademy()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        stateResult.m_success = AutomationGUI.SelectWarAcademy();
        if (!stateResult.m_success)
        {
            SetState((int)StateNames.InvokeBattleWin);
            return stateResult;
        }
        else
        {
            SetState((int)StateNames.InvokeTacticWin);
        }
        return stateResult;
    }

    private StateExecuteResult InvokeTacticsWin()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        AutomationGUI.InvokeTacticsWin();
        stateResult.m_success = true;
        SetState((int)StateNames.QueueTactics);
        return stateResult;
    }

    /// <summary>
    /// Queues one random tactic per call while the tactic window is open, and moves to
    /// FinishTactics once queued plus owned spells reach the factory capacity; if the window is not
    /// open, nothing is queued and the state is left as it is.
    /// </summary>
    private StateExecuteResult QueueTactics()
    {
        StateExecuteResult stateResult = new StateExecuteResult();

        AutomationUtil.FillFood();
        //Queue tactics

        if (AutomationGUI.IsTacticWinOpen())
        {
            int queuedSpells = 0;
            EntityController factoryUnit = null;

            // Queued spells are summed over every spell factory, but the capacity comes from the
            // last active factory found in the loop.
            IList<EntityController> units = Main.GetInstance().tagQuery.Get(TagEnum.spell_factory);
            foreach (EntityController unit in units)
            {
                queuedSpells += unit.GetEnqueuedSpellCount();
                if (unit.gameObject.activeInHierarchy)
                {
                    factoryUnit = unit;
                }
            }

            int queueCap = factoryUnit.GetQueueCapacity();
            // For example, 2 queued plus 3 already owned make 5: with a capacity of 5 the state
            // moves to FinishTactics, and with 6 one more tactic is queued.
            int totalQueued = queuedSpells + SpellMgr.instance.GetTotalSpellCount();
            if (totalQueued < queueCap)
            {
                // Random.Range with int arguments excludes the upper bound, so any TacticSlots value
                // can be picked, including the last.
                System.Array values = System.Enum.GetValues(typeof(AutomationGUI.TacticSlots));
                AutomationGUI.QueueTactic((AutomationGUI.TacticSlots)values.GetValue(Random.Range(0, values.Length)));
                stateResult.m_success = true;
            }
            else
            {
                SetState((int)StateNames.FinishTactics);
                stateResult.m_success = true;
            }
        }
        return stateResult;
    }

    private StateExecuteResult FinishTactics()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        AutomationGUI.FinishTactics();
        AutomationGUI.CloseTrainWin();
        SetState((int)StateNames.InvokeBattleWin);

        return stateResult;
    }

    /// <summary>
    /// Syncs the current player by its own id after returning home, then moves to loading the
    /// attack history so this battle's record can be checked.
    /// </summary>
    private StateExecuteResult SyncPlayer()
    {
        StateExecuteResult stateResult = new StateExecuteResult();

        //REVIEW: Can't seem to block this like we need to in an automation setting. This was the only in FrameSkip()
        //that doesnt work
        FrameSkips = 500;

        Main main = Main.GetInstance(  );
        main.player.Sync( main.player.id.id );

        SetState((int)StateNames.LoadAttackHistory);

        return stateResult;
    }

    /// <summary>
    /// Starts each cycle: clears the previous history lookup, resets verification data to its
    /// sentinel values, and keeps this same state until a barracks can be selected.
    /// </summary>
    private StateExecuteResult SelectBarracks()
    {
        StateExecuteResult stateResult = new StateExecuteResult();

        FrameSkips = 30;
        m_attackHistory = null;
        m_attackHistoryEntry = null;
        m_verificationData = new VerificationData();
        m_verificationData.Init();
        
        stateResult.m_success = AutomationGUI.SelectABarracks();
        if (stateResult.m_success)
        {
            SetState((int)StateNames.InvokeTrainWin);
        }
        else
        {
            SetState((int)StateNames.SelectBarracks);
        }

        return stateResult;
    }

    /// <summary>
    /// Failing to open the training window leaves m_success unset with m_bailOnFail true, so Update
    /// stops automation instead of moving on.
    /// </summary>
    private StateExecuteResult InvokeTrainTroopWin()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        stateResult.m_bailOnFail = true;
        if (AutomationGUI.OpenTroopTrainingWin())
        {
            stateResult.m_success = true;
            FrameSkips = 5;
            SetState((int)StateNames.QueueTroops);
        }

        return stateResult;
    }

    /// <summary>
    /// Queues one randomly chosen troop type per call until the available troop space is zero, then
    /// closes the window and moves to the war academy.
    /// </summary>
    private StateExecuteResult QueueTroops()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        //REVIEW: How to handle a False on the back button, where we have leftover troops?
        //Should we bail entirely? Or try to continue?
        stateResult.m_bailOnFail = false;
        //For now, we can't currently purchase CavalryArcher
        string[] typesToQueue = { "soldier", "archer", "rangedcav", "cavalry", "batteringram", "rangedsiege", "supplywagon" };
        AutomationUtil.FillFood();

        if (AutomationUtil.GetAvailableTroopSpace() == 0)
        {
            SetState((int)StateNames.SelectWarAcademy);
            AutomationGUI.CloseTrainWin();
            stateResult.m_success = true;
        }
        else
        {
            int typeToQueue = Random.Range(0, typesToQueue.Length);
            // QueueTroopType returns the steps still needed: -1 is a failure that re-enters this
            // state, 0 moves to FinishTroops, and any other count leaves the state unchanged for
            // another call.
            int steps = AutomationGUI.QueueTroopType(typesToQueue[typeToQueue]);

            if( steps == -1 )
            {
                stateResult.m_success = false;
                stateResult.m_stepsRemaining = steps;
                SetState((int)StateNames.QueueTroops);
            }
            else
            {
                stateResult.m_success = true;
                stateResult.m_stepsRemaining = steps;
            }

            if (steps == 0)
            {
                SetState((int)StateNames.FinishTroops);
            }
        }

        return stateResult;
    }

    /// <summary>
    /// On failure m_maxRetries is set to 2 and the state is left on FinishTroops; on success the
    /// random resource deductions happen before the flow reaches the war academy.
    /// </summary>
    private StateExecuteResult FinishTroops()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        stateResult.m_success = AutomationGUI.FinishTroopTraining();

        if (stateResult.m_success)
        {
            AutomationGUI.CloseTrainWin();
            //Now we need to use some resources so that we dont find the same opponent over and over.
            AutomationUtil.DeductRandomAmountOfResource(TagEnum.FOOD);
            AutomationUtil.DeductRandomAmountOfResource(TagEnum.GOLD);
            AutomationUtil.DeductRandomAmountOfResource(TagEnum.OIL);

            SetState((int)StateNames.SelectWarAcademy);
        }
        else
        {
            stateResult.m_maxRetries = 2;
        }

        return stateResult;
    }

    /// <summary>
    /// Failing to open the battle window sets m_bailOnFail, which makes Update stop automation.
    /// </summary>
    private StateExecuteResult InvokeBattleWin()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        stateResult.m_bailOnFail = true;
        stateResult.m_success = AutomationGUI.OpenBattleWin();

        if (stateResult.m_success)
        {
            SetState((int)StateNames.InvokeBattleSearch);
        }
        return stateResult;
    }

    /// <summary>
    /// m_playerGold tallies gold moving outside the battle: funds added so the search can be paid
    /// are added (only when positive), and every search and next-match cost is subtracted. For
    /// example, 1000 added, then a 100 search and a 100 next match give 800 before
    /// PopulatePreBattleVerificationData adds the pre-battle gold count.
    /// </summary>
    private StateExecuteResult InvokeBattleSearch()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        int fundsUsed = AutomationUtil.VerifyOrAddFundsForBattleSearch();
        if (fundsUsed > 0)
        {
            m_verificationData.m_playerGold += fundsUsed;
        }

        stateResult.m_success = AutomationGUI.InvokeBattleSearch();
        m_verificationData.m_playerGold -= Main.GetInstance().pm.GetNextMatchCost();

        if (stateResult.m_success)
        {
            //We need to BLOCK here for up to 1 minute after clicking next match to ensure someone is actually loaded.
            FrameSkips = 300;
            SetState((int)StateNames.SearchMore);
        }

        return stateResult;
    }

    /// <summary>
    /// Random.Range(1, 4) returns 1, 2 or 3, so about one call in three asks for the next match and
    /// charges its cost, while the others keep the current opponent and set up the battle.
    /// </summary>
    private StateExecuteResult SearchForMoreBattles()
    {
        StateExecuteResult stateResult = new StateExecuteResult();

        //We should spend a couple battles in the box
        if (Random.Range(1,4) == 2)
        {
            stateResult.m_success = AutomationGUI.ClickNextMatchButton();
            m_verificationData.m_playerGold -= Main.GetInstance().pm.GetNextMatchCost();
        }
        else
        {
            stateResult.m_success = true;
            // Setup order matters: the deploy points and slot lists must exist before SetTroopSlot
            // picks the first troop slot, and the pre-battle snapshot is taken before any troop is
            // placed.
            m_deployLocations = AutomationUtil.PopulateDeployLocations(XYMIN, XYMAX, XYMIN, XYMAX);
            PopulateBattleSlotSelectors(AutomationGUI.GetBasttleSlotsInfo());
            PopulatePreBattleVerificationData();
            SetTroopSlot(false);
            SetState((int)StateNames.DeployTroops);
        }
        return stateResult;
    }

    /// <summary>
    /// Sorts the battle bar's slots into troop, offensive spell, defensive spell and unique lists,
    /// building fresh lists for each battle; slot types with no case are left out of every list.
    /// </summary>
    private void PopulateBattleSlotSelectors(List<AutomationGUI.BattleSlotInfo> battleSlots)
    {
        m_uniqueSlots = new List<AutomationGUI.BattleSlotInfo>();
        m_troopSlots = new List<AutomationGUI.BattleSlotInfo>();
        m_offensiveSpellSlots = new List<AutomationGUI.BattleSlotInfo>();
        m_defensiveSpellSlots = new List<AutomationGUI.BattleSlotInfo>();
        
        foreach (AutomationGUI.BattleSlotInfo slotInfo in battleSlots)
        {
            switch (slotInfo.typeOfSlot)
            {
                case (AutomationGUI.BattleSlotType.Troop):
                    m_troopSlots.Add(slotInfo);
                break;
                case (AutomationGUI.BattleSlotType.CastOnEnemyTroopSpell):
                case (AutomationGUI.BattleSlotType.CastOnEnemyBuildingSpell):
                    m_offensiveSpellSlots.Add(slotInfo);
                break;
                case (AutomationGUI.BattleSlotType.CastOnAllyTroopSpell):
                    m_defensiveSpellSlots.Add(slotInfo);
                break;
                case (AutomationGUI.BattleSlotType.DonatedTroop):
                case (AutomationGUI.BattleSlotType.General):
                case (AutomationGUI.BattleSlotType.MercTroop):
                    m_uniqueSlots.Add(slotInfo);
                    break;

            }
        }

    }

    /// <summary>
    /// Deploys one troop per call from the current slot at m_currentDeployPos. When the slot's
    /// count is reached, the front slot is dropped, the next is selected and a new random position
    /// is drawn; once no troop slots remain, the flow moves to offensive spells.
    /// </summary>
    private StateExecuteResult DeployTroops()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        FrameSkips = 5;
        if (m_troopSlots.Count == 0)
        {
            stateResult.m_success = true;
            SetState((int)StateNames.CastOffensiveSpells);
            return stateResult;
        }

        // A position that Util.CanPlaceTroops rejects is swapped for a random deploy location,
        // which is itself only checked on the next call.
        if (Util.CanPlaceTroops(m_currentDeployPos) != Util.DeployFailureType.NONE)
        {
            m_currentDeployPos = m_deployLocations[Random.Range(0, m_deployLocations.Count)];
        } 

        // With a slot of 3 troops, the calls with m_deployedTotal at 0, 1 and 2 each deploy one,
        // and the fourth call sees 3 >= 3 and moves to the next slot.
        if (m_deployedTotal >= m_totalTroopsInSlot)
        {
            stateResult.m_success = true;
            SetTroopSlot(true);
            m_currentDeployPos = m_deployLocations[Random.Range(0, m_deployLocations.Count)];
            SetState((int)StateNames.DeployTroops);
        }
        else
        {
            GameInputArbitrator gameInput = Main.GetInstance().GameInput;
            gameInput.Automation_DoBattleAction(m_currentDeployPos);
            SetState((int)StateNames.DeployTroops);
            m_deployedTotal++;
        }

        return stateResult;
    }

    /// <summary>
    /// Optionally drops the finished front slot, then selects the new front slot by clicking it and
    /// resets the deploy counter; returns false when no troop slot is left. DeployTroops only
    /// passes true after seeing a non-empty list, since RemoveAt(0) on an empty list throws.
    /// </summary>
    private bool SetTroopSlot(bool removeFront)
    {
        bool success = true;
        if (removeFront)
        {
            m_troopSlots.RemoveAt(0);
        }

        if (m_troopSlots.Count > 0)
        {
            m_currentTroopSlot = m_troopSlots[0].slot;
            m_totalTroopsInSlot = m_currentTroopSlot.GetCount();
            m_deployedTotal = 0;
            m_currentTroopSlot.GetComponent<InputHandler>().ProcessClicks();
        }
        else
        {
            success = false;
        }

        return success;
    }

    /// <summary>
    /// Casts the current offensive spell at one random target per call. A slot stays selected until
    /// SetSpellSlot finds its count at zero and removes it, and an empty list moves on to defensive
    /// spells.
    /// </summary>
    private StateExecuteResult CastOffensiveSpells()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        FrameSkips = 30;
        if (m_offensiveSpellSlots.Count == 0)
        {
            stateResult.m_success = true;
            FrameSkips = 800;
            SetState((int)StateNames.CastDefensiveSpells);
            return stateResult;
        }
        else if (SetSpellSlot(m_offensiveSpellSlots))
        {
            Vector3 targetPos;
            // Building spells aim at a random enemy building, and the other offensive slot type
            // aims at a random defender.
            if (m_currentSpellSlot.typeOfSlot == AutomationGUI.BattleSlotType.CastOnEnemyBuildingSpell)
            {
                targetPos = AutomationUtil.GetRandomEnemyBuildingPosition();
            }
            else
            {
                targetPos = AutomationUtil.GetRandomEnemeyDefenderPosition();
            }
            // A zero vector means no target was found, so nothing is cast and the slot is dropped,
            // letting the flow move on.
            if (targetPos != Vector3.zero)
            {
                GameInputArbitrator gameInput = Main.GetInstance().GameInput;
                gameInput.Automation_DoBattleAction(targetPos);
            }
            else
            {
                m_offensiveSpellSlots.Remove(m_currentSpellSlot);
            }
        }
        return stateResult;
    }

    /// <summary>
    /// Works like CastOffensiveSpells but aims at a random allied troop, and moves to ReturnHome
    /// once the list is empty.
    /// </summary>
    private StateExecuteResult CastDefensiveSpells()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        if (m_defensiveSpellSlots.Count == 0)
        {
            stateResult.m_success = true;
            FrameSkips = 800;
            SetState((int)StateNames.ReturnHome);
            return stateResult;
        }
        else if (SetSpellSlot(m_defensiveSpellSlots))
        {
            Vector3 targetPos = AutomationUtil.GetRandomAllyTroopPosition();
            if (targetPos != Vector3.zero)
            {
                GameInputArbitrator gameInput = Main.GetInstance().GameInput;
                gameInput.Automation_DoBattleAction(targetPos);
            }
            else
            {
                m_defensiveSpellSlots.Remove(m_currentSpellSlot);
            }
        }
        return stateResult;
    }

    /// <summary>
    /// Clicks the chosen spell slot and sets SpellMgr's active spell by parsing the slot name into
    /// TagEnum, which throws if the name is not a TagEnum member. Slots with no charges are removed
    /// and the search recurses until a slot with charges is found or the list empties, which
    /// returns false.
    /// </summary>
    private bool SetSpellSlot(List<AutomationGUI.BattleSlotInfo> spellSlots)
    {
        bool success = true;
        if (spellSlots.Count > 0)
        {
            AutomationGUI.BattleSlotInfo currentSlot = spellSlots[0];
            // An enemy-troop spell is passed over for the second slot while no defenders are
            // active. For example, with [troop spell 3, building spell 0] and no defenders, the
            // building spell is picked, removed for having 0, and the recursion then chooses the
            // now-lone troop spell, since the swap needs more than one slot.
            if (currentSlot.typeOfSlot == AutomationGUI.BattleSlotType.CastOnEnemyTroopSpell 
                && !AutomationUtil.AreThereDefendersActive() && spellSlots.Count > 1)
            {
                currentSlot = spellSlots[1];
            }
            int spellCount = currentSlot.slot.GetCount();
            if (spellCount > 0)
            {
                m_currentSpellSlot = currentSlot;
                m_currentSpellSlot.slot.GetComponent<InputHandler>().ProcessClicks();
                SpellMgr.instance.ActiveSpell = (TagEnum)System.Enum.Parse(typeof(TagEnum), currentSlot.slot.GetName());
            } 
            else
            {
                spellSlots.Remove(currentSlot);
                success = SetSpellSlot(spellSlots);
            }
        }
        else
        {
            success = false;
        }
        return success;
    }

    /// <summary>
    /// Records the player's pre-battle state and what the opponent offers; gold and oil are added
    /// onto their running values rather than assigned, while the other fields overwrite their -1
    /// sentinels.
    /// </summary>
    private void PopulatePreBattleVerificationData()
    {
        m_verificationData.m_playerFood = AutomationUtil.GetFoodCount();
        m_verificationData.m_playerGold += AutomationUtil.GetGoldCount();
        m_verificationData.m_playerOil += AutomationUtil.GetOilCount();
        m_verificationData.m_playerTrophies = AutomationUtil.GetTrophyCount();
        m_verificationData.m_playerTroops = AutomationUtil.GetTotalTroopPop();
        m_verificationData.m_playerCider = AutomationUtil.GetCiderCount();
        m_verificationData.m_playerDiamonds = AutomationUtil.GetDiamondsCount();
        m_verificationData.m_playerMetal = AutomationUtil.GetMetalCount();
        m_verificationData.m_playerLeather = AutomationUtil.GetLeatherCount();
        m_verificationData.m_playerFur = AutomationUtil.GetFurCount();

        BattleMgr mgr = Main.GetInstance().battleMgr;
        m_verificationData.m_opponentFoodAvailable = mgr.GetResource(TagEnum.FOOD);
        m_verificationData.m_opponentGoldAvailable = mgr.GetResource(TagEnum.GOLD);
        // Oil on offer goes through GetDefenderAdjustedResource, while food and gold are taken as
        // the battle manager reports them.
        m_verificationData.m_opponentOilAvailable = GetDefenderAdjustedResource(mgr.GetResource(TagEnum.OIL));
        m_verificationData.m_opponentTrophiesOnLoss = mgr.GetRatingPointsLose();
        m_verificationData.m_opponentTrophiesOnWin = mgr.GetRatingDeltas();
    }

    /// <summary>
    /// Captures ids, loot, bonuses, victory, collectibles, trophy change and replay id at the end
    /// of the battle, and sets m_verifyData so the history state runs VerifyBattleResults.
    /// </summary>
    private void PopulatePostBattleVerificationData()
    {
        m_verifyData = true;
        BattleMgr mgr = Main.GetInstance().battleMgr;
        PlayerModel playerModel = Main.GetInstance().GetCurrentPlayerModel();
        m_verificationData.m_attackerId = playerModel.GetPlayerID().id;
        m_verificationData.m_defenderId = mgr.GetDefenderModel().id.id;
        m_verificationData.m_playerGoldLooted = playerModel.GetResourceLooted(TagEnum.GOLD);
        // Gold and food bonuses are kept apart from the loot and added during verification, while
        // the oil bonus is added straight into oil looted; a bonus not won stays at -1.
        if (mgr.GetGoldBonus())
        {
            int defenderAge = mgr.GetDefenderModel().GetAge();
            m_verificationData.m_bonusGoldLooted = GlobalVars.victoryGoldBonus(defenderAge);
        }
        m_verificationData.m_playerFoodLooted = playerModel.GetResourceLooted(TagEnum.FOOD);
        if (mgr.GetFoodBonus())
        {
            int defenderAge = mgr.GetDefenderModel().GetAge();
            m_verificationData.m_bonusFoodLooted = GlobalVars.victoryFoodBonus(defenderAge);
        }
        m_verificationData.m_playerOilLooted = playerModel.GetResourceLooted(TagEnum.OIL);
        if (mgr.GetOilBonus())
        {
            int defenderAge = mgr.GetDefenderModel().GetAge();
            m_verificationData.m_playerOilLooted += GlobalVars.victoryOilBonus(defenderAge);
        }

        m_verificationData.m_battleVictory = (mgr.GetVictoryCount() > 0);
        // Only the listed collectible tags are recorded; other tags are ignored, and a looted
        // field with no entry stays at -1.
        foreach(KeyValuePair<TagEnum, int> category in mgr.GetLootedCollectibles())
        {
            switch (category.Key)
            {
                case (TagEnum.collectible_type1):
                    m_verificationData.m_playerCiderLooted = category.Value;
                break;
                case (TagEnum.collectible_type3):
                    m_verificationData.m_playerDiamondsLooted = category.Value;
                break;
                case (TagEnum.collectible_type4):
                    m_verificationData.m_playerMetalLooted = category.Value;
                break;
                case (TagEnum.collectible_type5):
                    m_verificationData.m_playerLeatherLooted = category.Value;
                break;
                case (TagEnum.collectible_type6):
                    m_verificationData.m_playerFurLooted = category.Value;
                break;
            }
        }
        
        // For example, a win reporting 15 stores 15, and a loss reporting 0 win points and 12 lose
        // points stores -12.
        int battleTrophies = mgr.GetRatingPointsWin();
        //On Loss, we get back negative rating points
        if (battleTrophies == 0)
        {
            battleTrophies -= mgr.GetRatingPointsLose();
        }
        m_verificationData.m_trophiesFromBattle = battleTrophies;
        m_verificationData.m_replayId = Main.GetInstance().GetCurrentReplayId();
     }

    /// <summary>
    /// Mathf.Lerp clamps its factor to 0..1, so the result moves from -1 toward the count by ten
    /// times the frame time. For example, a count of 1000 with a 0.02 s frame gives -1 + 0.2 * 1001
    /// = 199.2, rounded to 199, and frames of 0.1 s or longer return the full count.
    /// </summary>
    private int GetDefenderAdjustedResource(int currentResourceCount)
    {
        //We need to look at the round to find the current resource count for the vector vizualization
        //to look at Battle.finaltimeLerp
        //DEV NOTE: We need to lerp from -1 beacuse its possible to have 0 resources, otherwise they would be the same
        float resource = Mathf.Lerp(-1, currentResourceCount, 10f * Time.deltaTime);
        return Mathf.RoundToInt(resource);
    }

    /// <summary>
    /// Waits until the battle can be left, takes the post-battle snapshot before leaving, and moves
    /// to SyncPlayer only when returning home succeeds; otherwise the state stays for another try.
    /// </summary>
    private StateExecuteResult ReturnHomeFromBattle()
    {
        StateExecuteResult stateResult = new StateExecuteResult();

        FrameSkips = 300;
        if (AutomationGUI.IsReadyToReturnHome())
        {
            PopulatePostBattleVerificationData();
            //REVIEW: Can't seem to block this like we need to in an automation setting. This was the only in FrameSkip()
            //that doesnt work
            FrameSkips = 500;
            stateResult.m_success = AutomationGUI.ReturnHomeFromBattle();
            if (stateResult.m_success)
                SetState((int)StateNames.SyncPlayer);
        }

        return stateResult;
    }

    /// <summary>
    /// Requests the full attack history and leaves the state as it is; the callback stores the list
    /// and moves to VerifyAttackHistory through FinishedAttackHistoryLoad.
    /// </summary>
    private StateExecuteResult PopulateAttackHistory()
    {
        StateExecuteResult stateResult = new StateExecuteResult();

        FrameSkips = 500;

        Main.GetInstance().GetServer().LoadFullAttackHistory(Main.GetInstance().player.id, (List<AttackHistoryData> attackHistory) =>
        {
            m_attackHistory = attackHistory;
            FinishedAttackHistoryLoad();
        });

        return stateResult;
    }

    /// <summary>
    /// Runs the resource and trophy checks for the finished battle, then finds the history entry
    /// whose replay id matches and compares its stolen food and gold with the recorded loot. The
    /// flow moves to LaunchReply in every case, and no match leaves m_attackHistoryEntry null, so
    /// no replay is launched.
    /// </summary>
    private StateExecuteResult VerifyAttackHistory()
    {
        StateExecuteResult stateResult = new StateExecuteResult();

        if (m_verifyData)
            VerifyBattleResults();

        if (m_attackHistory != null && m_attackHistory.Count > 0)
        {
            foreach (AttackHistoryData history in m_attackHistory)
            {
                if (history.replayId == m_verificationData.m_replayId)
                {
                    m_attackHistoryEntry = history;


                    if (history.foodStolen != m_verificationData.m_playerFoodLooted)
                    {
                        m_verificationData.m_historyFoodMatch = false;
                        FailDataVerification("Attackhistory did not match food looted! Food loot was " + m_verificationData.m_playerFoodLooted + " vs " + history.foodStolen);
                    }

                    if (history.goldStolen != m_verificationData.m_playerGoldLooted)
                    {
                        m_verificationData.m_historyGoldMatch = false;
                        FailDataVerification("Attackhistory did not match gold looted! Gold loot was " + m_verificationData.m_playerGoldLooted + " vs " + history.goldStolen);
                    }
                    stateResult.m_success = true;
                    // The first matching replay id ends the search.
                    break;
                }
            }
        }


        SetState((int)StateNames.LaunchReply);
        return stateResult;
    }

    private void FinishedAttackHistoryLoad()
    {
        SetState((int)StateNames.VerifyAttackHistory);
    }

    /// <summary>
    /// The state moves to WatchReply before the replay data loads, and StartReplay only runs from
    /// the load callback, so WatchReply keeps polling until returning home is possible.
    /// </summary>
    private StateExecuteResult LaunchReplay()
    {
        StateExecuteResult stateResult = new StateExecuteResult();

        FrameSkips = 500;

        if (m_attackHistoryEntry != null)
        {
            SetState((int)StateNames.WatchReply);

            Replay replay = new Replay();
            replay.m_replayUrl = m_attackHistoryEntry.replayUrl;
            replay.LoadDataBlob(() =>
              {
                  Main.GetInstance().StartReplay(replay, null);
              });

            stateResult.m_success = true;
        }
        else
        {
            stateResult.m_success = false;
            SetState((int)StateNames.SelectBarracks);
        }

        return stateResult;
    }

    /// <summary>
    /// Polls until the replay can be left, then checks the replay against the recorded loot,
    /// returns home and starts a new cycle at SelectBarracks. While waiting, the step is marked for
    /// repeat, and when RetriesLeft reaches 0 the retry cap is raised to 180.
    /// </summary>
    private StateExecuteResult WatchReplay()
    {
        StateExecuteResult stateResult = new StateExecuteResult();

        FrameSkips = 30;
        if (AutomationGUI.IsReadyToReturnHome())
        {
            SetState((int)StateNames.SelectBarracks);
            FrameSkips = 100;

            VerifyReplayResults();
            stateResult.m_success = true;
            AutomationGUI.ReturnHomeFromReplay();
        }
        else
        {
            stateResult.m_success = false;
            stateResult.m_shouldRepeatStep = true;

            //If we cant we continue to wait, just go back to battle i guess?
            if (RetriesLeft == 0)
            {
                //3 Minute replay?
                stateResult.m_maxRetries = 180;
            }
        }

        return stateResult;
    }

    /// <summary>
    /// Logs in as the last battle's defender when a positive defender id was recorded, so the -1
    /// sentinel skips the login, then restarts at SelectBarracks.
    /// </summary>
    private StateExecuteResult SwitchPlayer()
    {
        StateExecuteResult stateResult = new StateExecuteResult();
        stateResult.m_success = true;
        FrameSkips = 500;
        SetState((int)StateNames.SelectBarracks);
        if (m_verificationData.m_defenderId > 0)
        {
            Main.GetInstance().LoginByID(m_verificationData.m_defenderId, false);
        }

        return stateResult;
    }

    /// <summary>
    /// Clears m_verifyData and compares the food and gold the replayed attacker looted with the
    /// values captured after the live battle, clearing the replay match flags on any mismatch.
    /// </summary>
    private void VerifyReplayResults()
    {
        m_verifyData = false;
        //Currently there are no reports or analytics against diamond or supple looting because there is little gameplay impact yet.
        BattleMgr mgr = Main.GetInstance().battleMgr;
        
        int replayPlayerFoodLooted = mgr.GetAttackerModel().GetResourceLooted(TagEnum.FOOD);
        if (replayPlayerFoodLooted != m_verificationData.m_playerFoodLooted)
        {
            m_verificationData.m_replayFoodMatch = false;
            FailDataVerification("Replay did not match food looted! Reply Food loot was " + replayPlayerFoodLooted + " vs " + m_verificationData.m_playerFoodLooted);
        }

        int replayPlayerGoldLooted = mgr.GetAttackerModel().GetResourceLooted(TagEnum.GOLD);
        if (replayPlayerGoldLooted != m_verificationData.m_playerGoldLooted)
        {
            m_verificationData.m_replayGoldMatch = false;
            FailDataVerification("Replay did not match gold looted! Reply Gold loot was " + replayPlayerGoldLooted + " vs " + m_verificationData.m_playerGoldLooted);
        }

        LogBattle();
    }

    /// <summary>
    /// Compares the player's gold, food and oil totals with the pre-battle amount plus loot and
    /// bonus, and the trophies with the pre-battle count plus the battle's change. Each resource
    /// check is skipped when the expected amount is not below the storage cap; the trophy check
    /// always runs.
    /// </summary>
    private void VerifyBattleResults()
    {
        PlayerModel playerModel = Main.GetInstance().GetCurrentPlayerModel();
        // For example, 5000 before, 1200 looted and a 300 bonus give 6500. With a cap of 6000 the
        // check is skipped. A bonus left at -1 was not won and counts as 0.
        int expectedResources = m_verificationData.m_playerGold + m_verificationData.m_playerGoldLooted + Mathf.Max(0, m_verificationData.m_bonusGoldLooted);

        if (playerModel.GetMaxResourceQuantity(TagEnum.GOLD) > expectedResources)
        {
            if (playerModel.GetTotalStat(TagEnum.GOLD) != expectedResources)
            {
                DBG.Log("Gold Mismatch: Original Gold: " + m_verificationData.m_playerGold + " Looted Gold: " + m_verificationData.m_playerGoldLooted
                    + " Current Gold: " + playerModel.GetTotalStat(TagEnum.GOLD)
                    + " New Gold Should Be: " + expectedResources
                    + " Descrepency: " + (expectedResources - playerModel.GetTotalStat(TagEnum.GOLD)));

                FailDataVerification("Gold Mismatch!");
            }
        }

        expectedResources = m_verificationData.m_playerFood + m_verificationData.m_playerFoodLooted + Mathf.Max(0, m_verificationData.m_bonusFoodLooted);
        if (playerModel.GetMaxResourceQuantity(TagEnum.FOOD) > expectedResources)
        {
            if (playerModel.GetTotalStat(TagEnum.FOOD) != expectedResources)
            {
                FailDataVerification("Food mismatch!");
            }
        }    

        // Oil has no separate bonus term, because PopulatePostBattleVerificationData already adds
        // the oil bonus into oil looted.
        expectedResources = m_verificationData.m_playerOil + m_verificationData.m_playerOilLooted;
        if (playerModel.GetMaxResourceQuantity(TagEnum.OIL) > expectedResources)
        {
            if (playerModel.GetTotalStat(TagEnum.OIL) != expectedResources)
            {
                FailDataVerification("Oil mismatch!");
            }
        }

        // For example, 1200 trophies before and a -12 loss expect 1188 afterwards.
        int expectedTrophies = m_verificationData.m_trophiesFromBattle + m_verificationData.m_playerTrophies;
        if (expectedTrophies != AutomationUtil.GetTrophyCount())
        {
            DBG.Log("Trophy Mismatch: Original Trophies: " + m_verificationData.m_playerTrophies + " Trophies Post: " + AutomationUtil.GetTrophyCount() + " battle reported " + m_verificationData.m_trophiesFromBattle );
            FailDataVerification("Trophy mismatch!");
        }
      
    }

    private void LogBattle()
    {
    }

    /// <summary>
    /// Mismatches are only logged as warnings; they neither stop the state machine nor change its
    /// state.
    /// </summary>
    private void FailDataVerification(string failure)
    {
        DBG.Log(failure, DBG.LogSeverity.WARN);
    }
}
