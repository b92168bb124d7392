/// <summary>
/// The three gauges of the service station.
/// </summary>
public enum GaugeType
{
    Electricity,
    Water,
    Air
}
