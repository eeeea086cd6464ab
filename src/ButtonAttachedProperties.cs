using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfStyleLibrary
{
    public static class ButtonAttachedProperties
    {
        /// <summary>
        /// The button's status, an enum value such as its next action; the button shows it.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.RegisterAttached(
            "Status", typeof(Enum), typeof(ButtonAttachedProperties), new PropertyMetadata(null, OnStatusChanged));

        private static void OnStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentControl)d).Content = e.NewValue.ToString();
        }
    }
}
