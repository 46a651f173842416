/// <summary>
/// The game's Google Analytics tracker, found by GAManager among its children.
/// </summary>
public class CustomGoogleAnalyticsV4 : GoogleAnalyticsV4 {
}
