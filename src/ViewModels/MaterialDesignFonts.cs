/*
 * Supplies four Montserrat faces as static FontFamily values loaded from a Fonts folder under the
 * application's base directory.
 */
using System;
using System.IO;
using System.Windows.Media;

namespace GarmeLix.ViewModels
{
	public class MaterialDesignFonts
	{

		/// <summary>
		/// The file URI of that folder is the base location, and the './#' part names the face to
		/// find among the fonts there, so the font files must be deployed beside the executable.
		/// </summary>
		public static System.Windows.Media.FontFamily Montserrat { get; } = new System.Windows.Media.FontFamily(new System.Uri("file:///" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Fonts\\")), "./#Montserrat Medium");
		public static System.Windows.Media.FontFamily MontserratBold { get; } = new System.Windows.Media.FontFamily(new System.Uri("file:///" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Fonts\\")), "./#Montserrat Bold");
		public static System.Windows.Media.FontFamily MontserratExtraBold { get; } = new System.Windows.Media.FontFamily(new System.Uri("file:///" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Fonts\\")), "./#Montserrat ExtraBold");
		public static System.Windows.Media.FontFamily MontserratItalic { get; } = new System.Windows.Media.FontFamily(new System.Uri("file:///" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Fonts\\")), "./#Montserrat Italic");

	}
}
