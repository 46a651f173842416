/*
 * Decides whether a promotional sale applies to this device and dresses the full-version purchase
 * canvas for it. Once system info is initialized, GetSalesRemoteData loads a tab-separated sales
 * table, either from cached text or over the web with retries on network errors, and imports
 * remote localization. CalculateIfRegionIsInSales then picks the first sale whose dates contain
 * the local date and whose region list is empty or holds the local region. A chosen sale's ID goes
 * to PlayerPrefs, its images and colour are applied to the canvas held by IAPPurchaserRoadworks,
 * and onSalesCallback then shows that canvas a limited number of times per promotion. For premium
 * users the component destroys itself in Start.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.UI;
using Polyglot;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using ELLEDEX;

namespace CR.Managers
{
    public class XMLSerializationManager : Singleton<XMLSerializationManager>
    {
        /// <summary>
        /// Parsed sales table, replaced by SetSalesData and filled by LoadFromTsvVerticalFromText;
        /// once a sale is found it is emptied and set to null.
        /// </summary>
        [SerializeField] SalesData salesData;

        [Header("Loaded Data")]
        public Sprite imageSalesSprite;
        public Texture2D patternImage;
        public bool SpecialTitleText;
        public bool SpecialDescriptionText;

        /// <summary>
        /// Static, so subscriptions outlive any one instance; SetCanvasToSales invokes it with the
        /// chosen sale after the canvas is set, and Start subscribes
        /// ShowCanvasIfInPromotionAndNotYetShowed.
        /// </summary>
        public static Action<LocalizedSalesData> onSalesCallback;

        [Header("Options")]
        public int numberOfTimesToShowPromo = 3;

        private GetCurrentSystemInfo sysInfo;

        /// <summary>
        /// Raw text of the last successful download; when it is not empty, GetSalesRemoteData
        /// parses it instead of downloading again.
        /// </summary>
        private string tsvAsText = string.Empty;

        //can control when the thing gets loaded
        private bool backgroundImageLoaded = false;
        /// <summary>
        /// Together with backgroundImageLoaded and salesCanvasInfoLoaded these form IsCanvasInit,
        /// which ShowCanvasCoroutine waits on; the image flags are also set when parsing fails, so
        /// a bad image does not hold the wait until it times out.
        /// </summary>
        private bool specialSalesImageLoaded = false;
        private bool salesCanvasInfoLoaded = false;

        private bool inSales = false;
        /// <summary>
        /// Allows one automatic showing attempt per session, whatever the stored count says.
        /// </summary>
        private bool promotionShowedWhileSession = false;
        /// <summary>
        /// Set on every exit of CalculateIfRegionIsInSales; OnSceneLoaded uses it to choose between
        /// reloading the data and reapplying the canvas.
        /// </summary>
        private bool salesCalculated;

        [Header("Current Sales Data: ")]
        [SerializeField] private LocalizedSalesData currentSales;

        /// <summary>
        /// Set once the table has been evaluated, or a downloaded table failed to parse; after that
        /// ReloadSalesData starts no more downloads.
        /// </summary>
        private bool fullyCalculated;

        //variables referred to the suscription to callback activation
        public event Action dataLoadedCallback;

        //getters
        public bool InSales => inSales;
        public bool SalesCalculated => salesCalculated; //we are not in sales but the verification has already been done
        public bool IsCanvasInit => backgroundImageLoaded && specialSalesImageLoaded && salesCanvasInfoLoaded;
        public LocalizedSalesData CurrentSalesData => currentSales;


        public UnityEngine.UI.Text textDebug;

        //Methods

        protected override void OnAwake()
        {
            fullyCalculated = false;
        }

        private void DebugText(string text)
        {
        }

        public void Start()
        {
            DebugText("start localization");

            //initialize if it is a premium user
            if (DataRoadworks.IsPremiumUser)
            {
                // Only this component is removed.
                Destroy(this);
                return;
            }

            DebugText("not a premium user");

            #region sales TSV formatted read and load system
            tsvAsText = string.Empty;

            // A child GetCurrentSystemInfo is reused, or one is created under this object; its
            // dates and region drive the sales check.
            sysInfo = GetComponentInChildren<GetCurrentSystemInfo>();
            if (sysInfo == null)
            {
                sysInfo = new GameObject("Locale System Info").AddComponent<GetCurrentSystemInfo>();
                sysInfo.transform.parent = this.transform;
            }

            // Loading has to wait for system info, because the dates and region come from it.
            if (sysInfo.Initialized)
            {
                ReloadSalesData();
            }
            else
            {
                sysInfo.InitCallback += ReloadSalesData;
            }

            // Subscribes to the static callback, so the canvas is shown once the sale canvas has
            // been set up.
            onSalesCallback += ShowCanvasIfInPromotionAndNotYetShowed;
            DebugText("added callback when sales finished calculation if in sales, ShowCanvasIfInPromotionAndNotYetShowed()");

            #endregion

        }

        void OnDestroy()
        {
        }

        public void ReloadSalesData()
        {
            //if the user is a premium user do not listen to anything
            if (DataRoadworks.IsPremiumUser) return;

            // A running download does not set fullyCalculated until it finishes, so calls made
            // before then can each start another coroutine.
            if (!fullyCalculated)
            {
                StartCoroutine(GetSalesRemoteData());
            }
        }

        public SalesData GetSalesData()
        {
            return salesData;
        }

        public LocalizedSalesData GetSalesDataAt(int index)
        {
            // The index must be inside the table, and the table must not yet have been cleared by
            // a successful sales check.
            return salesData.sales[index];
        }

        public void CalculateIfRegionIsInSales()
        {

            // Results are reset first, and salesCalculated ends up true on every return path.
            inSales = false;
            currentSales = null;
            DebugText("calculating if in sales");

            // Missing system info or an empty table gives no sale, but it still counts as
            // calculated.
            if (sysInfo == null || !sysInfo.Initialized || salesData == null || salesData.sales == null || salesData.sales.Count == 0)
            {
                DebugText("something went wrong while checking some verifications and we returned");
                inSales = false;
                salesCalculated = true;
                return;
            }

            //if we are not in a promotin tie the date of the device to the date of the server and clear the sales
            if (sysInfo.useRemoteData && !DateIsBetweenRange(sysInfo.localDateTime, sysInfo.remoteDateTime.AddDays(-2), sysInfo.remoteDateTime.AddDays(2)))  //if the local date changed the user knows the sale and changes the day
            {
                if (DebugManager.logInternet)
                {
                    Debug.Log("the user changed the day in their device. Not offering sales...");
                }
                DebugText("the user changed the day in their device. Not offering sales...");

                // With remote time in use, a local clock more than two days from server time
                // disables sales: a device three days ahead of the server gets none.
                inSales = false;
                salesCalculated = true;
                currentSales = null;
                return;
            }

            DebugText("adding possible sales");
            DebugText("system local date time is :" + sysInfo.localDateTime.ToShortDateString());
            DebugText("we are in china :" + sysInfo.IsInChina());

            // Table order matters: the first in-range sale that is global, or whose region list
            // matches, wins and ends the loop.
            for (int i = 0; i < salesData.sales.Count; i++)
            {
                DebugText("checking sales: " + salesData.sales[i].name + ". Range: " + salesData.sales[i].startingDate + " to " + salesData.sales[i].endingDate);
                // Dates are parsed with Convert.ToDateTime under the current culture, and both
                // ends of the range are inclusive.
                if (DateIsBetweenRange(sysInfo.localDateTime, Convert.ToDateTime(salesData.sales[i].startingDate), Convert.ToDateTime(salesData.sales[i].endingDate)))
                {
                    DebugText("sales is in date range: " + salesData.sales[i].name);
                    if (string.IsNullOrEmpty(salesData.sales[i].regionID))
                    {
                        DebugText("global sales found in possible sales for same days: " + salesData.sales[i].name);

                        SetCurrentSales(salesData.sales[i]);
                        break;
                    }

                    else
                    {
                        // The region list is comma-separated with whitespace stripped, so " ES, FR
                        // " yields "ES" and "FR"; matching against localRegion is exact and
                        // case-sensitive.
                        string[] regionID = salesData.sales[i].regionID.Split(',');
                        for (int j = 0; j < regionID.Length; j++)
                        {
                            regionID[j] = System.Text.RegularExpressions.Regex.Replace(regionID[j], @"\s+", string.Empty);

                            if (regionID[j].Equals(sysInfo.localRegion))
                            {
                                DebugText("local sales found in same days for " + sysInfo.localRegion);
                                Debug.Log("sales: local region in system is " + sysInfo.localRegion);

                                SetCurrentSales(salesData.sales[i]);

                                break;
                            }
                        }
                        // Leaves the outer loop once the inner loop has matched a region.
                        if (currentSales != null)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    DebugText("sales not in range: " + salesData.sales[i].name);
                }
            }

            if (currentSales == null)
            {
                DebugText("conclusion: not in sales");

                inSales = false;
                salesCalculated = true;
            }
            else
            {
                inSales = true;


                DebugText("WE ARE IN SALES " + currentSales.name + ". Starting to set canvas!");

                // The canvas is set up in a coroutine that fires onSalesCallback when done; the
                // table is then emptied and dropped, leaving currentSales as the only sale kept.
                // Clear empties the same list object that SetSalesData took from its argument.
                StartCoroutine(SetCanvasToSales(XMLSerializationManager.onSalesCallback));
                salesCalculated = true;
                salesData.sales.Clear();
                salesData = null;
            }
        }

        public void SetSalesData(SalesData data)
        {
            // The new SalesData ends up holding data.sales itself, not a copy of the list.
            salesData = new SalesData();
            if (salesData.sales == null)
            {
                salesData.sales = new List<LocalizedSalesData>();
            }
            salesData.sales = data.sales;
        }

        /// <summary>
        /// The current promotion ID is stored; if it differs from the last one seen, for example
        /// last 4 and now 5, the showing count starts again from 0.
        /// </summary>
        private void SetCurrentSales(LocalizedSalesData salesToSet)
        {
            //create event and promotionID
            PlayerPrefs.SetInt("current_promotion_ID", salesToSet.promotionID);

            //if it is a new promotion, set the number of times to show it to 0 again
            if (PlayerPrefs.GetInt("last_promotion_ID", 0) != PlayerPrefs.GetInt("current_promotion_ID"))
            {
                PlayerPrefs.SetInt("promotion_times_showed", 0);
                PlayerPrefs.SetInt("last_promotion_ID", salesToSet.promotionID);
            }

            currentSales = salesToSet;

            if (textDebug)
            {
                string ret = Environment.NewLine;
                string text = currentSales.name + ret + currentSales.startingDate + ret + currentSales.endingDate + ret;
                DebugText(text);
            }
        }

        //PRESS TO GET FULL VERSION
        public void SetCanvasValuesToCurrentSales(GetFullVersionCanvasOptionsCR options = null)
        {
            if (currentSales != null)
            {
                if (options == null)
                {
                    SetCanvasValuesToSales(currentSales);
                }
                else
                {
                    SetCanvasValuesToSales(currentSales, options);
                }
            }
        }

        public void ShowCanvasIfInPromotionAndNotYetShowed(LocalizedSalesData data)
        {

            DebugText("showing canvas automatically");
            // In the first 8 seconds of real time, or with at most one scene loaded, the showing
            // is delayed 4 seconds through the coroutine; otherwise it runs at once.
            if (Time.realtimeSinceStartup < 8f || SceneManager.sceneCount <= 1)
            {
                StartCoroutine(ShowCanvasIfInPromotionAndNotYetShowedCR(data));
            }
            else
            {
                ShowCanvasIfInPromotionAndNotYetShowedInternal(data);
            }
        }

        /// <summary>
        /// Needs sysInfo, so Start must have run first. Before any result, it reloads or
        /// resubscribes, removing before adding so the handler is not subscribed twice. After a
        /// result, it reapplies an active sale to the current canvas.
        /// </summary>
        public void OnSceneLoaded()
        {
            if (!salesCalculated)
            {
                if (sysInfo.Initialized)
                {
                    ReloadSalesData();
                }
                else
                {
                    sysInfo.InitCallback -= ReloadSalesData;
                    sysInfo.InitCallback += ReloadSalesData;
                }
            }
            else
            {
                //set canvas regardless of if it is in sales or not
                if (currentSales != null && InSales)
                {
                    if (UIManager.GetFullVersionTools != null)
                    {
                        SetCanvasValuesToSales(currentSales);
                    }
                }
            }
        }

        /// <summary>
        /// Works on the canvas of IAPPurchaserRoadworks, which must exist with CanvasOptions set.
        /// Each image download is awaited in turn, then the colour is applied and the callback
        /// fires.
        /// </summary>
        IEnumerator SetCanvasToSales(Action<LocalizedSalesData> callback)
        {

            Debug.Log("started set canvas to sales coroutine");

            DebugText("started set canvas to sales coroutine");

            // The current sale is read into a local before the waits start.
            LocalizedSalesData data = currentSales;

            if (data == null)
            {
                Debug.Log("No sales found");
                DebugText("No sales found");
                yield break;
            }

            if (!string.IsNullOrEmpty(data.specialImageLink))
            {
                yield return GetImageSalesSprite(IAPPurchaserRoadworks.Instance.CanvasOptions.salesImage, data.specialImageLink);
            }

            if (!string.IsNullOrEmpty(data.backgroundImageLink))
            {
                yield return GetPatternImage(IAPPurchaserRoadworks.Instance.CanvasOptions.backgroundImage, data.backgroundImageLink);
            }

            // Accepts HTML-style strings such as "#FF8800" or a colour name; a value that cannot
            // be parsed leaves the colours unchanged.
            if (data.colorCode != null && data.colorCode != "")
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(data.colorCode, out color))
                {
                    IAPPurchaserRoadworks.Instance.CanvasOptions.backgroundColor.color = color;
                    IAPPurchaserRoadworks.Instance.CanvasOptions.buyButtonImage.color = color;
                }
                else
                {
                    Debug.Log("color parse not possible");
                }
            }
            else
            {
                Debug.Log("no color changes detected");
            }

            // InitUI runs last, after the callback and after the images and colour are in place.
            salesCanvasInfoLoaded = true;

            if (callback != null)
            {
                callback(currentSales);
                DebugText("staring callback after finishing canvas setting to sales");
            }
            else
            {
                DebugText("no callback after setting canvas to sales");
            }

            //set values to the sales gotten from the remote
            if (IAPPurchaserRoadworks.Instance != null)
            {
                IAPPurchaserRoadworks.Instance.CanvasOptions.InitUI();
            }
        }

        /// <summary>
        /// Images and colour go to the given options, while InitUI still runs on the canvas of
        /// IAPPurchaserRoadworks. Its only caller passes a non-null options.
        /// </summary>
        private void SetCanvasValuesToSales(LocalizedSalesData data, GetFullVersionCanvasOptionsCR options = null)
        {
            IAPPurchaserRoadworks.Instance.CanvasOptions.InitUI();

            if (!string.IsNullOrEmpty(data.specialImageLink))
            {
                StartCoroutine(GetImageSalesSprite(options.salesImage, data.specialImageLink));
            }

            if (!string.IsNullOrEmpty(data.backgroundImageLink))
            {
                StartCoroutine(GetPatternImage(options.backgroundImage, data.backgroundImageLink));
            }

            if (data.colorCode != null && data.colorCode != "")
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(data.colorCode, out color))
                {
                    options.backgroundColor.color = color;
                    options.buyButtonImage.color = color;
                }
                else
                {
                    Debug.Log("color parse not possible");
                }
            }
            else
            {
                Debug.Log("no color changes detected");
            }

            salesCanvasInfoLoaded = true;

        }

        /// <summary>
        /// Unlike the overload above, downloads start without checking the links, and the colour
        /// also tints subtitleImage.
        /// </summary>
        private void SetCanvasValuesToSales(LocalizedSalesData data)
        {
            IAPPurchaserRoadworks.Instance.CanvasOptions.InitUI();

            StartCoroutine(GetImageSalesSprite(IAPPurchaserRoadworks.Instance.CanvasOptions.salesImage, data.specialImageLink));
            StartCoroutine(GetPatternImage(IAPPurchaserRoadworks.Instance.CanvasOptions.backgroundImage, data.backgroundImageLink));

            if (data.colorCode != null && data.colorCode != "")
            {
                Color color;
                if (ColorUtility.TryParseHtmlString(data.colorCode, out color))
                {
                    IAPPurchaserRoadworks.Instance.CanvasOptions.backgroundColor.color = color;
                    IAPPurchaserRoadworks.Instance.CanvasOptions.buyButtonImage.color = color;
                    IAPPurchaserRoadworks.Instance.CanvasOptions.subtitleImage.color = color;
                }
                else
                {
                    Debug.Log("color parse not possible");
                }
            }
            else
            {
                Debug.Log("no color changes detected");
            }

            salesCanvasInfoLoaded = true;
        }

        /// <summary>
        /// Both ends are inclusive; an end date parsed without a time is midnight, so later that
        /// same day falls outside the range.
        /// </summary>
        private bool DateIsBetweenRange(DateTime dateToCheck, DateTime startDate, DateTime endDate)
        {
            return dateToCheck >= startDate && dateToCheck <= endDate;
        }

        //all from sales menu
        private void ShowCanvasIfInPromotionAndNotYetShowedInternal(LocalizedSalesData data)
        {
            // The session flag is set even when the stored count is already used up, so no second
            // attempt is made.
            if (promotionShowedWhileSession) return;

            if (PlayerPrefs.GetInt("promotion_times_showed", 0) < numberOfTimesToShowPromo)
            {
                StartCoroutine(ShowCanvasCoroutine());
            }

            promotionShowedWhileSession = true;
        }

        private IEnumerator ShowCanvasIfInPromotionAndNotYetShowedCR(LocalizedSalesData data)
        {
            //showing ad when switching too much between several apps makes the user lose focus in the app and could be interpreted as an accident
            yield return new WaitForSeconds(4f);
            ShowCanvasIfInPromotionAndNotYetShowedInternal(data);
        }

        //// processes
        //get online sales
        private IEnumerator GetSalesRemoteData()
        {
            // Cached text is tried first; a download is made when there is no cache or the cached
            // text fails to parse.
            DebugText("started reading data");
            if (tsvAsText != string.Empty)
            {
                DebugText("data is in local");
                try
                {
                    // Lines are split on Environment.NewLine, so the table's line endings must
                    // match the platform's for the rows to separate.
                    string[] lines = tsvAsText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                    salesData.LoadFromTsvVerticalFromText(lines);
                    if (salesData != null)
                    {
                        if (dataLoadedCallback != null)
                        {
                            dataLoadedCallback();
                        }

                        CalculateIfRegionIsInSales();
                        fullyCalculated = true;
                        yield break;
                    }
                }
                catch
                {
                    DebugText("could not format from local, trying from remote: https://content.example/roadworks/sales.tsv");
                }
            }

            UnityWebRequest www = UnityWebRequest.Get("https://content.example/roadworks/sales.tsv");

            yield return www.SendWebRequest();

            WaitForSeconds wfs = new WaitForSeconds(1.5f);
            int numberOfSeconds = 0;
            // Only network errors are retried, up to 4 more times 1.5 seconds apart; an HTTP error
            // is not retried.
            while (www.isNetworkError && numberOfSeconds < 4)
            {
                DebugText(www.error);
                Debug.Log(www.error);
                www.Dispose();
                yield return wfs;
                numberOfSeconds++;
                www = UnityWebRequest.Get("https://content.example/roadworks/sales.tsv");
                yield return www.SendWebRequest();
            }

            if (www.isNetworkError || www.isHttpError)
            {
                DebugText(www.error);
                Debug.Log(www.error);
                www.Dispose();
            }
            else
            {
                // The raw text is cached before parsing, so a later call can parse it without a
                // download.
                tsvAsText = www.downloadHandler.text;

                string[] lines = www.downloadHandler.text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                www.Dispose();


                // lines[0] is the table's first row.
                DebugText("Sales found: " + lines[0]);

                try
                {
                    salesData.LoadFromTsvVerticalFromText(lines);
                }
                catch
                {
                    // A failed parse still sets fullyCalculated; the steps below run only if
                    // salesData is not null.
                    Debug.Log("could not format https://content.example/roadworks/sales.tsv to SalesData");
                    fullyCalculated = true;
                }


                if (salesData != null)
                {
                    if (dataLoadedCallback != null)
                    {
                        dataLoadedCallback();

                    }

                    // Localization is awaited before the sales check runs.
                    yield return AddRemoteLocalization();
                    CalculateIfRegionIsInSales();
                    fullyCalculated = true;
                }
            }
        }

        private IEnumerator AddRemoteLocalization()
        {
            UnityWebRequest www = UnityWebRequest.Get("https://content.example/roadworks/localization_remote.tsv");

            yield return www.SendWebRequest();

            WaitForSeconds wfs = new WaitForSeconds(0.5f);
            int numberOfSeconds = 0;
            // Network errors get up to 3 retries 0.5 seconds apart; on failure the sales check
            // still goes ahead without remote texts.
            while (www.isNetworkError && numberOfSeconds < 3)
            {
                Debug.Log(www.error);
                www.Dispose();
                yield return wfs;
                numberOfSeconds++;
                www = UnityWebRequest.Get("https://content.example/roadworks/localization_remote.tsv");
                yield return www.SendWebRequest();
            }

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                www.Dispose();
                yield break;
            }
            else
            {
                LocalizationImporter.ImportTextFile(www.downloadHandler.text, LocalizationAssetFormat.TSV_Vertical);
                www.Dispose();
                // Refresh runs after the import.
                LocalizationImporter.Refresh();
            }
        }

        /// <summary>
        /// Waits for IsCanvasInit with checks 0.5 seconds apart; after the 11th wait, about 5.5
        /// seconds, it gives up without showing the canvas.
        /// </summary>
        private IEnumerator ShowCanvasCoroutine()
        {
            if (UIManager.GetFullVersionTools != null)
            {
                WaitForSeconds wfs = new WaitForSeconds(.5f);
                int count = 0;
                while (!IsCanvasInit)
                {
                    yield return wfs;
                    count++;
                    if (count > 10)
                    {
                        yield break;
                    }
                }

                try
                {
                    UIManager.GetFullVersionTools.Open(false, UIManager.CanvasTween.fromTop, 1000f);
                    // The count goes up only when Open did not throw.
                    int numberOfTimesShowed = PlayerPrefs.GetInt("promotion_times_showed", 0) + 1;
                    PlayerPrefs.SetInt("promotion_times_showed", numberOfTimesShowed);
                }
                catch
                {
                    Debug.Log("if we are here we could have some problems with the colliders in the scene");

                    this.gameObject.SetActive(true);
                }
            }
            else
            {
                Debug.Log("CAAANVAS OPTIONS DETECTED AS NULL!");
                yield break;
            }
        }

        ///   Images
        /// load sprite from web
        private IEnumerator GetImageSalesSprite(Image image, string url)
        {
            // A cached sprite is reused whatever url is passed.
            if (imageSalesSprite != null)
            {
                image.sprite = imageSalesSprite;
                image.preserveAspect = true;
                image.enabled = true;
                yield return null;
            }
            else
            {
                WWW www = new WWW(url);
                yield return www;

                int iteration = 0;

                Sprite sprite = null;

                try
                {
                    // The sprite covers the whole downloaded texture and has a centred pivot.
                    sprite = Sprite.Create(www.texture, new Rect(0.0f, 0.0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                }
                catch
                {
                    sprite = null;
                    Debug.Log("format not correct");
                    specialSalesImageLoaded = true;
                }

                // Retries by waiting on the same request again rather than sending a new one; a
                // failed Sprite.Create sets iteration past the limit to end the loop.
                while (iteration < 10 && imageSalesSprite == null)
                {
                    if (sprite != null)
                    {
                        Debug.Log("we have the good star image!");
                        image.sprite = sprite;
                        image.preserveAspect = true;
                        image.enabled = true;
                        imageSalesSprite = sprite;
                        specialSalesImageLoaded = true;
                    }
                    else
                    {
                        yield return www;

                        try
                        {
                            sprite = Sprite.Create(www.texture, new Rect(0.0f, 0.0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                        }
                        catch
                        {
                            sprite = null;
                            Debug.Log("format not correct");
                            iteration = 11;
                            specialSalesImageLoaded = true;
                        }

                    }
                }
            }
        }

        /// load image from web
        private IEnumerator GetPatternImage(RawImage rawImage, string url)
        {
            // A cached texture is reused whatever url is passed.
            if (patternImage != null)
            {
                rawImage.texture = patternImage;
                rawImage.enabled = true;
                yield return null;
            }
            else
            {
                WWW www = new WWW(url);
                yield return www;

                int iteration = 0;

                Texture2D texture = null;

                try
                {
                    texture = www.texture;
                }
                catch
                {
                    texture = null;
                    Debug.Log("format not correct");
                    backgroundImageLoaded = true;
                }

                // Up to 10 rounds; each one without a texture waits on the same request again, and
                // a thrown error sets iteration past the limit.
                while (patternImage == null && iteration < 10)
                {
                    if (texture != null)
                    {
                        Debug.Log("we have the good image!");
                        rawImage.texture = texture;
                        rawImage.enabled = true;
                        patternImage = texture;
                        backgroundImageLoaded = true;
                    }
                    else
                    {
                        Debug.Log("texture not retrieved, trying again");
                        yield return www;

                        try
                        {
                            texture = www.texture;
                        }
                        catch
                        {
                            texture = null;
                            Debug.Log("format not correct");
                            iteration = 11;
                            backgroundImageLoaded = true;
                        }
                    }

                    iteration++;
                }
            }
        }
    }
}
