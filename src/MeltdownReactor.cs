/*
 * Extends a reactor startup objective in four ways. Chosen waves end only when a cooldown command
 * is typed on a set terminal (meltdown waves). Other chosen waves show their own verify message
 * (infinite waves). Verification logs can move to a terminal in another zone, and the reactor
 * terminal can get a password and custom commands. Init needs overrideData and ChainedReactor set;
 * it seeds the wave tables and hooks OnDrop to level entry, and OnDrop reads the objective block
 * and runs the setup steps in a fixed order. Each frame in a level, LateUpdate recolours the
 * node's prop lights from the reactor status and rewrites the GUI message while the reactor waits
 * for verification.
 */
using ChainedPuzzles;
using GameData;
using GTFO.API;
using LevelGeneration;
using Localization;
using System.Linq;
using UnityEngine;
using MeltdownReactor.ReactorData;

namespace MeltdownReactor;
public class MeltdownReactor : MonoBehaviour
{
    /// <summary>
    /// Fallback label for the reactor's own terminal in the meltdown verify message, used when the
    /// localized name block was not found.
    /// </summary>
    private const string MAINTERMINAL_NAME = "Main Terminal";

    /// <summary>
    /// When true, OnDrop takes the node's prop lights out of the reactor's light collection and
    /// LateUpdate colours them; it must be set before OnDrop, since the lights are only collected
    /// there.
    /// </summary>
    public bool UsingLightEffect { get; set; } = true;

    /// <summary>
    /// Reactors with timer over this threshold won't have timer in its GUI.
    /// </summary>
    private const float HIDE_TIMER_THRESHOLD = 43200f;

    /// <summary>
    /// Both colours are scaled past 1 so the lights glow brighter than the plain hex values;
    /// UpdateLight blends between the two.
    /// </summary>
    private static readonly Color LowTemperature = ColorExt.Hex("#23E4F2") * 2.5f;
    private static readonly Color HighTemperature = ColorExt.Hex("#F63838") * 12.0f;

    /// <summary>
    /// Text block IDs are static and shared by every instance; 0 means the block was not found or
    /// not yet looked up, and the main terminal name and cooldown description fall back to built-in
    /// English in that case.
    /// </summary>
    private static uint VerifyTextID = 0;
    private static uint MainTerminalTextID = 0;
    private static uint CooldownCommandDescTextID = 0;
    private static uint InfiniteWaveVerifyTextID = 0;

    /// <summary>
    /// Reply text IDs for the cooldown command, visible to the rest of the assembly and filled in
    /// Init together with the others.
    /// </summary>
    internal static uint NotReadyForVerificationOutputTextID = 0;

    internal static uint IncorrectTerminalOutputTextID = 0;
    internal static uint CorrectTerminalOutputTextID = 0;


    /// <summary>
    /// The game's reactor this component extends; Init, OnDrop and LateUpdate dereference it
    /// directly, while SetIdle returns early when it is null.
    /// </summary>
    internal LG_WardenObjective_Reactor? ChainedReactor
    {
        get; set;
    }

    /// <summary>
    /// Prop lights collected in OnDrop; stays null when the light effect is off.
    /// </summary>
    private LG_Light[]? _lights;
    /// <summary>
    /// Clock time before which UpdateLight skips its work.
    /// </summary>
    private float _updateTimer;
    /// <summary>
    /// Configuration for this reactor; without it Init logs an error and leaves the wave tables
    /// null.
    /// </summary>
    internal ReactorOverrideData overrideData;

    /// <summary>
    /// Wave index to the terminal that received that wave's moved verification log; written by
    /// SetupVerifyZoneOverride and read by SetupMeltdownAndInfiniteWave.
    /// </summary>
    private Dictionary<int, LG_ComputerTerminal> verifyZoneOverrideTerminals = new();
    /// <summary>
    /// Wave index to the ItemKey of the terminal where the cooldown command completes that wave;
    /// keys come from config in Init, values are written in OnDrop.
    /// </summary>
    private Dictionary<int, string> meltdownWaveTerminalKeys;
    private HashSet<int> infiniteWaveIndices;
    private WardenObjectiveDataBlock objectiveDataBlock;

    /// <summary>
    /// Custom command slot to its event list and to its post-command outputs; both maps get the
    /// same key at the same time, so a key in one is in the other.
    /// </summary>
    private Dictionary<TERM_Command, List<WardenObjectiveEventData>> commandEventMap = new();
    private Dictionary<TERM_Command, List<TerminalOutput>> commandPostOutputMap = new();

    /// <summary>
    /// The reactor's wave count is 1-based, so during wave 3 the lookup uses index 2. Returns true
    /// only when the current wave is a meltdown wave and its recorded key matches the terminal's
    /// ItemKey ignoring case; before the first wave, or on any other wave, it returns false. Each
    /// call writes three diagnostic lines at error level.
    /// </summary>
    public bool IsCorrectTerminal(LG_ComputerTerminal terminal)
    {
        var index = ChainedReactor.m_currentWaveCount - 1;
        if (index >= 0)
        {
            MeltdownReactorLogger.Error($"Index: {index}");
            MeltdownReactorLogger.Error("Comp Terminal Key1: " + terminal.ItemKey);
            MeltdownReactorLogger.Error("Comp Terminal Key2: " + (meltdownWaveTerminalKeys.ContainsKey(index) ? meltdownWaveTerminalKeys[index] : "empty"));
            if (meltdownWaveTerminalKeys.ContainsKey(index) && meltdownWaveTerminalKeys[index].Equals(terminal.ItemKey, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds the wave tables from overrideData and subscribes OnDrop to level entry. Meltdown
    /// indices listed twice collapse into one entry through TryAdd.
    /// </summary>
    public void Init()
    {
        if (overrideData == null)
        {
            MeltdownReactorLogger.Error("ReactorOverrideData is null!");
            return;
        }
        meltdownWaveTerminalKeys = new Dictionary<int, string>();
        overrideData.MeltdownWaveIndices.ForEach(index =>
        {
            meltdownWaveTerminalKeys.TryAdd(index, string.Empty);
        });
        infiniteWaveIndices = overrideData.InfiniteWaveIndices.ToHashSet();
        LevelAPI.OnEnterLevel += OnDrop;

        // Text IDs are looked up once per process, gated on VerifyTextID; if that block is missing
        // it stays 0 and every lookup repeats on the next Init.
        if (VerifyTextID == 0)
        {
            VerifyTextID = TextDataBlock.GetBlockID("InGame.WardenObjective_Reactor.MeltdownVerification");
            MainTerminalTextID = TextDataBlock.GetBlockID("InGame.WardenObjective_Reactor.MeltdownMainTerminalName");
            CooldownCommandDescTextID = TextDataBlock.GetBlockID("InGame.WardenObjective_Reactor.MeltdownCoolDown.CommandDesc");
            InfiniteWaveVerifyTextID = TextDataBlock.GetBlockID("InGame.WardenObjective_Reactor.Verification.InfiniteWave");

            NotReadyForVerificationOutputTextID = TextDataBlock.GetBlockID("InGame.WardenObjective_Reactor.MeltdownCoolDown.Not_ReadyForVerification_Output");
            IncorrectTerminalOutputTextID = TextDataBlock.GetBlockID("InGame.WardenObjective_Reactor.MeltdownCoolDown.IncorrectTerminal_Output");
            CorrectTerminalOutputTextID = TextDataBlock.GetBlockID("InGame.WardenObjective_Reactor.MeltdownCoolDown.CorrectTerminal_Output");
        }
    }

    /// <summary>
    /// Stops early when the objective block is missing or is not Reactor_Startup; in the second
    /// case the component is disabled, which also stops LateUpdate. The setup order matters: log
    /// moves come first because the meltdown wiring reads the moved terminals and rewritten
    /// serials, and the password and custom commands follow.
    /// </summary>
    private void OnDrop()
    {
        var reactor = ChainedReactor;
        var terminal = ChainedReactor.m_terminal;
        // The objective block is fetched by the configured ID; the error only names the reactor's
        // layer.
        objectiveDataBlock = GameDataBlockBase<WardenObjectiveDataBlock>.GetBlock(overrideData.ObjectiveDataID);
        if (objectiveDataBlock == null)
        {
            MeltdownReactorLogger.Error($"Failed to get the Reactor Startup objective for layer {reactor.SpawnNode.LayerType}");
            return;
        }

        if (objectiveDataBlock.Type != eWardenObjectiveType.Reactor_Startup)
        {
            MeltdownReactorLogger.Error("Only Reactor Startup is supported");
            enabled = false;
            return;
        }

        if (UsingLightEffect)
        {
            // Only Prop-category lights are taken, and they are removed from the reactor's light
            // collection, leaving their colour to SetLightColor.
            _lights = reactor.SpawnNode.m_lightsInNode.Where(x => x.m_category == LG_Light.LightCategory.Prop).ToArray();
            reactor.m_lightCollection.RemoveLights(_lights);
        }

        // Only the master issues the startup interaction and hides the startup command.
        if (overrideData.StartupOnDrop && SNetwork.SNet.IsMaster)
        {
            reactor.AttemptInteract(eReactorInteraction.Initiate_startup, 0f);
            terminal.TrySyncSetCommandHidden(TERM_Command.ReactorStartup);
        }

        SetupVerifyZoneOverride();

        SetupMeltdownAndInfiniteWave();

        // The password needs both a ReactorTerminal block and a password-protected flag; custom
        // commands need only the block.
        if (overrideData.ReactorTerminal != null && overrideData.ReactorTerminal.TerminalPassword.PasswordProtected)
        {
            BuildReactorTerminalPassword();
        }

        if (overrideData.ReactorTerminal != null)
        {
            BuildReactorTerminalCustomCommands();
        }
    }

    /// <summary>
    /// Moves a wave's verification log from the terminal it was generated on to a terminal in the
    /// configured target zone. Each override is skipped with an error for a repeated wave index
    /// (the first entry wins), an infinite wave, an index outside [0, wave count - 1], a wave
    /// without VerifyInOtherZone, or when the source terminal, target zone, its terminals or the
    /// log cannot be found.
    /// </summary>
    private void SetupVerifyZoneOverride()
    {
        foreach (var verifyOverride in overrideData.VerifyZoneOverrides)
        {
            if (verifyZoneOverrideTerminals.ContainsKey(verifyOverride.WaveIndex))
            {
                MeltdownReactorLogger.Error($"VerifyZoneOverrides: Duplicate Wave Index {verifyOverride.WaveIndex}");
                continue;
            }
            if (infiniteWaveIndices.Contains(verifyOverride.WaveIndex))
            {
                MeltdownReactorLogger.Error($"VerifyZoneOverrides: Wave Index {verifyOverride.WaveIndex} is specified as Infinite Wave but VerifyZoneOverride is specified! Will not process");
                continue;
            }
            if (verifyOverride.WaveIndex < 0 || verifyOverride.WaveIndex >= objectiveDataBlock.ReactorWaves.Count)
            {
                MeltdownReactorLogger.Error($"VerifyZoneOverrides: Invalid Wave Index {verifyOverride.WaveIndex}. Valid value for this reactor is: [0, {objectiveDataBlock.ReactorWaves.Count - 1}]");
                continue;
            }
            var waveData = objectiveDataBlock.ReactorWaves[verifyOverride.WaveIndex];
            if (!waveData.VerifyInOtherZone)
            {
                MeltdownReactorLogger.Error($"VerifyZoneOverrides: `VerifyInOtherZone` is false for wave {verifyOverride.WaveIndex}. You need to set it to true to generate the log, and thereby enabling moving the log.");
                continue;
            }
            // The source terminal is found from the wave's serial inside the reactor's dimension
            // and layer and the wave's ZoneForVerification.
            var terminal = waveData.VerificationTerminalSerial.FindTerminalWithTerminalSerial(ChainedReactor.SpawnNode.m_dimension.DimensionIndex, ChainedReactor.SpawnNode.LayerType, waveData.ZoneForVerification);
            if (terminal == null)
            {
                MeltdownReactorLogger.Error($"VerifyZoneOverrides: Cannot find wave log terminal. Wave index: {verifyOverride.WaveIndex}");
                continue;
            }
            var targetZoneData = verifyOverride.TargetZone;
            if (!Builder.CurrentFloor.TryGetZoneByLocalIndex(targetZoneData.DimensionIndex, targetZoneData.LayerType, targetZoneData.LocalIndex, out var targetZone) || targetZone == null)
            {
                MeltdownReactorLogger.Error($"VerifyZoneOverrides: Cannot find target zone {targetZoneData.LocalIndex}, {targetZoneData.LayerType}, {targetZoneData.DimensionIndex}.");
                continue;
            }
            if (targetZone.TerminalsSpawnedInZone == null || targetZone.TerminalsSpawnedInZone.Count <= 0)
            {
                MeltdownReactorLogger.Error($"VerifyZoneOverrides: No spawned terminal found in target zone {targetZoneData.LocalIndex}, {targetZoneData.LayerType}, {targetZoneData.DimensionIndex}..");
                continue;
            }
            // The seed is made non-negative before the modulo, and int.MinValue cannot be negated
            // in an int, so it maps to int.MaxValue. For example, seed -7 with 3 terminals gives 7
            // % 3 = 1, the second terminal, and the same session seed always picks the same one.
            int seedMod = Builder.SessionSeedRandom.Seed;
            if (seedMod < 0)
            {
                seedMod = (seedMod != int.MinValue) ? -seedMod : int.MaxValue;
            }
            int terminalIndex = seedMod % targetZone.TerminalsSpawnedInZone.Count;
            var target = targetZone.TerminalsSpawnedInZone[terminalIndex];
            // The file name is upper-cased for lookup and removal, the same form
            // SetupMeltdownAndInfiniteWave uses when it removes the log.
            var logName = waveData.VerificationTerminalFileName.ToUpperInvariant();
            var logData = terminal.GetLocalLog(logName);
            if (logData == null)
            {
                MeltdownReactorLogger.Error("VerifyZoneOverrides: Cannot find reactor verify log on terminal.");
                continue;
            }
            terminal.RemoveLocalLog(logName);
            target.AddLocalLog(logData, true);
            // Rewriting the wave's serial makes the GUI message and the serial search in
            // SetupMeltdownAndInfiniteWave point at the new terminal; both terminals then reset
            // their output so their log lists refresh.
            waveData.VerificationTerminalSerial = target.ItemKey;
            terminal.ResetInitialOutput();
            target.ResetInitialOutput();
            MeltdownReactorLogger.Debug($"VerifyZoneOverrides: moved wave {verifyOverride.WaveIndex} verify log from {terminal.ItemKey} to {target.ItemKey}");

            verifyZoneOverrideTerminals.Add(verifyOverride.WaveIndex, target);
        }
    }

    /// <summary>
    /// Handles only waves listed as meltdown or infinite. It picks the verifying terminal: the
    /// reactor's own terminal when the wave has none, otherwise the terminal that received a moved
    /// log, otherwise the zone terminal whose ItemKey matches the wave's serial. Meltdown waves
    /// record that terminal's key and get the cooldown command there; infinite waves are only
    /// logged.
    /// </summary>
    private void SetupMeltdownAndInfiniteWave()
    {
        var reactor = ChainedReactor;
        var terminal = ChainedReactor.m_terminal;
        var dimension = reactor.SpawnNode.m_dimension.DimensionIndex;
        var layerType = reactor.SpawnNode.LayerType;

        for(int i = 0; i < objectiveDataBlock.ReactorWaves.Count; i++)
        {
            if (!meltdownWaveTerminalKeys.ContainsKey(i) && !infiniteWaveIndices.Contains(i))
            {
                //This wave doesn't need to be configured.
                continue;
            }
            var waveData = objectiveDataBlock.ReactorWaves[i];
            // A wave without a verification terminal is verified on the reactor terminal, so there
            // is no log to remove and no terminal to connect.
            if (!waveData.HasVerificationTerminal)
            {
                if (meltdownWaveTerminalKeys.ContainsKey(i))
                {
                    meltdownWaveTerminalKeys[i] = terminal.ItemKey;
                    AddVerifyCommand(terminal);
                    MeltdownReactorLogger.Debug($"MeltdownWave: Setup as Meltdown Wave for wave index {i}");
                }
                else
                {
                    MeltdownReactorLogger.Debug($"InfiniteWave: Setup as Infinite Wavefor wave index {i}");
                }
                continue;
            }
            LG_ComputerTerminal terminalTarget = null;
            if (verifyZoneOverrideTerminals.ContainsKey(i))
            {
                terminalTarget = verifyZoneOverrideTerminals[i];
            }
            else
            {
                // Without a moved log, the verifying terminal is searched in the wave's zone by a
                // case-insensitive match on its serial.
                if (!Builder.CurrentFloor.TryGetZoneByLocalIndex(dimension, layerType, waveData.ZoneForVerification, out var zone))
                {
                    MeltdownReactorLogger.Error($"Cannot find LG_Zone {dimension}, {layerType}, {waveData.ZoneForVerification}");
                    continue;
                }
                for(int ii = 0; ii < zone.TerminalsSpawnedInZone.Count; ii++)
                {
                    var interestedTerminal = zone.TerminalsSpawnedInZone[ii];
                    if (interestedTerminal.ItemKey.Equals(waveData.VerificationTerminalSerial, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        terminalTarget = interestedTerminal;
                        break;
                    }
                }
            }

            if (terminalTarget == null)
            {
                MeltdownReactorLogger.Error($"MeltdownWave: cannot find verify terminal for wave index {i}");
                continue;
            }

            terminalTarget.ConnectedReactor = reactor;
            //Don't want player to be abled to decrypt it!
            terminalTarget.RemoveLocalLog(waveData.VerificationTerminalFileName.ToUpperInvariant());

            if (meltdownWaveTerminalKeys.ContainsKey(i))
            {
                meltdownWaveTerminalKeys[i] = terminalTarget.ItemKey;
                AddVerifyCommand(terminalTarget);
                MeltdownReactorLogger.Debug($"MeltdownWave: Setup as Meltdown Wave for wave index {i}");
            }
            else
            {
                MeltdownReactorLogger.Debug($"InfiniteWave: Setup as Infinite Wavefor wave index {i}");
            }

            // Reset so the removed log and the added command show in the terminal's output.
            terminalTarget.ResetInitialOutput();
        }
        // When the table has one entry per wave, for example 4 meltdown indices on a 4-wave
        // reactor, the reactor terminal's own verify command is hidden.
        if (meltdownWaveTerminalKeys.Count == objectiveDataBlock.ReactorWaves.Count)
        {
            terminal.TrySyncSetCommandHidden(TERM_Command.ReactorVerify);
        }
    }

    /// <summary>
    /// A custom command typed on the reactor terminal runs at once the events that no chained puzzle
    /// holds (no puzzle of their own and no earlier one in the command, the inverse of the wiring in
    /// BuildReactorTerminalCustomCommands) and prints its post-command outputs. Returns false when the
    /// command is not one of the reactor terminal's custom commands.
    /// </summary>
    internal bool TryRunCustomCommand(TERM_Command command)
    {
        if (commandEventMap == null || !commandEventMap.TryGetValue(command, out var eventDataList))
        {
            return false;
        }
        var terminal = ChainedReactor.m_terminal;
        // heldByPuzzle is sticky: once event i has its own puzzle, that event and every later one
        // wait for puzzle solves. With events [A, B with a puzzle, C], A runs now while B and C
        // fire when B's puzzle is solved.
        bool heldByPuzzle = false;
        for (int i = 0; i < eventDataList.Count; i++)
        {
            ChainedPuzzleInstance chainedPuzzleInstance = null;
            heldByPuzzle |= terminal.TryGetChainPuzzleForCommand(command, i, ref chainedPuzzleInstance) && chainedPuzzleInstance != null;
            if (!heldByPuzzle && eventDataList[i] != null)
            {
                WardenObjectiveManager.CheckAndExecuteEventsOnTrigger(eventDataList[i], eWardenObjectiveEventTrigger.None, true, 0f);
            }
        }
        // Outputs print at once even when the events wait on a puzzle.
        foreach (var output in commandPostOutputMap[command])
        {
            terminal.m_command.AddOutput(output.Output.ToString());
        }
        return true;
    }

    /// <summary>
    /// Registers REACTOR_COOLDOWN in the UniqueCommand5 slot; a terminal verifying two meltdown
    /// waves keeps the first registration and returns early on the second.
    /// </summary>
    private void AddVerifyCommand(LG_ComputerTerminal terminal)
    {
        var commandInterpreter = terminal.m_command;
        if (commandInterpreter.HasRegisteredCommand(TERM_Command.UniqueCommand5))
        {
            MeltdownReactorLogger.Debug($"TERM_Command.UniqueCommand5 already registered. If this terminal is specified as objective terminal for 2 waves and the number of commands in 'UniqueCommands' on this terminal isn't more than 4, simply ignore this message.");
            return;
        }
        // The built-in English description is used when the description text block was not found.
        commandInterpreter.AddCommand(TERM_Command.UniqueCommand5, "REACTOR_COOLDOWN", new()
        {
            UntranslatedText = CooldownCommandDescTextID == 0 ? "Confirm Reactor Startup Cooling Protocol" : Text.Get(CooldownCommandDescTextID),
            Id = 0
        }, TERM_CommandRule.Normal);
        terminal.TrySyncSetCommandRule(TERM_Command.UniqueCommand5, TERM_CommandRule.Normal);
    }

    /// <summary>
    /// Writes an Inactive_Idle state with zero count and progress straight into the reactor's state
    /// replicator; does nothing without a reactor.
    /// </summary>
    private void SetIdle()
    {
        if (ChainedReactor == null)
        {
            return;
        }
        var idleState = new pReactorState()
        {
            status = eReactorStatus.Inactive_Idle,
            stateCount = 0,
            stateProgress = 0f,
            verifyFailed = false
        };
        ChainedReactor.m_stateReplicator.State = idleState;
    }

    /// <summary>
    /// Unhooks OnDrop so a destroyed component is not run on the next level entry, then clears and
    /// drops every table and reference.
    /// </summary>
    private void OnDestroy()
    {
        LevelAPI.OnEnterLevel -= OnDrop;
        ChainedReactor = null;
        infiniteWaveIndices?.Clear();
        meltdownWaveTerminalKeys?.Clear();
        verifyZoneOverrideTerminals?.Clear();
        commandEventMap?.Clear();
        commandPostOutputMap?.Clear();
        infiniteWaveIndices = null;
        meltdownWaveTerminalKeys = null;
        overrideData = null;
        objectiveDataBlock = null;
        verifyZoneOverrideTerminals = null;
        commandEventMap = null;
        commandPostOutputMap = null;
    }

    /// <summary>
    /// Runs only in the InLevel state; reads the reactor status each frame, recolours the lights
    /// when the effect is on and refreshes the GUI text.
    /// </summary>
    private void LateUpdate()
    {
        if (GameStateManager.CurrentStateName != eGameStateName.InLevel)
        {
            return;
        }

        var status = ChainedReactor.m_currentState.status;

        if (UsingLightEffect)
        {
            UpdateLight(status, ChainedReactor.m_currentWaveProgress);
        }
        UpdateGUIText(status);
    }

    private void UpdateGUIText(eReactorStatus status)
    {
        // Same 1-based count as IsCorrectTerminal; the index is -1 before the first wave, which
        // returns.
        var waveIndex = ChainedReactor.m_currentWaveCount - 1;
        if (waveIndex < 0) return;

        // 43200 seconds is 12 hours. Shorter waves show their timer with the message.
        var showTimer = ChainedReactor.m_currentWaveData.Verify < HIDE_TIMER_THRESHOLD;
        // Only the waiting-for-verification state gets a rewritten message; other states keep what
        // the game shows.
        if (status is eReactorStatus.Startup_waitForVerify)
        {
            // Meltdown waves name the terminal for the cooldown command: the wave's verification
            // serial when it has one, otherwise the main terminal label.
            if (meltdownWaveTerminalKeys.ContainsKey(waveIndex))
            {
                var terminalName = MainTerminalTextID == 0 ? MAINTERMINAL_NAME : Text.Get(MainTerminalTextID);
                if (ChainedReactor.m_currentWaveData.HasVerificationTerminal)
                {
                    terminalName = ChainedReactor.m_currentWaveData.VerificationTerminalSerial;
                }
                ChainedReactor.SetGUIMessage(true,
                    FormatText(VerifyTextID, ChainedReactor.m_currentWaveCount, ChainedReactor.m_waveCountMax, $"<color=orange>{terminalName}</color>"),
                    ePUIMessageStyle.Warning,
                    showTimer,
                    $"<size=125%>{Text.Get(1104)}", "</size>");
            }
            else if (infiniteWaveIndices.Contains(waveIndex))
            {
                // Infinite waves show their own text with the wave number and total, naming no
                // terminal or code.
                ChainedReactor.SetGUIMessage(true,
                    string.Format(Text.Get(InfiniteWaveVerifyTextID), ChainedReactor.m_currentWaveCount, ChainedReactor.m_waveCountMax),
                    ePUIMessageStyle.Warning,
                    showTimer,
                    $"<size=125%>{Text.Get(1104)}", "</size>");
            }
            else
            {
                // Other waves rebuild the stock messages, either naming the verification terminal
                // or showing the reactor's current override code.
                if (ChainedReactor.m_currentWaveData.HasVerificationTerminal)
                {
                    ChainedReactor.SetGUIMessage(true,
                        Text.Format(1103, ChainedReactor.m_currentWaveCount, ChainedReactor.m_waveCountMax, $"<color=orange>{ChainedReactor.m_currentWaveData.VerificationTerminalSerial}</color>"),
                        ePUIMessageStyle.Warning,
                        showTimer,
                        $"<size=125%>{Text.Get(1104)}", "</size>");
                }
                else
                {
                    ChainedReactor.SetGUIMessage(true,
                        Text.Format(1105, ChainedReactor.m_currentWaveCount, ChainedReactor.m_waveCountMax, $"<color=orange>{ChainedReactor.CurrentStateOverrideCode}</color>"),
                        ePUIMessageStyle.Warning,
                        showTimer,
                        $"<size=125%>{Text.Get(1104)}", "</size>");
                }
            }
        }
    }

    private void UpdateLight(eReactorStatus status, float progress)
    {
        // Throttles colour updates to one every 0.15 seconds of Clock time.
        if (_updateTimer > Clock.Time)
        {
            return;
        }
        _updateTimer = Clock.Time + 0.15f;

        // Intro blends from LowTemperature to HighTemperature as progress rises and intense blends
        // back; progress 0.25 in intro gives a colour a quarter of the way up. Statuses not listed
        // leave the lights unchanged.
        switch (status)
        {
            case eReactorStatus.Active_Idle:
                // Active_Idle turns the lights off by setting them to black.
                SetLightColor(Color.black);
                break;

            case eReactorStatus.Startup_intro:
                SetLightColor(Color.Lerp(LowTemperature, HighTemperature, progress));
                break;

            case eReactorStatus.Startup_intense:
                SetLightColor(Color.Lerp(HighTemperature, LowTemperature, progress));
                break;

            case eReactorStatus.Startup_waitForVerify:
                SetLightColor(LowTemperature);
                break;

            case eReactorStatus.Startup_complete:
                SetLightColor(LowTemperature);
                break;
        }
    }

    /// <summary>
    /// Does nothing when the effect is off or OnDrop never collected lights.
    /// </summary>
    private void SetLightColor(Color color)
    {
        if (!UsingLightEffect || _lights == null)
        {
            return;
        }

        for (int i = 0; i < _lights.Length; i++)
        {
            _lights[i].ChangeColor(color);
        }
    }

    /// <summary>
    /// Fills a localized format string by ID; unlike the main terminal name, no English fallback is
    /// used here.
    /// </summary>
    private static string FormatText(uint id, params object[] objs)
    {
        return string.Format(Text.Get(id), objs);
    }
    /// <summary>
    /// Locks the reactor terminal either with the configured fixed password and one empty hint, or
    /// with a generated code word whose parts are hidden as logs on terminals picked from the zone
    /// selection data. Generation needs at least one selection list.
    /// </summary>
    private void BuildReactorTerminalPassword()
    {
        LG_ComputerTerminal terminal = ChainedReactor.m_terminal;
        var reactorPassword = overrideData.ReactorTerminal.TerminalPassword;

        if (!reactorPassword.GeneratePassword)
        {
            terminal.LockWithPassword(reactorPassword.Password, new string[] { "" });
            return;
        }

        if (reactorPassword.TerminalZoneSelectionDatas.Count <= 0)
        {
            MeltdownReactorLogger.Error("Tried to generate a password for terminal " + terminal.PublicName + " with no " + typeof(TerminalZoneSelectionData).Name + "!! This is not allowed.");
            return;
        }

        // The serial generator's code word is the whole password; the parts are slices of it.
        string validCharacters = SerialGenerator.GetCodeWord();

        string? curHintText = reactorPassword.PasswordHintText;
        string? tempHintText = "<b>[Forgot your password?]</b> Backup security key(s) located in logs on ";

        int passwordParts = reactorPassword.PasswordPartCount;

        //If the pass is not divisible by the # of parts across all terminals, revert to config#1.
        if (validCharacters.Length % passwordParts != 0)
        {
            // For example, a 6-character word with 4 parts leaves a remainder of 2, so a single
            // part holding the whole word is used.
            MeltdownReactorLogger.Error($"Build() password.Length ({validCharacters.Length}) not divisible by passwordParts ({reactorPassword.PasswordPartCount}). Defaulting to 1.");
            passwordParts = 1;
        }

        string[] password = null;
        if (passwordParts > 1)
        {
            // With 6 characters and 3 parts, chunks of 2 give three parts, one per loop pass
            // below.
            password = StringUtils.SplitIntoChunksArray(validCharacters, validCharacters.Length / passwordParts);
        }
        else
        {
            password = new string[] { validCharacters };
        }

        string tempPassStr = "";
        // One dash per character of a part, used to pad the positions of the other parts.
        if (reactorPassword.ShowPasswordPartPositions)
        {
            for (int i = 0; i < password[0].Length; ++i)
            {
                tempPassStr = tempPassStr + "-";
            }
        }

        var usedTerminals = new HashSet<LG_ComputerTerminal>();
        for (int i = 0; i < passwordParts; ++i)
        {
            // Selection lists are cycled by part number, and one entry is picked from the list by
            // the session seed.
            int terminalZoneSelectionIndex = i % reactorPassword.TerminalZoneSelectionDatas.Count;
            int terminalDataIndex = Builder.SessionSeedRandom.Range(0, reactorPassword.TerminalZoneSelectionDatas[terminalZoneSelectionIndex].Count, "NO_TAG");

            LG_ComputerTerminal randomTerminalFromSelectionData = Utils.SelectTerminalFromSelectionData(reactorPassword.TerminalZoneSelectionDatas[terminalZoneSelectionIndex][terminalDataIndex]);
            if (randomTerminalFromSelectionData != null)
            {
                //--- Build the temp password (placeholder dashes before/after the actual component.)
                string str = "";
                string curPassPart;
                if (reactorPassword.ShowPasswordPartPositions)
                {
                    // Part i gets i dash groups before it and passwordParts - 1 - i after it, so
                    // part 2 of 3 with two-character parts reads --XY--.
                    for (int preDash = 0; preDash < i; ++preDash)
                    {
                        str += tempPassStr;
                    }
                    curPassPart = str + password[i];

                    for (int postDash = i; postDash < (passwordParts - 1); ++postDash)
                    {
                        curPassPart += tempPassStr;
                    }
                }
                else
                {
                    curPassPart = password[i];
                }

                string keycode;
                if (!reactorPassword.ShowPasswordPartPositions)
                {
                    // Without positions the keycode is "0" plus a seeded random number; with
                    // positions it is the 1-based part number, so the third part is key03 and a
                    // tenth would be key010.
                    keycode = "0" + Builder.SessionSeedRandom.Range(0, 9, "NO_TAG");
                }
                else
                {
                    keycode = "0" + (i + 1);    //This sets it to 01 or higher.
                }

                // The name is key, the keycode, an underscore and the reactor terminal's serial,
                // with _1 added when the chosen terminal already holds a part; the text uses one
                // of two blocks depending on whether the password has one part or several.
                TerminalLogFileData terminalLogFileData = new TerminalLogFileData()
                {
                    FileName = "key" + keycode + "_" + terminal.m_serialNumber + (randomTerminalFromSelectionData.HasPasswordPart ? "_1" : "") + ".LOG",
                    FileContent = new LocalizedText()
                    {
                        UntranslatedText = string.Format(Text.Get((passwordParts == 1) ? 1431221909U : 2260297836U), curPassPart),
                        Id = 0
                    }
                };
                randomTerminalFromSelectionData.AddLocalLog(terminalLogFileData, true);

                // A terminal holding several parts is named only once in the hint.
                if (!usedTerminals.Contains(randomTerminalFromSelectionData))
                {
                    if (i > 0)
                    {
                        tempHintText += ", ";
                    }
                    tempHintText = tempHintText + randomTerminalFromSelectionData.PublicName + " in " + randomTerminalFromSelectionData.SpawnNode.m_zone.AliasName;
                }

                usedTerminals.Add(randomTerminalFromSelectionData);
                // Marking the terminal gives any later part placed on it the _1 file name.
                randomTerminalFromSelectionData.HasPasswordPart = true;
            }
            else
            {
                MeltdownReactorLogger.Error($"Build() CRITICAL ERROR, could not get a LG_ComputerTerminal for password part ({(i + 1)}/{passwordParts}) for {terminal.PublicName} backup log.");
            }
        }

        string? hintTextBuilt = $"{tempHintText}.";

        // ShowPasswordLength adds a third hint line with the character count.
        if (reactorPassword.ShowPasswordLength)
        {
            terminal.LockWithPassword(validCharacters, new string[]
            {
                curHintText,
                hintTextBuilt,
                "Char[" + validCharacters.Length + "]"
            });
        }
        else
        {
            terminal.LockWithPassword(validCharacters, new string[]
            {
                curHintText,
                hintTextBuilt
            });
        }

        //Data have been built/updated, do a logupdate for each terminal
        foreach (LG_ComputerTerminal curTerm in usedTerminals)
        {
            // Resets every terminal that got a log so the new files show in its output.
            curTerm.ResetInitialOutput();
        }
    }

    /// <summary>
    /// Works in two passes. The first claims a free unique command slot for each configured
    /// command, registers it, and records its events and outputs under that slot. It also creates a
    /// chained puzzle at the reactor's puzzle alignment for each event with a nonzero ChainPuzzle,
    /// stored by slot and event index. The second pass hooks events to puzzle solves.
    /// </summary>
    private void BuildReactorTerminalCustomCommands()
    {
        var terminal = ChainedReactor.m_terminal;
        var customList = overrideData.ReactorTerminal.UniqueCommands;
        for (int i = 0; i < customList.Count; i++)
        {
            var term_Command = TERM_Command.None;
            var customCmd = customList[i];
            if (terminal.m_command.TryGetUniqueCommandSlot(ref term_Command))
            {
                terminal.m_command.AddCommand(term_Command, customCmd.Command, customCmd.CommandDesc, customCmd.SpecialCommandRule);
                commandEventMap.Add(term_Command, customCmd.CommandEvents);
                commandPostOutputMap.Add(term_Command, customCmd.PostCommandOutputs);

                //Check if we need to add custom chained puzzles
                for (int ii = 0; ii < customCmd.CommandEvents.Count; ii++)
                {
                    var eventData = customCmd.CommandEvents[ii];
                    if (eventData.ChainPuzzle != 0u)
                    {
                        var puzzle = GameDataBlockBase<ChainedPuzzleDataBlock>.GetBlock(eventData.ChainPuzzle);
                        if (puzzle != null)
                        {
                            // Placement uses the terminal's ConnectedReactor area and alignment
                            // transform.
                            var instance = ChainedPuzzleManager.CreatePuzzleInstance(puzzle, terminal.ConnectedReactor.SpawnNode.m_area, terminal.ConnectedReactor.m_chainedPuzzleAlign.position, terminal.ConnectedReactor.m_chainedPuzzleAlign, eventData.UseStaticBioscanPoints);
                            terminal.SetChainPuzzleForCommand(term_Command, ii, instance);
                        }
                    }
                }
            }
            else
            {
                // When no slot is left, this command is not registered and has no entries in
                // either map.
                MeltdownReactorLogger.Error($"LG_ComputerTerminal: Could not get any more unique command slots for this terminal!! Have you added too many unique commands to this terminal? (Yours: {customList.Count}, Max: 5)");
            }
        }

        // The loop walks UniqueCommand1 through UniqueCommand5 by their numeric values.
        for (int index = (int)TERM_Command.UniqueCommand1; index <= (int)TERM_Command.UniqueCommand5; index++)
        {
            TERM_Command key = (TERM_Command)index;
            // An event with its own puzzle fires when that puzzle is solved, and later events
            // without one join the most recent puzzle. With [A on P, B, C on Q, D], A and B fire
            // on P and C and D fire on Q; an event before any puzzle is not hooked and runs at
            // once in TryRunCustomCommand.
            if (commandEventMap.TryGetValue(key, out var eventDataList) && eventDataList != null)
            {
                ChainedPuzzleInstance chainedPuzzleToTrigger = null;
                for (int pIndex = 0; pIndex < eventDataList.Count; pIndex++)
                {
                    // Get all custom CommandEvents per Unique Command
                    var eventData = eventDataList[pIndex];
                    if (eventData != null)
                    {
                        ChainedPuzzleInstance chainedPuzzleInstance = null;
                        //If this command has a chained puzzle custom, try to assign us to check for its activation
                        if (ChainedReactor.m_terminal.TryGetChainPuzzleForCommand(key, pIndex, ref chainedPuzzleInstance)
                            && chainedPuzzleInstance != null)
                        {
                            // eventData is declared inside the loop, so each lambda captures its
                            // own event rather than the last one.
                            chainedPuzzleInstance.OnPuzzleSolved += new Action(() =>
                            {
                                WardenObjectiveManager.CheckAndExecuteEventsOnTrigger(eventData, eWardenObjectiveEventTrigger.None, true, 0f);
                            });
                            //Save so if we have a CommandEvent without a custom Chained, we can link to the previous one for callback
                            chainedPuzzleToTrigger = chainedPuzzleInstance;
                        }
                        else if (chainedPuzzleToTrigger != null)
                        {
                            //Link the custom CommandEvent to the last chained puzzle callback, even if we don't have our own custom Chained
                            chainedPuzzleToTrigger.OnPuzzleSolved += new Action(() =>
                            {
                                WardenObjectiveManager.CheckAndExecuteEventsOnTrigger(eventData, eWardenObjectiveEventTrigger.None, true, 0f);
                            });
                        }
                    }
                }
            }
        }
        // Logged once after both passes finish.
        MeltdownReactorLogger.Warning("CustomCommand built!");
    }
}
