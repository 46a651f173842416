/*
 * Decides whether the device qualifies for a sales promotion and, if it does, restyles and shows a
 * purchase canvas. Start finds or creates a GetCurrentSystemInfo child and waits for its Init
 * before ReloadSalesData fetches the promotion XML. CalculateIfRegionIsInSales matches that XML
 * against store currency, region and language, then checks it against the local and remote dates.
 * A match raises the static onSalesCallback, which applies texts, colors and two image downloads
 * to the canvas. At most once per session, it also starts a coroutine that waits for all three
 * canvas flags before showing the panel. PlayerPrefs keys track the active promotion and its show
 * count across sessions, and SalesData and LocalizedSalesData map the XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Xml;
using System.Xml.Serialization;

public class XMLSerializationManager : Singleton<XMLSerializationManager>
{
    public GetFullVersionCanvasOptions canvasOptions;

    public Sprite imageSalesSprite;
    public Texture2D patternImage;
    public bool SpecialTitleText;
    public bool SpecialDescriptionText;

    public static Action<LocalizedSalesData> onSalesCallback;

    [SerializeField]
    private SalesData salesData;
    private GetCurrentSystemInfo sysInfo;

    private bool backgroundImageLoaded = false;
    private bool specialSalesImageLoaded = false;
    private bool salesCanvasInfoLoaded = false;

    private bool inSales;
    public bool InSales
    {
        get
        {
            return inSales;
        }
    }

    /// <summary>
    /// PlayerPrefs keys: the promotion matched now, the last promotion whose show count was reset,
    /// and how many times that promotion's canvas has been shown.
    /// </summary>
    public const string current_promotion_ID = "current_promotion_ID";
    public const string last_promotion_ID = "last_promotion_ID";
    public const string promotion_times_showed = "promotion_times_showed";
    public int numberOfTimesToShowPromo = 3;                             //NUMBER OF TIMES TO SHOW PROMO PER PROMOTION
    /// <summary>
    /// Set by the first ShowCanvasIfInPromotion of the session, whether or not the canvas was
    /// shown, so later matches in the same session skip showing it.
    /// </summary>
    private bool promotionShowedWhileSession;

    private bool salesCalculated;
    public bool SalesCalculated
    {
        get
        {
            return salesCalculated;
        }
    }

    private LocalizedSalesData currentSale;

    public event Action dataLoadedCallback;

    /// <summary>
    /// Holds the last downloaded XML. GetSalesRemoteData reuses it so that reloads after a scene
    /// change skip the network when the text still parses.
    /// </summary>
    private string xmlAsText = string.Empty;

    private Action afterSceneLoadHandler;

    public bool IsCanvasInit
    {
        get
        {
            return (backgroundImageLoaded && specialSalesImageLoaded && salesCanvasInfoLoaded);
        }
    }

    /// <summary>
    /// Subscribes a scene-load handler that finds the canvas again and reloads data, so each new
    /// scene is re-evaluated. Sales data loads now if system info is already ready, otherwise on
    /// its InitCallback.
    /// </summary>
    public void Start()
    {
        xmlAsText = string.Empty;

        if (canvasOptions == null)
        {
            canvasOptions = FindObjectOfType<GetFullVersionCanvasOptions>();
        }

        afterSceneLoadHandler = () =>
        {
            if (canvasOptions == null)
            {
                canvasOptions = FindObjectOfType<GetFullVersionCanvasOptions>();
            }

            ReloadSalesData();
        };
        CCScenesManager.AfterSceneLoad += afterSceneLoadHandler;

        sysInfo = GetComponentInChildren<GetCurrentSystemInfo>();
        if (sysInfo == null)
        {
            sysInfo = new GameObject("Locale System Info").AddComponent<GetCurrentSystemInfo>();
            sysInfo.transform.parent = transform;
        }


        if (sysInfo.Init)
        {
            ReloadSalesData();
        }
        else
        {
            sysInfo.InitCallback += ReloadSalesData;
        }

        // onSalesCallback is static, so these handlers are shared across instances. Binding a
        // method group to Action<LocalizedSalesData> selects the one-parameter
        // SetCanvasValuesToSales overload.
        onSalesCallback += SetCanvasValuesToSales;
        onSalesCallback += ShowCanvasIfInPromotion;
    }

    private void OnDestroy()
    {
        if (afterSceneLoadHandler != null)
        {
            CCScenesManager.AfterSceneLoad -= afterSceneLoadHandler;
        }
    }

    /// <summary>
    /// Premium users never load sales data, so salesCalculated stays false and no promotion is
    /// offered.
    /// </summary>
    public void ReloadSalesData()
    {
        if (SaveParams.IsPremiumUser)
        {
            return;
        }

        StartCoroutine(GetSalesRemoteData());
    }

    public SalesData GetSalesData()
    {
        return salesData;
    }

    /// <summary>
    /// Indexes the list directly, so an index outside it throws ArgumentOutOfRangeException.
    /// </summary>
    public LocalizedSalesData GetSalesDataAt(int index)
    {
        return salesData.sales[index];
    }

    /// <summary>
    /// Every exit sets salesCalculated. inSales ends true only when a matching sale passes both
    /// date checks.
    /// </summary>
    public void CalculateIfRegionIsInSales()
    {
        inSales = false;
        currentSale = null;

        // Init implies the remote time was obtained, which the clock check below relies on.
        // IsOnline makes a blocking request on the calling thread.
        if (sysInfo == null || sysInfo.Init == false || IsOnline() == false || salesData == null || salesData.sales == null || salesData.sales.Count == 0)
        {
            inSales = false;
            salesCalculated = true;
            return;
        }

        string foundStarDate = string.Empty;
        string foundEndingDate = string.Empty;
        string foundRegion = string.Empty;
        string foundLanguage = string.Empty;

        // The first matching entry in list order wins. An entry matches when its currency is empty
        // or equals the store currency, its region equals the device region, and it either lists
        // no language codes (any language) or lists the device language.
        for (int i = 0; i < salesData.sales.Count; i++)
        {
            if (salesData.sales[i].currency == string.Empty || (salesData.sales[i].currency != string.Empty && salesData.sales[i].currency.Equals(sysInfo.storeCurrency)))
            {
                if (salesData.sales[i].regionID.Equals(sysInfo.localRegion))
                {
                    if (salesData.sales[i].languageIDs.Count == 0)
                    {
                        foundRegion = salesData.sales[i].regionID;

                        // When the matched promotion differs from the last one recorded, its show
                        // count restarts at zero. For example, last 4 and matched 5 resets the
                        // count and records 5. Keys that are absent read as 0.
                        PlayerPrefs.SetInt(current_promotion_ID, salesData.sales[i].promotionID);

                        if (PlayerPrefs.GetInt(last_promotion_ID) != PlayerPrefs.GetInt(current_promotion_ID))
                        {
                            PlayerPrefs.SetInt(promotion_times_showed, 0);
                            PlayerPrefs.SetInt(last_promotion_ID, salesData.sales[i].promotionID);
                        }

                        foundStarDate = salesData.sales[i].startingDate;
                        foundEndingDate = salesData.sales[i].endingDate;

                        currentSale = salesData.sales[i];

                        break;
                    }

                    for (int x = 0; x < salesData.sales[i].languageIDs.Count; x++)
                    {
                        if (salesData.sales[i].languageIDs[x].Equals(sysInfo.localLanguage))
                        {
                            foundLanguage = salesData.sales[i].languageIDs[x];
                            foundRegion = salesData.sales[i].regionID;

                            PlayerPrefs.SetInt(current_promotion_ID, salesData.sales[i].promotionID);

                            if (PlayerPrefs.GetInt(last_promotion_ID) != PlayerPrefs.GetInt(current_promotion_ID))
                            {
                                PlayerPrefs.SetInt(promotion_times_showed, 0);
                                PlayerPrefs.SetInt(last_promotion_ID, salesData.sales[i].promotionID);
                            }

                            foundStarDate = salesData.sales[i].startingDate;
                            foundEndingDate = salesData.sales[i].endingDate;

                            currentSale = salesData.sales[i];

                            break;
                        }
                    }
                    // Leaves the outer loop once a language match has set currentSale; otherwise
                    // the search moves on to the next entry.
                    if (currentSale != null)
                    {
                        break;
                    }
                }
            }
        }

        // A match with an empty start or end date is treated as no match.
        if (foundRegion == string.Empty || foundStarDate == string.Empty || foundEndingDate == string.Empty)
        {
            Debug.Log("no matches in region and possible languages");
            inSales = false;
            salesCalculated = true;
            currentSale = null;
            return;
        }
        else
        {
            Debug.LogFormat("Region: {0} || Language: {1}", foundRegion, foundLanguage);
        }

        // Dates are parsed with Convert.ToDateTime, so the XML date text must fit the device's
        // current culture. A date with no time part parses as midnight.
        Debug.LogFormat("Sales found from {0} to {1}. Current day is {2}. We are on sales: {3}", foundStarDate, foundEndingDate, sysInfo.remoteDateTime.ToString(), DateIsBetweenRange(sysInfo.localDateTime, Convert.ToDateTime(foundStarDate), Convert.ToDateTime(foundEndingDate)));

        // Rejects the sale when the device clock is more than two days from the remote time. For
        // example, a device clock three days ahead fails and one day ahead passes.
        if (!DateIsBetweenRange(sysInfo.localDateTime, sysInfo.remoteDateTime.AddDays(-2), sysInfo.remoteDateTime.AddDays(2)))
        {
            Debug.Log("the user changed the day in their device. Not offering sales...");
            inSales = false;
            salesCalculated = true;
            currentSale = null;
            return;
        }

        // Both bounds are inclusive. onSalesCallback runs before salesCalculated is set, so its
        // handlers still see SalesCalculated as false.
        if (DateIsBetweenRange(sysInfo.localDateTime, Convert.ToDateTime(foundStarDate), Convert.ToDateTime(foundEndingDate)))
        {
            Debug.Log("sales is in date range");
            inSales = true;
            if (onSalesCallback != null)
            {
                onSalesCallback(currentSale);
            }
            salesCalculated = true;
            return;
        }
        else 
        {
            Debug.Log("current day is not in range");
            inSales = false;
            salesCalculated = true;
            currentSale = null;
        }
    }

    /// <summary>
    /// The resulting list is the caller's own list object, so later changes to data.sales show up
    /// here.
    /// </summary>
    public void SetSalesData(SalesData data)
    {
        salesData = new SalesData();

        if (salesData.sales == null)
        {
            salesData.sales = new List<LocalizedSalesData>();
        }

        salesData.sales = data.sales;
    }

    /// <summary>
    /// Does nothing when no sale is current. A null options argument falls back to canvasOptions.
    /// </summary>
    public void SetCanvasValuesToCurrentSales(GetFullVersionCanvasOptions options = null)
    {
        if (currentSale != null)
        {
            SetCanvasValuesToSales(currentSale, options);
        }
    }

    /// <summary>
    /// Before the first calculation, this starts loading, either now or once system info is ready.
    /// After that it only reapplies the current sale to the new scene's canvas.
    /// </summary>
    public void OnSceneLoaded()
    {
        if (salesCalculated == false)
        {
            if (sysInfo.Init)
            {
                ReloadSalesData();
            }
            else
            {
                sysInfo.InitCallback += ReloadSalesData;
            }
        }
        else
        {
            if (currentSale != null && InSales)
            {
                SetCanvasValuesToSales(currentSale);
            }
        }
    }

    /// <summary>
    /// Copies non-empty headline and promotion texts into the canvas, refreshes the price text and
    /// starts both image downloads. It also colors the background and buy button when colorCode
    /// parses as an HTML color string such as "#FF0000". The canvas-info flag is set at once, while
    /// the two image flags wait for their coroutines.
    /// </summary>
    private void SetCanvasValuesToSales(LocalizedSalesData data, GetFullVersionCanvasOptions options = null)
    {
        if (options == null)
        {
            if (canvasOptions == null)
            {
                Debug.LogError("Canvas Options not found");
                return;
            }
            else
            {
                options = canvasOptions;
                Debug.Log("Canvas found");
            }
        }

        if (data.titleSpecialText != null && data.titleSpecialText != string.Empty)
        {
            options.titleText.text = data.titleSpecialText;
            SpecialTitleText = true;
        }

        if (data.salesSpecialText != null && data.salesSpecialText != string.Empty)
        {
            options.descriptionText.text = data.salesSpecialText;
            SpecialDescriptionText = true;
        }

        options.SetLocalizedPriceText();

        StartCoroutine(GetImageSalesSprite(options.salesImage, data.specialImageLink));
        StartCoroutine(GetPatternImage(options.backgroundImage, data.backgroundImageLink));

        Color tempColor;
        if (data.colorCode != null && data.colorCode != string.Empty)
        {
            if (ColorUtility.TryParseHtmlString(data.colorCode, out tempColor))
            {
                options.backgroundColor.color = tempColor;
                options.buyButtonImage.color = tempColor;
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
    /// Same steps as the overload above, but it always targets canvasOptions. This is the overload
    /// that onSalesCallback holds.
    /// </summary>
    private void SetCanvasValuesToSales(LocalizedSalesData data)
    {
        GetFullVersionCanvasOptions options = canvasOptions;

        if (data.titleSpecialText != null && data.titleSpecialText != string.Empty)
        {
            options.titleText.text = data.titleSpecialText;
            SpecialTitleText = true;
        }

        if (data.salesSpecialText != null && data.salesSpecialText != string.Empty)
        {
            options.descriptionText.text = data.salesSpecialText;
            SpecialDescriptionText = true;
        }

        options.SetLocalizedPriceText();

        StartCoroutine(GetImageSalesSprite(options.salesImage, data.specialImageLink));
        StartCoroutine(GetPatternImage(options.backgroundImage, data.backgroundImageLink));

        Color tempColor;
        if (data.colorCode != null && data.colorCode != string.Empty)
        {
            if (ColorUtility.TryParseHtmlString(data.colorCode, out tempColor))
            {
                options.backgroundColor.color = tempColor;
                options.buyButtonImage.color = tempColor;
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
    /// Opens a synchronous read of a fixed site, and any exception counts as offline. Both the
    /// client and the stream are disposed either way.
    /// </summary>
    private bool IsOnline()
    {
        WebClient webClient = null;
        Stream resourceStream = null;

        try
        {
            webClient = new System.Net.WebClient();
            resourceStream = webClient.OpenRead("http://www.google.com");
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            if (webClient != null)
            {
                webClient.Dispose();
            }
            if (resourceStream != null)
            {
                resourceStream.Dispose();
            }
        }
    }

    /// <summary>
    /// Inclusive at both ends.
    /// </summary>
    private bool DateIsBetweenRange(DateTime dateToCheck, DateTime startDate, DateTime endDate)
    {
        return (dateToCheck >= startDate && dateToCheck <= endDate);
    }

    /// <summary>
    /// With numberOfTimesToShowPromo at 3, a count of 2 shows the canvas and the coroutine raises
    /// it to 3. In later sessions 3 &lt; 3 fails, so the canvas stays hidden until a new promotion
    /// resets the count.
    /// </summary>
    private void ShowCanvasIfInPromotion(LocalizedSalesData data)
    {
        if (promotionShowedWhileSession == false)
        {
            if (PlayerPrefs.GetInt(promotion_times_showed) < numberOfTimesToShowPromo)
            {
                StartCoroutine(ShowCanvasCoroutine());
            }

            promotionShowedWhileSession = true;
        }
    }

    /// <summary>
    /// Tries the cached text first; a null parse result or an exception falls through to a
    /// download. A failed download is retried once a second up to ten more times, so at most eleven
    /// requests are made. The raw text is cached before parsing, and dataLoadedCallback runs before
    /// the sales calculation.
    /// </summary>
    private IEnumerator GetSalesRemoteData()
    {
        if (xmlAsText != string.Empty)
        {
            try
            {
                salesData = SalesData.LoadFromText(xmlAsText);
                if (salesData != null)
                {
                    if (dataLoadedCallback != null)
                    {
                        dataLoadedCallback();
                    }

                    CalculateIfRegionIsInSales();
                    yield break;
                }
            }
            catch
            {
                Debug.Log("could not format from local, trying from remote: https://downloads.example/sales/game_sales.xml");
            }        
        }

        UnityWebRequest www = UnityWebRequest.Get("https://downloads.example/sales/game_sales.xml");

        yield return www.Send();

        var wfs = new WaitForSeconds(1);

        int numberOfSeconds = 0;
        while (www.isError && numberOfSeconds < 10)
        {
            Debug.Log(www.error);
            www.Dispose();
            yield return wfs;

            numberOfSeconds++;

            // Each retry needs a fresh request because the previous one was disposed.
            www = UnityWebRequest.Get("https://downloads.example/sales/game_sales.xml");

            yield return www.Send();
        }

        if (www.isError)
        {
            Debug.Log(www.error);
        }
        else
        {
            try
            {
                xmlAsText = www.downloadHandler.text;

                salesData = SalesData.LoadFromText(xmlAsText);

                if (salesData != null)
                {
                    if (dataLoadedCallback != null)
                    {
                        dataLoadedCallback();
                    }

                    CalculateIfRegionIsInSales();
                }
            }
            catch
            {
                Debug.Log("could not format https://downloads.example/sales/game_sales.xml to SalesData");
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// Polls every half second until the texts and both images are flagged as loaded, then shows
    /// the panel through the ShowHidePanel and CanvasGroup on the canvas object. The show count
    /// rises only after ShowPanel returns. If the call throws, the catch runs and the count is
    /// unchanged.
    /// </summary>
    private IEnumerator ShowCanvasCoroutine()
    {
        if (canvasOptions)
        {
            var wfs = new WaitForSeconds(.5f);
            while (IsCanvasInit == false)
            {
                yield return wfs;
            }

            try
            {
                canvasOptions.GetComponent<ShowHidePanel>().ShowPanel(canvasOptions.GetComponent<CanvasGroup>());

                int currentShowed = PlayerPrefs.GetInt(promotion_times_showed) + 1;
                PlayerPrefs.SetInt(promotion_times_showed, currentShowed);
            }
            catch
            {
                Debug.Log("if we are here we could have some problems with the colliders in the scene");
                gameObject.SetActive(true);
            }
        }
        else
        {
            Debug.Log("CAAANVAS OPTIONS DETECTED AS NULL!");
        }
    }

    /// <summary>
    /// Reuses a sprite cached from an earlier download at once. Otherwise it downloads the image
    /// and turns it into a full-texture sprite with a centre pivot. A failed first attempt still
    /// sets specialSalesImageLoaded so ShowCanvasCoroutine is not held, then retries. The loop ends
    /// when the sprite is cached or a retry throws, which pushes iteration past the limit.
    /// </summary>
    private IEnumerator GetImageSalesSprite(Image image, string url)
    {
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
                sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            }
            catch
            {
                sprite = null;
                Debug.Log("format not correct");
                specialSalesImageLoaded = true;
            }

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
                        sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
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

    /// <summary>
    /// Follows the same pattern for the background texture. It reuses patternImage if cached,
    /// otherwise takes the downloaded texture, running the loop at most ten times. The loaded flag
    /// is set on success or on a failed read.
    /// </summary>
    private IEnumerator GetPatternImage(RawImage rawImage, string url)
    {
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

/// <summary>
/// Root of the sales XML: a sales_data element whose current_sales element holds one sale element
/// per LocalizedSalesData.
/// </summary>
[System.Serializable]
[XmlRoot("sales_data")]
public class SalesData
{
    [XmlArray("current_sales")]
    [XmlArrayItem("sale")]
    public List<LocalizedSalesData> sales = new List<LocalizedSalesData>();

    public SalesData()
    {
        sales = new List<LocalizedSalesData>();
        for (int i = 0; i < sales.Count; i++)
        {
            sales[i] = new LocalizedSalesData();
        }
    }

    /// <summary>
    /// Overwrites any file at path with the XML form of this object.
    /// </summary>
    public void Save(string path)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(SalesData));
        FileStream stream = new FileStream(path, FileMode.Create);
        serializer.Serialize(stream, this);
        stream.Close();
    }

    /// <summary>
    /// Logs an error and returns null when the file does not exist.
    /// </summary>
    public static SalesData Load(string path)
    {
        if (File.Exists(path))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SalesData));
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                return serializer.Deserialize(stream) as SalesData;
            }
        }
        else
        {
            Debug.LogError("file not found!");
            return null;
        }
    }

    /// <summary>
    /// DTD processing is prohibited and no resolver is set, so documents containing a DTD fail to
    /// load. Any deserialization error is logged and returns null, which GetSalesRemoteData treats
    /// as a failed parse.
    /// </summary>
    public static SalesData LoadFromText(string inputString)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(SalesData));

        StringReader textReader = new StringReader(inputString);

        XmlReaderSettings settings = new XmlReaderSettings();
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;

        try
        {
            SalesData result = (SalesData)serializer.Deserialize(XmlReader.Create(textReader, settings));

            return result;
        }
        catch
        {
            Debug.Log("could not deserialize");
            return null;
        }
    }
}

/// <summary>
/// One promotion entry: the region is an attribute of the sale element, the other fields are child
/// elements, and the language list is code items under local_codes. An empty currency or language
/// list acts as a wildcard in CalculateIfRegionIsInSales.
/// </summary>
[System.Serializable]
[XmlRoot("sale")]
public class LocalizedSalesData
{
    [XmlAttribute("region_ID")]
    public string regionID;

    [XmlElement("promotion_ID")]
    public int promotionID;

    [XmlElement("starting_date")]
    public string startingDate;

    [XmlElement("ending_date")]
    public string endingDate;

    [XmlElement("currency")]
    public string currency;

    [XmlElement("promotion_image_link")]
    public string specialImageLink;

    [XmlElement("promotion_pattern_link")]
    public string backgroundImageLink;

    [XmlElement("promotion_color")]
    public string colorCode;

    [XmlElement("headline_text")]
    public string titleSpecialText;

    [XmlElement("promotion_text")]
    public string salesSpecialText;

    [XmlArray("local_codes")]
    [XmlArrayItem("code")]
    public List<string> languageIDs = new List<string>();

    public LocalizedSalesData()
    {
        languageIDs = new List<string>();
    }

    /// <summary>
    /// Copies only the region, the dates and the language list. The list is shared by reference
    /// between both objects, and the other fields keep their defaults.
    /// </summary>
    public LocalizedSalesData(LocalizedSalesData localizedSalesData)
    {
        regionID = localizedSalesData.regionID;
        startingDate = localizedSalesData.startingDate;
        endingDate = localizedSalesData.endingDate;

        languageIDs = localizedSalesData.languageIDs;
    }

    /// <summary>
    /// Parses with the current culture and returns a fixed fallback date instead of throwing;
    /// GetEndingDate does the same.
    /// </summary>
    public DateTime GetStartingDate()
    {
        try
        {
            return Convert.ToDateTime(startingDate);
        }
        catch
        {
            Debug.Log("invalid format");
            return new DateTime(1991, 1, 14);
        }
    }

    public DateTime GetEndingDate()
    {
        try
        {
            return Convert.ToDateTime(endingDate);
        }
        catch
        {
            Debug.Log("invalid format");
            return new DateTime(1991, 1, 14);
        }
    }

    public void Save(string path)
    {
        var serializer = new XmlSerializer(typeof(LocalizedSalesData));
        using (var stream = new FileStream(path, FileMode.Create))
        {
            serializer.Serialize(stream, this);
        }
    }

    public static LocalizedSalesData Load(string path)
    {
        if (File.Exists(path))
        {
            var serializer = new XmlSerializer(typeof(LocalizedSalesData));
            using (var stream = new FileStream(path, FileMode.Open))
            {
                return serializer.Deserialize(stream) as LocalizedSalesData;
            }
        }
        else
        {
            Debug.LogError("file not found!");
            return null;
        }
    }

    /// <summary>
    /// Unlike SalesData.LoadFromText, errors are not caught here and reach the caller.
    /// </summary>
    public static LocalizedSalesData LoadFromText(string text)
    {
        var serializer = new XmlSerializer(typeof(LocalizedSalesData));
        var settings = new XmlReaderSettings();
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        return serializer.Deserialize(XmlReader.Create(new StringReader(text), settings)) as LocalizedSalesData;
    }
}
