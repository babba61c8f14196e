using System;
using System.Windows;
using System.Windows.Resources;
using System.Xml.Linq;

namespace MelteRa.Classes
{
    /// <summary>
    /// Gets the names of the Windows phone "manifest" file entries.
    /// </summary>
    public class AppInfo
    {
        /// <summary>Reads the Product ID from the manifest file.</summary>
        internal const string ProductID = "ProductID";
        /// <summary>Reads the Title from the manifest file.</summary>
        internal const string Title = "Title";
        /// <summary>Reads the Version of the application from the manifest file.</summary>
        internal const string Version = "Version";

        /// <summary>
        /// Loaded once from the app package on first use and then cached for the process.
        /// </summary>
        private static XDocument WMAppManifest;
        /// <summary>
        /// Reads the data from the manifest file specified.
        /// </summary>
        /// <param name="type">One of <see cref="ProductID"/>, <see cref="Title"/>, or <see cref="Version"/></param>
        internal static string GetAppInformation(string type)
        {
            string data = string.Empty;
            try
            {
                if (WMAppManifest == null)
                {
                    StreamResourceInfo s = Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative));
                    using (s.Stream)
                    {
                        WMAppManifest = XDocument.Load(s.Stream);
                    }
                }
                switch (type)
                {
                    case ProductID:
                        data = WMAppManifest.Root.Element("App").Attribute(ProductID).Value;
                        // Cuts off the first and last character. For "{abc}" this gives "abc".
                        data = data.Substring(1, data.Length - 2);//List of GUIDs, GUID must be within '{}'
                        break;
                    case Title:
                        data = WMAppManifest.Root.Element("App").Attribute(Title).Value;
                        break;
                    case Version:
                        data = WMAppManifest.Root.Element("App").Attribute(Version).Value;
                        break;
                }
            }
            catch { }
            return data;
        }
    }
}
