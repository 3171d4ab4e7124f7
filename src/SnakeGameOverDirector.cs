using UnityEngine;

/// <summary>
/// Runs the forest snake rounds. Declared here so its callers compile; the rounds are issue 5.
/// </summary>
public class SnakeGameOverDirector : MonoBehaviour
{
    public static SnakeGameOverDirector Instance { get; private set; }

    public void NotifySwordHit(Vector3 worldHit, SnakeController kinematicSnake, SnakePhysicsController physicsSnake)
    {
        throw new System.NotImplementedException("issue 5");
    }
}
