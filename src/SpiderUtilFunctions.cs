/// <summary>
/// Shared spider helpers, imported with "using static" by TriggerControlBaked; none is called yet.
/// </summary>
public static class SpiderUtilFunctions
{
}
