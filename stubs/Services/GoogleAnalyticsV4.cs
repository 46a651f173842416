// Stand-in for the Google Analytics v4 Unity plugin (GoogleAnalyticsV4 and its hit builders): written from what this game's scripts call, not the plugin's source.
// Nothing is sent: every hit is recorded in GoogleAnalyticsV4.Hits (the builder objects, in order).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each Log call appends one builder to the static Hits list, which all instances share. LogEvent,
/// LogScreen and LogException build theirs from their arguments. LogItem stores the caller's own
/// builder object, so later changes to it show in Hits. StartSession only sets sessionStarted.
/// </summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static readonly List<object> Hits = new List<object>();

    public string bundleVersion;
    [System.NonSerialized]
    public bool sessionStarted;

    public virtual void StartSession()
    {
        sessionStarted = true;
    }

    public virtual void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Hits.Add(new EventHitBuilder().SetEventCategory(eventCategory).SetEventAction(eventAction).SetEventLabel(eventLabel).SetEventValue(value));
    }

    public virtual void LogItem(ItemHitBuilder builder) => Hits.Add(builder);

    public virtual void LogScreen(string title) => Hits.Add(new AppViewHitBuilder().SetScreenName(title));

    public virtual void LogException(string exceptionDescription, bool isFatal)
    {
        Hits.Add(new ExceptionHitBuilder().SetExceptionDescription(exceptionDescription).SetFatal(isFatal));
    }
}

public class EventHitBuilder
{
    string category, action, label;
    long value;

    public EventHitBuilder SetEventCategory(string v) { category = v; return this; }
    public EventHitBuilder SetEventAction(string v) { action = v; return this; }
    public EventHitBuilder SetEventLabel(string v) { label = v; return this; }
    public EventHitBuilder SetEventValue(long v) { value = v; return this; }
    public string GetEventCategory() => category;
    public string GetEventAction() => action;
    public string GetEventLabel() => label;
    public long GetEventValue() => value;
}

public class AppViewHitBuilder
{
    string screenName;
    public AppViewHitBuilder SetScreenName(string v) { screenName = v; return this; }
    public string GetScreenName() => screenName;
}

public class ExceptionHitBuilder
{
    string description;
    bool fatal;

    public ExceptionHitBuilder SetExceptionDescription(string v) { description = v; return this; }
    public ExceptionHitBuilder SetFatal(bool v) { fatal = v; return this; }
}

public class ItemHitBuilder
{
    string transactionID, name, sku, currencyCode;
    double price;
    long quantity;

    public ItemHitBuilder SetTransactionID(string v) { transactionID = v; return this; }
    public ItemHitBuilder SetName(string v) { name = v; return this; }
    public ItemHitBuilder SetSKU(string v) { sku = v; return this; }
    public ItemHitBuilder SetPrice(double v) { price = v; return this; }
    public ItemHitBuilder SetQuantity(long v) { quantity = v; return this; }
    public ItemHitBuilder SetCurrencyCode(string v) { currencyCode = v; return this; }
    public string GetTransactionID() => transactionID;
    public string GetSKU() => sku;
    public double GetPrice() => price;
    public long GetQuantity() => quantity;
    public string GetCurrencyCode() => currencyCode;
}
