/*
 * Drives the full-version purchase panel: it registers itself with the XMLSerializationManager
 * singleton, fills the price label from Purchaser, pulses the sales badge and removes itself once
 * the user is premium. DestroyIfPremiumUser runs at Start and again through Purchaser's static
 * purchase callback.
 */
using UnityEngine;
using UnityEngine.UI;
using EvraLio.Functions;

public class GetFullVersionCanvasOptions : MonoBehaviour {

	public Text titleText;
	public Text descriptionText;
	public Text restoreText;
	public Text priceText;
	public RawImage backgroundImage;
	public Image backgroundColor;
	public Image buyButtonImage;
    public Image salesImage;
	bool salesImageTweenInit = false;

	void Awake(){
		if (Singleton<XMLSerializationManager>.Instance != null) {
			Singleton<XMLSerializationManager>.Instance.canvasOptions = this;
		} else {
			// If the manager does not exist yet, registration is deferred until its init callback;
			// GetCanvasOptions keeps any instance already registered.
			Singleton<XMLSerializationManager>.AfterInitCallback += GetCanvasOptions;
		}
	}

	void Start(){
		DestroyIfPremiumUser ();
		CompleteProject.Purchaser.onFullProductBoughtCallback += DestroyIfPremiumUser;
		if (Singleton<XMLSerializationManager>.Instance != null && Singleton<XMLSerializationManager>.Instance.SalesCalculated && Singleton<XMLSerializationManager>.Instance.InSales) {
			Singleton<XMLSerializationManager>.Instance.OnSceneLoaded();
		}
		
	}
	void OnEnable(){
		if (!salesImageTweenInit && Singleton<XMLSerializationManager>.Instance != null && Singleton<XMLSerializationManager>.Instance.InSales && salesImage != null) {
            CCTween.Launch(LeanTween.scale(salesImage.GetComponent<RectTransform>(), salesImage.GetComponent<RectTransform>().localScale * 0.85f, 1f).setLoopPingPong(-1).setEaseInOutSine().setDelay(0.2f), null);
			salesImageTweenInit = true;
		}
	}
    private void OnDestroy()
    {
        // The callback is static, so it is removed here to keep it from calling into a destroyed
        // object.
        CompleteProject.Purchaser.onFullProductBoughtCallback -= DestroyIfPremiumUser;
    }
    public void DestroyIfPremiumUser(){
		if(SaveParams.IsPremiumUser){
			try{
				GetComponent<ShowHidePanel>().HidePanel(GetComponent<CanvasGroup>());
				// Both this panel and the manager are destroyed after 3 seconds, giving HidePanel
				// time to run; exceptions are swallowed and leave both alive.
				Destroy(gameObject, 3);
				if(Singleton<XMLSerializationManager>.Instance != null){
					Destroy(Singleton<XMLSerializationManager>.Instance.gameObject, 3);
				}
			}catch{
				
			}
		}
	}

	void GetCanvasOptions(){
		if (Singleton<XMLSerializationManager>.Instance.canvasOptions == null) {
			Singleton<XMLSerializationManager>.Instance.canvasOptions = this;
		}
	}

	public void SetLocalizedPriceText(){
		if (priceText != null) {
			if(Singleton<XMLSerializationManager>.Instance != null && Singleton<XMLSerializationManager>.Instance.InSales){
				// In sales the label reads a space, the struck-through regular price, "  / ", then
				// the sales price; either price is empty before Purchaser initializes.
				priceText.text = " " + StrikeThrough(CompleteProject.Purchaser.GetLocalizedPriceString()) + "  / " + CompleteProject.Purchaser.GetLocalizedSalesPriceString();
			}else if (Singleton<XMLSerializationManager> .Instance != null) {
				priceText.text = CompleteProject.Purchaser.GetLocalizedPriceString();
			} else {
				priceText.text = "/";
			}
		}
	}



	public string StrikeThrough(string s)
	{
		string strikethrough = string.Empty;
		foreach (char c in s)
		{
			// To add strikethrough to text in Unity 4.6, you need to use
			// unicode combining characters.
			strikethrough = strikethrough + '\u0336' + c + '\u0336';
		}
		return strikethrough;
	}
}
