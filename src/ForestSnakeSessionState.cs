/// <summary>Locomotion (kinematic root or physics head) runs only while true.</summary>
public static class ForestSnakeSessionState
{
    /// <summary>
    /// Setter is internal, so only code in this assembly can start or stop a round.
    /// </summary>
    public static bool GameplayActive { get; internal set; }
}
