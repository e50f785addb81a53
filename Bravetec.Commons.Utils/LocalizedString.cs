using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Bravetec.Commons.Utils
{
	/// <summary>
	/// LocalizedString is a simple container of strings depending on CultureInfo.
	/// 
	/// Construct the LocalizedString with the default value (an [lang-neutral cultureinfo, value]  pair), 
	/// then you can add localized string with the "set" method.
	/// 
	/// Sample :
	/// 
	/// LocalizedString label = new LocalizedString("Region", "fr", "Région");
	/// 
	/// gives label.DefaultValue = "Region"
	/// and, with the current CultureInfo to "french (France)" :
	/// label.value = "Région"
	/// 
	/// </summary>
	public class LocalizedString
	{
		#region private members

		/// <summary>
		/// Keyed by CultureInfo; the invariant culture holds the default value, and setting the
		/// same culture again overwrites the earlier value.
		/// </summary>
		private Dictionary<CultureInfo, string> values = new Dictionary<CultureInfo, string>();

		#endregion private members

		#region constructors

		/// <summary>
		/// Constructor : a default value is mandatory
		/// It will have an invariant culture info by default because it is supposed to be the key
		/// </summary>
		/// <param name="defaultValue"></param>
		public LocalizedString(string defaultValue)
		{
			set(CultureInfo.InvariantCulture, defaultValue);
		}

		/// <summary>
		/// Constructor : default value + 1 localized value
		/// </summary>
		/// <param name="defaultValue"></param>
		/// <param name="locale1"></param>
		/// <param name="locale1Value"></param>
		public LocalizedString(string defaultValue, string locale1, string locale1Value)
		{
			set(CultureInfo.InvariantCulture, defaultValue);
			set(locale1, locale1Value);
		}

		/// <summary>
		/// Private constructor for cloning purpose
		/// </summary>
		private LocalizedString()
		{
		}

		/// <summary>
		/// Reading constructor.
		/// 
		/// Constructs from an XmlNode read location is already positionned (XML+locale).
		/// 
		/// The first localized string must be the default one (i.e. the string with culture info ""!!).
		/// </summary>
		/// <param name="node"></param>
		public LocalizedString(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentException("Null node for LocalizedString extraction");
			}
			// A node without children, or holding plain text, is read as a plain default value
			// taken from its inner text.
			if (node.ChildNodes.Count == 0 || node.FirstChild.NodeType == XmlNodeType.Text)
			{
				set(CultureInfo.InvariantCulture, node.InnerText);
				return;
			}
			// Only "string" children are read; a child without a "value" attribute is ignored, and
			// one without "locale" sets the default value.
			foreach (XmlNode stringNode in node)
			{
				if (stringNode.Name == "string")
				{
					XmlAttribute localeAttr = stringNode.Attributes["locale"];
					string locale = null;
					if (localeAttr != null)
					{
						locale = localeAttr.Value;
					}
					XmlAttribute valueAttr = stringNode.Attributes["value"];
					if (valueAttr != null)
					{
						set(locale, valueAttr.Value);
					}
				}
			}
		}

		#endregion constructors

		#region serialization

		/// <summary>
		/// Persist this LocalizedString to the 'writer' XML location
		/// </summary>
		/// <param name="writer"></param>
		public void SaveToNode(XmlWriter writer)
		{
			// Each entry becomes one "string" element; the invariant entry is written without a
			// "locale" attribute, which the reading constructor maps back to the default.
			foreach (KeyValuePair<CultureInfo, string> kvp in values)
			{
				writer.WriteStartElement("string");
				if (kvp.Key != CultureInfo.InvariantCulture)
				{
					writer.WriteAttributeString("locale", kvp.Key.Name);
				}
				writer.WriteAttributeString("value", kvp.Value);
				writer.WriteEndElement();
			}
		}

		#endregion serialization

		#region accesseurs deprecated

		/// <summary>
		/// Setter
		/// </summary>
		/// <param name="locale"></param>
		/// <returns></returns>
		public string this[string locale]
		{
			get
			{
				return get(locale);
			}
			set
			{
				set(locale, value);
			}
		}

		/// <summary>
		/// Setter
		/// </summary>
		/// <param name="locale"></param>
		/// <returns></returns>
		public string this[CultureInfo locale]
		{
			get
			{
				return get(locale);
			}
			set
			{
				set(locale, value);
			}
		}

		/// <summary>
		/// current value accordingly to the UI locale
		/// </summary>
		public string Value
		{
			get
			{
				return get(Thread.CurrentThread.CurrentUICulture);
			}
		}

		/// <summary>
		/// value accordingly to the Invariant locale
		/// </summary>
		public string DefaultValue
		{
			get
			{
				return get(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// package private method
		/// </summary>
		/// <param name="locale"></param>
		/// <param name="value"></param>
		private void set(string locale, string value)
		{
			set(getCultureInfo(locale), value);
		}

		/// <summary>
		/// package private method
		/// </summary>
		/// <param name="locale"></param>
		/// <param name="value"></param>
		private void set(CultureInfo locale, string value)
		{
			values[locale] = value;
		}

		/// <summary>
		/// package private method
		/// </summary>
		/// <param name="locale"></param>
		/// <returns></returns>
		private string get(CultureInfo locale)
		{
			// Lookup order is the exact culture, then its parent only (for example "fr-FR" then
			// "fr"); it never falls back to the default value, so null is returned when neither
			// exists.
			if (values.ContainsKey(locale))
			{
				return values[locale];
			}
			if ((locale.Parent != null) && (values.ContainsKey(locale.Parent)))
			{
				return values[locale.Parent];
			}
			return null;
		}

		/// <summary>
		/// package private
		/// </summary>
		/// <param name="locale"></param>
		/// <returns></returns>
		private string get(string locale)
		{
			return get(getCultureInfo(locale));
		}

		private CultureInfo getCultureInfo(string locale)
		{
			try
			{
				if (locale != null)
				{
					// An unknown culture name throws ArgumentException, which is caught so the
					// value lands under the invariant culture instead.
					return CultureInfo.GetCultureInfo(locale);
				}
			}
			catch (ArgumentException) { }
			return CultureInfo.InvariantCulture;

		}

		public override string ToString()
		{
			return Value;
		}

		/// <summary>
		/// Concatene les valeurs de localisation de (this) avec celles de localizedString 
		/// sans toucher à this.
		/// </summary>
		public LocalizedString Concatenate(LocalizedString localizedString, String separator)
		{
			// Cultures present in both are joined as "this + separator + other"; a culture only in
			// this one gets the separator with nothing after it, and one only in the argument gets
			// the separator in front.
			LocalizedString locRes = new LocalizedString();

			foreach (KeyValuePair<CultureInfo, string> kvp in values)
			{
				locRes.values.Add(kvp.Key, kvp.Value + separator + (localizedString.values.ContainsKey(kvp.Key) ? localizedString.values[kvp.Key] : ""));
			}
			foreach (KeyValuePair<CultureInfo, string> kvp in localizedString.values)
			{
				if (!locRes.values.ContainsKey(kvp.Key))
				{
					locRes.values.Add(kvp.Key, separator + kvp.Value);
				}
			}

			return locRes;
		}

		#endregion accesseurs deprecated
	}
}
