/*
 * Plain classes with settable properties give the shape of one override file, nested from the
 * objective down to the reactor terminal's password and custom commands. Every list and nested
 * object starts as an empty instance rather than null, and PasswordPartCount starts at 1. The
 * template written on a first run carries these values.
 */
using GameData;
using LevelGeneration;
using Localization;

namespace MeltdownReactor.ReactorData;

/// <summary>
/// One override file: how the reactor start-up objective with ObjectiveDataID plays.
/// </summary>
public class ReactorOverrideData
{
    /// <summary>
    /// This is the key in EntryPoint.ReactorOverrideDatas. A second file with the same ID is not
    /// loaded, and live edit may not change it.
    /// </summary>
    public uint ObjectiveDataID { get; set; }
    public bool StartupOnDrop { get; set; }
    public List<int> MeltdownWaveIndices { get; set; } = new();
    public List<int> InfiniteWaveIndices { get; set; } = new();
    public List<VerifyZoneOverride> VerifyZoneOverrides { get; set; } = new();
    public ReactorTerminalData ReactorTerminal { get; set; } = new();
}

public class VerifyZoneOverride
{
    public int WaveIndex { get; set; }
    public TargetZoneData TargetZone { get; set; } = new();
}

public class TargetZoneData
{
    public eDimensionIndex DimensionIndex { get; set; }
    public LG_LayerType LayerType { get; set; }
    public eLocalZoneIndex LocalIndex { get; set; }
}

public class ReactorTerminalData
{
    public TerminalPasswordData TerminalPassword { get; set; } = new();
    public List<CustomTerminalCommand> UniqueCommands { get; set; } = new();
}

public class TerminalPasswordData
{
    public bool PasswordProtected { get; set; }
    public string Password { get; set; } = "";
    public string PasswordHintText { get; set; } = "";
    public bool GeneratePassword { get; set; }
    public int PasswordPartCount { get; set; } = 1;
    public bool ShowPasswordLength { get; set; }
    public bool ShowPasswordPartPositions { get; set; }
    public List<List<TerminalZoneSelectionData>> TerminalZoneSelectionDatas { get; set; } = new();
}

public class CustomTerminalCommand
{
    public string Command { get; set; } = "";
    public LocalizedText CommandDesc { get; set; } = new();
    /// <summary>
    /// Defaults to Normal, the first TERM_CommandRule value.
    /// </summary>
    public TERM_CommandRule SpecialCommandRule { get; set; }
    public List<WardenObjectiveEventData> CommandEvents { get; set; } = new();
    public List<TerminalOutput> PostCommandOutputs { get; set; } = new();
}
