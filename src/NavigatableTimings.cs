/*
 * Describes one navigation area: the Navigatable to use, an optional player trigger zone, a
 * follow-up area, and a budget of turns counted down each time the shark finishes a move there.
 */
using UnityEngine;

[System.Serializable]
public class NavigatableTimings
{
    public Navigatable nav;
    public int maxTurns;
    public int currentTurns;
    public PlayerTriggerZone triggerZone;
    public NavigatableTimings nextZone;

    public void ResetTurns()
    {
        currentTurns = maxTurns;
    }

    public bool DecreaseTurns()
    {
        // A maxTurns of -1 never counts down. The method returns true only when currentTurns is
        // exactly 0.
        if (maxTurns != -1)
            currentTurns = Mathf.Clamp(currentTurns - 1, 0, maxTurns);
        return currentTurns == 0;
    }
}
