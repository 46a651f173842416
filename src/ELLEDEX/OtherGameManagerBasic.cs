/*
 * Builds the catalogue of other games from a Trello board. Download walks the board's lists, then
 * each list's cards, then each card's attachments or checklists, one request at a time through
 * SendRequest and the shared m_request. Each list describes one game, and each card's name is
 * matched against the Label fields to decide what the card holds. Accepted lists are passed as
 * Item batches to GeneratePanel, which instantiates a card, fetches its images and places it in
 * the container's scroll content. InitializeOtherGames must be called first to supply the
 * container, and SetOnOtherGameInstancied later hands the built cards to a callback.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Polyglot;
using ELLEDEX.Constants;
using ELLEDEX.Functions;

namespace ELLEDEX
{
    /// <summary>
    /// Class to generate improvised list of mygame
    /// </summary>
    public class OtherGameManagerBasic : Singleton<OtherGameManagerBasic>
    {
        #region Variables

        #region Serializable [General Configuration]

        /// <summary>
        /// ImageUsedAsIcon and NewPanelGroup are overwritten by InitializeOtherGames with the
        /// container's otherGamesIcon and newGroup, so inspector values only matter before that
        /// call.
        /// </summary>
        [Header("General Configuration")]

        /// <summary>
        /// Image used for the icon of the other game
        /// </summary>
        public RawImage ImageUsedAsIcon = null;

        /// <summary>
        /// New game in mygame list will be marked as new with this prefab
        /// </summary>
        public GameObject NewPanelGroup = null;

        /// <summary>
        /// Prefab card with images and store button
        /// </summary>
        public GameObject OtherGamePrefab = null;

        /// <summary>
        /// Prefab holding the description title and text, shown on tablets
        /// </summary>
        public GameObject OtherGameTextPrefab = null;

        /// <summary>
        /// Prefix of the store links stored on the cards
        /// </summary>
        public string ApplicationPrefix;

        #endregion

        #region Serializable [Trello API Configuration]

        /// <summary>
        /// ApiKey and Token are appended verbatim to every request URL, as BaseUrl + path + "/?" +
        /// ApiKey + "&amp;" + Token, so each value must carry its own query parameter name and
        /// BaseUrl must end with a slash.
        /// </summary>
        [Header("Trello API Configuration")]

        /// <summary>
        /// This api key come from xxx trello debug account, it will permit us to take information on api.trello
        /// </summary>
        public string ApiKey = "url&key=YOUR_TRELLO_API_KEY";

        /// <summary>
        /// This token come from xxx trello debug account, it will permit us to take information on api.trello
        /// </summary>
        public string Token = "Token=YOUR_TRELLO_TOKEN";

        /// <summary>
        /// This board contain list card item, to load catalog of other games
        /// </summary>
        public string BoardId = "YOUR_TRELLO_BOARD_ID";

        /// <summary>
        /// This base URL will be used to call siples queries, and will permit to call data on trello api card structure
        /// </summary>
        public string BaseUrl = "https://api.trello.com/1/";

        #endregion

        #region Serializable [Trello card label Configuration]

        /// <summary>
        /// Each value is compared with ==, case-sensitively, against a card's name in Download; a
        /// card whose name matches none of them is ignored, and a card reaches GeneratePanel only
        /// once its branch sets a non-empty url.
        /// </summary>
        [Header("Trello card label Configuration")]

        /// <summary>
        /// This attachment store information about the game
        /// </summary>
        public string LabelForName = "name";

        /// <summary>
        /// This attachment store information about the big banner
        /// </summary>
        public string LabelForTitle = "titleImage";

        /// <summary>
        /// This attachment store information about the icon
        /// </summary>
        public string LabelForThumbnail = "thumbnail";

        /// <summary>
        /// This attachment store if the game has to be marked as new
        /// </summary>
        public string LabelForNew = "new";

        /// <summary>
        /// This attachment store if the game has to have online sound or not
        /// </summary>
        public string LabelForPackage = "package";

        /// <summary>
        /// This attachment store all languages available for one game
        /// </summary>
        public string LabelForLanguages = "languages";

        /// <summary>
        /// This attachment store the smaller icon, not cropped like the LabelForThumbnail one
        /// </summary>
        public string LabelForIcon = "rectIcon";

        /// <summary>
        /// This attachment store the text "Other Apps" in the correct language
        /// </summary>
        public string LabelForTitleDescription = "featuredAppTitle";

        /// <summary>
        /// This attachment store the featured apps description text in the correct language
        /// </summary>
        public string LabelForTextDescription = "featuredAppDescription";

        #endregion

        #endregion

        #region Private properties

        /// <summary>
        /// This list is needed to update all mygames preview on gameobject activation
        /// </summary>
        [SerializeField]
        private List<GameObject> m_otherGameList;

        /// <summary>
        /// This request is used every time we need to call the api trello
        /// </summary>
        private WWW m_request;

        /// <summary>
        /// This bool is used os prevent download call each time you open mylist
        /// </summary>
        private bool m_isInformationAlreadyLoaded;

        /// <summary>
        /// Other game container
        /// </summary>
        private OtherGameContainerBasic m_container = null;

        /// <summary>
        /// Description title text
        /// </summary>
        private string m_titleDescription = null;
        /// <summary>
        /// Description text
        /// </summary>
        private string m_textDescription = null;
        /// <summary>
        /// is description set
        /// </summary>
        private bool m_descriptionSet = false;

        #endregion

        #region Private events

        /// <summary>
        /// This action will be called each time another game is added on the mylist, callback retrun gameobject to add on children list
        /// </summary>
        private event Action<GameObject> OnOtherGameInstancied;

        #endregion

        #region Unity Functions & Debug helper

        /// <summary>
        /// Called only one time on game start
        /// </summary>
        private void Start()
        {
            // Kept hidden until Download meets a card named LabelForNew on any list.
            if (NewPanelGroup != null)
                NewPanelGroup.SetActive(false);
        }

        /// <summary>
        /// This bool is used to prevent multiple call of InitOtherGames(), it is toogle to false from InitOtherGames() and Download().
        /// </summary>
        private bool m_isFirstIteration = true;

        /// <summary>
        /// This function permit to launch the call and download of trello api, preferably to recover other game list
        /// </summary>
        public void InitializeOtherGames(OtherGameContainerBasic container, bool forceDownload)
        {
            Debug.Log("initialize other games called");
            // Starts a fresh list on each call, so cards built earlier and not yet handed to
            // SetOnOtherGameInstancied are dropped from it, and the count GeneratePanel uses for
            // tablet placement restarts.
            m_otherGameList = new List<GameObject>();
            m_container = container;

            ImageUsedAsIcon = m_container.otherGamesIcon;
            NewPanelGroup = container.newGroup;

            // A forced call always downloads and leaves both flags untouched, while a plain call
            // downloads only the first time; for example, the calls plain, plain, forced give a
            // download on the first and third.
            if (forceDownload || m_isFirstIteration)
            {
                if (forceDownload || m_isInformationAlreadyLoaded == false)
                {
                    // With no connection nothing is fetched, yet on a plain call the flags below
                    // are still set, so later plain calls do not try again.
                    if (Application.internetReachability != NetworkReachability.NotReachable)
                        StartCoroutine(Download());
                    else
                        Debug.Log("unable to start coroutine Download()");

                    if (forceDownload == false)
                        m_isInformationAlreadyLoaded = true;
                }

                if (forceDownload == false)
                    m_isFirstIteration = false;
            }
        }

        #endregion

        #region Triginal functions

        /// <summary>
        /// This function permit to format json from the requested value to serializable value
        /// </summary>
        /// <param name="json"> Json from Api Trello </param>
        /// <returns> Formated json </returns>
        private string FormatJson(string json)
        {
            // JsonUtility cannot parse a top-level JSON array, so Trello's array replies are
            // wrapped in an object whose only field matches ItemArray.itemArray; for example
            // [{...}] becomes {"itemArray":[{...}]}.
            json = json.Insert(0, "{\"itemArray\":");
            return json.Insert(json.Length, "}");
        }

        /// <summary>
        /// This coroutine permit to download images from the given url and initialize it manually on the creation of texture
        /// </summary>
        /// <param name="url"> Url from api call </param>
        /// <param name="image"> Image component from insantied gameobject</param>
        /// <returns> NULL </returns>
        private IEnumerator DownloadTextureAndSet(string url, RawImage image)
        {
            if (image == null)
                yield break;

            using (var textureRequest = UnityWebRequestTexture.GetTexture(url))
            {
                yield return textureRequest.SendWebRequest();

                // The target is checked again after the wait because the RawImage can be destroyed
                // while the request is in flight, and Unity's == reports destroyed objects as
                // null.
                if (textureRequest.isDone && string.IsNullOrEmpty(textureRequest.error))
                {
                    if (image != null)
                    {
                        Texture2D downloadTexture = DownloadHandlerTexture.GetContent(textureRequest);
                        image.texture = downloadTexture;
                    }
                }
            }
        }

        /// <summary>
        /// This coroutine permit to send request on Api trello and return our result
        /// </summary>
        /// <param name="url"> Url containing specific card access </param>
        /// <returns> NULL </returns>
        private IEnumerator SendRequest(string url)
        {
            // The reply is kept in the shared m_request field instead of being returned; callers
            // read m_request.text right after yielding on this coroutine, so requests must run one
            // after another or a later reply would overwrite the one being parsed.
            if (m_request != null)
                CleanRequest(m_request);
            m_request = new WWW(url);
            yield return m_request;
        }

        /// <summary>
        /// This function is used to clean rquest properties
        /// </summary>
        /// <param name="request"> Request to clean</param> 
        private void CleanRequest(WWW request)
        {
            request.Dispose();
            request = null;
        }

        /// <summary>
        /// This coroutine permit to generate Prefab panel with images and button
        /// </summary>
        /// <param name="uiElements"> List of necessar element for UI generation of panel </param>
        /// <returns> NULL </returns>
        private IEnumerator GeneratePanel(ArrayList uiElements)
        {

            // Stops before instantiating anything when InitializeOtherGames has supplied no
            // container.
            if (m_container == null)
            {
                yield break;
            }

            //2 - Création de l'objet
            GameObject otherGame = Instantiate(OtherGamePrefab) as GameObject;
			// The prefab's first child holds the thumbnail RawImage and the store button; its own
			// first child holds the banner RawImage.
			Transform image = otherGame.transform.GetChild(0);
            
			if (m_container)
			{
				m_container.OrderGridLayout();
			}
            
            // The store identifier comes from the first package item: its url loses its first 21
            // characters (7, then 14) and its dots become underscores, so a remaining
            // "com.studio.game" gives "com_studio_game"; with no package item the identifier stays
            // empty.
            var identifierBuilder = new StringBuilder();
            for(int i = 0; i < uiElements.Count; i++)
            {
                var currentItem = (Item)uiElements[i];
                if(currentItem.name == LabelForPackage)
                {
                    identifierBuilder.Append( currentItem.url.Substring(7).Substring(14).Replace(".", "_"));
                    break;
                }
            }

            string identifier = identifierBuilder.ToString();

            foreach (Item item in uiElements)
            {
                if (item.name == LabelForName)
                {
                    // The listener opens the store at this item's url, which Download set to the
                    // trimmed store link, and logs the identifier.
                    string _identifier = identifier;
                    if (image != null)
                        image.GetComponentInChildren<Button>().onClick.AddListener(() => OpenStoreForItem(item, _identifier));
                }
                else if (item.name == LabelForTitle || item.name == LabelForThumbnail)
                {
					if (image != null)
                    {
						// Title cards fill the banner RawImage on the first child, and thumbnail
						// cards fill the RawImage on the image holder itself.
						var imageComponent = item.name == LabelForTitle ? image.GetChild(0).GetComponent<RawImage>() : image.GetComponent<RawImage>();

                        // Each texture is awaited, so one card's images load in turn and the card
                        // is parented only after its banner and thumbnail requests have finished.
                        yield return StartCoroutine(DownloadTextureAndSet(item.url, imageComponent));
                    }
                }
                else if(item.name == LabelForIcon)
                {

                    if (ImageUsedAsIcon != null)
                    {
                        // The shared icon is not awaited, so its download may finish after the
                        // card has been placed.
                        StartCoroutine(DownloadTextureAndSet(item.url, ImageUsedAsIcon));
                    }
                    else
                    {
                        Debug.Log("OtherGameManager - Prefab used as icon and it parent are null");
                    }
                }
            }
            // Recorded before placement so that the tablet count below includes this card;
            // SetOnOtherGameInstancied later replays and clears this list.
            m_otherGameList.Add(otherGame);

			// m_container is tested again because the container can be destroyed during the
			// texture downloads above; in that case the card is removed from the list and
			// destroyed.
			if (m_container)
            {
                if (m_container.onLoadedDestroyGameObject)
                {
                    // The container's loading object is destroyed when the first card is built,
                    // and on tablets the first element background is shown at the same moment.
                    Destroy(m_container.onLoadedDestroyGameObject);
					 
					if (ScreenInfo.IsTablet())
                    {
                        m_container.FirstElementBackground.SetActive (true);
					}
                }

                if (m_container.mango)
                {
                    Destroy(m_container.mango);
                }

                //Wait for rect.height to be recorded because we need it on TabletSwitch call
                yield return new WaitForEndOfFrame();

                // SetParent keeps the world transform by default, which alters the local scale, so
                // the scale is reset to one after parenting.
                otherGame.transform.SetParent(m_container.uiScrollLooper.scrollRect.content);
                otherGame.transform.localScale = Vectors.One;

				if (m_container.uiScrollLooper.gameObject.activeInHierarchy)
				{
					m_container.OrderGridLayout();
				}

                if (ScreenInfo.IsTablet())
                {
                    // On tablets the first card goes to sibling index 1, and a description block
                    // built from m_titleDescription and m_textDescription goes to index 3; the
                    // block is parented while inactive and activated only after the layout is
                    // reordered.
                    if (m_otherGameList.Count == 1)
                    {
						otherGame.transform.SetSiblingIndex(1);

                        GameObject otherDescription = Instantiate(OtherGameTextPrefab);
                        otherDescription.transform.GetChild(0).Find("Title").GetComponent<Text>().text = m_titleDescription;
                        otherDescription.transform.GetChild(0).Find("Description").GetComponent<Text>().text = m_textDescription;

                        otherDescription.SetActive(false);

                        otherDescription.transform.SetParent(m_container.uiScrollLooper.scrollRect.content);
                        otherDescription.transform.SetSiblingIndex(3);
                        otherDescription.transform.localScale = Vectors.One;

						if (m_container.uiScrollLooper.gameObject.activeInHierarchy)
						{
							m_container.OrderGridLayout();
						}

						otherDescription.SetActive(true);
                    }
                    else if (m_otherGameList.Count == 2)
                    {
                        // The second card replaces whatever child sits at index 2 of the content
                        // and takes that slot; later cards keep the last position SetParent gives
                        // them.
                        Destroy(m_container.uiScrollLooper.scrollRect.content.GetChild(2).gameObject);
						otherGame.transform.SetSiblingIndex(2);
                    }

					// After tablet placement the grid is reordered even when the scroll looper is
					// inactive.
					m_container.OrderGridLayout();
                }

                otherGame.gameObject.SetActive(true);
            }
            else
            {
                m_otherGameList.Remove(otherGame);
                Destroy(otherGame);
            }
            yield return null;
        }


        /// <summary>
        /// Logs the click with the product identifier before opening the store at the item's url.
        /// </summary>
        private void OpenStoreForItem(Item item, string productIdentifier)
        {
            GAManager.LogOtherGamesClick(productIdentifier);
            UIManager.OpenStore(item.url, true, productIdentifier, false);
        }



        /// <summary>
        /// This function permit to catch the good url png link to the corresponding language
        /// </summary>
        /// <param name="itemList"> Card attachment </param>
        /// <returns> Link of selected language to use </returns>
        private string DetectCorrectLanguage(Item[] itemList, string label = "url")
        {
            // Returns the first entry whose field contains the text of the selected language, else
            // the first entry containing English, else null; label "name" searches names and any
            // other value searches urls. Example: with French selected and urls ending English.png
            // then French.png, the French one is returned even though English comes first.
            string englishItemName = null;
            string language = Localization.Instance.SelectedLanguage.ToString();

            foreach (Item item in itemList)
            {

                if (label == "name")
                {
                    if (englishItemName == null && item.name.Contains("English"))
                    {
                        englishItemName = item.name;
                    }
                    if (item.name.Contains(language))
                        return item.name;
                }
                else
                {
                    if (englishItemName == null && item.url.Contains("English"))
                    {
                        englishItemName = item.url;
                    }
                    if (item.url.Contains(language))
                        return item.url;
                }
            }
            return englishItemName;
        }

        /// <summary>
        /// This coroutine permit to download and manage all necessary card and attachment from api trello
        /// </summary>
        /// <returns> NULL </returns>
        private IEnumerator Download()
        {
            // The first request fetches the board's lists, and each list is treated as one game.
            yield return StartCoroutine(SendRequest(BaseUrl + "board/" + BoardId + "/lists/?" + ApiKey + "&" + Token));
            var informations = new StringBuilder();

            informations.Append(FormatJson(m_request.text));

            ItemArray trelloList;
            // Only this first parse is guarded: a reply that JsonUtility rejects with
            // ArgumentException logs an error and ends the download with no cards built.
            try
            {
                trelloList = JsonUtility.FromJson<ItemArray>(informations.ToString());
            }
            catch (ArgumentException ex)
            {
                Debug.LogError(ex.Message + ". Failed to fetch Trello information due to a mystery reason... Exiting OtherGame download");
                yield break;
            }

            // firstElement and indexIconList persist across lists so that only one list supplies
            // the shared icon, and they are released when that list is later skipped so the next
            // list can supply it; skipThisList and storeLinkArePresent are reset for each list.
            bool firstElement = true;
            bool skipThisList = false;
            int indexIconList = -1;
            bool storeLinkArePresent = false;

            // Description texts read from checklists persist across lists and are copied into the
            // fields only when a list is accepted, so a text found in a skipped list is still used
            // by the next accepted one.
            string titleDescription = null;
            string textDescription = null;

            for (int i = 0; i < trelloList.itemArray.Length; i++)
            {
                Item list = trelloList.itemArray[i];

                // Fetches the cards of the current list; each card's name selects a label branch
                // below, and the card's attachments are fetched next.
                yield return StartCoroutine(SendRequest(BaseUrl + "list/" + list.id + "/cards/?" + ApiKey + "&" + Token));
                if (!string.IsNullOrEmpty(m_request.error))
                    continue;

                // The builder is emptied before each reply so the previous JSON is not parsed
                // again.
                informations.Remove(0, informations.Length);
                informations.Append(FormatJson(m_request.text));

                Debug.LogWarning("SERIALIZATION DEPTH LIMIT 7 REACHED", gameObject);
                ItemArray trelloCard = JsonUtility.FromJson<ItemArray>(informations.ToString());

                ArrayList uiElements = new ArrayList();

                skipThisList = false;
                storeLinkArePresent = false;

                for (int j = 0; j < trelloCard.itemArray.Length; j++)
                {
                    var card = trelloCard.itemArray[j];

                    yield return StartCoroutine(SendRequest(BaseUrl + "cards/" + card.id + "/attachments/?" + ApiKey + "&" + Token));
                    if (!string.IsNullOrEmpty(m_request.error))
                    {
                        skipThisList = true;
                        break;
                    }
                    informations.Remove(0, informations.Length);
                    informations.Append(FormatJson(m_request.text));

                    Debug.LogWarning("SERIALIZATION DEPTH LIMIT 7 REACHED", gameObject);
                    Debug.Log(informations.ToString());
                    ItemArray trelloAttachment = JsonUtility.FromJson<ItemArray>(informations.ToString());

                    // A fresh Item per card takes the card's name as its label; only items whose
                    // branch fills url reach GeneratePanel.
                    Item item = new Item();
                    item.name = card.name;

                    if (item.name == LabelForPackage)
                    {
                        if (trelloAttachment.itemArray.Length <= 0)
                        {
                            skipThisList = true;
                        }
                        else
                        {
                            // When the first attachment's url contains this app's
                            // Application.identifier, the list describes the running app itself,
                            // so it is skipped and its remaining cards are not fetched; if that
                            // list had claimed the icon, the claim is released for the next list.
                            string appIdentifier = trelloAttachment.itemArray[0].url;
                            if (appIdentifier.Contains(Application.identifier))
                            {
                                if (indexIconList == i)
                                {
                                    indexIconList = -1;
                                    firstElement = true;
                                }

                                skipThisList = true;
                                break;
                            }

                            item.url = appIdentifier;
                        }
                    }
                    else if (item.name == LabelForNew)
                    {
                        // The new marker is shown for the whole catalogue as soon as any list
                        // holds this card, even a list that is skipped later; the item gets no url
                        // and is not kept.
                        NewPanelGroup.SetActive(true);
                    }
                    else if (item.name == LabelForTitle)
                    {
                        if (trelloAttachment.itemArray.Length <= 0)
                        {
                            skipThisList = true;
                        }
                        else
                        {
                            // Picks the attachment for the selected language, falling back to
                            // English; with neither, url stays null and the banner is left out.
                            item.url = DetectCorrectLanguage(trelloAttachment.itemArray);
                        }
                    }
                    else if (item.name == LabelForTitleDescription)
                    {
                        // Checklists are fetched only until a description has been accepted.
                        // Entries are read as language::text and the second part of the split is
                        // used, so "French::Autres jeux" gives "Autres jeux". A missing entry is
                        // reported and stored as an empty string, which still counts as set.
                        if (!m_descriptionSet)
                        {
                            yield return StartCoroutine(SendRequest(BaseUrl + "cards/" + card.id + "/checklists/?" + ApiKey + "&" + Token));

                            informations.Remove(0, informations.Length);
                            informations.Append(FormatJson(m_request.text));

                            Debug.LogWarning("SERIALIZATION DEPTH LIMIT 7 REACHED", gameObject);
                            ItemArray trelloCheckLists = JsonUtility.FromJson<ItemArray>(informations.ToString());

                            Item[] checkItems = trelloCheckLists.itemArray.Length > 0 ? trelloCheckLists.itemArray[0].checkItems : new Item[0];

                            string titleName = DetectCorrectLanguage(checkItems, "name");
                            if (!string.IsNullOrEmpty(titleName) && titleName.Split(new string[] { "::" }, StringSplitOptions.None).Length > 1)
                                titleDescription = titleName.Split(new string[] { "::" }, StringSplitOptions.None)[1];
                            else
                            {
                                GAManager.LogException("Trello localization - Lost key LabelForTitleDescription for language " + Localization.Instance.SelectedLanguage, true);
                                titleDescription = string.Empty;
                            }
                        }
                    }
                    else if (item.name == LabelForTextDescription)
                    {
                        if (!m_descriptionSet)
                        {
                            yield return StartCoroutine(SendRequest(BaseUrl + "cards/" + card.id + "/checklists/?" + ApiKey + "&" + Token));

                            informations.Remove(0, informations.Length);
                            informations.Append(FormatJson(m_request.text));

                            Debug.LogWarning("SERIALIZATION DEPTH LIMIT 7 REACHED", gameObject);
                            ItemArray trelloCheckLists = JsonUtility.FromJson<ItemArray>(informations.ToString());

                            Item[] checkItems = trelloCheckLists.itemArray.Length > 0 ? trelloCheckLists.itemArray[0].checkItems : new Item[0];
                            string descriptionName = DetectCorrectLanguage(checkItems, "name");
                            // Parsed like the title, and in addition [NEWLINE] becomes two line
                            // breaks and [NEXTLINE] one; for example "English::A[NEWLINE]B" gives
                            // A, a blank line, then B.
                            if (!string.IsNullOrEmpty(descriptionName) && descriptionName.Split(new string[] { "::" }, StringSplitOptions.None).Length > 1)
                                textDescription = descriptionName.Split(new string[] { "::" }, StringSplitOptions.None)[1].Replace("[NEWLINE]", Environment.NewLine + Environment.NewLine).Replace("[NEXTLINE]", Environment.NewLine);
                            else
                            {
                                GAManager.LogException("Trello localization - Lost key LabelForTextDescription for language " + Localization.Instance.SelectedLanguage, true);
                                textDescription = string.Empty;
                            }
                        }
                    }
                    else if (item.name == LabelForName)
                    {
                        string androidPlatformPrefix = Constants.IAP.kPlatformPrefix;
                        foreach (Item androidItem in trelloAttachment.itemArray)
                        {
                            // The store link is the first attachment whose url contains both the
                            // platform prefix and ApplicationPrefix. Its url loses its first 7
                            // characters and then as many characters as ApplicationPrefix has, and
                            // finding it marks the list as showable; without such an attachment
                            // the list is not shown.
                            if (androidItem.url.Contains(androidPlatformPrefix) && androidItem.url.Contains(ApplicationPrefix))
                            {
                                item.url = androidItem.url.Substring(7);
                                item.url = item.url.Substring(ApplicationPrefix.Length);
                                storeLinkArePresent = true;
                                break;
                            }
                        }
                    }
                    else if (item.name == LabelForLanguages)
                    {
                        // Counts attachments up to the first whose url contains the selected
                        // language. Reaching the end means the game lacks that language, so the
                        // list is skipped, its remaining cards are not fetched, and any icon claim
                        // is released.
                        StringBuilder language = new StringBuilder(Localization.Instance.SelectedLanguage.ToString());

                        int langageCount = 0;
                        foreach (var arrayItem in trelloAttachment.itemArray)
                        {
                            if (arrayItem.url.Contains(language.ToString()))
                                break;

                            langageCount++;
                        }

                        if (langageCount == trelloAttachment.itemArray.Length)
                        {
                            if (indexIconList == i)
                            {
                                indexIconList = -1;
                                firstElement = true;
                            }

                            skipThisList = true;
                            break;
                        }
                    }
                    else if (item.name == LabelForIcon)
                    {
                        // Only the first list that reaches an icon card claims the shared icon and
                        // records its index, even when that card has no attachment; later lists
                        // leave url empty, so their icon is dropped.
                        if (firstElement)
                        {
                            if (trelloAttachment.itemArray.Length <= 0)
                            {
                                skipThisList = true;
                            }
                            else
                            {
                                item.url = trelloAttachment.itemArray[0].url;
                            }

                            firstElement = false;
                            indexIconList = i;
                        }
                    }
                    else if (item.name == LabelForThumbnail)
                    {
                        // A missing thumbnail hides the whole list, as a missing banner or package
                        // attachment does.
                        if (trelloAttachment.itemArray.Length <= 0)
                        {
                            skipThisList = true; ;
                        }
                        else
                        {
                            item.url = trelloAttachment.itemArray[0].url;
                        }
                    }
                    // Labels whose branch set no url, such as new, languages and the description
                    // cards, are not passed on.
                    if (string.IsNullOrEmpty(item.url) == false)
                        uiElements.Add(item);

                }//J

                // A list is shown only when a container exists, nothing marked it skipped and a
                // store link was found. Its description texts are promoted to the fields until
                // both are non-null, after which m_descriptionSet stops further checklist
                // requests.
                if (m_container != null && skipThisList == false && storeLinkArePresent)
                {
                    if (!m_descriptionSet)
                    {
                        if (titleDescription != null)
                            m_titleDescription = titleDescription;
                        if (textDescription != null)
                            m_textDescription = textDescription;

                        if (m_titleDescription != null && m_textDescription != null)
                            m_descriptionSet = true;
                    }

                    // Lists are built one at a time: the next list is requested only after this
                    // card has been placed.
                    yield return StartCoroutine(GeneratePanel(uiElements));
                }


            }//I

            // A final reorder runs once every list has been processed.
            if (m_container != null)
				m_container.OrderGridLayout();

            yield return null;
        }

        #endregion

        #region Public functions

        /// <summary>
        /// This function permit to set callback to know when another game is added on the list
        /// </summary>
        /// <param name="callback"> The callback to fill </param>
        public void SetOnOtherGameInstancied(Action<GameObject> callback)
        {
            // Replaces any earlier callback instead of adding to it. Each card built so far is
            // passed to it once and the buffer is then cleared, so a later call receives only the
            // cards built since.
            OnOtherGameInstancied = callback;
            if (OnOtherGameInstancied != null)
            {
                int temporaryListCount = m_otherGameList.Count;
                for (int j = 0; j < temporaryListCount; j++)
                {
                    OnOtherGameInstancied(m_otherGameList[j]);
                }
                m_otherGameList.Clear();
            }
        }

        #endregion

        #region Serializable classes

        /// <summary>
        /// Necessary serializable structure to store Trello informations
        /// </summary>
        [Serializable]
        struct Item
        {
            /// <summary>
            /// One shape serves every Trello reply: lists and cards use id and name, attachments
            /// use url and name, and checklists carry their entries in checkItems; JsonUtility
            /// ignores JSON fields that have no match here.
            /// </summary>
            public string id;
            public string url;
            public string name;
            public Item[] checkItems;
        }
        
        /// <summary>
        /// Necesarry serializable item containing filled information about this structure
        /// </summary>
        [Serializable]
        private class ItemArray
        {
            /// <summary>
            /// Filled from the wrapper key added by FormatJson, so the field name must stay
            /// itemArray.
            /// </summary>
            public Item[] itemArray;
        }

        #endregion
    }
}
