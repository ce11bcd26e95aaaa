/*
 * Turns gaze hover into a click: pointer enter on the parent Button starts filling this Image,
 * exit or a real click resets it, and Update invokes onClick when the fill reaches 1. Listeners go
 * on the button's existing EventTrigger, or on a new one if it has none.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ProgressGazeButton : MonoBehaviour {
	
    private Button button;
    private EventTrigger events;
    private Image filler;

    private bool canFill;

    public float fillSpeed = 10.0f;


	// Use this for initialization
	void Awake () {

        button = GetComponentInParent<Button>();

        events = button.GetComponent<EventTrigger>();

        if (events == null) {

            events = button.gameObject.AddComponent<EventTrigger>();

        }

        RegisterEvents();

        filler = GetComponent<Image>();

        filler.fillMethod = Image.FillMethod.Horizontal;
        filler.fillAmount = 0.0f;
        canFill = false;

    }

    void RegisterEvents() {



        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { StartFilling(); });
        events.triggers.Add(entry);

        EventTrigger.Entry entry2 = new EventTrigger.Entry();
        entry2.eventID = EventTriggerType.PointerExit;
        entry2.callback.AddListener((data) => { StopFilling(); });
        events.triggers.Add(entry2);

        EventTrigger.Entry entry3 = new EventTrigger.Entry();
        entry3.eventID = EventTriggerType.PointerClick;
        entry3.callback.AddListener((data) => { StopFilling(); });
        events.triggers.Add(entry3);


    }



    public void StartFilling() {

        filler.fillAmount = 0.0f;
        canFill = true;

    }

    public void StopFilling() {

        filler.fillAmount = 0.0f;
        canFill = false;

    }

    void Update() {

        if (canFill && button.IsInteractable()) {

            // Fill grows by fillSpeed per second; at the default 10 and 60 frames per second each
            // frame adds about 0.17, so the click comes after roughly 0.1 seconds.
            filler.fillAmount += Time.deltaTime * fillSpeed;

            if (filler.fillAmount >= 1.0f) { // button completed

                // Cleared first so onClick fires once per gaze; the bar stays full until exit or
                // click resets it.
                canFill = false;
                button.onClick.Invoke();

            }
        }

    }

}
