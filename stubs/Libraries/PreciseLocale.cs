// Stand-in for the Precise Locale plugin: written from what this game's scripts call, not the plugin's source.
// The device locale comes from the settings PRECISE_LOCALE_LANGUAGE / _REGION / _CURRENCY_SYMBOL (environment).
using System;
using System.Globalization;

public static class PreciseLocale {
    static string Setting(string name, string fallback) {
        string value = Environment.GetEnvironmentVariable("PRECISE_LOCALE_" + name);
        return string.IsNullOrEmpty(value) ? fallback : value;
    }

    public static string GetLanguage() {
        return Setting("LANGUAGE", "en");
    }

    public static string GetRegion() {
        return Setting("REGION", "US");
    }

    public static string GetCurrencySymbol() {
        string symbol = Setting("CURRENCY_SYMBOL", null);
        if (symbol != null) return symbol;
        try {
            return new RegionInfo(GetRegion()).CurrencySymbol;
        } catch (ArgumentException) {
            return "$";
        }
    }
}
