/*
 * Drives a level map in which a positioner image marks the chosen level. Start shows the lock
 * image while basic levels are unavailable, enables levels by saved progress, sets stickers for
 * saved grades and places the positioner on the first item. Selecting a level item moves the
 * positioner and fills it. The level is chosen only when the fill completes, and it is then handed
 * to SceneSequencer as the next stage.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class LevelsMap : ItemSelector {
	
	public Image positionerImage;
	public List<Sprite> scoreStickers;

	public GameObject lockerImage;

	public float positionerActivationTime = 2f;

	override protected void Start(){
		if (LevelAvailable.Instance != null) {
			LevelBecameAvailable (LevelAvailable.Instance.AreBasicLevelsEnabled());
		}

		UpdateProgress ();
		selectedItem = items [0];
		// Not animated, so the fill takes 0.25 s and the first item becomes selected soon after
		// start.
		UpdatePositioner (selectedItem, false);
		UpdateScores ();
	}

	void LevelBecameAvailable(bool available){
        lockerImage.SetActive(!available);
	}

	override protected void OnEnable()
	{
		base.OnEnable();

        if (LevelAvailable.Instance != null)
        {
            LevelAvailable.Instance.OnBasicLevelsBecameAvailable += LevelBecameAvailable;
        }
	}
	
	override protected void OnDisable()
	{
		base.OnDisable();

        if (LevelAvailable.Instance != null)
        {
            LevelAvailable.Instance.OnBasicLevelsBecameAvailable -= LevelBecameAvailable;
        }
	}

	public void OnItemActivated(GameObject item)
	{
		if (item != null && item.GetComponent<LevelSelectorItem> () != null) {
		} else if (item == null) { // Switch to item not activated
			UpdatePositioner(selectedItem, false);
		}
	}

	public override void OnItemSelected(GameObject item)
	{
		if (item != null && item.GetComponent<LevelSelectorItem> () != null) {
			UpdatePositioner(item);
		}
	}

	void UpdatePositioner(GameObject item, bool animated = true){
		// Killing the tween by id drops the previous fill before its OnComplete runs, so only the
		// latest target gets selected.
		DOTween.Kill ("selectionTween", false);

		Vector3 targetPosition = item.transform.position;
		// The fill restarts from zero only when the target has moved; pointing at the same item
		// again continues from the current fill.
		if (positionerImage.rectTransform.position != targetPosition) {
			positionerImage.rectTransform.position = targetPosition;
			positionerImage.fillAmount = 0;
		}

		DOTween.To (()=> positionerImage.fillAmount, x => positionerImage.fillAmount = x, 1, animated ? positionerActivationTime : 0.25f)
			.SetId("selectionTween")
			.OnComplete(()=> SelectLevel(item));
	}

	void SelectLevel(GameObject item){
		selectedItem = item;

        if (SceneSequencer.Instance != null) {
			SceneSequencer.Instance.manualNextStage = item.GetComponent<LevelSelectorItem> ().LevelIndex;
        }
	}

	void UpdateProgress(){
		if (ScorePersistor.Instance != null) {
			float progress = ScorePersistor.Instance.CompletionProgress;
			
			for (int i=0;i<items.Length;++i) {
				LevelSelectorItem selectorItem = items[i].GetComponent<LevelSelectorItem>();
				if(selectorItem != null){
					// With 5 items and a progress of 0.6, 0.6 × 5 = 3, so items 0 to 2 are enabled
					// and items 3 and 4 stay locked.
					bool enabled = (i + 1) <= progress * items.Length;
					selectorItem.EnableLevel(enabled);
				}
			}
		}
	}

	void UpdateScores()
	{
        if (ScorePersistor.Instance == null)
        {
            return;
        }
		foreach(GameObject g in items){
			LevelSelectorItem lsi = g.GetComponent<LevelSelectorItem>();
			if(lsi != null){
				int grade = ScorePersistor.Instance.ScoreToGrade(lsi.levelName);
				// The grade indexes scoreStickers directly; a negative grade means no sticker, and
				// the image is hidden whenever it has no sprite.
				lsi.scoreImage.sprite = grade >= 0 ? scoreStickers[grade] : null;
				lsi.scoreImage.enabled = lsi.scoreImage.sprite != null;
			}
		}
	}
}
