using GameData;
using LevelGeneration;

namespace MeltdownReactor;

public static class Utils
{
    /// <summary>
    /// The terminal of that zone whose ItemKey equals the serial, ignoring case, else null.
    /// </summary>
    public static LG_ComputerTerminal? FindTerminalWithTerminalSerial(this string serial, eDimensionIndex dimensionIndex, LG_LayerType layerType, eLocalZoneIndex localIndex)
    {
        return TerminalsInZone(dimensionIndex, layerType, localIndex).FirstOrDefault(terminal => terminal.ItemKey.Equals(serial, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// The terminal at TerminalIndex in the selected zone, else null.
    /// </summary>
    public static LG_ComputerTerminal? SelectTerminalFromSelectionData(TerminalZoneSelectionData selection)
    {
        return TerminalsInZone(selection.DimensionIndex, selection.LayerType, selection.LocalIndex).ElementAtOrDefault(selection.TerminalIndex);
    }

    /// <summary>
    /// The terminals spawned in that zone; none when the zone is not found.
    /// </summary>
    private static List<LG_ComputerTerminal> TerminalsInZone(eDimensionIndex dimensionIndex, LG_LayerType layerType, eLocalZoneIndex localIndex)
    {
        if (!Builder.CurrentFloor.TryGetZoneByLocalIndex(dimensionIndex, layerType, localIndex, out var zone) || zone == null)
        {
            return new();
        }
        return zone.TerminalsSpawnedInZone;
    }
}
