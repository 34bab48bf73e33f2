using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// A category's questions, read from XML with the serializer's default element names:
/// ToFContainer, Quizes, ToF and one element for each field of ToF.
/// </summary>
public class ToFContainer {
	public List<ToF> Quizes = new List<ToF>();

	static XmlSerializer serializer = new XmlSerializer (typeof(ToFContainer));

	// Null tells the game the file is missing or is no questions file.
	public static ToFContainer Load(string path) {
		try {
			using (FileStream stream = new FileStream (path, FileMode.Open, FileAccess.Read)) {
				return serializer.Deserialize (stream) as ToFContainer;
			}
		} catch (Exception e) when (e is IOException || e is InvalidOperationException) {
			return null;
		}
	}

	public static ToFContainer DownloadedXML(StringReader reader) {
		return serializer.Deserialize (reader) as ToFContainer;
	}
}
