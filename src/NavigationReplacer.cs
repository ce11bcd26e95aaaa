/*
 * Switches the shark's navigation area between a default area, the first in the list, and areas
 * whose trigger zone the player has entered. Each finished move while wandering uses up one turn
 * of the current area. A pending zone entered by the player takes over right away, with one move
 * at attack speed. When the current area's turns run out, the shark returns to the default area.
 */
using UnityEngine;
using System.Collections.Generic;

public class NavigationReplacer : MonoBehaviour
{
    public List<NavigatableTimings> areas;
    public SharkAI shark;

    private NavigatableTimings currentNavTiming, interestingNavTiming;
    private bool resetVelocity;

    void OnEnable()
    {
        shark.OnFinishedMoving += SharkMoved;
        // Areas without a trigger zone can only be reached as the default.
        areas.ForEach((a) =>{ if(a.triggerZone != null) a.triggerZone.OnPlayerEnter += PlayerEnteredZone;});
    }

    void OnDisable()
    {
        shark.OnFinishedMoving -= SharkMoved;
        areas.ForEach((a) =>{ if(a.triggerZone != null) a.triggerZone.OnPlayerEnter -= PlayerEnteredZone;});
    }

    void Start()
    {
        Restart();
    }

    public void Restart()
    {
        interestingNavTiming = null;
        // Requires a non-empty list. If the first area is already current, the call changes
        // nothing and leaves the speed as it is.
        if (AssignNavigatable(areas[0]))
        {
            resetVelocity = true;
            shark.UpdateSpeed(SharkAI.AlertMode.Attack);
            shark.DecideNextPosition();
        }
    }

    void PlayerEnteredZone(PlayerTriggerZone triggerZone)
    {
        // Stays null if the zone belongs to none of the areas.
        interestingNavTiming = areas.Find((a) => { return a.triggerZone == triggerZone; });
    }

    void SharkMoved(SharkAI shark, Vector3 position)
    {
        // Attack speed from a switch lasts for exactly one move; the next finished move restores
        // the speed for the shark's actual alert mode.
        if (resetVelocity)
        {
            resetVelocity = false;
            shark.UpdateSpeed(shark.Alert);
        }
        
        if (shark.Alert == SharkAI.AlertMode.Wandering)
        {
            // A turn is consumed even when a switch follows in the same call.
            var zoneFinished = currentNavTiming.DecreaseTurns();
            if (currentNavTiming!= interestingNavTiming && interestingNavTiming != null)
            {
                if (AssignNavigatable(interestingNavTiming))
                {
                    resetVelocity = true;
                    shark.UpdateSpeed(SharkAI.AlertMode.Attack);
                }
            }
            else if (zoneFinished)
            {
                interestingNavTiming = null;
                AssignNavigatable(areas[0]);
            }
        }
    }

    /// <summary>
    /// Reassigning the current area does nothing, so it keeps its remaining turns.
    /// </summary>
    bool AssignNavigatable(NavigatableTimings navigatableTiming)
    {
        if (currentNavTiming != navigatableTiming)
        {
            currentNavTiming = navigatableTiming;
            currentNavTiming.ResetTurns();
            shark.navArea = currentNavTiming.nav;
            return true;
        }
        return false;
    }
}
