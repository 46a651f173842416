/*
 * Serializable record of device, store and online details. GetLocalInfo fills only the language,
 * region, currency symbol and local date fields, from PreciseLocale and the device clock.
 */
using System;
using UnityEngine;

namespace ELLEDEX
{
    [Serializable]
    public class DeviceSystemInfo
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
        public string deviceModel;
        public string operatingSystem;

        public void GetLocalInfo()
        {
            localLanguage = PreciseLocale.GetLanguage();
            localRegion = PreciseLocale.GetRegion();
            localCurrencySymbol = PreciseLocale.GetCurrencySymbol();
            // DateTime.Now is local time. One read feeds both the string and the DateTime, so the
            // two always agree.
            var preciseDateTime = DateTime.Now;
            // Day comes first, then month, then year, with no zero padding. Day 5 of month 3 gives
            // "5/3/" followed by the year.
            var preciseDateString = string.Format("{0}/{1}/{2}", preciseDateTime.Day, preciseDateTime.Month, preciseDateTime.Year);

            localDateString = preciseDateString;
            localDateTime = preciseDateTime;
        }
    }
}
