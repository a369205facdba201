/*
 * Wraps the platform common file dialogs for WPF, owned by the application's main window. The
 * property-based methods take a lambda that names a string property: its current value seeds the
 * starting folder, and a confirmed choice is written back through reflection. The callback-based
 * methods hand the chosen paths to a caller's action instead. Where the dialogs are not supported,
 * every method does nothing; the bool variant then returns false.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;

namespace Cyletec.NDI.UI.Dialogs
{
	public static class NativeDialogs
	{
		/// <summary>
		/// Show an "Open Folder" dialog and store the result in an object's property.
		/// </summary>
		/// <typeparam name="T">Object type</typeparam>
		/// <param name="obj"></param>
		/// <param name="text">Expression pointing to the property where the result will be stored.</param>
		public static void ShowOpenFolderDialog<T>(T obj, Expression<Func<T, string>> text)
		{
			// The lambda must be a direct property access such as v => v.Path; a field or method
			// call fails one of these casts.
			PropertyInfo memberExpression = (PropertyInfo)((MemberExpression)text.Body).Member;

			// When this is false the property is left unchanged.
			if (CommonFileDialog.IsPlatformSupported)
			{
				Window window = Application.Current.MainWindow;
				CommonOpenFileDialog folderPickerDialog = new CommonOpenFileDialog();
				

				string directory = (string)memberExpression.GetValue(obj);
				// The current value is used as the start folder only if it names an existing
				// directory, otherwise the dialog picks its own.
				if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
				{
					folderPickerDialog.InitialDirectory = directory;
				}

				folderPickerDialog.IsFolderPicker = true;
				if (folderPickerDialog.ShowDialog(window) == CommonFileDialogResult.Ok)
				{
					memberExpression.SetValue(obj, folderPickerDialog.FileName);
				}

				// Brings the main window back to the front once the modal dialog closes.
				window.Activate();
			}	
		}

		/// <summary>
		/// Each tuple is a display name and a wildcard pattern, handed to CommonFileDialogFilter in
		/// that order.
		/// </summary>
		public static readonly Tuple<string, string> AllFilesFilter = Tuple.Create("All Files", "*.*");
		public static readonly Tuple<string, string> ZarfFilesFilter = Tuple.Create("Zarf Files", "*.zarf");

		public static bool ShowOpenZarfDialog<T>(T obj, Expression<Func<T, string>> text)
		{
			// Zarf comes first so it heads the filter list, with All Files as the alternative.
			return ShowOpenFileDialog(obj, text, ZarfFilesFilter, AllFilesFilter);
		}

		/// <summary>
		/// Show an "Open File" dialog and store the result in an object's property.
		/// </summary>
		/// <typeparam name="T">Object type</typeparam>
		/// <param name="obj"></param>
		/// <param name="text">Expression pointing to the property where the result will be stored.</param>
		/// <param name="filters">Filter options for the "Open File" dialog.</param>
		public static bool ShowOpenFileDialog<T>(T obj, Expression<Func<T, string>> text, params Tuple<string, string>[] filters)
		{
			PropertyInfo memberExpression = (PropertyInfo)((MemberExpression)text.Body).Member;
			// Stays false on cancel or when the platform is unsupported, so callers can tell
			// whether the property changed.
			bool hasSetValue = false;
			if (CommonFileDialog.IsPlatformSupported)
			{
				Window window = Application.Current.MainWindow;
				CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog();

				var directory = (string)memberExpression.GetValue(obj);
				if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
				{
					openFileDialog.InitialDirectory = directory;
				}

				// An empty filters array adds no filters here, unlike the callback overloads
				// below.
				foreach(var filter in filters)
				{
					openFileDialog.Filters.Add(new CommonFileDialogFilter(filter.Item1, filter.Item2));
				}
				if (openFileDialog.ShowDialog(window) == CommonFileDialogResult.Ok)
				{
					memberExpression.SetValue(obj, openFileDialog.FileName);
					hasSetValue = true;
				}

				window.Activate();
			}
			return hasSetValue;
		}

		public static void ShowOpenFileDialog(Action<IEnumerable<string>> addFiles, params Tuple<string, string>[] filters)
		{
			// Null or no filters fall back to All Files, so the dialog always lists at least one.
			if (filters == null || filters.Length == 0)
			{
				filters = new Tuple<string, string>[] { AllFilesFilter };
			}
			if (CommonFileDialog.IsPlatformSupported)
			{
				Window window = Application.Current.MainWindow;
				// Here the dialog is disposed before the window is reactivated.
				using (CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog())
				{
					foreach (var filter in filters)
					{
						openFileDialog.Filters.Add(new CommonFileDialogFilter(filter.Item1, filter.Item2));
					}
					if (openFileDialog.ShowDialog(window) == CommonFileDialogResult.Ok)
					{
						// Without Multiselect, FileNames holds the single chosen path.
						addFiles(openFileDialog.FileNames);
					}
				}
				window.Activate();
			}
		}

		public static void ShowOpenFilesDialog(Action<IEnumerable<string>> addFiles, params Tuple<string, string>[] filters)
		{
			if (filters == null || filters.Length == 0)
			{
				filters = new Tuple<string, string>[] { AllFilesFilter };
			}
			if (CommonFileDialog.IsPlatformSupported)
			{
				Window window = Application.Current.MainWindow;
				using (CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog())
				{
					foreach (var filter in filters)
					{
						openFileDialog.Filters.Add(new CommonFileDialogFilter(filter.Item1, filter.Item2));
					}
					// Lets the user pick several files, all passed to addFiles in one call.
					openFileDialog.Multiselect = true;
					if (openFileDialog.ShowDialog(window) == CommonFileDialogResult.Ok)
					{
						addFiles(openFileDialog.FileNames);
					}
				}
				window.Activate();
			}
		}
	}
}
