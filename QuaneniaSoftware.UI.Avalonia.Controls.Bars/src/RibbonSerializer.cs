using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Handles serializing/deserializing the layout of a <see cref="Ribbon"/>.
	/// </summary>
	public class RibbonSerializer
	{
		#region Helper Methods

		/// <summary>
		/// Creates an <see cref="XmlReader"/> over an XML string.
		/// </summary>
		/// <param name="xml">An XML string.</param>
		/// <returns>The created <see cref="XmlReader"/>.</returns>
		private static XmlReader CreateStringReader(String xml)
		{
			// CloseInput disposes the StringReader together with the XmlReader. Comments such as
			// the header written by Serialize are dropped when loading.
			var readerSettings = new XmlReaderSettings {
				CloseInput = true,
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				IgnoreWhitespace = true,
			};
			return XmlReader.Create(new StringReader(xml), readerSettings);
		}

		/// <summary>
		/// Creates an <see cref="XmlWriter"/> with proper settings over a <see cref="StringBuilder"/>.
		/// </summary>
		/// <param name="sb">A <see cref="StringBuilder"/>.</param>
		/// <returns>The created <see cref="XmlWriter"/>.</returns>
		private static XmlWriter CreateWriter(StringBuilder sb)
		{
			// Serialize calls WriteStartDocument, but no XML declaration is emitted because
			// OmitXmlDeclaration is set.
			var writerSettings = new XmlWriterSettings {
				OmitXmlDeclaration = true,
				Indent = true,
				IndentChars = "\t",
			};
			return XmlWriter.Create(sb, writerSettings);
		}

		#endregion

		#region Deserialize

		/// <summary>
		/// Handles deserializing data within a <Ribbon> element.
		/// </summary>
		/// <param name="element">The <Ribbon> element.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/> to restore layout information to.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		private void DeserializeRibbon(XElement element, Ribbon ribbon, RibbonSerializerOptions options)
		{
			foreach (var childElement in element.Elements()) {
				switch (childElement.Name.LocalName) {
					case "Properties":
						DeserializeRibbonProperties(childElement, ribbon, options);
						break;
					case "QuickAccessToolBarItems":
						DeserializeQuickAccessToolBarItems(childElement, ribbon, options);
						break;
				}
			}
		}

		/// <summary>
		/// Handles deserializing data within a <Properties> element.
		/// </summary>
		/// <param name="element">The <Properties> element.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/> to restore layout information to.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		private void DeserializeRibbonProperties(XElement element, Ribbon ribbon, RibbonSerializerOptions options)
		{
			foreach (var childElement in element.Elements())
				DeserializeRibbonProperty(childElement, ribbon, options);
		}

		/// <summary>
		/// Handles deserializing a single property element underneath a <Properties> element.
		/// </summary>
		/// <param name="element">The property element.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/> to restore layout information to.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		private void DeserializeRibbonProperty(XElement element, Ribbon ribbon, RibbonSerializerOptions options)
		{
			// Only leaf elements carry a property value. Nested elements are skipped so their
			// concatenated inner text is never parsed as a value.
			if (element.HasElements)
				return;

			var name = element.Name.LocalName;
			var value = element.Value;
			SetSerializedRibbonProperty(ribbon, name, value, options);
		}

		/// <summary>
		/// Tries to add the item with the specified key to the Quick Access ToolBar of the <see cref="Ribbon"/>.
		/// </summary>
		/// <param name="itemKey">The key of the item to add.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/>.</param>
		/// <returns>
		/// <c>true</c> if the item was added; otherwise, <c>false</c>.
		/// </returns>
		private static Boolean TryAddQuickAccessToolBarItem(String itemKey, Ribbon ribbon)
		{
			if (!String.IsNullOrEmpty(itemKey))
				return ribbon.QuickAccessToolBar?.TryAddElement(itemKey) ?? false;

			return false;
		}

		/// <summary>
		/// Handles deserializing data within a "Key"/"UnsupportedItem" element underneath a <QuickAccessToolBarItems> element.
		/// </summary>
		/// <param name="element">The "Key"/"UnsupportedItem" element.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/> to restore layout information to.</param>
		/// <returns>
		/// <c>true</c> if the item was restored successfully; otherwise, <c>false</c>.
		/// </returns>
		private static Boolean DeserializeQuickAccessToolBarItem(XElement element, Ribbon ribbon)
		{
			if (element.Name.LocalName == "Key") {
				var itemKey = element.Value;
				if (!String.IsNullOrEmpty(itemKey))
					return TryAddQuickAccessToolBarItem(itemKey, ribbon);
			}

			return false;
		}

		/// <summary>
		/// Tries to clear the items of the specified <see cref="RibbonQuickAccessToolBar"/>.
		/// </summary>
		/// <param name="quickAccessToolBar">The <see cref="RibbonQuickAccessToolBar"/>.</param>
		/// <returns>
		/// <c>true</c> if the items were cleared; otherwise, <c>false</c>.
		/// </returns>
		private static Boolean TryClearQuickAccessToolBarItems(RibbonQuickAccessToolBar quickAccessToolBar)
		{
			return quickAccessToolBar.TryClearItems();
		}

		/// <summary>
		/// Handles deserializing data within a <QuickAccessToolBarItems> element.
		/// </summary>
		/// <param name="element">The <QuickAccessToolBarItems> element.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/> to restore layout information to.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		/// <exception cref="System.InvalidOperationException">Unable to restore Quick Access ToolBar items because the 'Ribbon.QuickAccessToolBar' is undefined or the current collection of items could not be cleared.</exception>
		private void DeserializeQuickAccessToolBarItems(XElement element, Ribbon ribbon, RibbonSerializerOptions options)
		{
			// The existing items are cleared before any key is restored. If every key then fails
			// to resolve, the bar is left empty instead of keeping its old items.
			if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarItems)) {
				if (ribbon.QuickAccessToolBar == null)
					throw new InvalidOperationException("Unable to restore Quick Access ToolBar items because the 'Ribbon.QuickAccessToolBar' is undefined.");

				// Clearing has to succeed before items are added, otherwise restored keys would be
				// appended after the current items and could appear twice.
				if (!TryClearQuickAccessToolBarItems(ribbon.QuickAccessToolBar))
					throw new InvalidOperationException("Unable to restore Quick Access ToolBar items because the current collection of items could not be cleared. Ensure the 'RibbonQuickAccessToolBar.ItemsSource' supports modification and/or remove the 'RibbonSerializerOptions.QuickAccessToolBarItems' option when deserializing.");

				// "UnsupportedItem" elements and keys that cannot be added are skipped one by one,
				// so a single stale key does not stop the rest from loading.
				foreach (var childElement in element.Elements())
					DeserializeQuickAccessToolBarItem(childElement, ribbon);
			}
		}

		/// <summary>
		/// Restores the layout of the specified <see cref="Ribbon"/> from XML.
		/// </summary>
		/// <param name="ribbon">The <see cref="Ribbon"/> to restore layout information to.</param>
		/// <param name="xml">The serialized XML.</param>
		public void Deserialize(Ribbon ribbon, String xml) => Deserialize(ribbon, xml, RibbonSerializerOptions.All);

		/// <summary>
		/// Restores the layout of the specified <see cref="Ribbon"/> from XML.
		/// </summary>
		/// <param name="ribbon">The <see cref="Ribbon"/> to restore layout information to.</param>
		/// <param name="xml">The serialized XML.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/> value that determines what is deserialized.</param>
		public void Deserialize(Ribbon ribbon, String xml, RibbonSerializerOptions options)
		{
			if (ribbon == null)
				throw new ArgumentNullException(nameof(ribbon));

			if (options == RibbonSerializerOptions.None)
				return;

			// XDocument.Load throws on malformed XML, and StringReader throws on a null string, so
			// bad input raises an exception and no part of the layout is restored.
			using (var xmlReader = CreateStringReader(xml)) {
				var xDocument = XDocument.Load(xmlReader);
				// A document whose root is not <Ribbon> is ignored silently rather than rejected.
				// The "Version" attribute is never read here.
				if (xDocument?.Root?.Name.LocalName == "Ribbon")
					DeserializeRibbon(xDocument.Root, ribbon, options);
			}
		}

		#endregion
		
		#region Serialize

		/// <summary>
		/// Gets a key that can be used when serializing/deserializing the <see cref="RibbonQuickAccessToolBar"/> of 
		/// the specified <see cref="Ribbon"/> based on the item which may be represented by an <see cref="Object"/>. 
		/// </summary>
		/// <param name="ribbon">The <see cref="Ribbon"/>.</param>
		/// <param name="item">The <see cref="Object"/> to get the unique key for or <see langword="null"/>.</param>
		/// <returns>The unique key or <see langword="null"/>.</returns>
		protected virtual String GetQuickAccessToolBarItemKey(Ribbon ribbon, Object item)
		{
			var itemKey = BarKeyedObjectResolver.GetObjectKey(item);
			// Only a plain data item with no resolvable key falls back to the key of its generated
			// container. AvaloniaObject items are assumed to carry their own key.
			if (itemKey == null && !(item is AvaloniaObject)) {
				var qat = ribbon.QuickAccessToolBar;
				if (qat != null && qat.Items.Contains(item)) {
					var container = ribbon.QuickAccessToolBar.ContainerFromItem(item);
					if (container != null)
						itemKey = BarControlService.GetKey(container);
				}
			}

			return itemKey;
		}

		/// <summary>
		/// Serializes a collection of properties under a <Properties> element.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
		/// <param name="properties">The properties to write.</param>
		private static void SerializeProperties(XmlWriter writer, IEnumerable<KeyValuePair<String, String>> properties)
		{
			if (properties != null) {
				// The start tag is written lazily so an empty sequence writes no empty
				// <Properties> element. The sequence is enumerated only once.
				var isElementStarted = false;
				foreach (var item in properties) {
					if (!isElementStarted) {
						writer.WriteStartElement("Properties");
						isElementStarted = true;
					}
					SerializeProperty(writer, item.Key, item.Value);
				}
				if (isElementStarted)
					writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Serializes a property underneath a <Properties> element.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
		/// <param name="name">The name of the property to write.</param>
		/// <param name="value">The value of the property to write.</param>
		private static void SerializeProperty(XmlWriter writer, String name, String value)
		{
			// Null or empty values are left out, so on load the ribbon keeps its current value for
			// that property. The name must be a valid XML element name, or the writer throws.
			if (!String.IsNullOrEmpty(value)) {
				writer.WriteStartElement(name);
				writer.WriteString(value);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Serializes a single item underneath a <QuickAccessToolBarItems> element.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/>.</param>
		/// <param name="item">The item being serialized.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		private void SerializeQuickAccessToolBarItem(XmlWriter writer, Ribbon ribbon, Object item, RibbonSerializerOptions options)
		{
			if (item == null)
				return;

			var itemKey = GetQuickAccessToolBarItemKey(ribbon, item);
			if (!String.IsNullOrEmpty(itemKey)) {
				writer.WriteStartElement("Key");
				writer.WriteString(itemKey);
				writer.WriteEndElement();
			}
			else {
				writer.WriteStartElement("UnsupportedItem");
				// The text is a readable marker only. Deserialization never turns it back into an
				// item.
				writer.WriteString(item.ToString() ?? item.GetType().ToString());
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Serializes the <QuickAccessToolBarItems> element.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/>.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		private void SerializeQuickAccessToolBarItems(XmlWriter writer, Ribbon ribbon, RibbonSerializerOptions options)
		{
			if (!options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarItems))
				return;

			if (ribbon.QuickAccessToolBar == null)
				return;

			var openElement = false;
			foreach (var item in ribbon.QuickAccessToolBar.Items) {
				// Null items are skipped. If the bar has no non-null items, no
				// <QuickAccessToolBarItems> element is written at all.
				if (item != null) {
					if (!openElement) {
						writer.WriteStartElement("QuickAccessToolBarItems");
						openElement = true;
					}
					SerializeQuickAccessToolBarItem(writer, ribbon, item, options);
				}
			}

			if (openElement)
				writer.WriteEndElement();
		}

		/// <summary>
		/// Serializes a specific <see cref="Ribbon"/> to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/> being serialized.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		private void SerializeRibbon(XmlWriter writer, Ribbon ribbon, RibbonSerializerOptions options)
		{
			writer.WriteStartElement("Ribbon");
			// The format version is written as "1". It can tell future readers which layout to
			// expect.
			writer.WriteAttributeString("Version", 1.ToString());

			SerializeRibbonProperties(writer, ribbon, options);
			SerializeQuickAccessToolBarItems(writer, ribbon, options);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Serializes the <Properties> element.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
		/// <param name="ribbon">The <see cref="Ribbon"/>.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		private void SerializeRibbonProperties(XmlWriter writer, Ribbon ribbon, RibbonSerializerOptions options)
		{
			SerializeProperties(writer, GetSerializedRibbonProperties(ribbon, options));
		}

		/// <summary>
		/// Gets the property name/value pairs to serialize, and may be overridden as needed.
		/// </summary>
		/// <param name="ribbon">The <see cref="Ribbon"/>.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		/// <returns>
		/// An enumerable of property name/value pairs (may be empty, but not null).
		/// </returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "It's user-controlled, just pass it through.")]
		protected virtual IEnumerable<KeyValuePair<String, String>> GetSerializedRibbonProperties(Ribbon ribbon, RibbonSerializerOptions options)
		{
			if (options.HasFlag(RibbonSerializerOptions.LayoutMode))
				yield return new KeyValuePair<String, String>(nameof(Ribbon.LayoutMode), ribbon.LayoutMode.ToString());

			if (options.HasFlag(RibbonSerializerOptions.MinimizedState))
				yield return new KeyValuePair<String, String>(nameof(Ribbon.IsMinimized), XmlConvert.ToString(ribbon.IsMinimized));

			if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarAllowLabels))
				yield return new KeyValuePair<String, String>(nameof(Ribbon.AllowLabelsOnQuickAccessToolBar), XmlConvert.ToString(ribbon.AllowLabelsOnQuickAccessToolBar));

			if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarLocation))
				yield return new KeyValuePair<String, String>(nameof(Ribbon.QuickAccessToolBarLocation), ribbon.QuickAccessToolBarLocation.ToString());

			if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarMode))
				yield return new KeyValuePair<String, String>(nameof(Ribbon.QuickAccessToolBarMode), ribbon.QuickAccessToolBarMode.ToString());
		}

		/// <summary>
		/// Handles deserializing property values to be overridden as needed.
		/// </summary>
		/// <param name="ribbon">The <see cref="Ribbon"/>.</param>
		/// <param name="name">The name of the property.</param>
		/// <param name="value">The value of the property.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/>.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "It's user-controlled, just pass it through.")]
		protected virtual void SetSerializedRibbonProperty(Ribbon ribbon, String name, String value, RibbonSerializerOptions options)
		{
			if (ribbon == null)
				throw new ArgumentNullException(nameof(ribbon));

			// Unknown element names do nothing, which lets documents written by an overriding
			// GetSerializedRibbonProperties load without error.
			switch (name) {
				case nameof(Ribbon.LayoutMode):
					// Each property is applied only when its option flag is set and the text
					// parses. Anything else keeps the ribbon's current value. Enum.TryParse is
					// case-sensitive here and also accepts numeric strings.
					if (options.HasFlag(RibbonSerializerOptions.LayoutMode) && Enum.TryParse(value, out RibbonLayoutMode layoutMode))
						ribbon.LayoutMode = layoutMode;
					break;

				case nameof(Ribbon.IsMinimized):
					if (options.HasFlag(RibbonSerializerOptions.MinimizedState) && Boolean.TryParse(value, out Boolean isMinimized))
						ribbon.IsMinimized = isMinimized;
					break;

				case nameof(Ribbon.QuickAccessToolBarLocation):
					if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarLocation) && Enum.TryParse(value, out RibbonQuickAccessToolBarLocation quickAccessToolBarPosition))
						ribbon.QuickAccessToolBarLocation = quickAccessToolBarPosition;
					break;

				case nameof(Ribbon.QuickAccessToolBarMode):
					if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarMode) && Enum.TryParse(value, out RibbonQuickAccessToolBarMode quickAccessToolBarMode))
						ribbon.QuickAccessToolBarMode = quickAccessToolBarMode;
					break;

				case nameof(Ribbon.AllowLabelsOnQuickAccessToolBar):
					if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarAllowLabels) && Boolean.TryParse(value, out Boolean allowLabels))
						ribbon.AllowLabelsOnQuickAccessToolBar = allowLabels;
					break;
			}
		}

		/// <summary>
		/// Serializes the specified <see cref="Ribbon"/>.
		/// </summary>
		/// <param name="ribbon">The <see cref="Ribbon"/> to serialize.</param>
		/// <returns>The serialized XML.</returns>
		public String Serialize(Ribbon ribbon) => Serialize(ribbon, RibbonSerializerOptions.All);

		/// <summary>
		/// Serializes the specified <see cref="Ribbon"/>.
		/// </summary>
		/// <param name="ribbon">The <see cref="Ribbon"/> to serialize.</param>
		/// <param name="options">The <see cref="RibbonSerializerOptions"/> value that determines what is serialized.</param>
		/// <returns>The serialized XML.</returns>
		public String Serialize(Ribbon ribbon, RibbonSerializerOptions options)
		{
			if (ribbon == null)
				throw new ArgumentNullException(nameof(ribbon));

			// No options means nothing to write. An empty string is returned instead of a document
			// holding only an empty <Ribbon>.
			if (options == RibbonSerializerOptions.None)
				return String.Empty;
			
			var sb = new StringBuilder();
			using (var writer = CreateWriter(sb)) {
				writer.WriteStartDocument();
				writer.WriteComment(" Quanenia Avalonia Bars - Ribbon layout (controls-vendor.example) ");

				SerializeRibbon(writer, ribbon, options);

				writer.WriteEndDocument();
				writer.Flush();

				// The text is read before the writer is disposed. Flush has already pushed every
				// buffered character into the StringBuilder.
				return sb.ToString();
			}
		}

		#endregion
	}
}
