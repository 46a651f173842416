/*
 * Gathers device language, region, date and currency symbol plus a remote date, and keeps a static
 * online flag. ReloadInfo clears three readiness flags and fills the local fields. It then either
 * starts a coroutine that fetches the time from a remote server or copies the device clock.
 * InitCallback is invoked once all three flags are true, either at the end of ReloadInfo or later
 * from the coroutine. OnAwake separately starts a connectivity check that updates the shared
 * isOnline flag, and PrintText mirrors the collected values into an optional debug Text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;

namespace CR {
public class GetCurrentSystemInfo : Singleton<GetCurrentSystemInfo>
{
    /// <summary>
    /// Shared by all instances and static callers; it is set true in OnAwake and overwritten when
    /// CheckIfIsOnline finishes.
    /// </summary>
    static bool isOnline = false;

    public bool getStoreCurrency = false;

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

    [SerializeField]
    bool localInfoInit = false;
    [SerializeField]
    bool storeInfoInit = false;
    [SerializeField]
    bool remoteInfoInit = false;
    public System.Action InitCallback;

    public bool useRemoteData = true;

    public static bool IsOnline()
    {
        return isOnline;
    }

    /// <summary>
    /// True only after local, store and remote info are all set; ReloadInfo clears all three before
    /// refilling them.
    /// </summary>
    public bool Initialized
    {
        get { return localInfoInit && storeInfoInit && remoteInfoInit; }
    }

    protected override void OnAwake()
    {
        // Assumed online until the request below completes and writes the measured value.
        isOnline = true;

        StartCoroutine(CheckIfIsOnline());
    }

    void Start()
    {
        ReloadInfo();
    }

    public void ReloadInfo()
    {
        localInfoInit = false;
        storeInfoInit = false;
        remoteInfoInit = false;

        GetLocalInfo();

        if (useRemoteData)
        {
            // StartCoroutine runs the coroutine up to its first yield at once. In the CN branch it
            // finishes there, before storeInfoInit is set below, so its own callback check fails
            // and the check at the end of this method fires InitCallback instead.
            StartCoroutine(GetNistTimeData());

            storeInfoInit = true;
        }
        else
        {
            // With remote data off, the device clock stands in for the remote time.
            SetDefaultTime();
            storeCurrency = string.Empty;
            storeInfoInit = true;
            localInfoInit = true;
        }

        PrintText();

        // Fires here only when the remote part finished synchronously; otherwise GetNistTimeData
        // invokes InitCallback after its request completes.
        if (localInfoInit && storeInfoInit && remoteInfoInit && InitCallback != null)
            InitCallback();
    }

    void GetLocalInfo()
    {
        // In the editor region and currency symbol are fixed values instead of device readings.
        // The date string is day/month/year without padding, so day 5 of month 3 gives 5/3/
        // followed by the year.
        if (Application.isEditor)
        {
            localLanguage = Application.systemLanguage.ToString();
            localRegion = "FR";
            localCurrencySymbol = "€";
            localDateString = string.Format("{0}/{1}/{2}", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year);
            localDateTime = DateTime.Now;

            localInfoInit = true;
        }
        else
        {

            localLanguage = PreciseLocale.GetLanguage();
            localRegion = PreciseLocale.GetRegion();
            localCurrencySymbol = PreciseLocale.GetCurrencySymbol();
            DateTime currentDate = DateTime.Now;
            localDateString = string.Format("{0}/{1}/{2}", currentDate.Day, currentDate.Month, currentDate.Year);

            localDateTime = currentDate;

            localInfoInit = true;
        }
    }

    IEnumerator TryGetStoreInfo()
    {
        Debug.Log("old code being launched");
        yield break;
    }

    void PrintText()
    {
        if (!debugText)
            return;

        debugText.text = string.Format("local language: {0}\nlocal region: {1} \nlocal date: {2}\nlocal currency: {3}\nremote date: {4}\nstore currency: {5}",
            localLanguage, localRegion, localDateString, localCurrencySymbol, remoteDateString, storeCurrency);
    }

    public bool IsInChina()
    {
        // Compares against a two-letter region code; in the editor localRegion is fixed to a
        // different value, so this is false there.
        return localRegion.Equals("CN");
    }

    private void SetDefaultTime()
    {
        // Uses the device clock and marks the remote part ready, so Initialized can become true
        // without any network answer.
        remoteDateTime = DateTime.Now;
        remoteDateString = String.Format("{0}/{1}/{2}", remoteDateTime.Day, remoteDateTime.Month, remoteDateTime.Year);
        
        remoteInfoInit = true;
    }

    IEnumerator GetNistTimeData()
    {
        // For the CN region no request is made and the device time is used.
        if(IsInChina())
        {
            SetDefaultTime();
            if (localInfoInit && storeInfoInit && remoteInfoInit && InitCallback != null)
                InitCallback();
            yield break;
        }

        yield return new WaitForSeconds(0.02f);

        using (UnityWebRequest www = UnityWebRequest.Get("http://nist.time.gov/actualtime.cgi?lzbc=siqm9b"))
        {
            // Request and wait for the desired page.
            yield return www.SendWebRequest();

            if (www.isNetworkError)
            {
                Debug.Log(www.error);

                SetDefaultTime();

                if (localInfoInit && storeInfoInit && InitCallback != null)
                    InitCallback();
            }
            else
            {
                try
                {
                    // Takes the value of the time attribute from the response body via a
                    // lookbehind, reading up to the next double quote.
                    string dateLong = Regex.Match(www.downloadHandler.text, @"(?<=\btime="")[^""]*").Value;

                    // The integer is divided by 1000 and the result added as milliseconds to the
                    // Unix epoch, which ToLocalTime treats as UTC; a value of 1000000 becomes 1000
                    // ms, one second past the epoch. An empty or non-numeric match throws and
                    // lands in the catch below.
                    double seconds = (double)(Convert.ToInt64(dateLong) / 1000.0);

                    DateTime correctTime = new System.DateTime(1970, 1, 1).AddMilliseconds(seconds).ToLocalTime();

                    remoteDateTime = correctTime;
                    remoteDateString = String.Format("{0}/{1}/{2}", correctTime.Day, correctTime.Month, correctTime.Year);

                    PrintText();

                    remoteInfoInit = true;
                    if (localInfoInit && storeInfoInit && remoteInfoInit && InitCallback != null)
                        InitCallback();
                }
                catch
                {
                    Debug.Log("format is not correct for remote date");
                    // The remote date and date string fall back to the local ones.
                    this.remoteDateTime = this.localDateTime;
                    this.remoteDateString = this.localDateString;
                    remoteInfoInit = true;

                    if (localInfoInit && storeInfoInit && InitCallback != null)
                        InitCallback();

                }
            }
        }
    }

    static CultureInfo GetCultureDefault(SystemLanguage language)
    {
        return
            CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(x => x.EnglishName == Enum.GetName(language.GetType(), language));
           
    }
        
    /// <summary>
    /// Both callbacks are optional, and at most one of them runs after the request depending on its
    /// outcome.
    /// </summary>
    public static IEnumerator CheckIfIsOnline(UnityEngine.Events.UnityAction callbackIfOnline = null, UnityEngine.Events.UnityAction onSentFailed = null)
    {
        // Only isNetworkError is checked, so any reply, including an HTTP error status, counts as
        // online.
        using (UnityWebRequest www = UnityWebRequest.Get("https://connectivity-check.example/apps/internet_check.txt"))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError)
            {
                Debug.Log(www.error);

                isOnline = false;
                if(onSentFailed != null)
                    onSentFailed();
            }
            else
            {
                isOnline = true;

                if (callbackIfOnline != null)
                    callbackIfOnline();
            }
        }
    }

		
}
}
