/*
 * Gives each instance access to string resources through one shared Resource object.
 */
using ContactShare.Localization;

namespace ContactShare
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {

        public LocalizedStrings()
        {
        }

        /// <summary>
        /// Static, so every LocalizedStrings instance returns this same object.
        /// </summary>
        private static Resource localizedResources = new Resource();

        public Resource LocalizedResources { get { return localizedResources; } }
    }
}
