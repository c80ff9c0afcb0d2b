/*
 * Wraps one XmlDocument loaded from a file, reading and writing int, float and string values at
 * XPath locations. Open, or the path constructor, loads the document and remembers its path, which
 * the parameterless Save and Folder later reuse. Getters that take a default return it when the
 * path matches nothing or the text does not convert. Setters change only nodes that already exist
 * and never add any.
 */
#region Using directives

using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Globalization;

#endregion

namespace Engine
{
	public class XmlConfig
	{
		XmlDocument xmlDoc;
		string openedFile;
		NumberFormatInfo provider;

		public string Folder
		{
			// openedFile is set only by Open, so this needs a prior successful Open.
			get {	return new FileInfo(openedFile).DirectoryName; }
		}
		
		public XmlConfig()
		{
			Init();
		}

		public XmlConfig( string xmlFileName )
		{
			Init();
			Open( xmlFileName );
		}

		void Init()
		{
			xmlDoc = new XmlDocument();
			// With no resolver, external resources such as DTDs are not fetched while loading.
			xmlDoc.XmlResolver = null;
			openedFile = null;
			provider = new NumberFormatInfo();
			// Floats are read and written with "." as the decimal separator, so "1.5" parses to
			// 1.5 whatever the thread culture.
			provider.NumberDecimalSeparator = ".";
		}

		public void Open( string xmlFileName )
		{
			xmlDoc.Load( xmlFileName );
			// The path is stored only after Load succeeds, so a failed load keeps the previous
			// path.
			openedFile = xmlFileName;
		}

		public void Save( string xmlFileName )
		{
			xmlDoc.Save( xmlFileName );
		}

		public void Save()
		{
			Save( openedFile );
		}

		public int GetNumNodes( string xpath )
		{
			XmlNodeList nodes = xmlDoc.SelectNodes( xpath );
			if( nodes != null ){
				return nodes.Count;
			}
			return 0;
		}

		public bool NodeExist( string xpath )
		{
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			if( node != null ) return true;
			return false;
		}

		public int GetInt( string xpath )
		{
			int value = 0;
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			// No match leaves node null and the exception is swallowed, as is bad text such as
			// "12x", so both give 0.
			try {
				value = Convert.ToInt32( node.InnerText );
			} catch {
			}
			return value;
		}

		public int GetInt( string xpath, int defaultValue )
		{
			int value = 0;
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			if( node == null ) return defaultValue;
			try {
				value = Convert.ToInt32( node.InnerText );
			} catch {
				return defaultValue;
			}
			return value;
		}

		public void SetInt( string xpath, int value )
		{
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			// A path that matches nothing is silently ignored.
			if( node == null ) return;
			node.InnerText = value.ToString();
		}

		public float GetFloat( string xpath )
		{
			float value = 0;
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			try {
				value = Convert.ToSingle( node.InnerText, provider );
			}catch{
			}
			return value;
		}

		public float GetFloat( string xpath, float defaultValue )
		{
			float value = 0;
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			if( node == null ) return defaultValue;
			try {
				value = Convert.ToSingle( node.InnerText, provider );
			}catch{
				return defaultValue;
			}
			return value;
		}

		public void SetFloat( string xpath, float value )
		{
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			if( node == null ) return;
			node.InnerText = Convert.ToString( value, provider );
		}

		public string GetString( string xpath )
		{
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			// Expects the path to match; the overload with a default covers a missing node.
			return node.InnerText;
		}

		public string GetString( string xpath, string defaultValue )
		{
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			if( node == null ) return defaultValue;
			return node.InnerText;
		}

		public void SetString( string xpath, string value )
		{
			XmlNode node = xmlDoc.SelectSingleNode( xpath );
			if( node == null ) return;
			node.InnerText = value;
		}
	}
}
