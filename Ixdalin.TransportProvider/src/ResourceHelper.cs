/*
 * Reads embedded resources from the assembly: a text resource as a string, a certificate resource
 * as an X509Certificate2, and the key names of the Properties.Resources set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography.X509Certificates;

namespace Ixdalin.TransportProvider
{
    public class ResourceHelper
    {
        /// <summary>
        /// The resource name is taken relative to this class's namespace plus a dot; a missing
        /// resource gives a null stream, which StreamReader rejects with ArgumentNullException.
        /// </summary>
        public static string ReadTextFile(string resource)
        {
            var assembly = typeof(ResourceHelper).Assembly;
            var resourceName = typeof(ResourceHelper).Namespace + "." + resource;
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Unlike ReadTextFile, this takes the full manifest name and returns null instead of
        /// throwing when the resource is absent.
        /// </summary>
        public static X509Certificate2 ReadPemIntoCert(string resourceName)
        {
            using var stream = typeof(TcpTlsTransportProvider).Assembly.GetManifestResourceStream(resourceName);
            if (stream == null) return null;

            var buffer = new byte[stream.Length];
            for (var i = 0; i < stream.Length; i++)
            {
                buffer[i] = (byte)stream.ReadByte();
            }
            return new X509Certificate2(buffer);
        }

        public static List<string> GetResourceNames(Assembly asm, CultureInfo culture)
        {
            // The base name is the assembly name plus '.Properties.Resources', for example
            // 'Ixdalin.TransportProvider.Properties.Resources'.
            var resources = new ResourceManager(string.Format("{0}.Properties.Resources", asm.GetName().Name), asm);
            var resourceSet = resources.GetResourceSet(culture, true, true);
            var resourceNames = new List<string>();
            foreach (DictionaryEntry resource in resourceSet)
            {
                resourceNames.Add((string)resource.Key);
            }
            resources.ReleaseAllResources();
            return resourceNames;
        }
    }
}
