/*
 * Collects the device locale, the app store's currency and a remote clock reading, and reports
 * when all three are ready. ReloadInfo clears three readiness flags, fills the local info at once
 * and starts the time request. Update keeps polling the purchaser until the store info is set.
 * Each completion path re-tests Init and raises InitCallback, so the callback fires from whichever
 * step finishes last. PrintText copies the current values into an optional debug label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Net;
using System.IO;
using CompleteProject;

public class GetCurrentSystemInfo : MonoBehaviour 
{
    [Header("Device Info")]
    public string localLanguage;
    public string localRegion;
    public string localDateString;
    public string localCurrencySymbol;
    public DateTime localDateTime;
    [Header("Store Info")]
    public string storeCurrency;
    [Header("Online Info")]
    public string remoteDateString;
    public DateTime remoteDateTime;
    [Header("Debug")]
    public Text debugText;

    /// <summary>
    /// Starts above timeToRecheck so the first Update poll checks the purchaser at once instead of
    /// waiting a second.
    /// </summary>
    private float storeTimer = 2;
    private float timeToRecheck = 1;

    private Purchaser purchaser;
    /// <summary>
    /// Result of the last CheckOnline request. It stays false until the first request completes, so
    /// store info can only be set on a later poll.
    /// </summary>
    private bool isConnected;
    /// <summary>
    /// Keeps TryGetStoreInfo from starting a second CheckOnline while one is still waiting for its
    /// response.
    /// </summary>
    private bool isCheckingOnline;

    private bool localInfoInit;
    private bool storeInfoInit;
    private bool remoteInfoInit;

    /// <summary>
    /// True only when local, store and remote info have all been set since the last ReloadInfo. A
    /// failure in any of the three leaves it false.
    /// </summary>
    public bool Init 
    {
        get 
        {
            return localInfoInit && storeInfoInit && remoteInfoInit;
        }
    }

    /// <summary>
    /// Raised by ReloadInfo, TryGetStoreInfo or GetNistTimeData, whichever one sets the last of the
    /// three readiness flags.
    /// </summary>
    public Action InitCallback;

    // Use this for initialization
    private void Start () 
    {
        ReloadInfo();
    }

    private void Update()
    {
        if (!storeInfoInit)
        {
            TryGetStoreInfo();
        }
    }

    /// <summary>
    /// If the CheckOnline coroutine is stopped mid-request, its last line never runs. The flag is
    /// cleared here so a later poll can start a new check.
    /// </summary>
    private void OnDisable()
    {
        isCheckingOnline = false;
    }

    /// <summary>
    /// Clearing all three flags first keeps Init false until every source is fetched again. Local
    /// info is ready when this returns; the remote time arrives later through the coroutine, and
    /// the store info through Update.
    /// </summary>
    public void ReloadInfo()
    {
        localInfoInit = false;
        storeInfoInit = false;
        remoteInfoInit = false;

        GetLocalInfo();
        
        StartCoroutine(GetNistTimeData());
        PrintText();

        if (localInfoInit && storeInfoInit && remoteInfoInit)
        {
            if (InitCallback != null)
            {
                InitCallback();
            }
        }
    }

    private void GetLocalInfo()
    {
        string localLanguageRetrieved = PreciseLocale.GetLanguage();
        localLanguage = localLanguageRetrieved;

        localRegion = PreciseLocale.GetRegion();

        localCurrencySymbol = PreciseLocale.GetCurrencySymbol();

        // Day/month/year with no zero padding, the same layout GetNistTimeData uses for
        // remoteDateString.
        DateTime localDate = DateTime.Now;
        localDateString = string.Format("{0}/{1}/{2}", localDate.Day, localDate.Month, localDate.Year);
        localDateTime = localDate;

        localInfoInit = true;
    }

    /// <summary>
    /// Runs every frame from Update until store info is set. The timer is reset only once the
    /// purchaser exists and is initialized. Until then the search repeats every frame; after that
    /// it runs about once per second.
    /// </summary>
    private void TryGetStoreInfo()
    {
        storeTimer += Time.deltaTime;
        if (storeTimer > timeToRecheck)
        {
            if (purchaser == null)
            {
                purchaser = FindObjectOfType<Purchaser>();
            }
            if (purchaser != null && purchaser.IsInitialized())
            {
                if (!isCheckingOnline)
                {
                    StartCoroutine(CheckOnline());
                }
                // isConnected comes from an earlier CheckOnline, because the one just started has
                // not finished yet.
                if (isConnected && purchaser.IsInitialized())
                {
                    // storeCurrency becomes the device's currency symbol when the store's
                    // localized price contains it. For example, a price "4,99 €" with local symbol
                    // "€" gives "€". Otherwise it becomes the marker "noMatch".
                    string localString = Purchaser.GetLocalizedPriceString();

                    if (localString.Contains(localCurrencySymbol))
                    {
                        storeCurrency = localCurrencySymbol;
                    }
                    else
                    {
                        storeCurrency = "noMatch";
                    }

                    storeInfoInit = true;

                    if (localInfoInit && storeInfoInit && remoteInfoInit)
                    {
                        if (InitCallback != null)
                        {
                            InitCallback();
                        }
                    }
                    
                    PrintText();
                }

                storeTimer = 0;
            }
        }
    }

    private void PrintText()
    {
        if (!debugText)
        {
            return;
        }

        debugText.text = string.Format("local language: {0}" +
                                        "\nlocal region: {1} " +
                                        "\nlocal date: {2}" + 
                                        "\nlocal currency: {3}" +
                                        "\nremote date: {4}" +
                                        "\nstore currency: {5}", localLanguage, localRegion, localDateString, localCurrencySymbol, remoteDateString, storeCurrency);
        
    }

    /// <summary>
    /// Requests the current time from a remote time service. On success it sets remoteDateTime and
    /// the remote flag; on a network error it only logs, so Init stays false.
    /// </summary>
    private IEnumerator GetNistTimeData()
    {
        using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get("http://nist.time.gov/actualtime.cgi?lzbc=siqm9b"))
        {
            yield return www.Send();

            if (www.isError)
            {
                Debug.Log(www.error);
            }
            else
            {
                try
                {
                    // Gets time from the response
                    String dateString = System.Text.RegularExpressions.Regex.Match(www.downloadHandler.text, @"(?<=\btime=\"")[^""]*").Value;

                    // Converts to DateTime Object
                    double milliseconds = Convert.ToInt64(dateString) / 1000.0;
                    // The captured time attribute is divided by 1000 before being added as
                    // milliseconds, so it is read as microseconds since 1970. The epoch DateTime
                    // has an unspecified kind, which ToLocalTime treats as UTC.
                    DateTime dateTime = new DateTime(1970, 1, 1).AddMilliseconds(milliseconds).ToLocalTime();

                    remoteDateTime = dateTime;

                    remoteDateString = string.Format("{0}/{1}/{2}", dateTime.Day, dateTime.Month, dateTime.Year);
                    PrintText();

                    remoteInfoInit = true;
                    if (localInfoInit && storeInfoInit && remoteInfoInit)
                    {
                        if (InitCallback != null)
                        {
                            InitCallback();
                        }
                    }
                }
                catch
                {
                    // A malformed reply falls back to the local date for display but leaves
                    // remoteInfoInit false, so this request never completes Init.
                    Debug.Log("format is not correct for remote date");
                    remoteDateString = localDateString;
                }

            }
        }
    }

    /// <summary>
    /// Finds the first culture whose English name equals the language's enum name; for example,
    /// SystemLanguage.French matches the culture named "French". Returns null when no name matches.
    /// </summary>
    static CultureInfo GetCultureDefault(SystemLanguage language)
    {
        return CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(x => x.EnglishName == Enum.GetName(language.GetType(), language));
    }

    /// <summary>
    /// Marks a check as running, records whether a plain GET to a fixed site succeeded, then clears
    /// the mark so TryGetStoreInfo can start the next check.
    /// </summary>
    private IEnumerator CheckOnline()
    {
        isCheckingOnline = true;
        using (UnityWebRequest www = UnityWebRequest.Get("http://www.google.com"))
        {
            yield return www.Send();
            isConnected = !www.isError;
        }
        isCheckingOnline = false;
    }
}
