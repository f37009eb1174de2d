/*
 * Defines named report placeholders and converts them inside WPF FlowDocuments between two forms:
 * a read-only TextBox in an InlineUIContainer showing "[name]", and a plain Run holding
 * "[###***name***###]" that can be saved as text. Each ReportDescribe takes its display name from
 * application resources and collects the same key's text from every locale, so markers in any
 * language are recognized. RichTextBoxConversions walks paragraphs and list items and asks the
 * describes for a match. It swaps each matching inline for one built by the describe's delegates,
 * keeping the old inline's font and decorations. Run-to-box conversion copies the document first
 * and edits the copy, while box-to-run edits the source before copying it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MiviZo
{
    #region === Description ===
    /// <summary>
    /// Holds one placeholder kind: its enum code, its display name, every localized name that
    /// counts as a match, and three factories for the inline placed where a marker stands.
    /// </summary>
    public class ReportDescribe
    {
        public enum Describes // Типы записей
        {
            StartTime, StopTime, CreateDate, PageNo, PageCount,
            ScanedDevices, FileTypes, FilesCount, CryptedFilesFound, Describe,
			Version, Plugins, PluginSelection,
		}

		public ReportDescribeInlines InlineValue; // значение
		public ReportDescribeInlines InlineText; // значение в подсвеченном тексте
		public ReportDescribeInlines InlineRTFText; // значение в подсвеченном тексте при сохранении и переносе

		/// <summary>
		/// The converters insert every result into a paragraph, and one element can't sit in two
		/// places, so each call should build a new Inline; the defaults create a fresh element each
		/// time.
		/// </summary>
		public delegate Inline ReportDescribeInlines();

		#region ==== Constructors ====
		/// <summary>
		/// Missing delegates fall back to the defaults: text and value both become a read-only box
		/// showing "[Name]", and the RTF text becomes a Run with the long marker.
		/// </summary>
		public ReportDescribe(Describes _code, string resourceName, ReportDescribeInlines inlineText = null, ReportDescribeInlines inlineValue = null, ReportDescribeInlines inlineRTFText = null)
        {
            Code = _code;
			var _l = Localization.Locale.Instance;
			var _items = Localization.Locale.Items;


			// FindResource throws if the key is absent, so each resourceName must exist in the
			// application's resources.
			Name = Application.Current.FindResource(resourceName).ToString();
            var names_ = new System.Collections.Generic.List<string>();
            // Collecting the key from each locale lets a document written with another language's
            // names still match; if no locale has the key, CheckNames stays empty and nothing
            // matches.
            foreach (var item in Localization.Locale.Items)
            {
                if (item.Dict.Contains(resourceName))
                {
                    names_.Add(item.Dict[resourceName].ToString());
                }
            }
            CheckNames = names_.ToArray();

            InlineText = (inlineText == null) ? new ReportDescribeInlines(defaultInline) : inlineText;
            InlineValue = (inlineValue == null) ? new ReportDescribeInlines(defaultInline) : inlineValue;
			InlineRTFText = (inlineRTFText == null) ? new ReportDescribeInlines(defaultRTFInline) : inlineRTFText;

		}
        #endregion

        #region ==== properties ====

        public string Name { get; set; }
        public string[] CheckNames { get; set; }

        public Describes Code { get; set; }
        #endregion


        /* inline elements */
        public string ToName(string text)
        {
            // For a name X this gives "[X]", the text shown in the read-only box.
            return $"[{text}]";
        }

		public string ToRTFName(string text)
		{
			// For X this gives "[###***X***###]", the form kept as plain text in a Run.
			return $"[###***{text}***###]";
		}
		public string RTFName
        {
            get => ToRTFName(Name);
        }
        Inline defaultInline()
        {
            return RichTextBoxConversions.getContainerWithTextBlock(ToName(Name));
        }

		Inline defaultRTFInline()
		{
			return new Run(ToRTFName(Name));
		}


		public bool CheckName(string text)
        {
            // Compares without case against every localized name, so "[start]" matches an entry
            // "Start"; the whole box text must equal the bracketed name.
            return (CheckNames.FirstOrDefault(s => string.Compare(ToName(s), text, true) == 0) != null);
        }
		public bool CheckRTFName(string text)
		{
			// Same test for the long marker; a Run holding any text besides the marker is not
			// matched.
			return (CheckNames.FirstOrDefault(s => string.Compare(ToRTFName(s), text, true) == 0) != null);
		}

		#region ==== Static methods ====
		/// <summary>
		/// Built when the class is first used, which needs Application.Current and its resources to
		/// be ready then; there is one entry per Describes value.
		/// </summary>
		public static ReportDescribe[] reportDescribes = new ReportDescribe[] {
			new ReportDescribe(Describes.StartTime, "ReportDescribes.StartTime"),
			new ReportDescribe(Describes.StopTime, "ReportDescribes.StopTime"),
			new ReportDescribe(Describes.CreateDate, "ReportDescribes.CreateDate"),
			new ReportDescribe(Describes.PageNo, "ReportDescribes.PageNo"),
			new ReportDescribe(Describes.PageCount, "ReportDescribes.PageCount"),
			new ReportDescribe(Describes.ScanedDevices, "ReportDescribes.ScanedDevices"),
			new ReportDescribe(Describes.FileTypes, "ReportDescribes.FileTypes"),
			new ReportDescribe(Describes.FilesCount, "ReportDescribes.FilesCount"),
			new ReportDescribe(Describes.CryptedFilesFound, "ReportDescribes.CryptedFilesFound"),
			new ReportDescribe(Describes.Describe, "ReportDescribes.Describe"),
			new ReportDescribe(Describes.Version, "ReportDescribes.Version"),
			new ReportDescribe(Describes.Plugins, "ReportDescribes.Plugins"),
			new ReportDescribe(Describes.PluginSelection, "ReportDescribes.PluginSelection")
		};
        #endregion
    }
    #endregion

    public static class RichTextBoxConversions
    {

		/// <summary>
		/// Replaces each read-only box whose text names a describe with that describe's RTF-text
		/// inline (isName) or value inline. After each swap the scan stops and restarts from the
		/// first block, since the collection being walked has just changed; the loop ends after a
		/// pass with no change. Example: a paragraph with boxes "[A]" and "[B]" takes three passes,
		/// two swaps and one clean pass. Only paragraphs and lists are searched.
		/// </summary>
		public static bool internalConvertFromTextBoxToRun(BlockCollection blkCollection, ReportDescribe[] describes, bool isName)
		{
			var res = false;
			bool _conv = false;
			do
			{
				_conv = false;
				foreach (Block blk in blkCollection)
				{
					if (blk is Paragraph) { 
						foreach (Inline inline in (blk as Paragraph).Inlines)
						{
							// Only read-only boxes count, which is how the ones made by
							// getContainerWithTextBlock are told apart from other embedded
							// controls.
							if ((inline is InlineUIContainer) && ((inline as InlineUIContainer).Child != null) && ((inline as InlineUIContainer).Child is System.Windows.Controls.TextBox) && ((inline as InlineUIContainer).Child as TextBox).IsReadOnly)
							{
								var _r = describes.FirstOrDefault(d => d.CheckName(((inline as InlineUIContainer).Child as TextBox).Text));
								// With no matching describe, or a null value delegate, newinline
								// is null and the box stays.
								var newinline = (_r == null) ? null : (isName ? _r.InlineRTFText.Invoke() : _r.InlineValue?.Invoke());
								// A value that is itself a box, as the default one, would match again on
								// the next pass, so the field is left as it is.
								if (newinline != null && !(newinline is InlineUIContainer))
								{
									// Kept before removal so the replacement lands in the same
									// slot.
									var next = inline.NextInline;

									CopyInlineStyles(newinline, inline);

									(blk as Paragraph).Inlines.Remove(inline);
									if (next != null)
									{
										(blk as Paragraph).Inlines.InsertBefore(next, newinline);
									} else
									{
										(blk as Paragraph).Inlines.Add(newinline);
									}
									res = _conv = true;
									break;
								}
							}
						}
					} else if(blk is List)
					{
						// List items are handled by recursion; a true result breaks out so the
						// outer loop rescans from the top. That result goes to _conv, not res, so
						// the return value reports only paragraphs directly in this collection.
						foreach (ListItem li in (blk as List).ListItems)
						{
							if (li.Blocks != null)
							{
								_conv = internalConvertFromTextBoxToRun(li.Blocks, describes, isName);
								if (_conv) {
									break;
								}
							}

						}
					}
					if (_conv) break;
				}
			} while (_conv);
			return res;
		}

		/// <summary>
		/// Edits sourceDocument in place, turning boxes into runs, then replaces all of
		/// targetDocument's content with a XamlPackage copy; converting first is what makes the
		/// target receive the text markers.
		/// </summary>
		public static void ConvertFromTextBoxToRun(FlowDocument sourceDocument, FlowDocument targetDocument, ReportDescribe[] describes, bool isName = true)
		{
			internalConvertFromTextBoxToRun(sourceDocument.Blocks, describes, isName);

			var sourceRange = new TextRange(sourceDocument.ContentStart, sourceDocument.ContentEnd);
			var targetRange   = new TextRange(targetDocument.ContentStart, targetDocument.ContentEnd);

			using (var ms = new System.IO.MemoryStream())
			{
				sourceRange.Save(ms, DataFormats.XamlPackage);
				ms.Position = 0;
				targetRange.Load(ms, DataFormats.XamlPackage);
			}

		}

		/// <summary>
		/// Mirror of the box-to-run pass: each Run whose entire text is a describe's long marker is
		/// replaced by its text inline (isName) or value inline, restarting after each swap. A
		/// default replacement is a box, not a Run, so it is not matched again and the loop ends.
		/// </summary>
		public static bool internalConvertFromRunToTextBox(BlockCollection blkCollection, ReportDescribe[] describes, bool isName)
		{
			var res = false;
			bool _conv = false;
			do
			{
				_conv = false;
				foreach (Block blk in blkCollection)
				{
					if (blk is Paragraph)
					{
						foreach (Inline inline in (blk as Paragraph).Inlines)
						{
							if (inline is Run)
							{
								var _r = describes.FirstOrDefault(d => d.CheckRTFName((inline as Run).Text));
								var newinline = (_r == null) ? null : (isName ? _r.InlineText.Invoke() : _r.InlineValue?.Invoke());
								if (newinline != null)
								{
									var next = inline.NextInline;

									CopyInlineStyles(newinline, inline);

									(blk as Paragraph).Inlines.Remove(inline);
									if (next != null)
									{
										(blk as Paragraph).Inlines.InsertBefore(next, newinline);
									}
									else
									{
										(blk as Paragraph).Inlines.Add(newinline);
									}
									res = _conv = true;
									break;
								}
							}
						}
					}
					else if (blk is List)
					{
						foreach (ListItem li in (blk as List).ListItems)
						{
							if (li.Blocks != null)
							{
								_conv = internalConvertFromRunToTextBox(li.Blocks, describes, isName);
								if (_conv)
								{
									break;
								}
							}

						}
					}
					if (_conv) break;
				}
			} while (_conv);
			return res;
		}

		/// <summary>
		/// Copies the source into the target first and converts only the target, so sourceDocument
		/// is left unchanged.
		/// </summary>
		public static void ConvertFromRunToTextBox(FlowDocument sourceDocument, FlowDocument targetDocument, ReportDescribe[] describes, bool isName = true)
		{
			var sourceRange = new TextRange(sourceDocument.ContentStart, sourceDocument.ContentEnd);
			var targetRange = new TextRange(targetDocument.ContentStart, targetDocument.ContentEnd);

			using (var ms = new System.IO.MemoryStream())
			{
				sourceRange.Save(ms, DataFormats.XamlPackage);
				ms.Position = 0;
				targetRange.Load(ms, DataFormats.XamlPackage);
			}

			internalConvertFromRunToTextBox(targetDocument.Blocks, describes, isName);

		}



		/// <summary>
		/// Same path with isName false: each marker becomes the describe's value inline, which for
		/// describes built without one is the same read-only "[Name]" box.
		/// </summary>
		public static void ReplaceFromRunToRun(FlowDocument sourceDocument, FlowDocument targetDocument, ReportDescribe[] describes)
		{
			ConvertFromRunToTextBox(sourceDocument, targetDocument, describes, false);

		}

		/// <summary>
		/// Wraps a read-only TextBox; being read-only is what the box-to-run pass looks for.
		/// </summary>
		public static InlineUIContainer getContainerWithTextBlock(string text)
        {
            return new InlineUIContainer(new TextBox()
            {
                Text = text,
                IsReadOnlyCaretVisible = true,
                IsReadOnly = true
            });
        }

		/// <summary>
		/// Reading these properties yields the old inline's effective values, inherited ones
		/// included, and they are set locally on the new inline so its look is kept after the move;
		/// decorations and effects are copied into new collections rather than shared.
		/// </summary>
		public static void CopyInlineStyles(Inline newInline, Inline inline)
		{
			newInline.TextDecorations = new TextDecorationCollection(inline.TextDecorations);
			newInline.Style = inline.Style;
			newInline.TextEffects = new TextEffectCollection(inline.TextEffects);
			newInline.FontFamily = inline.FontFamily;
			newInline.FontSize = inline.FontSize;
			newInline.FontStretch = inline.FontStretch;
			newInline.FontStyle = inline.FontStyle;
			newInline.FontWeight = inline.FontWeight;
		}
		/// <summary>
		/// Builds a Run with the given text and the formatting of an existing inline.
		/// </summary>
		public static Run NewRunWithCopyStyles(string text, Inline inline)
		{
			var newinline = new Run(text);

			CopyInlineStyles(newinline, inline);

			return newinline;
		}

	}


}
