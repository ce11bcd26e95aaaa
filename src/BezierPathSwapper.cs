/*
 * Moves a path traveler from its original bezier path onto an alternative one and back.
 * SwapPath(true) only sets a request. Update then waits until the traveler is on the original
 * path, inside the curve that starts at exitNode, and maps its position there onto the alternative
 * path's first curve. SwapPath(false) returns the traveler to the start of the original path with
 * its saved speed, banking and looping.
 */
using PA;
using UnityEngine;
using UnityEngine.Assertions;

public class BezierPathSwapper : MonoBehaviour
{
    public TravelAlongPath traveler;
    public PAPath alternativePath;
    public int exitNode;

    public bool exitNextLoop;

    private PAPath originalPath;
    private float originalSpeed;
    private float originalBanking;
    private float exitMinPosition, exitMaxPosition;
    private float[] exitPositions;
    private float[] entryPositions;


    void Awake()
    {
        originalBanking = traveler.bankValue;
        originalPath = traveler.path;
        originalSpeed = traveler.speed;

        exitMinPosition = exitMaxPosition = 0;
        // Adds up the lengths of the curves before exitNode to find where that curve starts;
        // lengths 4, 6, 5 with exitNode 2 give a window from 10 to 15.
        for (int i = 0; i < exitNode; i++)
        {
            if (i < exitNode)
            {
                exitMinPosition += originalPath.curveLengths[i];
            }
        }

        // The window is the curve that starts at exitNode.
        exitMaxPosition = exitMinPosition + originalPath.curveLengths[exitNode];
        exitPositions = new[] { exitMinPosition, exitMaxPosition };
        // The entry window is the alternative path's first curve, from 0 to its length.
        entryPositions = new[] { 0, alternativePath.curveLengths[0] };

    }

    void Update()
    {
        // Acts only while a swap is requested and the traveler is still on the original path.
        if (!exitNextLoop || traveler.path != originalPath) return;

        if ((traveler.positionOnPath >= exitMinPosition && (traveler.positionOnPath < exitMaxPosition)))
        {
            // Cleared first so each request causes only one swap.
            exitNextLoop = false;
            GoAlternativeWay();
        }
    }

    void RestoreNormalWay()
    {
        traveler.path = originalPath;
        traveler.bankValue = originalBanking;
        traveler.positionOnPath = 0;
        traveler.loop = originalPath.loopPath;
        traveler.speed = originalSpeed;
        traveler.Play();
    }

    void GoAlternativeWay()
    {
        // Banking is zeroed on the alternative path; RestoreNormalWay puts the saved value back.
        traveler.bankValue = 0;
        // Converts the position inside the exit window into a position inside the entry window.
        float act = MathUtilities.TranslateValueUsingRange(traveler.positionOnPath, exitPositions, entryPositions);
        traveler.path = alternativePath;
        traveler.positionOnPath = act;
        traveler.loop = alternativePath.loopPath;
    }

    

    /// <summary>
    /// Swaps the path.
    /// </summary>
    /// <param name="alternative">True to swap path to the alternative one after the exit node has been touched, false to revert the swap</param>
    public void SwapPath(bool alternative)
    {
        if (alternative)
        {
            // Requests exit on next node
            exitNextLoop = true;
        }
        else
        {
            RestoreNormalWay();
        }
    }
}
