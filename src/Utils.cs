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
        if (!Builder.CurrentFloor.TryGetZoneByLocalIndex(dimensionIndex, layerType, localIndex, out var zone) || zone == null)
        {
            return null;
        }
        return zone.TerminalsSpawnedInZone.FirstOrDefault(terminal => terminal.ItemKey.Equals(serial, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// The terminal at TerminalIndex in the selected zone, else null.
    /// </summary>
    public static LG_ComputerTerminal? SelectTerminalFromSelectionData(TerminalZoneSelectionData selection)
    {
        if (!Builder.CurrentFloor.TryGetZoneByLocalIndex(selection.DimensionIndex, selection.LayerType, selection.LocalIndex, out var zone) || zone == null)
        {
            return null;
        }
        return zone.TerminalsSpawnedInZone.ElementAtOrDefault(selection.TerminalIndex);
    }
}
