/*
 * Finds the first embedded resource whose name ends with the assembly's simple name plus a
 * ResourceLoader suffix, then opens it as a stream. It returns null when no name matches.
 */
using System.IO;
using System.Linq;
using System.Reflection;

internal static class EmbeddedResourceLocator
{
    public static Stream GetEmbeddedResourceStream(Assembly assembly)
    {
        string[] resourceNames = ResourceNameProvider.GetResourceNames(assembly);
        string suffix = assembly.GetName().Name + ResourceLoader.GetString(1226881773);

        // Only the first matching name in the listed order is used, and EndsWith here uses a
        // culture-sensitive comparison.
        string resourceName = resourceNames.FirstOrDefault(name => name.EndsWith(suffix));
        if (resourceName == null)
        {
            return null;
        }

        return assembly.GetManifestResourceStream(resourceName);
    }
}
