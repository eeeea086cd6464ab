using System;
using System.Windows;

namespace CruiserLocalization
{
    public static class CruiserLocalization
    {
        /// <summary>
        /// The string dictionary Languages/{name}.xaml compiled into this library.
        /// </summary>
        public static ResourceDictionary Loadlanguage(string name)
        {
            return (ResourceDictionary)Application.LoadComponent(new Uri("/MarlinsKeyboard;component/Languages/" + name + ".xaml", UriKind.Relative));
        }
    }
}
