/*
 * Builds one line of device model, graphics memory, system memory and default render-texture
 * support, separated by " // ", and shows it in a Text at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogSystemInfo : MonoBehaviour
{
	public Text SystemInfoText;

	private string s = " // ";

	private void Start()
	{
		string text = SystemInfo.deviceModel + s;
		text = text + "Graph. Memory: " + SystemInfo.graphicsMemorySize + s;
		text = text + "Sys. Memory: " + SystemInfo.systemMemorySize + s;
		text = text + "Sup. Def. RenderTexture: " + SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Default) + s;
		SystemInfoText.text = text;
	}
}
