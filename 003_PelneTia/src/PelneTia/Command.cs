/*
 * Declares the window's routed UI commands as shared static instances, each pairing display text
 * with a name and naming MainWindow as owner type. A routed command holds no logic of its own.
 */
using System.Windows.Input;

namespace PelneTia
{
	public class Command
	{
		/// <summary>
		/// When executed, it raises routed events from the target upward until an element with a
		/// matching CommandBinding handles them. Static readonly fields let every binding and
		/// gesture refer to the same instance, which routing compares.
		/// </summary>
		public static readonly RoutedUICommand ShowImageEditor = new RoutedUICommand(
	    "Show Image Editor",
	    "ShowImageEditor",
	    typeof(MainWindow)
		);

		public static readonly RoutedUICommand ShowPlaylistEditor = new RoutedUICommand(
		"Show Playlist Editor",
		"ShowPlaylistEditor",
		typeof(MainWindow)
		);

		public static readonly RoutedUICommand AddPicture = new RoutedUICommand(
		"Add Picture",
		"AddPicture",
		typeof(MainWindow)
		);

		public static readonly RoutedUICommand ExportPictures = new RoutedUICommand(
		"Export Pictures",
		"ExportPictures",
		typeof(MainWindow)
		);

		public static readonly RoutedUICommand ImportPictures = new RoutedUICommand(
		"Import Pictures",
		"ImportPictures",
		typeof(MainWindow)
		);

		public static readonly RoutedUICommand RenamePictures = new RoutedUICommand(
		"Rename Pictures",
		"RenamePictures",
		typeof(MainWindow)
		);

		public static readonly RoutedUICommand AddClip = new RoutedUICommand(
		"Add Clip",
		"AddClip",
		typeof(MainWindow)
		);

		public static readonly RoutedUICommand ImportClip = new RoutedUICommand(
		"Import Clip",
		"ImportClip",
		typeof(MainWindow)
		);
		
		public static readonly RoutedUICommand ExportClip = new RoutedUICommand(
		"Export Clip",
		"ExportClip",
		typeof(MainWindow)
		);
		
		public static readonly RoutedUICommand EscapeClick = new RoutedUICommand(
		"Escape Click",
		"EscapeClick",
		typeof(MainWindow)
		);

	}

}
