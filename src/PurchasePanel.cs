/*
 * Non-VR menu that offers the basic levels purchase, hides the buy button once LevelAvailable
 * reports them enabled or Purchaser reports a successful purchase, and loads the instructions
 * scene with VR switched back on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.VR;

public class PurchasePanel : MonoBehaviour {

    public GameObject purchaseButton;

    bool loadingInitScene = false;

    private void Awake() {
        VRSettings.enabled = false;
    }
    void Start () {

        if (LevelAvailable.Instance.AreBasicLevelsEnabled()) {

            purchaseButton.SetActive(false);

        }


    }
	
    void OnEnable() {

        Purchaser.Instance.onPurchaseEvent += GeneralPurchaseEvent;

    }

    void OnDisable() {

        Purchaser.Instance.onPurchaseEvent -= GeneralPurchaseEvent;

    }

    void GeneralPurchaseEvent(bool enable, string key) {

        // Only this product id with enable true unlocks the levels; other keys and failures are
        // ignored.
        if (key == "com.gallera.apneadaydream.basiclevels") {

            if (enable) { 
                LevelAvailable.Instance.EnableBasicLevels(true);
                purchaseButton.SetActive(false);
            }

        }
    }

    public void Purchase() {

        Purchaser.Instance.PurchaseProduct("com.gallera.apneadaydream.basiclevels", null);

    }

    public void LoadInstructionsScene() {

        // The flag is never reset here, so repeated calls start at most one load.
        if (!loadingInitScene) {

            loadingInitScene = true;
            StartCoroutine(DelayedLoad());

        }

    }

    IEnumerator DelayedLoad() {

        yield return new WaitForEndOfFrame();

        // VR is turned on at a frame end, and two more frame ends pass before the scene loads.
        VRSettings.enabled = true;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        UnityEngine.SceneManagement.SceneManager.LoadScene(SceneSequencer.instructionsSceneIndex);

    }

    public void QuitGame() {
        Application.Quit();
    }

}
