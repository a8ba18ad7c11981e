/*
 * Rich text box fed through an object-valued DynamicDocument property: each new value replaces
 * Document with a private copy, made by saving the given FlowDocument to an in-memory XamlPackage
 * stream and loading that into a fresh document. Any other value, including null, yields an empty
 * document, and edits in the control never reach the source.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Talritra.Control.View {
	public class RichDocument : RichTextBox {
		
		public static readonly DependencyProperty DynamicDocumentProperty;
		
		public static object DefaultDynamicDocument;


		static RichDocument() {
			// The default is taken from DefaultDynamicDocument's value when the type initializes;
			// later assignments to that field do not change it.
			FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(DefaultDynamicDocument, OnPropertyChangedCallback);
			DynamicDocumentProperty = DependencyProperty.Register("DynamicDocument", typeof(object), typeof(RichDocument), metadata);
		}

		// ==========================================================================================
		// NEW_PROPERTIES
		// ==========================================================================================

		public object DynamicDocument {
			get { return this.GetValue(DynamicDocumentProperty); }
			set { this.SetValue(DynamicDocumentProperty, value); }
		}
		private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is RichDocument control) {
				control.Document = Copy(e.NewValue);
			}
		}		
		private static FlowDocument Copy(object value) {
			FlowDocument result = new FlowDocument();
			
			if (value is FlowDocument source) {
				TextRange sourceRange = new TextRange(source.ContentStart, source.ContentEnd);
				using(MemoryStream stream = new MemoryStream()) {
					sourceRange.Save(stream, DataFormats.XamlPackage);
					stream.Position = 0;
					TextRange resultRange = new TextRange(result.ContentStart, result.ContentEnd);
					resultRange.Load(stream, DataFormats.XamlPackage);
				}
			}
			return result;
		}
	}
}
