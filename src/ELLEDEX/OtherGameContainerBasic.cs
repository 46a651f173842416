/*
 * Drives a scrollable "other games" panel: it shows a default list of game entries and swaps in
 * entries that OtherGameManagerBasic creates once it reports them. Start caches the layout
 * components and, on large (tablet) screens, centres the first entry. It then registers with the
 * manager and starts DisplayGames, which after a delay hooks OnOtherGameInstancied and runs
 * ConfigureLayout. ConfigureLayout reuses existing layout slots by swapping their "Image" child,
 * or adopts new entries as slots. The open and close buttons show or hide elementsParent, and
 * CorrectScroll resizes the layout rect for very short lists.
 */
using System.Collections;
using System.Collections.Generic;
using ELLEDEX;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ELLEDEX.Functions;

namespace ELLEDEX {
	public class OtherGameContainerBasic : MonoBehaviour {
		private Transform m_layoutTransform; // L'elements 'layout' du prefabs OtherGameContainer
		private Vector2? m_oldSize; // Valeur du RectTransform avant le reset
		/// <summary>
		/// Cached count of m_otherGameList; while it is 0, ConfigureLayout falls back to the
		/// default Games list.
		/// </summary>
		private int m_otherGameListLength;
		private BasicGridLayout m_gridLayout;
		private UnityEngine.UI.GridLayoutGroup m_gridLayoutGroup;
		private RectTransform m_parentRectTransform;
		private RectTransform m_rectTransform;

		[Header("References")]
		public Transform elementsParent;
		public UIScrollLooper uiScrollLooper;
		public UnityEngine.UI.Button openOtherGamesButton;
		public UnityEngine.UI.Button closeButton;
		public RawImage otherGamesIcon;
		public GameObject newGroup;
		public UnityEngine.GameObject FirstElementBackground;

		[Header("Mango")]
		public GameObject mango;

		[Header("Default Games")]
		public List<UnityEngine.GameObject> Games = new List<UnityEngine.GameObject>();

		public GameObject onLoadedDestroyGameObject;

		private List<UnityEngine.GameObject> m_otherGameList = new List<UnityEngine.GameObject>();

		private int m_gamesLength = 0;
		/// <summary>
		/// Used together with m_baseFactor in CorrectScroll's two-element width formula.
		/// </summary>
		static readonly float m_baseRatio = 1.77f;
		static readonly float m_baseFactor = 0.3f;
		/// <summary>
		/// Static, so every instance shares the value written by the most recent Start.
		/// </summary>
		private static bool m_isCurrentScreenLarge;
		
		//Use for the first element when the screen is "large"
		private Vector3 m_firstElemBackgroundFirstPosition;
		private int m_firstLayoutLeftPadding;
		private RectTransform m_firstElementRectTransform;
		/// <summary>
		/// Makes OrderGridLayout restore the saved first-element position and padding only once.
		/// </summary>
		private bool elementsPosReseted = false;

		public BasicGridLayout GridLayout {
			get { return m_gridLayout; }
		}

		private void Start() {
			m_isCurrentScreenLarge = ScreenInfo.IsTablet();

			// On smaller screens the scroll content starts empty; ConfigureLayout later fills the
			// grid layout with entries.
			if (!m_isCurrentScreenLarge)
				uiScrollLooper.scrollRect.content.transform.DetachChildren();
				
			if (elementsParent == null) elementsParent = this.transform.GetChild(0);
			
			if(elementsParent != null) elementsParent.gameObject.SetActive(true);

			if (newGroup != null) {
				newGroup.SetActive(false);
			}

			m_gridLayout = GetComponentInChildren<BasicGridLayout>();
			m_gridLayoutGroup = GetComponentInChildren<UnityEngine.UI.GridLayoutGroup>();
			m_layoutTransform = m_gridLayout.transform;
			m_rectTransform = m_gridLayout.GetComponent<RectTransform>();
			m_parentRectTransform = m_layoutTransform.root.GetComponent<RectTransform>();
			m_gamesLength = Games.Count;

			float rectHalfWidth = GetComponent<RectTransform>().rect.width / 2f;
			m_firstElementRectTransform = FirstElementBackground.GetComponent<RectTransform>();

			if(m_isCurrentScreenLarge){
				m_gridLayoutGroup.enabled = true;
				m_firstElemBackgroundFirstPosition = m_firstElementRectTransform.localPosition;
				m_firstLayoutLeftPadding = m_gridLayoutGroup.padding.left;

				// Centres the first entry horizontally. The left padding is set to half the
				// container width minus half the entry width, plus 5. For example, with a
				// container width of 1000 and an entry width of 300, the padding is 500 - 150 + 5
				// = 355.
				m_firstElementRectTransform.localPosition = new Vector3(rectHalfWidth, m_firstElementRectTransform.localPosition.y);
				m_gridLayoutGroup.padding.left = ((int) (rectHalfWidth - m_firstElementRectTransform.rect.width/2f)) + 5;
			}else{
				m_gridLayout.enabled = true;
			}

			if (openOtherGamesButton) {
				openOtherGamesButton.onClick.AddListener (OpenOtherGames);
			}

			if (OtherGameManagerBasic.Instance != null) {
				OtherGameManagerBasic.Instance.InitializeOtherGames(this, true);
			} else {
				// If the manager singleton does not exist yet, initialisation is deferred until it
				// reports itself initialised.
				Singleton<OtherGameManagerBasic>.OnInitializedSingleton += () => {
					OtherGameManagerBasic.Instance.InitializeOtherGames(this, true);
				};
			}
			StartCoroutine(DisplayGames());

			if(elementsParent != null) elementsParent.gameObject.SetActive(false);

			if(closeButton){
				closeButton.onClick.AddListener(CloseMenu);
			}

			LeanTween.scale(this.mango, mango.transform.localScale * 1.2f, .5f).setEaseInOutSine().setLoopPingPong(-1);

			// Prevent click issues on the list because test cheat cheat comes on top
			if(elementsParent.GetComponent<CanvasGroup>() == null){
				elementsParent.gameObject.AddComponent<CanvasGroup>();
			}
			CR.Managers.BlockingCanvasRoadworksManager.AddPanel(elementsParent.GetComponent<CanvasGroup>());
		}

		private void OnDestroy () {			
			CR.Managers.BlockingCanvasRoadworksManager.RemovePanel(elementsParent.GetComponent<CanvasGroup>());
		}

		/// <summary>
		/// Called by the manager for each game it creates. The layout is rebuilt immediately only
		/// while the panel is visible; otherwise the list is used on the next ConfigureLayout call.
		/// </summary>
		private void OnOtherGameInstancied(GameObject otherGame){
			m_otherGameList.Add(otherGame);
			m_otherGameListLength = m_otherGameList.Count;
	
			if(elementsParent.gameObject.activeSelf)
				ConfigureLayout();
		}

		private void OpenOtherGames () {
			GAManager.LogStartEvent (GAScreenName.othergames, true, false);
			GAManager.SetCurrentScreen(ScreenType.other_games_screen);
			NotImplementedLogs.Log("This is becoming a global manager, add the log title screen click somewhere else!");
			// After the calculator closes, the analytics screen is set back to the other-games
			// screen.
			UIManager.ParentsVerificationTools.SetOnCloseCalculatorAction(delegate{
				GAManager.SetCurrentScreen(ScreenType.other_games_screen);
			});
			if (elementsParent != null) elementsParent.gameObject.SetActive(true);
			uiScrollLooper.InitScroller(null);
			CorrectScroll(m_layoutTransform.childCount);			
		}

		public void OrderGridLayout(){
			int numberOfElement = m_layoutTransform.childCount;

			// On large screens with fewer than 6 entries, scrolling is turned off. Otherwise the
			// first entry gets its original placement back, and scrolling is re-enabled and
			// reinitialised.
			if (m_isCurrentScreenLarge && numberOfElement < 6){
				if(uiScrollLooper.isScrollEnabled())
					uiScrollLooper.EnableScroll(false);
			}else{
				if(m_isCurrentScreenLarge && !elementsPosReseted){
					m_firstElementRectTransform.localPosition = m_firstElemBackgroundFirstPosition;
					m_gridLayoutGroup.padding.left = m_firstLayoutLeftPadding;
					elementsPosReseted = true;
				}

				if(!uiScrollLooper.isScrollEnabled())
					uiScrollLooper.EnableScroll(true);
				
				uiScrollLooper.InitScroller(null);
			}
		}

		private IEnumerator DisplayGames() {
			// After the 1.5 s wait, the callback is registered and the first layout pass runs.
			yield return new WaitForSeconds(1.5f);
			OtherGameManagerBasic.Instance.SetOnOtherGameInstancied(OnOtherGameInstancied);
			ConfigureLayout();
			yield return null;
		}

		void CorrectPosition (Transform _transform, int index) {
			RectTransform t_RT = _transform.GetComponent<RectTransform>();
			if (t_RT != null) {
				// Places slots 613 units apart starting at x = 328; for example, index 2 lands at
				// 328 + 1226 = 1554.
				t_RT.anchoredPosition3D = new Vector2(328 + (index*613), 0);
				t_RT.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
			} else {
				Debug.Log("OtherGameContainer - Transform " + _transform.name + " has a null RectTransform !");
			}
		}

		/// <summary>
		/// Walks the active list by index. A slot whose name already matches is left untouched. A
		/// mismatched slot is renamed and gets the new entry's "Image" in place of its own, which
		/// is destroyed. Indices past the existing slots move the whole entry into the layout.
		/// Slots beyond the list length are never removed.
		/// </summary>
		public void ConfigureLayout() {
			//If items are added, replace the list by the one of manager to add new ones.
			bool modifications = false;
			int myLayoutGroupChildCount = m_layoutTransform.childCount;
			int activeOtherGamesCount = m_otherGameListLength == 0 ? m_gamesLength : m_otherGameListLength;
			List<GameObject> activeOtherGames = m_otherGameListLength == 0 ? Games : m_otherGameList;

			Transform curLayoutChild = null;
			Transform curActiveChild = null;

			//Image to be moved
			Transform curLayoutChildImage = null;
			Transform curActiveChildImage = null;

			for (int i = 0; i < activeOtherGamesCount; i++) {
				curActiveChild = activeOtherGames[i].transform;

				if (i < myLayoutGroupChildCount) {
					curLayoutChild = m_layoutTransform.GetChild(i);
					if (curLayoutChild.name != curActiveChild.name) {
						curLayoutChild = m_layoutTransform.GetChild(i);
						curLayoutChildImage = curLayoutChild.Find("Image");
						curActiveChildImage = curActiveChild.Find("Image");

						curLayoutChild.name = curActiveChild.name;

						// The new image takes the old image's world position and rotation before
						// reparenting, so it appears where the old one was.
						curActiveChildImage.position = curLayoutChildImage.position;
						curActiveChildImage.rotation = curLayoutChildImage.rotation;

						curLayoutChildImage.SetParent(null);

						curActiveChildImage.SetParent(curLayoutChild);
						curActiveChildImage.localScale = new Vector3(1, 1, 1);
						GameObject.DestroyImmediate(curLayoutChildImage.gameObject);

						CorrectPosition(curLayoutChild, i);
						if (modifications == false) { modifications = true; } // Tous ces ifs servent à optimiser les performances (on ne compte les éléments, ...) qu'une seule fois
					}
				} else {
					curActiveChild.SetParent(m_layoutTransform);
					CorrectPosition(curActiveChild, i);
					if (modifications == false) { modifications = true; }
				}
			}
			// Scroller and layout settings are adjusted only when at least one slot changed.
			if (modifications) {
				//Scroll enabled/disabled
				if(m_isCurrentScreenLarge){
					// On large screens, 4 or fewer entries disable the scroller.
					if(m_layoutTransform.childCount <= 4){
						uiScrollLooper.enabled = false;
					}else if (!uiScrollLooper.enabled){
						uiScrollLooper.enabled = true;
					}
				} else {		
					if(m_layoutTransform.childCount < 3 && m_gridLayout != null){
						m_gridLayout.PlaceChildElements(false);
					}
				}	
				uiScrollLooper.InitScroller(null);
			}
		}
		
		public void CorrectScroll(int numberOfElement){
			//CorrectScrollSize
			if(m_parentRectTransform != null && m_rectTransform != null){
				// For two or more entries, a previously saved size is restored first.
				if(numberOfElement >= 2){  
					if(m_oldSize != null) m_rectTransform.sizeDelta = m_oldSize.Value;  

					// Rectransform Fix
					if(numberOfElement == 2){
						float width = m_layoutTransform.GetChild(0).GetComponent<RectTransform>().sizeDelta.x;
						// Width is the first child's width times (m_baseFactor + m_baseRatio -
						// aspect ratio). For example, a 600-wide child at aspect 2.0 gives 600 ×
						// (0.3 + 1.77 - 2.0) = 42. The rect is then offset by half that width.
						float totalx = width*(m_baseFactor + (m_baseRatio - ScreenInfo.GetAspectRatio()));
						m_rectTransform.sizeDelta = new Vector2(totalx,0);
						m_rectTransform.anchoredPosition = new Vector2(totalx/2,0);
					}else if (uiScrollLooper.gameObject.activeInHierarchy){
						uiScrollLooper.InitScroller(null);
					}
				}else{
					// With fewer than two entries, the original size is saved once, then the rect
					// is collapsed to zero.
					if(m_oldSize == null) m_oldSize = m_rectTransform.sizeDelta;
					m_rectTransform.sizeDelta = Vector2.zero;
				}
			}
			
			// Runs regardless of the branches above, so for three or more entries the scroller may
			// be initialised twice.
			if (uiScrollLooper.gameObject.activeInHierarchy){
				uiScrollLooper.InitScroller(null);
			}
		}

		void CloseMenu(){
			GAManager.LogReturnEvent(GAScreenName.othergames, true, false);
			GAManager.SetCurrentScreenSameAsSceneScreen();
			// Only hides the panel; the entries and their slots stay in place for the next open.
			elementsParent.gameObject.SetActive(false);
		}
	}
}
