/*
 * Keeps a list of LocalizedSalesData sales and converts it between XML and two tab-separated sheet
 * layouts. In the horizontal layout each sale is a row after two header rows. In the vertical
 * layout each field is a row and each sale is a column starting at the third cell, with
 * AddDataToString writing the first two cells of every row. LoadFromTsvVertical reads a file and
 * passes its lines to LoadFromTsvVerticalFromText, which also keeps the raw lines in
 * salesAsStringArray and salesAsString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

namespace CR.Managers
{
	[Serializable]
	[XmlRoot("sales_data")]
	public class SalesData
	{
		/// <summary>
		/// Set only by the vertical TSV loaders to the raw lines of the last vertical sheet read;
		/// not written to XML.
		/// </summary>
		[XmlIgnore]
		public string[] salesAsStringArray;

		[XmlArray("current_sales"), XmlArrayItem("sale")]
		public List<LocalizedSalesData> sales = new List<LocalizedSalesData>();

		/// <summary>
		/// Holds those same lines joined with no separator between them, rebuilt on each vertical
		/// load.
		/// </summary>
		[XmlIgnore]
		public string salesAsString = string.Empty;


		public SalesData()
		{
			sales = new List<LocalizedSalesData>();
			for (int i = 0; i < sales.Count; i++)
			{
				sales[i] = new LocalizedSalesData();
			}
		}


		public void SaveAsXML(string path)
		{
			// FileMode.Create truncates an existing file before the XML is written.
			var serializer = new XmlSerializer(typeof(SalesData));
			var stream = new FileStream(path, FileMode.Create);
			serializer.Serialize(stream, this);
			stream.Close();
		}


		/// <summary>
		/// Returns null after logging when the file is missing; a malformed file lets the
		/// deserializer's exception propagate.
		/// </summary>
		public static SalesData LoadFromXML(string path)
		{
			if (File.Exists(path))
			{
				var serializer = new XmlSerializer(typeof(SalesData));
				using (var stream = new FileStream(path, FileMode.Open))
				{
					var result = serializer.Deserialize(XmlReader.Create(stream, CreateSafeXmlSettings())) as SalesData;
					stream.Close();

					return result;
				}
			}
			else
			{
				Debug.LogError("file not found!");
				return null;
			}
		}


		/// <summary>
		/// Any exception during deserialization, including one raised for a DTD the reader settings
		/// reject, is logged and turned into a null return.
		/// </summary>
		public static SalesData LoadFromXMLText(string inputString)
		{
			var serializer = new XmlSerializer(typeof(SalesData));

			TextReader reader = new StringReader(inputString);

			try
			{
				SalesData returnValue = (SalesData)serializer.Deserialize(XmlReader.Create(reader, CreateSafeXmlSettings()));
				return returnValue;
			}
			catch
			{
				Debug.Log("could not deserialize");
				return null;
			}
		}


		private static XmlReaderSettings CreateSafeXmlSettings()
		{
			var settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			return settings;
		}


		/// <summary>
		/// Writes a category row, a type-description row, then one row per sale in the same column
		/// order. titleSpecialText and languageIDs are not part of this layout.
		/// </summary>
		public void SaveAsTSVHorizontal(string path)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string delimiter = "\t";
			string newLine = Environment.NewLine;

			//
			//CATEGORIES
			//
			stringBuilder.Append("SALES" + delimiter + "ID" + delimiter + "REGION" + delimiter + "CURRENCY" + delimiter + "IMAGE_LINK" + delimiter + "PATTERN_LINK" + delimiter + "START_DATE" + delimiter + "END_DATE" + delimiter + "COLOR" + delimiter + "TEXT_ID_01" + delimiter + "TEXT_ID_02" + delimiter + "TEXT_ID_03" +
				delimiter);
			stringBuilder.Append(newLine);
			//
			//TYPE DESCRIPTION
			//
			stringBuilder.Append("DATA / FORMAT TYPE" + delimiter + "INT" + delimiter + "STRING(ES, US, FR - empty if all)" + delimiter + "STRING(empty if no importance)" + delimiter + "STRING(https:// - empty if none)" + delimiter + "STRING(https:// - empty if default)" + delimiter + "STRING (mm/dd/yyyy)" + delimiter + "STRING (mm/dd/yyyy)" + delimiter +
				"STRING (#ED1C24FF)" + delimiter + "STRING(localization key)" + delimiter + "STRING(localization key)" + delimiter + "STRING(localization key)");
			stringBuilder.Append(newLine);

			//
			//DATA HANDLING
			//
			for (int i = 0; i < sales.Count; i++)
			{
				// Each sale after the first starts on a new line.
				if (i > 0)
				{
					stringBuilder.Append(newLine);
				}
				stringBuilder.Append(sales[i].name + delimiter + sales[i].promotionID + delimiter + sales[i].regionID + delimiter + sales[i].currency + delimiter + sales[i].specialImageLink + delimiter + sales[i].backgroundImageLink + delimiter + sales[i].startingDate + delimiter + sales[i].endingDate + delimiter + sales[i].colorCode + delimiter + sales[i].salesSpecialText1 + delimiter + sales[i].salesSpecialText2 + delimiter + sales[i].salesSpecialText3);
			}

			// File.CreateText overwrites any existing file, and WriteLine adds a line break after
			// the last sale row.
			var outStream = File.CreateText(path);
			outStream.WriteLine(stringBuilder);
			outStream.Close();
		}


		/// <summary>
		/// Replaces the current sales with one sale per line, starting at the third line, and reads
		/// cells by fixed position. A line with fewer than twelve cells throws
		/// IndexOutOfRangeException. If the file is missing, nothing happens and sales is left
		/// untouched.
		/// </summary>
		public void LoadFromTSVHorizontal(string path)
		{
			if (File.Exists(path))
			{
				char delimiter = '\t';
				sales.Clear();

				string[] lines = File.ReadAllLines(path);
				// Indices 0 and 1 are the category and type-description rows that
				// SaveAsTSVHorizontal writes.
				for (int i = 2; i < lines.Length; i++)
				{
					LocalizedSalesData salesData = new LocalizedSalesData();
					Debug.Log(lines[i]);
					string[] splitByTab = lines[i].Split(delimiter);

					salesData.name = splitByTab[0];
					// A non-numeric ID cell, such as an empty one, becomes -1.
					salesData.promotionID = int.TryParse(splitByTab[1], out int result) ? result : -1;
					salesData.regionID = splitByTab[2];
					// The column order here matches the order SaveAsTSVHorizontal writes.
					salesData.currency = splitByTab[3];
					salesData.specialImageLink = splitByTab[4];
					salesData.backgroundImageLink = splitByTab[5];
					salesData.startingDate = splitByTab[6];
					salesData.endingDate = splitByTab[7];
					salesData.colorCode = splitByTab[8];
					salesData.salesSpecialText1 = splitByTab[9];
					salesData.salesSpecialText2 = splitByTab[10];
					salesData.salesSpecialText3 = splitByTab[11];

					sales.Add(salesData);
				}
			}
		}


		/// <summary>
		/// saves vertical-alignment Sheet
		/// </summary>
		/// <param name="path"></param>
		public void SaveAsTSVVertical(string path)
		{
			// Each row is a label cell, a description cell, then one cell per sale, each followed
			// by a tab, so every row ends with a trailing tab.
			StringBuilder stringBuilder = new StringBuilder();
			string delimiter = "\t";
			string newLine = Environment.NewLine;

			//
			//CATEGORIES
			AddDataToString(stringBuilder, "SALES", "DATA / FORMAT TYPE");


			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].name);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);
			// The second line break leaves an empty row at index 1, which the vertical loader
			// skips. The field rows then sit at indices 2 to 13, in the order
			// LoadFromTsvVerticalFromText reads them.
			stringBuilder.Append(newLine);



			//Promotion ID
			AddDataToString(stringBuilder, "ID", "INT");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].promotionID);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//Region details
			AddDataToString(stringBuilder, "REGIONS", "STRING (ES, US, FR - empty if all)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].regionID);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//Start Date details
			AddDataToString(stringBuilder, "START_DATE", "STRING (mm/dd/yyyy)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].startingDate);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//End Date details
			AddDataToString(stringBuilder, "END_DATE", "STRING (mm/dd/yyyy)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].endingDate);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//Currency
			AddDataToString(stringBuilder, "CURRENCY", "STRING (empty if no importance)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].currency);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//Speical Image link
			AddDataToString(stringBuilder, "IMAGE_LINK", "STRING(https://... - empty if default)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].specialImageLink);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//BackgroundImage link
			AddDataToString(stringBuilder, "PATTERN_LINK", "STRING(https://... - empty if default)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].backgroundImageLink);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//Special Color code
			AddDataToString(stringBuilder, "COLOR", "STRING (#ED1C24FF)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].colorCode);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//Special Text
			AddDataToString(stringBuilder, "TEXT_TITLE_ID", "STRING(localization key)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].titleSpecialText);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);



			//Special Text
			AddDataToString(stringBuilder, "TEXT_ID_01", "STRING(localization key)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].salesSpecialText1);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//Special Text 2
			AddDataToString(stringBuilder, "TEXT_ID_02", "STRING(localization key)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].salesSpecialText2);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);


			//Special Text 3
			AddDataToString(stringBuilder, "TEXT_ID_03", "STRING(localization key)");
			for (int i = 0; i < sales.Count; i++)
			{
				stringBuilder.Append(sales[i].salesSpecialText3);
				stringBuilder.Append(delimiter);
			}
			stringBuilder.Append(newLine);



			// File.CreateText overwrites any existing file, and the finished sheet is also echoed
			// to the Unity log.
			StreamWriter outStream = File.CreateText(path);
			outStream.WriteLine(stringBuilder);
			outStream.Close();

			Debug.Log(stringBuilder);
		}


		/// <summary>
		/// If the file is missing, sales and both raw-text fields are left unchanged.
		/// </summary>
		public void LoadFromTsvVertical(string path)
		{
			if (File.Exists(path))
			{
				salesAsStringArray = File.ReadAllLines(path);

				LoadFromTsvVerticalFromText(salesAsStringArray);
			}
		}


		/// <summary>
		/// Builds one sale per column of the name row, then fills each sale from fixed row indices.
		/// Example: the name row "SALES\tDATA / FORMAT TYPE\tA\tB\t" splits into five cells, so
		/// cells 2 to 4 give three sales. The third has no name and is removed, leaving A and B
		/// with values from columns 2 and 3 of rows 2 to 13.
		/// </summary>
		public void LoadFromTsvVerticalFromText(string[] lines)
		{
			if (sales == null)
			{
				sales = new List<LocalizedSalesData>();
			}

			sales.Clear();

			// parts holds every line split on tabs, indexed as parts[row][column].
			string[][] parts = new string[lines.Length][];

			salesAsStringArray = lines;
			salesAsString = string.Empty;

			char delimiter = '\t';

			for (int i = 0; i < parts.Length; i++)
			{
				var str = lines[i].Split(delimiter);
				parts[i] = str;
				salesAsString += lines[i];
				if (i == 0)
				{
					// Two cells or fewer means the row has only the label and description, so the
					// method returns with sales empty.
					if (str.Length > 2)
					{
						for (int j = 2; j < str.Length; j++)
						{
							// Blank name cells still get a sale, so each sale's index matches its
							// column; those sales are removed below.
							LocalizedSalesData salesData = new LocalizedSalesData();
							if (!string.IsNullOrEmpty(str[j]))
							{
								salesData.name = str[j];
							}
							sales.Add(salesData);
						}
					}
					else
					{
						Debug.Log("no sales in spreadsheet");
						return;
					}
				}
			}

			// Reached with an empty list only when lines is empty, since a name row with more than
			// two cells always adds at least one sale.
			if (sales == null || sales.Count <= 0)
			{
				Debug.Log("sales is empty");
				return;
			}

			for (int i = sales.Count - 1; i >= 0; i--)
			{
				// The name is read again by column position. A blank column gives an empty one.
				sales[i].name = parts[0][i + 2];
				if (string.IsNullOrEmpty(sales[i].name))
				{
					// The loop goes backward, so removing a sale does not shift the sales still
					// to be checked.
					sales.RemoveAt(i);
				}
				else
				{
					// Rows are read at fixed indices matching SaveAsTSVVertical. A sheet with
					// fewer than 14 rows, or a row shorter than the name row, throws
					// IndexOutOfRangeException. A non-numeric ID becomes -1.
					sales[i].promotionID = int.TryParse(parts[2][i + 2], out int result) ? result : -1;
					sales[i].regionID = parts[3][i + 2];
					sales[i].startingDate = parts[4][i + 2];
					sales[i].endingDate = parts[5][i + 2];
					sales[i].currency = parts[6][i + 2];
					sales[i].specialImageLink = parts[7][i + 2];
					sales[i].backgroundImageLink = parts[8][i + 2];
					sales[i].colorCode = parts[9][i + 2];
					sales[i].titleSpecialText = parts[10][i + 2];
					sales[i].salesSpecialText1 = parts[11][i + 2];
					sales[i].salesSpecialText2 = parts[12][i + 2];
					sales[i].salesSpecialText3 = parts[13][i + 2];
				}
			}
		}


		/// <summary>
		/// Appends only the label and description cells, each followed by a tab, so sale values
		/// start at column 2; the caller appends the line break.
		/// </summary>
		private void AddDataToString(StringBuilder sb, string dataName, string dataDesc)
		{
			string delimiter = "\t";
			string newLine = Environment.NewLine;

			sb.Append(dataName + delimiter + dataDesc + delimiter);
		}
	}
}
