using UnityEngine;
using DG.Tweening;

/// <summary>
/// World pose plus sibling index recorded at Start, so a lifted paper can go back to where it was
/// and to its old draw order.
/// </summary>
public struct SavedTransform {

    public Vector3 position;
    public Quaternion rotation;
    public int siblingIndex;

    public SavedTransform( Vector3 p, Quaternion q, int index ) {

        position = p;
        rotation = q;
        siblingIndex = index;

    }

}

public class PaperLifter : ItemSelector {

    public Transform showingPosition;

    GameObject showingItem; // current shown item

    public float animationDuration = 1.0f;

    System.Collections.Generic.Dictionary<GameObject, SavedTransform> savedPositions = new System.Collections.Generic.Dictionary<GameObject, SavedTransform>();

    // Use this for initialization
    protected override void Start() {

        foreach( GameObject item in items ) {

            // Add throws if the same item is listed twice. Every item must be recorded here,
            // because hiding reads savedPositions[item].
            savedPositions.Add( item, new SavedTransform( item.transform.position, item.transform.rotation, item.transform.GetSiblingIndex() ) );

            // A zero duration snaps each item to its saved pose and turns its graphics off at
            // startup.
            ShowItem( item, false, 0.0f );

        }

    }

    // Overridden from ItemSelector
    public override void OnItemSelected(GameObject item) {

        // Selecting the showing item again, or nothing, closes it.
        if (item == showingItem || item == null) { // item closed

            ShowItem(showingItem, false, animationDuration); // selected item back to original position/rotation
            showingItem = null; // no current showing item

        }
        else if (item != null) {

            ShowItem(showingItem, false, animationDuration); // previously selected item back to original position/rotation
            ShowItem(item, true, animationDuration); // selected item to showing position
            showingItem = item; // current showing item

        }

    }

    protected override bool CanHighlight(GameObject item) {

        return (item != showingItem); // do not highlight if it's the item showing

    }

    // show or hide an item
    void ShowItem(GameObject item, bool show, float duration) {

        MaskableColorLerper[] graphics = (item != null) ? (item.GetComponentsInChildren<MaskableColorLerper>()) : (null);
        Transform t = (item == null) ? (null) : (item.transform);

        if (t == null) {
            return;
        }

        if( show ) {

            t.SetAsLastSibling();//make sure that the item is always at the end of childs because of "draw" order due to sortings

        } else {

            // On hide, graphics are turned off at once, before the item starts moving back.
            foreach (MaskableColorLerper graph in graphics) {

                graph.EnableAnimated(false, false);

            }
        }


        t.DOMove(show ? showingPosition.position : savedPositions[item].position, duration).SetEase(Ease.OutCubic); // back to original/showing position, in 'duration' seconds and animated
        // OnKill also fires if the tween is killed before it finishes. The position check below
        // then keeps graphics off unless the item really reached the showing spot.
        t.DORotate(show ? showingPosition.eulerAngles : savedPositions[item].rotation.eulerAngles, duration).SetEase(Ease.OutCubic).OnKill( // back to original/showing rotation, in 'duration' seconds and animated
            () => {

                if (!show) {

                    t.SetSiblingIndex(savedPositions[item].siblingIndex);//re-set at the original sibling index

                } else if( t.position == showingPosition.position ) { // completed the movement to the showing position

                    foreach( MaskableColorLerper graph in graphics ) { // so enable graphics

                        graph.EnableAnimated( true, true );

                    }

                }

            }
        );	// Callback at the end of the rotation tween

    }

}
