using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RssBandit
{
	/// <summary>
	/// The program's texts and images, embedded in the exe. Texts come from Resources/Strings.txt,
	/// one KEY=text line each; "\n" in a text stands for a line break.
	/// </summary>
	public class Resource
	{
		private static Resource manager;
		private Hashtable strings = new Hashtable();

		private Resource()
		{
			using (StreamReader r = new StreamReader(Open("Resources.Strings.txt")))
				for (string line = r.ReadLine(); line != null; line = r.ReadLine())
				{
					int eq = line.IndexOf('=');
					if (eq > 0)
						strings[line.Substring(0, eq)] = line.Substring(eq + 1).Replace("\\n", "\n");
				}
		}

		public static Resource Manager
		{
			get
			{
				if (manager == null)
					manager = new Resource();
				return manager;
			}
		}

		public string this[string key]
		{
			get { return (string)strings[key]; }
		}

		/// <summary>
		/// Cuts the embedded bitmap into images of the given size; the pixel at transparentPixel
		/// gives the colour that becomes transparent.
		/// </summary>
		public ImageList LoadBitmapStrip(string name, Size imageSize, Point transparentPixel)
		{
			Bitmap strip = new Bitmap(Open(name));
			strip.MakeTransparent(strip.GetPixel(transparentPixel.X, transparentPixel.Y));
			ImageList list = new ImageList();
			list.ImageSize = imageSize;
			list.Images.AddStrip(strip);
			return list;
		}

		private static Stream Open(string name)
		{
			return Assembly.GetExecutingAssembly().GetManifestResourceStream("RssBandit." + name);
		}
	}
}
