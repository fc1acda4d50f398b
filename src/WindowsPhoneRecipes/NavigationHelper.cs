/*
 * Bundles a navigation's target URI, current URI and mode into one value.
 */
using System;
using System.Windows.Navigation;

namespace WindowsPhoneRecipes
{
    struct NavigationHelper
    {
        public Uri TargetUri { get; set; }

        public Uri CurrentUri { get; set; }

        public NavigationMode NavMode { get; set; }
    }
}
