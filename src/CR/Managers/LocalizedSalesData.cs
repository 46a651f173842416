/*
 * Holds one sale's promotion settings as XML-mapped fields and moves them between this object and
 * XML files or strings. Save writes the object with XmlSerializer, while Load and LoadFromText
 * read it back through an XmlReader configured by CreateSafeXmlSettings. The two date getters turn
 * the stored date strings into DateTime values each time they are called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

namespace CR.Managers
{
	[Serializable]
	[XmlRoot("sale")]
	public class LocalizedSalesData
	{
		[XmlAttribute("name")]
		public string name;

		[XmlElement("promotion_ID")]
		public int promotionID = -1;

		[XmlElement("region_ID")]
		public string regionID = string.Empty;

		[XmlElement("starting_date")]
		public string startingDate = string.Empty;

		[XmlElement("ending_date")]
		public string endingDate = string.Empty;

		[XmlElement("currency")]
		public string currency = string.Empty;

		[XmlElement("promotion_image_link")]
		public string specialImageLink = string.Empty;

		[XmlElement("promotion_pattern_link")]
		public string backgroundImageLink = string.Empty;

		[XmlElement("promotion_color")]
		public string colorCode = string.Empty;

		[XmlElement("headline_text")]
		public string titleSpecialText = string.Empty;

		[XmlElement("promotion_text_01")]
		public string salesSpecialText1 = string.Empty;

		[XmlElement("promotion_text_02")]
		public string salesSpecialText2 = string.Empty;

		[XmlElement("promotion_text_03")]
		public string salesSpecialText3 = string.Empty;

		[XmlArray("local_codes"), XmlArrayItem("code")]
		public List<string> languageIDs = new List<string>();


		/// <summary>
		/// XmlSerializer needs this parameterless constructor to create a sale while reading; it
		/// leaves languageIDs as an empty list.
		/// </summary>
		public LocalizedSalesData()
		{
			languageIDs = new List<string>();
		}


		/// <summary>
		/// Copies only the region, the two dates and the language list. Every other field keeps its
		/// initializer value: promotionID -1, name null, the other strings empty. languageIDs is
		/// assigned by reference, so both objects share one list and a code added through either
		/// shows up in both.
		/// </summary>
		public LocalizedSalesData(LocalizedSalesData localizedSalesData)
		{
			regionID = localizedSalesData.regionID;
			startingDate = localizedSalesData.startingDate;
			endingDate = localizedSalesData.endingDate;
			languageIDs = localizedSalesData.languageIDs;
		}


		/// <summary>
		/// Parsing uses the invariant culture, so a mm/dd/yyyy string reads the same under every
		/// locale. An unparsable value gives a fixed fallback date instead of
		/// throwing.
		/// </summary>
		public DateTime GetStartingDate()
		{
			try
			{
				return Convert.ToDateTime(startingDate, CultureInfo.InvariantCulture);
			}
			catch
			{
				Debug.Log("invalid format");
				return new DateTime(1991, 1, 14);
			}
		}


		/// <summary>
		/// Uses the same parsing and fallback as GetStartingDate, applied to endingDate; an empty
		/// string also falls back, since Convert.ToDateTime throws FormatException on it.
		/// </summary>
		public DateTime GetEndingDate()
		{
			try
			{
				return Convert.ToDateTime(endingDate, CultureInfo.InvariantCulture);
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
			// FileMode.Create truncates an existing file before writing.
			using (var stream = new FileStream(path, FileMode.Create))
			{
				serializer.Serialize(stream, this);
			}
		}


		/// <summary>
		/// Logs an error and returns null when the file is missing; a malformed file lets the
		/// deserializer's exception reach the caller.
		/// </summary>
		public static LocalizedSalesData Load(string path)
		{
			if (File.Exists(path))
			{
				var serializer = new XmlSerializer(typeof(LocalizedSalesData));
				using (var stream = new FileStream(path, FileMode.Open))
				{
					return serializer.Deserialize(XmlReader.Create(stream, CreateSafeXmlSettings())) as LocalizedSalesData;
				}
			}
			else
			{
				Debug.LogError("file not found!");
				return null;
			}
		}


		/// <summary>
		/// Unlike SalesData.LoadFromXMLText, this does not catch deserialization errors, so bad
		/// text throws to the caller.
		/// </summary>
		public static LocalizedSalesData LoadFromText(string text)
		{
			var serializer = new XmlSerializer(typeof(LocalizedSalesData));
			return serializer.Deserialize(XmlReader.Create(new StringReader(text), CreateSafeXmlSettings())) as LocalizedSalesData;
		}


		/// <summary>
		/// A DTD in the input makes the reader throw instead of processing it, and with a null
		/// resolver no external entity or schema is fetched.
		/// </summary>
		private static XmlReaderSettings CreateSafeXmlSettings()
		{
			var settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			return settings;
		}
	}
}
