/*
 * Reads the SpoilageInfo XML resource once, in the constructor, into a heat exchange rate and
 * three lookup tables: spoilage days per id, and temperature and isolation per environment type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

//info about spoilage (time and enviroments)
public class SpoilageInfoStorage
{
	private const string PATH = "Data/SpoilageInfo";

	public float BaseHeatExchangeRate { get; private set; }
	public Dictionary<string, float> SpoilageRates { get; private set; }
	public Dictionary<ItemEnviromentType, float> EnviromentTemperatures { get; private set; }
	public Dictionary<ItemEnviromentType, bool> EnviromentIsolation { get; private set; }

	public SpoilageInfoStorage()
	{
		SpoilageRates = new Dictionary<string, float>();
		EnviromentTemperatures = new Dictionary<ItemEnviromentType, float>();
		EnviromentIsolation = new Dictionary<ItemEnviromentType, bool>();

		LoadFile(PATH);
	}

	/// <summary>
	/// Numbers parse with the invariant culture, so "1.5" reads the same in every locale, and
	/// Dictionary.Add throws if an id or environment type repeats.
	/// </summary>
	private void LoadFile(string path)
	{
		var data = Resources.Load<TextAsset>(path).text;
		var doc = new XmlDocument();
		doc.InnerXml = data;

		foreach (XmlNode node in doc.GetElementsByTagName("SpoilageRates").OfType<XmlElement>().FirstOrDefault().ChildNodes)
		{
			string id = XMLUtils.GetAttrValue(node, "id");
			float days = float.Parse(XMLUtils.GetAttrValue(node, "days"), CultureInfo.InvariantCulture);
			SpoilageRates.Add(id, days);
		}

		// The heatExchangeRate attribute sits on the TemperatureSettings element itself, and each
		// of its children describes one environment.
		XmlElement NodeRoot = doc.GetElementsByTagName("TemperatureSettings").OfType<XmlElement>().FirstOrDefault();
		BaseHeatExchangeRate = float.Parse(NodeRoot.GetAttribute("heatExchangeRate"), CultureInfo.InvariantCulture);

		foreach (XmlNode node in NodeRoot.ChildNodes)
		{
			// Inventory is passed as the fallback argument for a type that does not parse.
			ItemEnviromentType type = EnumExtensions.TryParseEnum<ItemEnviromentType>(XMLUtils.GetAttrValue(node, "type"), ItemEnviromentType.Inventory);
			float temperature = float.Parse(XMLUtils.GetAttrValue(node, "temperature"), CultureInfo.InvariantCulture);
			bool isIsolate = bool.Parse(XMLUtils.GetAttrValue(node, "isolated"));

			// Both tables get the same key in the same step, so they hold the same set of
			// environment types.
			EnviromentTemperatures.Add(type, temperature);
			EnviromentIsolation.Add(type, isIsolate);
		}
	}
}
