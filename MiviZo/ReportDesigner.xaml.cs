/*
 * Lets the user edit four report sections (title, header, footer and resume) in rich text boxes,
 * insert placeholder codes into them, and format or copy their content. Getting focus sets
 * activeRTB, which the placeholder buttons and the command handlers then act on. Typing in a box
 * marks it changed. When the box loses focus, its document is converted into the view model's
 * document, stored in the report model, and converted back into the box. Formatting and clipboard
 * commands are rebound on each box so placeholders held in inline UI containers are handled
 * through a hidden scratch RichTextBox. Whenever the control loses focus, all four view-model
 * documents are written to files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Data.Odbc;
using MiviZo.Model;
using System.Windows.Markup;
using System.Xml.Linq;

namespace MiviZo
{
	/// <summary>
	/// Logica di interazione per ReportDesigner.xaml
	/// </summary>
	public partial class ReportDesigner : UserControl
		{
		/// <summary>
		/// Set only by richTextEdit_GotFocus and never cleared here, so a placeholder button still
		/// targets the last focused box after focus moves to the button.
		/// </summary>
		private RichTextBox activeRTB;
		/// <summary>
		/// These four flags are set by the matching TextChanged handler and cleared once that
		/// section has been stored in its LostFocus handler.
		/// </summary>
		private bool richTextEditTitle_Changed;
		private bool richTextEditHeader_Changed;
		private bool richTextEditFooter_Changed;
		private bool richTextEditResume_Changed;
		/// <summary>
		/// Makes the command handlers return at once if they are entered again while one of them is
		/// re-executing a command.
		/// </summary>
		private bool inCommandBinding_Executed;

		public DevicesTreeViewModel DevicesViewModel
		{
			// Every ReportDesigner reads and writes the same static view-model instance, so report
			// documents are shared through it.
			get { return DevicesTreeViewModel.devicesTreeViewModel; }
		}

		/// <summary>
		/// Not shown in the UI; it holds a copy of a selection or a placeholder text so a command
		/// can run on it apart from the visible box.
		/// </summary>
		private RichTextBox rtb = new RichTextBox();

		public ReportDesigner()
		{
			InitializeComponent();
			foreach (string reportType in DevicesTreeViewModel.ReportTypes)
			{
				cbReportType.Items.Add(reportType);
			}
			// Must run after InitializeComponent, because the named edit boxes only exist from
			// then on.
			BindingRTBCommands(richTextEditTitle);
			BindingRTBCommands(richTextEditHeader);
			BindingRTBCommands(richTextEditFooter);
			BindingRTBCommands(richTextEditResume);
		}

		private void Button_StartTime(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.StartTime);
		}

		private void Button_StopTime(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.StopTime);
		}

		private void Button_CreateTime(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.CreateDate);
		}

		private void Button_PageNo(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.PageNo);
		}

		private void Button_PageCount(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.PageCount);
		}

		private void Button_ScanedDevices(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.ScanedDevices);
		}

		private void Button_FileTypes(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.FileTypes);
		}

		private void Button_FilesCount(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.FilesCount);
		}

		private void Button_CryptedFilesFound(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.CryptedFilesFound);
		}

		private void Button_Describe(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.Describe);
		}

		private void Button_Version(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.Version);
		}

		private void Button_Plugins(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.Plugins);
		}

		private void Button_ExtensionMode(object sender, RoutedEventArgs e)
		{
			InsertCode(ReportDescribe.Describes.PluginSelection);
		}

		/// <summary>
		/// Splits the inline under the caret into a run before and a run after the caret, both with
		/// its styles. The placeholder inline goes between them, and the original is removed.
		/// Example: caret after "Page " in the run "Page 12" gives "Page ", the code and "12". A
		/// null run from NewRunWithCopyStyles is simply not inserted.
		/// </summary>
		private void InsertCode(ReportDescribe.Describes code)
		{
			if (activeRTB == null)
				return;

			Paragraph paragraph = activeRTB.Selection.Start.Paragraph;
			// With no paragraph at the caret, appending a space gives the document a paragraph to
			// hold the code.
			if (paragraph == null)
			{
				activeRTB.AppendText(" ");
				paragraph = activeRTB.Selection.Start.Paragraph;
			}
			InlineCollection inlines = paragraph.Inlines;
			Inline current = null;
			TextPointer caret = activeRTB.Selection.Start;
			// Takes the first inline whose content contains the caret. Both bounds are inclusive,
			// so a caret between two inlines picks the earlier one.
			foreach (Inline inline in inlines)
			{
				if (caret.CompareTo(inline.ContentStart) >= 0 && caret.CompareTo(inline.ContentEnd) <= 0)
				{
					current = inline;
					break;
				}
			}

			if (current != null)
			{
				TextRange textBefore = new TextRange(current.ContentStart, caret);
				Run runBefore = RichTextBoxConversions.NewRunWithCopyStyles(textBefore.Text, current);
				TextRange textAfter = new TextRange(caret, current.ContentEnd);
				Run runAfter = RichTextBoxConversions.NewRunWithCopyStyles(textAfter.Text, current);
				if (runBefore != null)
					inlines.InsertBefore(current, runBefore);
				if (runAfter != null)
					inlines.InsertAfter(current, runAfter);
				// The enum's integer value indexes reportDescribes, so the enum order must match
				// that list.
				Inline codeInline = ReportDescribe.reportDescribes[(int)code].InlineText();
				RichTextBoxConversions.CopyInlineStyles(codeInline, current);
				// Inserted after current and before runAfter, so removing current leaves before,
				// code, after.
				inlines.InsertAfter(current, codeInline);
				inlines.Remove(current);
			}
			else
			{
				// No inline holds the caret, so the code goes at the end of the paragraph, not at
				// the caret.
				inlines.Add(ReportDescribe.reportDescribes[(int)code].InlineText());
			}
		}

		private void richTextEdit_GotFocus(object sender, RoutedEventArgs e)
		{
			activeRTB = sender as RichTextBox;
		}

		private void richTextEditTitle_LostFocus(object sender, RoutedEventArgs e)
		{
			// Order matters: convert into run form, store in the model, clear the flag, then
			// rebuild the box from the stored document so it shows what was saved.
			if (richTextEditTitle_Changed)
			{
				RichTextBoxConversions.ConvertFromTextBoxToRun(richTextEditTitle.Document, DevicesViewModel.ReportTitleDocument, ReportDescribe.reportDescribes, true);
				DevicesTreeViewModel.devicesTreeViewModel.ReportModel.SetTitleContent(DevicesViewModel.ReportTitleDocument);
				richTextEditTitle_Changed = false;
				RichTextBoxConversions.ConvertFromRunToTextBox(DevicesViewModel.ReportTitleDocument, richTextEditTitle.Document, ReportDescribe.reportDescribes, true);
			}
		}

		private void richTextEditHeader_LostFocus(object sender, RoutedEventArgs e)
		{
			if (richTextEditHeader_Changed)
			{
				RichTextBoxConversions.ConvertFromTextBoxToRun(richTextEditHeader.Document, DevicesViewModel.ReportHeaderDocument, ReportDescribe.reportDescribes, true);
				DevicesTreeViewModel.devicesTreeViewModel.ReportModel.SetHeaderContent(DevicesViewModel.ReportHeaderDocument);
				richTextEditHeader_Changed = false;
				RichTextBoxConversions.ConvertFromRunToTextBox(DevicesViewModel.ReportHeaderDocument, richTextEditHeader.Document, ReportDescribe.reportDescribes, true);
			}
		}

		private void richTextEditFooter_LostFocus(object sender, RoutedEventArgs e)
		{
			if (richTextEditFooter_Changed)
			{
				RichTextBoxConversions.ConvertFromTextBoxToRun(richTextEditFooter.Document, DevicesViewModel.ReportFooterDocument, ReportDescribe.reportDescribes, true);
				DevicesTreeViewModel.devicesTreeViewModel.ReportModel.SetFooterContent(DevicesViewModel.ReportFooterDocument);
				richTextEditFooter_Changed = false;
				RichTextBoxConversions.ConvertFromRunToTextBox(DevicesViewModel.ReportFooterDocument, richTextEditFooter.Document, ReportDescribe.reportDescribes, true);
			}
		}

		private void richTextEditResume_LostFocus(object sender, RoutedEventArgs e)
		{
			if (richTextEditResume_Changed)
			{
				RichTextBoxConversions.ConvertFromTextBoxToRun(richTextEditResume.Document, DevicesViewModel.ReportResumeDocument, ReportDescribe.reportDescribes, true);
				DevicesTreeViewModel.devicesTreeViewModel.ReportModel.SetResumeContent(DevicesViewModel.ReportResumeDocument);
				richTextEditResume_Changed = false;
				RichTextBoxConversions.ConvertFromRunToTextBox(DevicesViewModel.ReportResumeDocument, richTextEditResume.Document, ReportDescribe.reportDescribes, true);
			}
		}

		private void richTextEditTitle_TextChanged(object sender, TextChangedEventArgs e)
		{
			richTextEditTitle_Changed = true;
		}

		private void richTextEditHeader_TextChanged(object sender, TextChangedEventArgs e)
		{
			richTextEditHeader_Changed = true;
		}

		private void richTextEditFooter_TextChanged(object sender, TextChangedEventArgs e)
		{
			richTextEditFooter_Changed = true;
		}

		private void richTextEditResume_TextChanged(object sender, TextChangedEventArgs e)
		{
			richTextEditResume_Changed = true;
		}

		/// <summary>
		/// LostFocus bubbles, so this runs whenever any child loses focus, and it rewrites all four
		/// files each time. Relative names resolve against the current directory. The content is
		/// XamlPackage despite the .rtf name, so it must be loaded with that format.
		/// </summary>
		private void UserControl_LostFocus(object sender, RoutedEventArgs e)
		{
			TextRange range = new TextRange(DevicesViewModel.ReportTitleDocument.ContentStart, DevicesViewModel.ReportTitleDocument.ContentEnd);
			using (FileStream stream = new FileStream("ReportTemplate.rtf", FileMode.Create))
			{
				range.Save(stream, DataFormats.XamlPackage);
			}
			range = new TextRange(DevicesViewModel.ReportHeaderDocument.ContentStart, DevicesViewModel.ReportHeaderDocument.ContentEnd);
			using (FileStream stream = new FileStream("ReportHeader.rtf", FileMode.Create))
			{
				range.Save(stream, DataFormats.XamlPackage);
			}
			range = new TextRange(DevicesViewModel.ReportFooterDocument.ContentStart, DevicesViewModel.ReportFooterDocument.ContentEnd);
			using (FileStream stream = new FileStream("ReportFooter.rtf", FileMode.Create))
			{
				range.Save(stream, DataFormats.XamlPackage);
			}
			range = new TextRange(DevicesViewModel.ReportResumeDocument.ContentStart, DevicesViewModel.ReportResumeDocument.ContentEnd);
			using (FileStream stream = new FileStream("ReportResume.rtf", FileMode.Create))
			{
				range.Save(stream, DataFormats.XamlPackage);
			}
		}

		/// <summary>
		/// Removes its own binding so the command run on activeRTB gets the RichTextBox's built-in
		/// handling instead of coming back here. It then repeats the command on each placeholder
		/// container the selection touches and finally restores the binding.
		/// </summary>
		private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (activeRTB == null)
				return;
			if (inCommandBinding_Executed)
				return;
			inCommandBinding_Executed = true;

			CommandBinding existing = activeRTB.CommandBindings.Cast<CommandBinding>().Where(cb => cb.Command == e.Command).FirstOrDefault();
			if (existing != null)
				activeRTB.CommandBindings.Remove(existing);

			RoutedUICommand command = e.Command as RoutedUICommand;
			command.Execute(null, activeRTB);

			// Only top-level paragraphs and paragraphs directly inside list items are visited;
			// paragraphs in nested lists, tables or sections are not.
			List<Block> paragraphs = activeRTB.Document.Blocks.Where(b => b is Paragraph).ToList();
			// Paragraphs of bulleted and numbered lists lie in their list items.
			paragraphs.AddRange(activeRTB.Document.Blocks.OfType<List>().SelectMany(l => l.ListItems).SelectMany(li => li.Blocks).OfType<Paragraph>());
			for (int i = 0; i < paragraphs.Count; i++)
			{
				Paragraph paragraph = (Paragraph)paragraphs[i];
				// Inclusive overlap test: a paragraph that only touches the selection at an edge
				// still counts.
				if (activeRTB.Selection.End.CompareTo(paragraph.ContentStart) >= 0 && activeRTB.Selection.Start.CompareTo(paragraph.ContentEnd) <= 0)
				{
					List<Inline> containers = paragraph.Inlines.Where(o =>
						activeRTB.Selection.End.CompareTo(o.ContentStart) >= 0 &&
						activeRTB.Selection.Start.CompareTo(o.ContentEnd) <= 0 &&
						o.GetType() == typeof(InlineUIContainer)).ToList();
					for (int j = 0; j < containers.Count; j++)
					{
						InlineUIContainer container = containers[j] as InlineUIContainer;
						// The container's TextBox text is put alone in the scratch box and
						// formatted there by the same command. As in InsertCode, CopyInlineStyles
						// then carries the styles from the run onto the container.
						Run run = RichTextBoxConversions.NewRunWithCopyStyles((container.Child as TextBox).Text, container);
						rtb.Document.Blocks.Clear();
						rtb.Document.Blocks.Add(new Paragraph(run));
						rtb.SelectAll();
						command.Execute(null, rtb);
						RichTextBoxConversions.CopyInlineStyles(container, run);
					}
				}
			}

			// Re-adding the binding is what routes the next use of this command back here.
			BindingCommand(activeRTB, e.Command, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			inCommandBinding_Executed = false;
			e.Handled = true;
		}

		/// <summary>
		/// Serves both Copy and Cut. It clones the whole document into the scratch box and trims
		/// the clone to the selection. It then converts the placeholders into run form and runs the
		/// command there, so the clipboard never gets the live containers.
		/// </summary>
		private void CommandBindingCopy_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (activeRTB == null)
				return;
			if (inCommandBinding_Executed)
				return;
			inCommandBinding_Executed = true;

			CommandBinding existing = activeRTB.CommandBindings.Cast<CommandBinding>().Where(cb => cb.Command == e.Command).FirstOrDefault();
			if (existing != null)
				activeRTB.CommandBindings.Remove(existing);

			TextPointer selectionEnd = activeRTB.Selection.End;
			TextPointer selectionStart = activeRTB.Selection.Start;
			// SelectAll is used only to get the document start pointer; the user's selection is
			// restored on the next line.
			activeRTB.SelectAll();
			TextPointer documentStart = activeRTB.Selection.Start;
			activeRTB.Selection.Select(selectionStart, selectionEnd);

			rtb.Document.Blocks.Clear();
			FlowDocument documentCopy;
			using (MemoryStream stream = new MemoryStream())
			{
				XamlWriter.Save(activeRTB.Document, stream);
				stream.Position = 0;
				rtb.Document = (FlowDocument)XamlReader.Load(stream);
			}

			rtb.SelectAll();
			TextPointer copyEnd = rtb.Selection.End;
			TextPointer copyStart = rtb.Selection.Start;
			// Offsets are measured from the original document start and applied to the clone's
			// start. They line up because the clone is a XAML copy of the same content.
			TextPointer cutEnd = copyStart.GetPositionAtOffset(documentStart.GetOffsetToPosition(selectionEnd));
			TextPointer cutStart = copyStart.GetPositionAtOffset(documentStart.GetOffsetToPosition(selectionStart));
			// The tail is deleted before the head because deleting the head first would shift the
			// tail's offsets. Example: a selection from offset 5 to 12 removes 12..end, then 0..5.
			// A null pointer means the offset lies past the content, so nothing is deleted.
			if (cutEnd != null && copyEnd.CompareTo(cutEnd) > 0)
			{
				rtb.Selection.Select(copyEnd, cutEnd);
				EditingCommands.Delete.Execute(null, rtb);
			}
			if (cutStart != null && copyStart.CompareTo(cutStart) < 0)
			{
				rtb.Selection.Select(copyStart, cutStart);
				EditingCommands.Delete.Execute(null, rtb);
			}

			// A second clone is made because ConvertFromTextBoxToRun reads one document and writes
			// another, and the trimmed copy in rtb is the target.
			using (MemoryStream stream = new MemoryStream())
			{
				XamlWriter.Save(rtb.Document, stream);
				stream.Position = 0;
				documentCopy = (FlowDocument)XamlReader.Load(stream);
			}
			RichTextBoxConversions.ConvertFromTextBoxToRun(documentCopy, rtb.Document, ReportDescribe.reportDescribes, true);
			// Selects the whole trimmed, converted copy so the Copy or Cut that follows takes all
			// of it.
			rtb.SelectAll();
			(e.Command as RoutedUICommand).Execute(null, rtb);

			// The command above ran on the scratch box, so for Cut the selection in the visible
			// box has to be deleted here.
			if (e.Command == ApplicationCommands.Cut)
				EditingCommands.Delete.Execute(null, activeRTB);

			BindingCommand(activeRTB, e.Command, new ExecutedRoutedEventHandler(CommandBindingCopy_Executed));
			inCommandBinding_Executed = false;
			e.Handled = true;
		}

		/// <summary>
		/// Lets the box paste with its built-in handling, then rebuilds the whole document through
		/// run form and back. Placeholders pasted as runs then show as containers again.
		/// </summary>
		private void CommandBindingPaste_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (activeRTB == null)
				return;
			if (inCommandBinding_Executed)
				return;
			inCommandBinding_Executed = true;

			CommandBinding existing = activeRTB.CommandBindings.Cast<CommandBinding>().Where(cb => cb.Command == e.Command).FirstOrDefault();
			if (existing != null)
				activeRTB.CommandBindings.Remove(existing);

			// Starts the scratch box empty before it receives the converted document.
			rtb.Document.Blocks.Clear();
			(e.Command as RoutedUICommand).Execute(null, activeRTB);
			RichTextBoxConversions.ConvertFromTextBoxToRun(activeRTB.Document, rtb.Document, ReportDescribe.reportDescribes, true);
			RichTextBoxConversions.ConvertFromRunToTextBox(rtb.Document, activeRTB.Document, ReportDescribe.reportDescribes, true);

			BindingCommand(activeRTB, e.Command, new ExecutedRoutedEventHandler(CommandBindingPaste_Executed));
			inCommandBinding_Executed = false;
			e.Handled = true;
		}

		/// <summary>
		/// Bindings are appended, so each handler removes its old binding before calling this;
		/// otherwise a command would gain a second binding each time.
		/// </summary>
		private void BindingCommand(RichTextBox rTB, ICommand command, ExecutedRoutedEventHandler executed)
		{
			CommandBinding binding = new CommandBinding(command);
			binding.Executed += executed;
			rTB.CommandBindings.Add(binding);
		}

		/// <summary>
		/// Copy and Cut share one handler, which checks e.Command to decide whether to delete the
		/// selection afterwards.
		/// </summary>
		private void BindingRTBCommands(RichTextBox rTB)
		{
			BindingCommand(rTB, EditingCommands.ToggleBold, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.ToggleItalic, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.ToggleUnderline, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.IncreaseFontSize, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.DecreaseFontSize, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.ToggleBullets, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.ToggleNumbering, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.AlignLeft, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.AlignCenter, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.AlignRight, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.AlignJustify, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.IncreaseIndentation, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, EditingCommands.DecreaseIndentation, new ExecutedRoutedEventHandler(CommandBinding_Executed));
			BindingCommand(rTB, ApplicationCommands.Copy, new ExecutedRoutedEventHandler(CommandBindingCopy_Executed));
			BindingCommand(rTB, ApplicationCommands.Paste, new ExecutedRoutedEventHandler(CommandBindingPaste_Executed));
			BindingCommand(rTB, ApplicationCommands.Cut, new ExecutedRoutedEventHandler(CommandBindingCopy_Executed));
		}

		/// <summary>
		/// Rejects any typed text that contains a character other than a digit, dot or minus.
		/// Placement is not checked, so "1-.2" is still accepted.
		/// </summary>
		private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			Regex regex = new Regex("[^0-9.-]+");
			if (regex.IsMatch(e.Text))
				e.Handled = true;
		}

		private void fillChart()
		{
			// Fills msChart for the date range currently held in the view model.
			DevicesViewModel.FillChartMSChartAS(msChart, DevicesViewModel.StartDate, DevicesViewModel.EndDate);
		}

		private void tableGrid_SourceUpdated(object sender, DataTransferEventArgs e)
		{
			// Resets every column to auto width so widths follow the newly updated content.
			foreach (DataGridColumn column in tableGrid.Columns)
			{
				column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
			}
		}

		/// <summary>
		/// Reloads the four documents from the report model into the view model, then builds each
		/// edit box from them. This is the reverse of the LostFocus round trip.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			DevicesViewModel.ReportTitleDocument = DevicesViewModel.ReportModel.GetTitleFlowDoc();
			DevicesViewModel.ReportHeaderDocument = DevicesViewModel.ReportModel.GetHeaderFlowDoc();
			DevicesViewModel.ReportFooterDocument = DevicesViewModel.ReportModel.GetFooterFlowDoc();
			DevicesViewModel.ReportResumeDocument = DevicesViewModel.ReportModel.GetResumeFlowDoc();
			RichTextBoxConversions.ConvertFromRunToTextBox(DevicesViewModel.ReportTitleDocument, richTextEditTitle.Document, ReportDescribe.reportDescribes, true);
			RichTextBoxConversions.ConvertFromRunToTextBox(DevicesViewModel.ReportHeaderDocument, richTextEditHeader.Document, ReportDescribe.reportDescribes, true);
			RichTextBoxConversions.ConvertFromRunToTextBox(DevicesViewModel.ReportFooterDocument, richTextEditFooter.Document, ReportDescribe.reportDescribes, true);
			RichTextBoxConversions.ConvertFromRunToTextBox(DevicesViewModel.ReportResumeDocument, richTextEditResume.Document, ReportDescribe.reportDescribes, true);
		}
		}

	}
