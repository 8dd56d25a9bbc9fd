using System.Text;
using Seagull.Framework.Utility;
using Seagull.Data.Formatting.Properties;

namespace Seagull.Data.Formatting
{
    public static class ManagedStrings
    {
        /// <summary>
        /// Call this method instead of using Resources.ResourceManager.GetString so that string format
        /// converstion and culture switching is supported.
        /// </summary>
        /// <param name="name">name of resource to get</param>
        /// <returns>unformated string</returns>
        public static string GetString(string name)
        {
            // Refresh the UI culture first: the single-argument GetString looks resources up in
            // CurrentUICulture, so a stale culture would return text in the wrong language.
            CultureSupport.UpdateCurrentUICulture();
            return StringUtility.FormatStringForOEMString(Resources.ResourceManager.GetString(name));
        }
    }
}
