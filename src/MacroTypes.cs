using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MarlinsKeyboard
{
    public enum KeyInfoType { KeyDown, KeyUp, DelayTime }

    public enum MacroKeyEditorMode { CREATE, MODIFY }

    /// <summary>
    /// The Record button's next action.
    /// </summary>
    public enum RecordButtonStatus { Record, Stop, Resume }

    public enum ContentChangedEventActions { ModifyDelayTime, KeyClicked, DeleteKey }

    /// <summary>
    /// The ordered entries of a macro.
    /// </summary>
    public class KeyCollection : ObservableCollection<KeyInfo>, ICloneable
    {
        public KeyCollection()
        {
        }

        public KeyCollection(List<KeyInfo> keys) : base(keys)
        {
        }

        /// <summary>
        /// Copies every entry, so that a delay changed in the clone leaves this collection as it was.
        /// </summary>
        public object Clone()
        {
            KeyCollection keys = new KeyCollection();
            foreach (KeyInfo key in this)
            {
                KeyInfo copy = new KeyInfo();
                copy.VKey = key.VKey;
                copy.Timestamp = key.Timestamp;
                copy.Type = key.Type;
                copy.ScanCode = key.ScanCode;
                copy.DelayTime = key.DelayTime;
                keys.Add(copy);
            }
            return keys;
        }
    }

    /// <summary>
    /// One macro: Keys is the sequence shaped by the delay option, UserInputKeys the recorded one.
    /// </summary>
    public class CbxItemSrc : INotifyPropertyChanged
    {
        private string strMacroName;
        private KeyCollection keys = new KeyCollection();
        private KeyCollection userInputKeys = new KeyCollection();
        private int fixedDelay;
        public event PropertyChangedEventHandler PropertyChanged;

        public string StrMacroName
        {
            get { return strMacroName; }
            set { strMacroName = value; OnPropertyChanged("StrMacroName"); }
        }

        public KeyCollection Keys
        {
            get { return keys; }
            set { keys = value; OnPropertyChanged("Keys"); }
        }

        public KeyCollection UserInputKeys
        {
            get { return userInputKeys; }
            set { userInputKeys = value; OnPropertyChanged("UserInputKeys"); }
        }

        public int FixedDelay
        {
            get { return fixedDelay; }
            set { fixedDelay = value; OnPropertyChanged("FixedDelay"); }
        }

        public CbxItemSrc Copy()
        {
            CbxItemSrc copy = new CbxItemSrc();
            copy.StrMacroName = StrMacroName;
            copy.FixedDelay = FixedDelay;
            copy.Keys = (KeyCollection)Keys.Clone();
            copy.UserInputKeys = (KeyCollection)UserInputKeys.Clone();
            return copy;
        }

        void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class MacroKeySavedEventArgs : EventArgs
    {
        public MacroKeyEditorMode mode;
        public CbxItemSrc item;
    }

    public class ContentChangedEventArgs : EventArgs
    {
        public ContentChangedEventActions Action { get; set; }
        public List<int> ItemIndices { get; set; }
        public int DelayTime { get; set; }
    }
}
