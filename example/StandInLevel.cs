/*
 * Registers text, chained-puzzle and objective blocks in the stubs' static stores and replaces
 * Builder.CurrentFloor with four zones of terminals. It then attaches the reactor, its lights and
 * its terminal to zone 1 and drops the verification logs on the wave terminals. The blocks, the
 * floor, the seed and the active objective all live in static stubs, so a second StandInLevel
 * overwrites the first one's by ID and layer. After construction the game state is Generating
 * until the caller moves it on. Frame then drives the reactor by writing its replicated state and
 * sending LateUpdate.
 */
using GameData;
using LevelGeneration;
using UnityEngine;

namespace MeltdownReactor.Example;

/// <summary>
/// The host's part of a level, built with the stand-ins: the data blocks a rundown would hold and a small
/// level as the game's builder would leave it. Reality, main layer, zones 0 to 3 with two terminals each
/// (serials 100 + 10 * zone + index); the reactor and its terminal (serial 199) in zone 1.
/// </summary>
public class StandInLevel
{
    /// <summary>
    /// An override file's ObjectiveDataID has to equal this for the plug-in to change the
    /// objective.
    /// </summary>
    public const uint ObjectiveID = 1000;
    public const uint ChainedPuzzleID = 5;
    /// <summary>
    /// Seeds Builder.SessionSeedRandom, so the code words SerialGenerator draws come out the same
    /// on each run.
    /// </summary>
    public const int Seed = 7;

    /// <summary>
    /// Named entries can be found with TextDataBlock.GetBlockID, the rest only by ID through
    /// Text.Get. The {0} to {2} slots are filled by Text.Format.
    /// </summary>
    private static readonly (uint Id, string Name, string English)[] s_texts =
    [
        (10, "InGame.WardenObjective_Reactor.MeltdownVerification", "WAVE {0}/{1}: confirm cooling with REACTOR_COOLDOWN on {2}"),
        (11, "InGame.WardenObjective_Reactor.MeltdownMainTerminalName", "the reactor terminal"),
        (12, "InGame.WardenObjective_Reactor.Verification.InfiniteWave", "WAVE {0}/{1}: the reactor will not settle, hold out"),
        (13, "InGame.WardenObjective_Reactor.MeltdownCoolDown.Not_ReadyForVerification_Output", "The reactor is not ready for cooling."),
        (14, "InGame.WardenObjective_Reactor.MeltdownCoolDown.IncorrectTerminal_Output", "Cooling rejected: wrong terminal for this wave."),
        (15, "InGame.WardenObjective_Reactor.MeltdownCoolDown.CorrectTerminal_Output", "Cooling confirmed."),
        (1103, "", "WAVE {0}/{1}: verify with the code in the log on {2}"),
        (1104, "", "TIME LEFT:"),
        (1105, "", "WAVE {0}/{1}: verify with code {2}"),
        (1431221909, "", "Password: {0}"),
        (2260297836, "", "Password part: {0}"),
    ];

    public readonly WardenObjectiveDataBlock Objective;
    public readonly LG_WardenObjective_Reactor Reactor;
    public readonly List<LG_ComputerTerminal> Terminals = new();
    public readonly LG_Light[] Lights =
    [
        new() { m_category = LG_Light.LightCategory.Prop },
        new() { m_category = LG_Light.LightCategory.Prop },
        new() { m_category = LG_Light.LightCategory.General },
    ];

    public StandInLevel()
    {
        foreach (var (id, name, english) in s_texts)
        {
            TextDataBlock.AddBlock(new() { persistentID = id, name = name, English = english });
        }
        ChainedPuzzleDataBlock.AddBlock(new() { persistentID = ChainedPuzzleID, name = "Team scan" });

        Builder.CurrentFloor = new();
        Builder.SessionSeedRandom = new(Seed);
        for (int z = 0; z < 4; z++)
        {
            // Dimension and layer keep their defaults, Reality and MainLayer, and
            // TryGetZoneByLocalIndex has to match them.
            var zone = new LG_Zone { LocalIndex = (eLocalZoneIndex)z, AliasName = "ZONE_" + (50 + z) };
            Builder.CurrentFloor.m_zones.Add(zone);
            for (uint t = 0; t < 2; t++)
            {
                // The serial is 100 + 10 * z + t. For example, zone 2's first terminal is 120,
                // giving TERMINAL_120, the serial that wave 2 names.
                zone.TerminalsSpawnedInZone.Add(NewTerminal(100 + 10 * (uint)z + t, zone));
            }
        }
        var zone1 = Builder.CurrentFloor.m_zones[1];
        Reactor = new GameObject().AddComponent<LG_WardenObjective_Reactor>();
        // The node's LayerType defaults to MainLayer, the key the objective is registered under
        // below. Setting the reactor's state looks the objective up through it and fails if none
        // is registered.
        Reactor.SpawnNode = new() { m_zone = zone1, m_lightsInNode = [.. Lights] };
        Reactor.m_lightCollection.m_lights.AddRange(Lights);
        // Serial 199 is added to Terminals but to no zone's TerminalsSpawnedInZone.
        Reactor.m_terminal = NewTerminal(199, zone1);
        Reactor.CurrentStateOverrideCode = "HEAT-51";

        Objective = new()
        {
            persistentID = ObjectiveID,
            name = "Reactor startup",
            Type = eWardenObjectiveType.Reactor_Startup,
            ReactorWaves =
            [
                new() { Verify = 60f },
                new() { Verify = 60f, VerifyInOtherZone = true, ZoneForVerification = eLocalZoneIndex.Zone_2, VerificationTerminalSerial = "TERMINAL_120", VerificationTerminalFileName = "reactor_wave2.log" },
                new() { Verify = 60f, VerifyInOtherZone = true, ZoneForVerification = eLocalZoneIndex.Zone_3, VerificationTerminalSerial = "TERMINAL_130", VerificationTerminalFileName = "reactor_wave3.log" },
                new() { Verify = 43200f },
            ]
        };
        WardenObjectiveDataBlock.AddBlock(Objective);
        WardenObjectiveManager.ActiveObjectives[LG_LayerType.MainLayer] = Objective;
        // Wave 2 puts REACTOR_WAVE2.LOG on TERMINAL_120, with text ending in COOL-Zone_2. First
        // throws if a wave names a serial that no terminal has.
        foreach (var wave in Objective.ReactorWaves.Where(w => w.VerifyInOtherZone))
        {
            Terminals.First(t => t.ItemKey == wave.VerificationTerminalSerial).AddLocalLog(new()
            {
                FileName = wave.VerificationTerminalFileName,
                FileContent = new() { UntranslatedText = "Reactor verification code: COOL-" + wave.ZoneForVerification }
            }, true);
        }
        GameStateManager.CurrentStateName = eGameStateName.Generating;
    }

    /// <summary>The host's frame: the reactor takes that state, then its components' LateUpdate runs. Returns the HUD message.</summary>
    public string Frame(eReactorStatus status, int wave, float progress = 0f)
    {
        // The replicator turns wave n into ReactorWaves[n - 1]. For example, Frame(Startup_intro,
        // 2) makes the second wave current.
        Reactor.m_stateReplicator.State = new() { status = status, stateCount = wave, stateProgress = progress };
        // Runs LateUpdate on every enabled component of the reactor's object, including any
        // component the plug-in added.
        Reactor.gameObject.SendMessage("LateUpdate");
        return Reactor.m_guiMessage;
    }

    private LG_ComputerTerminal NewTerminal(uint serial, LG_Zone zone)
    {
        // The terminal is only listed in Terminals; the caller adds it to a zone or keeps it as
        // the reactor's.
        var terminal = new LG_ComputerTerminal { m_serialNumber = serial, SpawnNode = new() { m_zone = zone } };
        Terminals.Add(terminal);
        return terminal;
    }
}
