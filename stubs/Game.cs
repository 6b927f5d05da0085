// Stand-in for the game itself: data blocks and texts, the level builder with its zones, terminals (with their
// command interpreter and logs), the reactor and its state, lights, chained puzzles, the objective manager, the
// clock, the game state and SNet. It holds the state the plug-in and the host set and read, and no game logic
// beyond what a caller needs.
using System.Runtime.CompilerServices;
using ChainedPuzzles;
using GameData;
using LevelGeneration;
using Localization;
using UnityEngine;

namespace GameData
{
    public class GameDataBlockBase<T> where T : GameDataBlockBase<T>
    {
        protected static readonly Dictionary<uint, T> s_blocks = new();

        public uint persistentID;
        public string name = "";

        public static T? GetBlock(uint id) => s_blocks.GetValueOrDefault(id);

        /// <summary>The host adds the blocks a rundown would hold.</summary>
        public static void AddBlock(T block) => s_blocks[block.persistentID] = block;
    }

    public class TextDataBlock : GameDataBlockBase<TextDataBlock>
    {
        public string English = "";

        public static uint GetBlockID(string name) => s_blocks.Values.FirstOrDefault(b => b.name == name)?.persistentID ?? 0;
    }

    public class ChainedPuzzleDataBlock : GameDataBlockBase<ChainedPuzzleDataBlock> { }

    public enum eWardenObjectiveType { HSU_FindTakeSample, Reactor_Startup, Reactor_Shutdown, GatherSmallItems }

    public class WardenObjectiveDataBlock : GameDataBlockBase<WardenObjectiveDataBlock>
    {
        public eWardenObjectiveType Type;
        public List<ReactorWaveData> ReactorWaves = new();
    }

    public class ReactorWaveData
    {
        public float Verify;
        public bool VerifyInOtherZone;
        public eLocalZoneIndex ZoneForVerification;
        public string VerificationTerminalSerial = "";
        public string VerificationTerminalFileName = "";

        public bool HasVerificationTerminal => VerifyInOtherZone;
    }

    public enum eWardenObjectiveEventTrigger { None, OnStart, OnMid, OnEnd }

    public enum eWardenObjectiveEventType { None, OpenSecurityDoor, UnlockSecurityDoor, AllLightsOff, AllLightsOn, PlaySound }

    public class WardenObjectiveEventData
    {
        public eWardenObjectiveEventType Type;
        public uint ChainPuzzle;
        public bool UseStaticBioscanPoints;
    }

    public class TerminalOutput
    {
        public LocalizedText Output = new();
    }

    public class TerminalLogFileData
    {
        public string FileName = "";
        public LocalizedText FileContent = new();
    }

    public class TerminalZoneSelectionData
    {
        public eDimensionIndex DimensionIndex;
        public LG_LayerType LayerType;
        public eLocalZoneIndex LocalIndex;
        public int TerminalIndex;
    }
}

namespace Localization
{
    public class LocalizedText
    {
        public string UntranslatedText = "";
        public uint Id;

        public override string ToString() => Id == 0 ? UntranslatedText : Text.Get(Id);
    }

    public static class Text
    {
        public static string Get(uint id) => TextDataBlock.GetBlock(id)?.English ?? $"[missing text {id}]";

        public static string Format(uint id, params object[] args) => string.Format(Get(id), args);
    }
}

namespace ChainedPuzzles
{
    public class ChainedPuzzleInstance
    {
        public ChainedPuzzleDataBlock Data = null!;
        public bool IsActive;
        public Action? OnPuzzleSolved;

        /// <summary>The players finish the puzzle.</summary>
        public void Solve()
        {
            IsActive = false;
            OnPuzzleSolved?.Invoke();
        }
    }

    public static class ChainedPuzzleManager
    {
        /// <summary>
        /// This stub keeps only the data block and ignores area, position, parent and the
        /// static-bioscan flag. The game's manager uses them to build the puzzle's scans in the
        /// level.
        /// </summary>
        public static ChainedPuzzleInstance CreatePuzzleInstance(ChainedPuzzleDataBlock data, LG_Area area, Vector3 position, Transform parent, bool useStaticBioscanPoints) => new() { Data = data };
    }
}

namespace SNetwork
{
    public static class SNet
    {
        /// <summary>
        /// Always true here; in the game only the session's host is master.
        /// </summary>
        public static bool IsMaster = true;
    }
}

namespace LevelGeneration
{
    public enum eDimensionIndex { Reality, Dimension_1, Dimension_2, Dimension_3 }

    public enum LG_LayerType { MainLayer, SecondaryLayer, ThirdLayer }

    public enum eLocalZoneIndex { Zone_0, Zone_1, Zone_2, Zone_3, Zone_4, Zone_5, Zone_6, Zone_7, Zone_8, Zone_9 }

    public enum TERM_Command : byte { None, ReactorStartup, ReactorVerify, UniqueCommand1, UniqueCommand2, UniqueCommand3, UniqueCommand4, UniqueCommand5 }

    public enum TERM_CommandRule { Normal, OnlyOnce, OnlyOnceDelete }

    public enum eReactorInteraction { Initiate_startup, Verify_startup }

    public enum eReactorStatus { Inactive_Idle, Active_Idle, Startup_intro, Startup_intense, Startup_waitForVerify, Startup_complete }

    public struct pReactorState
    {
        public eReactorStatus status;
        public int stateCount;
        public float stateProgress;
        public bool verifyFailed;
    }

    public class LG_Area { }

    public class Dimension
    {
        public eDimensionIndex DimensionIndex;
    }

    public class LG_Zone
    {
        public eDimensionIndex DimensionIndex;
        public LG_LayerType Layer;
        public eLocalZoneIndex LocalIndex;
        public string AliasName = "";
        public List<LG_ComputerTerminal> TerminalsSpawnedInZone = new();
    }

    public class LG_Floor
    {
        public List<LG_Zone> m_zones = new();

        public bool TryGetZoneByLocalIndex(eDimensionIndex dimension, LG_LayerType layer, eLocalZoneIndex localIndex, out LG_Zone zone)
        {
            zone = m_zones.Find(z => z.DimensionIndex == dimension && z.Layer == layer && z.LocalIndex == localIndex)!;
            return zone != null;
        }
    }

    public class SessionSeedRandom(int seed)
    {
        private readonly Random m_random = new(seed);

        public int Seed => seed;

        public int Range(int min, int max, string tag) => m_random.Next(min, max);
    }

    public static class Builder
    {
        public static LG_Floor CurrentFloor = new();
        public static SessionSeedRandom SessionSeedRandom = new(0);
    }

    public static class SerialGenerator
    {
        private static readonly string[] s_codeWords = { "SIGNAL", "BREACH", "PLASMA", "MELTDOWN", "KERNEL", "VECTOR" };

        public static string GetCodeWord() => s_codeWords[Builder.SessionSeedRandom.Range(0, s_codeWords.Length, "NO_TAG")];
    }

    public class AIG_CourseNode
    {
        public LG_LayerType LayerType;
        public Dimension m_dimension = new();
        public LG_Area m_area = new();
        public LG_Zone m_zone = new();
        public List<LG_Light> m_lightsInNode = new();
    }

    public class LG_Light
    {
        public enum LightCategory { General, Emergency, Prop }

        public LightCategory m_category;
        public Color m_color;

        public void ChangeColor(Color color) => m_color = color;
    }

    public class LG_LightCollection
    {
        public List<LG_Light> m_lights = new();

        public void RemoveLights(LG_Light[] lights) => m_lights.RemoveAll(lights.Contains);
    }

    public class LG_WardenObjective_Reactor : MonoBehaviour
    {
        public AIG_CourseNode SpawnNode = new();
        public LG_ComputerTerminal m_terminal = null!;
        public LG_LightCollection m_lightCollection = new();
        public Transform m_chainedPuzzleAlign = new();
        public readonly StateReplicator m_stateReplicator;
        public pReactorState m_currentState;
        public int m_currentWaveCount;
        public int m_waveCountMax;
        public float m_currentWaveProgress;
        public ReactorWaveData? m_currentWaveData;
        public string CurrentStateOverrideCode = "";
        public bool m_guiVisible;
        public string m_guiMessage = "";
        public bool m_guiPrintTimer;

        public LG_WardenObjective_Reactor() => m_stateReplicator = new(this);

        /// <summary>The game calls this once the reactor is built: its terminal gets the reactor commands.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnBuildDone()
        {
            m_terminal.ConnectedReactor = this;
            m_terminal.m_command.AddCommand(TERM_Command.ReactorStartup, "REACTOR_STARTUP", new() { UntranslatedText = "Start the reactor" }, TERM_CommandRule.Normal);
            m_terminal.m_command.AddCommand(TERM_Command.ReactorVerify, "REACTOR_VERIFY", new() { UntranslatedText = "Verify a reactor wave" }, TERM_CommandRule.Normal);
        }

        public void AttemptInteract(eReactorInteraction interaction, float timestamp)
        {
            if (interaction == eReactorInteraction.Initiate_startup)
            {
                m_stateReplicator.State = new() { status = eReactorStatus.Startup_intro, stateCount = 1 };
            }
            else if (m_currentState.status == eReactorStatus.Startup_waitForVerify)
            {
                var last = m_currentWaveCount >= m_waveCountMax;
                m_stateReplicator.State = new()
                {
                    status = last ? eReactorStatus.Startup_complete : eReactorStatus.Startup_intro,
                    stateCount = last ? m_currentWaveCount : m_currentWaveCount + 1
                };
            }
        }

        /// <summary>
        /// Style and the timer prefix and suffix are ignored here, while the game shows them in the
        /// HUD.
        /// </summary>
        public void SetGUIMessage(bool visible, string message, ePUIMessageStyle style, bool printTimerInText, string timerPrefix, string timerSuffix)
        {
            m_guiVisible = visible;
            m_guiMessage = message;
            m_guiPrintTimer = printTimerInText;
        }

        /// <summary>Setting the state applies it to the reactor, with that wave of the layer's objective.</summary>
        public class StateReplicator(LG_WardenObjective_Reactor reactor)
        {
            public pReactorState State
            {
                get => reactor.m_currentState;
                set
                {
                    var waves = WardenObjectiveManager.ActiveWardenObjective(reactor.SpawnNode.LayerType).ReactorWaves;
                    reactor.m_currentState = value;
                    reactor.m_currentWaveCount = value.stateCount;
                    reactor.m_currentWaveProgress = value.stateProgress;
                    reactor.m_waveCountMax = waves.Count;
                    reactor.m_currentWaveData = value.stateCount > 0 ? waves[value.stateCount - 1] : null;
                }
            }
        }
    }

    public class LG_ComputerTerminal
    {
        public uint m_serialNumber;
        public AIG_CourseNode SpawnNode = new();
        public LG_WardenObjective_Reactor? ConnectedReactor;
        public bool HasPasswordPart;
        public string? m_password;
        public string[] m_passwordHints = [];
        public readonly LG_ComputerTerminalCommandInterpreter m_command;
        public readonly Dictionary<string, TerminalLogFileData> m_localLogs = new();
        public readonly HashSet<TERM_Command> m_hiddenCommands = new();
        public readonly Dictionary<TERM_Command, TERM_CommandRule> m_commandRules = new();
        public readonly Dictionary<(TERM_Command Command, int EventIndex), ChainedPuzzleInstance> m_commandPuzzles = new();

        public LG_ComputerTerminal() => m_command = new(this);

        public string PublicName => "TERMINAL_" + m_serialNumber;

        public string ItemKey => PublicName;

        public TerminalLogFileData? GetLocalLog(string fileName) => m_localLogs.GetValueOrDefault(fileName);

        public void AddLocalLog(TerminalLogFileData log, bool replicate) => m_localLogs[log.FileName.ToUpperInvariant()] = log;

        public void RemoveLocalLog(string fileName) => m_localLogs.Remove(fileName);

        public void ResetInitialOutput() { }

        public void LockWithPassword(string password, string[] hints)
        {
            m_password = password;
            m_passwordHints = hints;
        }

        public void TrySyncSetCommandHidden(TERM_Command command) => m_hiddenCommands.Add(command);

        public void TrySyncSetCommandRule(TERM_Command command, TERM_CommandRule rule) => m_commandRules[command] = rule;

        public void SetChainPuzzleForCommand(TERM_Command command, int eventIndex, ChainedPuzzleInstance puzzle) => m_commandPuzzles[(command, eventIndex)] = puzzle;

        public bool TryGetChainPuzzleForCommand(TERM_Command command, int eventIndex, ref ChainedPuzzleInstance? puzzle) => m_commandPuzzles.TryGetValue((command, eventIndex), out puzzle);
    }

    public class LG_ComputerTerminalCommandInterpreter(LG_ComputerTerminal terminal)
    {
        public readonly LG_ComputerTerminal m_terminal = terminal;
        public readonly Dictionary<TERM_Command, (string Name, LocalizedText Description)> m_commands = new();
        public readonly List<string> m_outputLines = new();

        public bool HasRegisteredCommand(TERM_Command command) => m_commands.ContainsKey(command);

        public void AddCommand(TERM_Command command, string name, LocalizedText description, TERM_CommandRule rule)
        {
            m_commands[command] = (name, description);
            m_terminal.m_commandRules[command] = rule;
        }

        public bool TryGetUniqueCommandSlot(ref TERM_Command command)
        {
            for (var slot = TERM_Command.UniqueCommand1; slot <= TERM_Command.UniqueCommand5; slot++)
            {
                if (!m_commands.ContainsKey(slot))
                {
                    command = slot;
                    return true;
                }
            }
            return false;
        }

        public void AddOutput(string line) => m_outputLines.Add(line);

        /// <summary>A typed command arrives here; the game's handling starts the puzzles set for it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReceiveCommand(TERM_Command cmd, string inputLine, string param1, string param2)
        {
            foreach (var (key, puzzle) in m_terminal.m_commandPuzzles)
            {
                if (key.Command == cmd) puzzle.IsActive = true;
            }
        }

        /// <summary>The player types a line: the visible command of that name receives it.</summary>
        public bool TypeLine(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (var (command, (name, _)) in m_commands)
            {
                if (!m_terminal.m_hiddenCommands.Contains(command) && name.Equals(words[0], StringComparison.OrdinalIgnoreCase))
                {
                    ReceiveCommand(command, line, words.ElementAtOrDefault(1) ?? "", words.ElementAtOrDefault(2) ?? "");
                    return true;
                }
            }
            return false;
        }
    }
}

public enum eGameStateName { Lobby, Generating, InLevel }

public static class GameStateManager
{
    public static eGameStateName CurrentStateName;
}

public static class Clock
{
    public static float Time;
}

public enum ePUIMessageStyle { Default, Warning }

public static class WardenObjectiveManager
{
    public static readonly Dictionary<LG_LayerType, WardenObjectiveDataBlock> ActiveObjectives = new();
    public static readonly List<WardenObjectiveEventData> ExecutedEvents = new();

    public static WardenObjectiveDataBlock? ActiveWardenObjective(LG_LayerType layer) => ActiveObjectives.GetValueOrDefault(layer);

    /// <summary>
    /// This stub only records the event, ignoring trigger, ignoreTrigger and duration; the game
    /// carries the event out.
    /// </summary>
    public static void CheckAndExecuteEventsOnTrigger(WardenObjectiveEventData eventData, eWardenObjectiveEventTrigger trigger, bool ignoreTrigger, float currentDuration) => ExecutedEvents.Add(eventData);
}

public static class ColorExt
{
    public static Color Hex(string hex)
    {
        var rgb = Convert.ToUInt32(hex.TrimStart('#'), 16);
        return new Color((rgb >> 16 & 0xFF) / 255f, (rgb >> 8 & 0xFF) / 255f, (rgb & 0xFF) / 255f);
    }
}

public static class StringUtils
{
    public static string[] SplitIntoChunksArray(string text, int chunkLength) => text.Chunk(chunkLength).Select(chunk => new string(chunk)).ToArray();
}
