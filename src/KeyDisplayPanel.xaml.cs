using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace MarlinsKeyboard
{
    /// <summary>
    /// Shows MacroProfile.Keys of its DataContext and reports the user's edits through ContentChanged.
    /// Indices are positions in Keys, taken from the item containers.
    /// </summary>
    public partial class KeyDisplayPanel : UserControl
    {
        public static event EventHandler<ContentChangedEventArgs> ContentChanged;

        public KeyDisplayPanel()
        {
            InitializeComponent();
        }

        private void Key_Click(object sender, RoutedEventArgs e)
        {
            RaiseContentChanged(ContentChangedEventActions.KeyClicked, KeyAndPartner((DependencyObject)sender), 0);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            List<int> indices = KeyAndPartner(((ContextMenu)((MenuItem)sender).Parent).PlacementTarget);
            indices.Sort();
            // The delay between the key's down and up goes too, where it is all that lies between them.
            if (indices.Count == 2 && indices[1] - indices[0] == 2 && ((KeyInfo)KeyList.Items[indices[0] + 1]).Type == KeyInfoType.DelayTime)
            {
                indices.Insert(1, indices[0] + 1);
            }
            indices.Reverse();
            RaiseContentChanged(ContentChangedEventActions.DeleteKey, indices, 0);
        }

        private void Delay_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            int delayTime;
            // Only a whole number that differs from the entry is reported, so the text that the
            // binding puts in raises nothing.
            if (int.TryParse(box.Text, NumberStyles.None, CultureInfo.InvariantCulture, out delayTime) && delayTime != ((KeyInfo)box.DataContext).DelayTime)
            {
                RaiseContentChanged(ContentChangedEventActions.ModifyDelayTime, new List<int> { IndexOf(box) }, delayTime);
            }
        }

        /// <summary>
        /// The entry's index, and its partner's where there is one: the KeyUp of the same key after a
        /// KeyDown, or the KeyDown before a KeyUp.
        /// </summary>
        private List<int> KeyAndPartner(DependencyObject element)
        {
            int index = IndexOf(element);
            KeyInfo key = (KeyInfo)KeyList.Items[index];
            int step = key.Type == KeyInfoType.KeyDown ? 1 : -1;
            KeyInfoType partnerType = key.Type == KeyInfoType.KeyDown ? KeyInfoType.KeyUp : KeyInfoType.KeyDown;
            List<int> indices = new List<int> { index };
            for (int i = index + step; i >= 0 && i < KeyList.Items.Count; i += step)
            {
                KeyInfo other = (KeyInfo)KeyList.Items[i];
                if (other.VKey == key.VKey && other.Type == partnerType)
                {
                    indices.Add(i);
                    break;
                }
            }
            return indices;
        }

        private int IndexOf(DependencyObject element)
        {
            return KeyList.ItemContainerGenerator.IndexFromContainer(ItemsControl.ContainerFromElement(KeyList, element));
        }

        private void RaiseContentChanged(ContentChangedEventActions action, List<int> indices, int delayTime)
        {
            if (ContentChanged != null)
            {
                ContentChanged(this, new ContentChangedEventArgs { Action = action, ItemIndices = indices, DelayTime = delayTime });
            }
        }
    }
}
