/*
 * Edits one macro's key sequence in a window: a global keyboard listener records key-down and
 * key-up events into the working profile MacroProfile, putting a delay entry before each event
 * except the first since the last Record click. MacroProfile holds two parallel sequences:
 * UserInputKeys as recorded, and Keys as shaped by the delay option. The radio buttons, the delay
 * box and the display panel's edit, re-key and delete actions rebuild or patch these sequences.
 * MacroProfile stays null until Loaded assigns it, and the handlers that read it rely on that
 * having run. Save checks the name against the supplied list and hands a further copy to the Saved
 * subscribers, while Cancel notifies without closing. KeyInfo is one sequence entry, and
 * BorderConverter turns a visibility into a border brush.
 */
using CruiserLocalization;
using CruiserUtility;
using GoogleAnalyticsUtility;
using NativeCodeLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using WpfStyleLibrary;

namespace MarlinsKeyboard
{
    public partial class WindowMacroKeyEditor : Window, INotifyPropertyChanged
    {
        public delegate void ButtonCancelClicked(object sender);
        /// <summary>
        /// Subscribers get the saved copy in e. The flag is true for every create. In modify mode
        /// it is true only when the name differs from the original's under a case-sensitive
        /// comparison, so a rename that only changes case still counts as a change.
        /// </summary>
        public delegate void ButtonSaveClicked(object sender, MacroKeySavedEventArgs e, bool bEditModeNameChange);

        #region variable definition

        /// <summary>
        /// At most one listener exists at a time, because every place that creates one disposes the
        /// old one first. It is either a recording listener with KeyDown and KeyUp handlers, or a
        /// one-shot capture listener with only KeyDown, used to re-key clicked entries.
        /// </summary>
        private KeyboardListener keyboardListener = null;
        /// <summary>
        /// The working copy that every handler edits; it is null until Loaded assigns it. The
        /// setter raises PropertyChanged, so bindings to MacroProfile pick up a newly assigned
        /// object.
        /// </summary>
        private CbxItemSrc macroProfile = null;
        public CbxItemSrc MacroProfile
        {
            get
            {
                return macroProfile;
            }
            set
            {
                macroProfile = value;
                OnPropertyChanged("MacroProfile");
            }
        }

        /// <summary>
        /// Cycles Record → Stop → Resume → Stop. A click in Record or Resume starts listening and
        /// moves to Stop, and a click in Stop stops listening and moves to Resume.
        /// </summary>
        RecordButtonStatus recordStatus = RecordButtonStatus.Record;
        /// <summary>
        /// The profile passed in by the caller; null selects create mode in Loaded. It is never
        /// edited here, only copied and, on a save in modify mode, compared by name.
        /// </summary>
        CbxItemSrc originalProfile = null;
        public event ButtonSaveClicked Saved;
        public event ButtonCancelClicked Cancel;
        /// <summary>
        /// Set only in Loaded; it decides the analytics paths and which save rules apply.
        /// </summary>
        MacroKeyEditorMode mode;
        /// <summary>
        /// False after every Record click, so the first event after starting or resuming gets no
        /// leading delay and the pause is not recorded. Each recorded event sets it back to true.
        /// </summary>
        bool isCalculateDelay = false;
        public event PropertyChangedEventHandler PropertyChanged;

        double currentDPI = 0, wpfDPI = 0;
        /// <summary>
        /// Primary screen bounds width divided by the physical screen width, computed in Loaded and
        /// applied to the window size and the layout.
        /// </summary>
        private double scaleFactor = 0;
        /// <summary>
        /// Set by a KeyClicked action from the panel and consumed by the next key-down, which
        /// replaces the entries at modifyKeyIndices. A Record click clears both without replacing
        /// anything.
        /// </summary>
        private bool isModifyKey = false;
        private List<int> modifyKeyIndices = null;
        /// <summary>
        /// Names that a new name must not match, compared case-insensitively. The caller's list is
        /// kept by reference, not copied.
        /// </summary>
        private List<string> lMacronames = null;
        private static GABase GAUtil = new GABase();


        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowMacroKeyEditor(CbxItemSrc dataSource, List<String> CurMacroNames)
        {
            // The this.Resources lookups of Lang keys later in the file also search merged
            // dictionaries. The indexer gives null for a missing key, and the ToString calls on it
            // would then throw.
            this.Resources.MergedDictionaries.Add(CruiserLocalization.CruiserLocalization.Loadlanguage("MarlinsKeyboard"));
            InitializeComponent();
            // The window is its own DataContext, which is why MacroProfile raises PropertyChanged.
            this.DataContext = this;

            ButtonRecord.Click += ButtonRecord_Click;
            ButtonSave.Click += ButtonSave_Click;
            ButtonCancel.Click += ButtonCancel_Click;
            // Only the reference is kept here; the working copy is taken in Loaded.
            originalProfile = dataSource;

            ButtonClear.Click += ButtonClear_Click;
            this.Loaded += WindowMacroKeyEditor_Loaded;
            RadioButtonFixedDelay.Checked += RadioButton_Checked;
            RadioButtonRecordedDelay.Checked += RadioButton_Checked;
            RadioButtonNoDelay.Checked += RadioButton_Checked;
            this.txtProfile.TextChanged += new TextChangedEventHandler(txtProfile_Changed);


            // ContentChanged is reached through the type and not the instance. The handler is
            // removed again on cancel, and where a save closes the window.
            KeyDisplayPanel.ContentChanged += KeyDisplayPanel_ContentChanged;
            TextBoxDelayTime.PreviewTextInput += TextBoxDelayTime_PreviewTextInput;
            TextBoxDelayTime.TextChanged += TextBoxDelayTime_TextChanged;
            ButtonInfoKeySequence.Click += ButtonInfoKeySequence_Click;
            ButtonCloseInfoKeySequence.Click += ButtonCloseInfoKeySequence_Click;
            ButtonInfoDelayOptions.Click += ButtonInfoDelayOptions_Click;
            ButtonCloseInfoDelayOptions.Click += ButtonCloseInfoDelayOptions_Click;

            lMacronames = CurMacroNames;
        }

        /// <summary>
        /// Closes the delay options tip and reports the finish through GAUtil.
        /// </summary>
        private void ButtonCloseInfoDelayOptions_Click(object sender, RoutedEventArgs e)
        {
            //post gaview
            GAUtil.SendView("/CreateNewMacro");
            GAUtil.SetCustomDimension(19, "Macro_Keys");
            GAUtil.SendEvent("MacroKeys", "Finish_Tip", "DelayOptions", 1);

            PopupInfoDelayOptions.IsOpen = false;
        }

        /// <summary>
        /// Opens the delay options tip and reports it through GAUtil.
        /// </summary>
        private void ButtonInfoDelayOptions_Click(object sender, RoutedEventArgs e)
        {
            PopupInfoDelayOptions.IsOpen = true;

            GAUtil.SendView("CreateNewMacro");
            GAUtil.SetCustomDimension(19, "Macro_Keys");
            GAUtil.SendEvent("MacroKeys", "Configure_Tip", "DelayOptions", 1);
        }

        /// <summary>
        /// Only closes the key sequence tip; nothing is reported.
        /// </summary>
        private void ButtonCloseInfoKeySequence_Click(object sender, RoutedEventArgs e)
        {
            PopupInfoKeySequence.IsOpen = false;
        }

        private void ButtonInfoKeySequence_Click(object sender, RoutedEventArgs e)
        {
            //post gaview
            GAUtil.SendView("CreateNewMacro");
            GAUtil.SetCustomDimension(19, "Macro_Keys");
            GAUtil.SendEvent("MacroKeys", "Recording_Tip", "DelayOptions", 1);

            PopupInfoKeySequence.IsOpen = true;
        }

        /// <summary>
        /// Rejects any composed text that contains a non-digit, so typing only ever adds digits. A
        /// minus sign or a decimal point is rejected too.
        /// </summary>
        private void TextBoxDelayTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void TextBoxDelayTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            int delayTime;
            // Text that is empty or too large for int, such as eleven digits, fails TryParse and
            // changes nothing, so FixedDelay keeps its previous value.
            if (!int.TryParse(((TextBox)e.Source).Text, out delayTime))
                return;

            // A zero, including "000", is rewritten to "1". That assignment raises TextChanged
            // again, and the nested call applies the delay of 1.
            if (delayTime == 0)
            {
                TextBoxDelayTime.Text = "1";
                return;
            }

            // Only fixed mode rewrites Keys. Every DelayTime entry in Keys gets the new value,
            // UserInputKeys keeps its own entries, and FixedDelay stores the value for the key
            // handlers to fall back on.
            if (RadioButtonFixedDelay.IsChecked == true)
            {
                for (int i = 0; i < MacroProfile.Keys.Count; i++)
                {
                    if (MacroProfile.Keys[i].Type == KeyInfoType.DelayTime)
                    {
                        // A new entry for each position, as in RadioButton_Checked, so that
                        // positions never share one object.
                        KeyInfo tmpItem = new KeyInfo();
                        tmpItem.DelayTime = delayTime;
                        tmpItem.Type = KeyInfoType.DelayTime;
                        MacroProfile.Keys[i] = tmpItem;
                    }
                }
                MacroProfile.FixedDelay = delayTime;
            }
        }

        /// <summary>
        /// Handles three panel actions. A delay edit writes the new value into Keys at the first
        /// index, a key click arms a one-shot capture of the next key press, and a delete removes
        /// the key and its delays from both sequences.
        /// </summary>
        void KeyDisplayPanel_ContentChanged(object sender, ContentChangedEventArgs e)
        {
            if (e.Action == ContentChangedEventActions.ModifyDelayTime)
            {
                // Only Keys is written here, at ItemIndices[0].
                MacroProfile.Keys[e.ItemIndices[0]].DelayTime = e.DelayTime;
            }
            else if (e.Action == ContentChangedEventActions.KeyClicked)
            {
                // The orange hint marks that the next key press replaces the clicked entry.
                KeyDisplayPanel.LabelHint.Content = this.Resources["LangMacroKeyMessage5"].ToString();
                KeyDisplayPanel.LabelHint.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(253, 146, 44));
                this.isModifyKey = true;
                this.modifyKeyIndices = e.ItemIndices;
                // Any running listener is disposed, including a recording one. The capture
                // listener hooks only KeyDown, and recordStatus is left unchanged.
                if (keyboardListener != null)
                {
                    keyboardListener.Dispose();
                    keyboardListener = null;
                }
                keyboardListener = new KeyboardListener();
                keyboardListener.KeyDown += KeyboardHook_KeyDown;
            }
            else if (e.Action == ContentChangedEventActions.DeleteKey)
            {
                // Keys is the sequence shaped by the chosen delay option, and UserInputKeys is the
                // recorded sequence it is rebuilt from. The deletion works on copies of both and
                // then replaces both collections. Where "No delay" left Keys without the recorded
                // delays, both copies are of UserInputKeys, and Keys is rebuilt without delays at
                // the end.
                List<KeyInfo>[] lTemp = new List<KeyInfo>[2];
                List<int> delIndices = null;
                bool bNoDelay = MacroProfile.Keys.Count != MacroProfile.UserInputKeys.Count;
                // The removals below change these new List objects, and the profile's collections
                // stay as they are until both are replaced at the end.
                lTemp[0] = new List<KeyInfo>((bNoDelay ? MacroProfile.UserInputKeys : MacroProfile.Keys).Clone() as KeyCollection);
                lTemp[1] = new List<KeyInfo>(MacroProfile.UserInputKeys.Clone() as KeyCollection);
                // As the panel does in Keys, the recorded delay between the key's down and up goes
                // too, where it is all that lies between them.
                List<int> indices = e.ItemIndices.ConvertAll(UserInputIndex);
                // The inserted index falls between the pair, so the list stays in descending
                // order. For example, ItemIndices [7, 5] with a delay at 6 becomes [7, 6, 5].
                if (indices.Count == 2 && indices[0] - indices[1] == 2 && lTemp[1][indices[1] + 1].Type == KeyInfoType.DelayTime)
                {
                    indices.Insert(1, indices[1] + 1);
                }

                // to remove a key, it also need to remove its delay time.
                for (int i = 0; i < indices.Count; i++)
                {
                    // Indices are removed in the order given, so they must run from highest to
                    // lowest, as the gap check above assumes. Removing 7, then 6, then 5 leaves
                    // each pending index unshifted. The same index works for both copies because
                    // both have the same layout.
                    lTemp[0].RemoveAt(indices[i]);
                    lTemp[1].RemoveAt(indices[i]);
                }

                //to combine two delay time to one
                // if DelayTime[i] and DelayTime[i + 1] are adjacent, add them up and delete(index: i+1)
                delIndices = new List<int>();
                // Only the first copy's types are checked, and the second copy gets its values
                // added at the same positions. For example, [K, 30, 50, K] becomes [K, 80, K] in
                // both.
                for (int i = 0; i < lTemp[0].Count - 1; i++)
                {
                    if (lTemp[0][i].Type == KeyInfoType.DelayTime && lTemp[0][i + 1].Type == KeyInfoType.DelayTime)
                    {
                        lTemp[0][i].DelayTime += lTemp[0][i + 1].DelayTime;
                        lTemp[1][i].DelayTime += lTemp[1][i + 1].DelayTime;
                        // Inserting at the front builds delIndices from highest to lowest, so the
                        // removals below never shift an index that is still pending.
                        delIndices.Insert(0, i + 1);
                    }
                }

                for (int i = 0; i < delIndices.Count; i++)
                {
                    lTemp[0].RemoveAt(delIndices[i]);
                    lTemp[1].RemoveAt(delIndices[i]);
                }

                // if the last item or the first item is delay time type, remove it
                if (lTemp[0].Count > 0 && lTemp[0][lTemp[0].Count - 1].Type == KeyInfoType.DelayTime)
                {
                    lTemp[0].RemoveAt(lTemp[0].Count - 1);
                    lTemp[1].RemoveAt(lTemp[1].Count - 1);
                }
                if (lTemp[0].Count > 0 && lTemp[0][0].Type == KeyInfoType.DelayTime)
                {
                    lTemp[0].RemoveAt(0);
                    lTemp[1].RemoveAt(0);
                }
                // In the no-delay case the first copy was taken from UserInputKeys, so its delays
                // are stripped again to restore the no-delay shape.
                if (bNoDelay)
                {
                    lTemp[0].RemoveAll(x => x.Type == KeyInfoType.DelayTime);
                }

                // Both properties receive new collections, not the edited ones.
                MacroProfile.Keys = new KeyCollection(lTemp[0]);
                MacroProfile.UserInputKeys = new KeyCollection(lTemp[1]);
            }
        }

        /// <summary>
        /// The UserInputKeys index of the entry at keysIndex in Keys. "No delay" leaves Keys without
        /// the recorded delays, and then the index counts the key entries of UserInputKeys alone.
        /// </summary>
        private int UserInputIndex(int keysIndex)
        {
            // Equal counts mean Keys and UserInputKeys share positions, so each index maps to
            // itself.
            if (MacroProfile.Keys.Count == MacroProfile.UserInputKeys.Count)
            {
                return keysIndex;
            }
            int keyCount = 0;
            for (int i = 0; i < MacroProfile.UserInputKeys.Count; i++)
            {
                // The && short-circuits, so keyCount counts only key entries. For example, with
                // UserInputKeys [down A, delay, up A, delay, down B] and keysIndex 2, down A
                // counts as 0, up A counts as 1, and down B matches 2, so the result is 4.
                if (MacroProfile.UserInputKeys[i].Type != KeyInfoType.DelayTime && keyCount++ == keysIndex)
                {
                    return i;
                }
            }
            // An index beyond the key entries gives -1.
            return -1;
        }

        /// <summary>
        /// Rebuilds Keys from UserInputKeys for the chosen option and reports the choice. The
        /// sender is told apart by its Name string, so each branch depends on the button keeping
        /// that exact name.
        /// </summary>
        void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton RadioButtonDelayOption = (RadioButton)sender;

            //post gaget
            string gaAction = "";

            if (RadioButtonDelayOption.IsChecked == true && RadioButtonDelayOption.Name == "RadioButtonRecordedDelay")
            {
                // when check "As recorded", it should replace fixed delay and no delay by using KeyCollection copy UserInputKeys
                gaAction = "AsRecorded";
                // As recorded restores Keys as a clone of the full recorded sequence.
                MacroProfile.Keys = (KeyCollection)MacroProfile.UserInputKeys.Clone(); //恢復原來被覆蓋掉的UserInputKeys

            }
            else if (RadioButtonDelayOption.IsChecked == true && RadioButtonDelayOption.Name == "RadioButtonFixedDelay")
            {

                gaAction = "FixedDelay";
                int delay;
                // If the box does not hold a number, Keys is left as it was.
                if (int.TryParse(TextBoxDelayTime.Text, out delay))
                {
                    // A plain List copy of UserInputKeys, so its key entries are the same objects
                    // as in UserInputKeys, and only the delay positions get replaced below.
                    List<KeyInfo> tmpItems = new List<KeyInfo>(MacroProfile.UserInputKeys);
                    for (int i = 0; i < tmpItems.Count; i++)
                    {
                        if (tmpItems[i].Type == KeyInfoType.DelayTime)
                        {
                            // Each position gets its own entry, so that editing one delay in the
                            // panel leaves the others as they are.
                            KeyInfo tmpItem = new KeyInfo();
                            tmpItem.DelayTime = delay;
                            tmpItem.Type = KeyInfoType.DelayTime;
                            tmpItems[i] = tmpItem;
                        }
                    }
                    MacroProfile.Keys = new KeyCollection(tmpItems);
                }


            }
            else if (RadioButtonDelayOption.IsChecked == true && RadioButtonDelayOption.Name == "RadioButtonNoDelay")
            {

                gaAction = "NoDelay";
                // No delay keeps only the key entries. UserInputKeys still holds the recorded
                // delays, so switching back to As recorded brings them back.
                List<KeyInfo> tmpItems = new List<KeyInfo>(MacroProfile.UserInputKeys.Clone() as KeyCollection);
                tmpItems.RemoveAll(x => x.Type == KeyInfoType.DelayTime);
                MacroProfile.Keys = new KeyCollection(tmpItems);
            }

            //post GA event Edit
            if (this.mode == MacroKeyEditorMode.MODIFY)
            {
                GAUtil.SendEvent("MacroKeys", "Edit_ChooseDelayOptions", gaAction, 1);
            }
            //post GA event Create
            else if (this.mode == MacroKeyEditorMode.CREATE)
            {
                GAUtil.SendView("/CreateNewMacro");
                GAUtil.SendEvent("MacroKeys", "Configure_ChooseDelayOptions", gaAction, 1);
            }
        }

        // verify profile name
        void txtProfile_Changed(object sender, System.Windows.Controls.TextChangedEventArgs args)
        {
            // Blank text shows the blank warning and skips the duplicate check. Otherwise the text
            // is matched case-insensitively against lMacronames, so "Macro1" and "macro1" clash.
            // The warning only informs, and the save path runs its own check on
            // MacroProfile.StrMacroName.
            bool bSameMacroName = false;

            if (this.txtProfile.Text == "")
            {
                this.lblSameNameWarning.Visibility = Visibility.Visible;
                this.lblSameNameWarning.Content = this.Resources["LangMacroKeyCouldNotBeBlank"].ToString();
                return;
            }
            else
            {   // check  macro name (whether has been  taken) 
                foreach (String macroName in lMacronames)
                {
                    if (macroName.ToLower() == this.txtProfile.Text.ToLower())
                    {
                        bSameMacroName = true;
                        break;
                    }
                }

            }


            if (bSameMacroName)
            {
                this.lblSameNameWarning.Visibility = Visibility.Visible;
                this.lblSameNameWarning.Content = this.Resources["LangMacroKeySameMacroName"].ToString() + "  \"" + txtProfile.Text + "\"";
            }
            else
            {
                this.lblSameNameWarning.Visibility = Visibility.Collapsed;
            }

        }

        void WindowMacroKeyEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-null original selects modify mode and is worked on through its Copy().
            // Otherwise an empty profile selects create mode.
            if (originalProfile != null) { MacroProfile = originalProfile.Copy(); mode = MacroKeyEditorMode.MODIFY; }
            else { MacroProfile = new CbxItemSrc(); mode = MacroKeyEditorMode.CREATE; }


            //此區塊，為修正座標位置的單位
            double DPI = NativeCodeLib1.GetSystemDPI();
            // By Loaded the window has a handle, so an HwndSource can be taken for it.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            //收集系統斷訊DPI可應用于 physical screen resolution
            int physicalScreenResolutionX = NativeCodeLib1.GetPhysicalScreenResolutionWidth();
            wpfDPI = 96 * source.CompositionTarget.TransformFromDevice.M11;
            this.currentDPI = DPI;
            // For example, a bounds width of 1536 and a physical width of 1920 give 0.8, so the
            // window's width, its height and its content are all scaled by 0.8.
            this.scaleFactor = (double)bounds.Width / physicalScreenResolutionX;
            this.Width = this.Width * this.scaleFactor;
            this.Height = this.Height * this.scaleFactor;
            this.UpdateLayoutTransform(scaleFactor);

            NativeCodeLib1.SetWindowPositionToCenter(source.Handle);

            //enter the macro key page to reset edittext default
            this.KeyDisplayPanel.LabelHint.Content = this.Resources["LangMacroKeyMessage4"].ToString();
            this.KeyDisplayPanel.LabelHint.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(117, 117, 117));


        }

        /// <summary>
        /// Scales the window's first visual child through LayoutTransform. A factor of exactly 1
        /// clears the transform instead of setting one.
        /// </summary>
        private void UpdateLayoutTransform(double scaleFactor)
        {
            Visual child = this.GetVisualChild(0);
            if (this.scaleFactor != 1)
            {
                System.Windows.Media.ScaleTransform st = new System.Windows.Media.ScaleTransform(scaleFactor, scaleFactor);
                child.SetValue(WindowMacroKeyEditor.LayoutTransformProperty, st);
            }
            else
            {
                child.SetValue(WindowMacroKeyEditor.LayoutTransformProperty, null);
            }
        }

        /// <summary>
        /// Reports the cancel, stops any listener, notifies the Cancel subscribers and unhooks the
        /// panel handler. It does not call Close.
        /// </summary>
        void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            GAUtil.SetCustomDimension(19, "/Macro_Keys");

            //send GA page view event
            if (this.mode == MacroKeyEditorMode.MODIFY)
            {
                GAUtil.SendView("/Edit");
                GAUtil.SendEvent("MacroKeys", "Cancel", "/Edit", 1);

            }
            else if (this.mode == MacroKeyEditorMode.CREATE)
            {

                GAUtil.SendView("/CreateNewMacro");
                GAUtil.SendEvent("MacroKeys", "Cancel", "/CreateNewMacro", 1);

            }


            if (keyboardListener != null) //如果雙方共用keyboardListener 會造成錯誤
            {
                //post GA Record Resume 在create 與 Stop 期間 點擊edit page 的取消 
                GAUtil.SendEvent("MacroKeys", "Configure_Cancel", "/CreateNewMacro", 1);
                keyboardListener.Dispose();
                keyboardListener = null;

            }
            else
            {   //post GA Record Resume 在create 與 Stop 期間 點擊edit page 的取消 
                GAUtil.SendEvent("MacroKeys", "Recording_Cancel", "/CreateNewMacro", 1);
            }

            if (this.Cancel != null)
            {
                this.Cancel(this);
            }

            KeyDisplayPanel.ContentChanged -= KeyDisplayPanel_ContentChanged;
        }
        /// <summary>
        /// Empties both sequences in place, keeping the same collection objects. With UserInputKeys
        /// empty, the next recorded event gets no leading delay.
        /// </summary>
        void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            MacroProfile.Keys.Clear();
            MacroProfile.UserInputKeys.Clear();
        }

        /// <summary>
        /// Without a Saved subscriber, only the analytics are sent. Otherwise any listener is
        /// stopped first. A blank name then shows a warning and keeps the window open, and so does
        /// a name that matches lMacronames case-insensitively.
        /// </summary>
        void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            GAUtil.SetCustomDimension(19, "/Macro_Keys");

            //send GA Page view event and clean dimension

            if (this.mode == MacroKeyEditorMode.MODIFY)
            {
                GAUtil.SendView("/Edit");
                GAUtil.SendEvent("MacroKeys", "Save", "/Edit", 1);
                GAUtil.SendEvent("MacroKeys", "Edited", "/Edit", 1);
            }
            else if (this.mode == MacroKeyEditorMode.CREATE)
            {

                GAUtil.SendView("/CreateNewMacro");
                GAUtil.SendEvent("MacroKeys", "Save", "/CreateNewMacro", 1);

            }


            bool bSameMacroName = false;

            if (this.Saved != null)
            {
                if (keyboardListener != null) //如果雙方共用keyboardListener 會造成錯誤
                {
                    //post GA Record Resume 在create 與 Stop 期間 點擊edit page 的save 
                    GAUtil.SendEvent("MacroKeys", "Configure_Save", "/CreateNewMacro", 1);
                    keyboardListener.Dispose();
                    keyboardListener = null;
                }
                else
                {
                    //post GA Record Resume 在create 與 Stop 期間 點擊edit page 的save 
                    GAUtil.SendEvent("MacroKeys", "Recording_Save", "/CreateNewMacro", 1);
                }


                //如果為自動新增macro按鍵，會自動抓取macro name; 且檢查是否有跟現有號碼重複的
                if (this.MacroProfile.StrMacroName == "" || this.MacroProfile.StrMacroName == null)
                {


                    this.lblSameNameWarning.Visibility = Visibility.Visible;
                    this.lblSameNameWarning.Content = this.Resources["LangMacroKeyCouldNotBeBlank"].ToString();

                }
                else
                {

                    foreach (String macroName in lMacronames)
                    {
                        if (macroName.ToLower() == this.MacroProfile.StrMacroName.ToLower())
                        {
                            bSameMacroName = true;
                            break;
                        }
                    }


                    // A create with a free name hands a Copy() of the working profile to Saved
                    // with the flag true, then unhooks the panel handler and closes the window.
                    if (this.mode == MacroKeyEditorMode.CREATE)
                    {
                        if (bSameMacroName == false)
                        {

                            MacroKeySavedEventArgs savedArgs = new MacroKeySavedEventArgs();
                            savedArgs.mode = this.mode;
                            savedArgs.item = MacroProfile.Copy();
                            this.Saved(this, savedArgs, true);

                            if (keyboardListener != null)
                            {
                                keyboardListener.Dispose();
                                keyboardListener = null;
                            }
                            KeyDisplayPanel.ContentChanged -= KeyDisplayPanel_ContentChanged;
                            this.Close();

                        }
                        else if (bSameMacroName == true)
                        {


                            lblSameNameWarning.Visibility = Visibility.Visible;
                            lblSameNameWarning.Content = this.Resources["LangMacroKeySameMacroName"].ToString() + "  \"" + macroProfile.StrMacroName + "\"";


                        }
                    }
                    else if (this.mode == MacroKeyEditorMode.MODIFY)
                    {
                        if (bSameMacroName == true)
                        {
                            lblSameNameWarning.Visibility = Visibility.Visible;
                            lblSameNameWarning.Content = this.Resources["LangMacroKeySameMacroName"].ToString() + "  \"" + macroProfile.StrMacroName + "\"";



                        }
                        else
                        {
                            MacroKeySavedEventArgs savedArgs = new MacroKeySavedEventArgs();
                            savedArgs.mode = this.mode;
                            savedArgs.item = MacroProfile.Copy();
                            // This compares with ==, not with the case-insensitive match used
                            // above.
                            if (macroProfile.StrMacroName == originalProfile.StrMacroName)
                            {
                                this.Saved(this, savedArgs, false);
                            }
                            else
                            {
                                this.Saved(this, savedArgs, true);
                            }
                            KeyDisplayPanel.ContentChanged -= KeyDisplayPanel_ContentChanged;
                            this.Close();
                        }

                    }


                }
            }
        }

        /// <summary>
        /// Records a key-up. A delay entry comes first when the sequence is not empty and an event
        /// has been recorded since the last Record click. The measured gap is this timestamp minus
        /// the timestamp of the last UserInputKeys entry; for example, a key-down at 1000 and a
        /// key-up at 1120 give a delay of 120.
        /// </summary>
        private void KeyboardListener_KeyUp(object sender, RawKeyEventArgs args)
        {
            if (MacroProfile.UserInputKeys.Count > 0 && isCalculateDelay == true)
            {
                // No delay adds the measured delay only to UserInputKeys, so Keys stays free of
                // delays while the timing is kept for switching back.
                if (RadioButtonNoDelay.IsChecked == true)
                {
                    KeyInfo delayTimeItem = new KeyInfo();
                    delayTimeItem.Type = KeyInfoType.DelayTime;
                    delayTimeItem.DelayTime = (args.Timestamp - MacroProfile.UserInputKeys[(MacroProfile.UserInputKeys.Count - 1)].Timestamp);
                    MacroProfile.UserInputKeys.Add(delayTimeItem);
                }
                else if (RadioButtonFixedDelay.IsChecked == true)
                {
                    KeyInfo delayTimeItem = new KeyInfo();
                    delayTimeItem.Type = KeyInfoType.DelayTime;
                    // In fixed mode the typed value is stored in both lists, so these entries hold
                    // the fixed value, not the measured gap. While the box holds no number, the
                    // macro's last fixed delay is used.
                    int delay;
                    delayTimeItem.DelayTime = int.TryParse(TextBoxDelayTime.Text, out delay) ? delay : MacroProfile.FixedDelay;
                    MacroProfile.Keys.Add(delayTimeItem);
                    MacroProfile.UserInputKeys.Add(delayTimeItem);
                }
                else
                {
                    // As recorded adds one delay entry object to both lists.
                    KeyInfo delayTimeItem = new KeyInfo();
                    delayTimeItem.Type = KeyInfoType.DelayTime;
                    delayTimeItem.DelayTime = (args.Timestamp - MacroProfile.UserInputKeys[(MacroProfile.UserInputKeys.Count - 1)].Timestamp);
                    MacroProfile.Keys.Add(delayTimeItem);
                    MacroProfile.UserInputKeys.Add(delayTimeItem);
                }
            }
            // The same key entry object goes into both lists.
            KeyInfo tmpItem = new KeyInfo();
            tmpItem.ScanCode = args.ScanCode;
            tmpItem.Type = KeyInfoType.KeyUp;
            tmpItem.VKey = args.Key;
            tmpItem.Timestamp = args.Timestamp;
            MacroProfile.Keys.Add(tmpItem);
            MacroProfile.UserInputKeys.Add(tmpItem);

            isCalculateDelay = true;
        }




        /// <summary>
        /// With a capture armed, the pressed key replaces each clicked entry instead of being
        /// recorded. Otherwise the key-down is recorded in the same way KeyboardListener_KeyUp
        /// records a key-up.
        /// </summary>
        private void KeyboardHook_KeyDown(object sender, RawKeyEventArgs args)
        {
            if (this.isModifyKey)
            {
                this.isModifyKey = false;
                // Capture is one-shot, so the listener is disposed after the first key.
                if (keyboardListener != null)
                {
                    keyboardListener.Dispose();
                    keyboardListener = null;
                }

                for (int i = 0; i < this.modifyKeyIndices.Count; i++)
                {
                    // Each replacement keeps the clicked entry's Type, so a key-up stays a key-up.
                    // The same new entry is stored in Keys and at the mapped UserInputKeys index.
                    KeyInfo modifiedItem = new KeyInfo();
                    modifiedItem.ScanCode = args.ScanCode;
                    modifiedItem.VKey = args.Key;
                    modifiedItem.Type = MacroProfile.Keys[this.modifyKeyIndices[i]].Type;
                    MacroProfile.Keys[this.modifyKeyIndices[i]] = modifiedItem;
                    MacroProfile.UserInputKeys[UserInputIndex(this.modifyKeyIndices[i])] = modifiedItem;
                }
                KeyDisplayPanel.LabelHint.Content = this.Resources["LangMacroKeyMessage4"].ToString();
                KeyDisplayPanel.LabelHint.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(117, 117, 117));


                this.modifyKeyIndices = null;
                return;
            }

            //Check if last event is the same key and the same key type with last event!
            if (MacroProfile.Keys.Count > 0)
            {
                // Holding a key repeats its key-down. For example, holding A sends down A three
                // times, and only the first is kept.
                if (this.MacroProfile.Keys[this.MacroProfile.Keys.Count - 1].VKey == args.Key && this.MacroProfile.Keys[this.MacroProfile.Keys.Count - 1].Type == KeyInfoType.KeyDown)
                    return;
            }

            // Delays are added as in KeyboardListener_KeyUp, measured against the last
            // UserInputKeys entry.
            if (MacroProfile.UserInputKeys.Count > 0 && isCalculateDelay == true)
            {
                // 若是沒有做設定delay timer
                if (RadioButtonNoDelay.IsChecked == true)
                {
                    KeyInfo delayTimeItem = new KeyInfo();
                    delayTimeItem.Type = KeyInfoType.DelayTime;
                    delayTimeItem.DelayTime = (args.Timestamp - MacroProfile.UserInputKeys[(MacroProfile.UserInputKeys.Count - 1)].Timestamp);
                    MacroProfile.UserInputKeys.Add(delayTimeItem);
                }
                else if (RadioButtonFixedDelay.IsChecked == true)
                {
                    KeyInfo delayTimeItem = new KeyInfo();
                    delayTimeItem.Type = KeyInfoType.DelayTime;
                    int delay;
                    delayTimeItem.DelayTime = int.TryParse(TextBoxDelayTime.Text, out delay) ? delay : MacroProfile.FixedDelay;
                    MacroProfile.Keys.Add(delayTimeItem);
                    MacroProfile.UserInputKeys.Add(delayTimeItem);
                }
                else
                {
                    KeyInfo delayTimeItem = new KeyInfo();
                    delayTimeItem.Type = KeyInfoType.DelayTime;
                    delayTimeItem.DelayTime = (args.Timestamp - MacroProfile.UserInputKeys[(MacroProfile.UserInputKeys.Count - 1)].Timestamp);
                    MacroProfile.Keys.Add(delayTimeItem);
                    MacroProfile.UserInputKeys.Add(delayTimeItem);
                }
            }


            KeyInfo tmpItem = new KeyInfo();
            tmpItem.ScanCode = args.ScanCode;
            tmpItem.Type = KeyInfoType.KeyDown;
            tmpItem.VKey = args.Key;
            tmpItem.Timestamp = args.Timestamp;
            MacroProfile.Keys.Add(tmpItem);
            MacroProfile.UserInputKeys.Add(tmpItem);


            isCalculateDelay = true;
        }




        /// <summary>
        /// Any pending key capture is cancelled first, which restores the gray hint. The click then
        /// either stops listening or starts a recording listener with both handlers.
        /// </summary>
        private void ButtonRecord_Click(object sender, RoutedEventArgs e)
        {
            if (this.isModifyKey)
            {
                this.isModifyKey = false;
                if (keyboardListener != null)
                {
                    keyboardListener.Dispose();
                    keyboardListener = null;
                }
                KeyDisplayPanel.LabelHint.Content = this.Resources["LangMacroKeyMessage4"].ToString();
                KeyDisplayPanel.LabelHint.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(117, 117, 117));
                this.modifyKeyIndices = null;
            }

            if (recordStatus == RecordButtonStatus.Stop)
            {

                if (keyboardListener != null)
                {
                    keyboardListener.Dispose();
                    keyboardListener = null;
                }
                recordStatus = RecordButtonStatus.Resume;

                //post GAEvent
                GAUtil.SendEvent("MacroKeys", "Configure_Record", "/CreateNewMacro", 1);
            }
            else if (recordStatus == RecordButtonStatus.Record || recordStatus == RecordButtonStatus.Resume)
            {
                if (keyboardListener != null)
                {
                    keyboardListener.Dispose();
                    keyboardListener = null;
                }
                keyboardListener = new KeyboardListener();
                keyboardListener.KeyDown += KeyboardHook_KeyDown;
                keyboardListener.KeyUp += KeyboardListener_KeyUp;
                recordStatus = RecordButtonStatus.Stop;

                //post GAEvent
                GAUtil.SendEvent("MacroKeys", "Recording_Stop", "/CreateNewMacro", 1);
            }
            ButtonRecord.SetValue(ButtonAttachedProperties.StatusProperty, recordStatus);
            isCalculateDelay = false;
            KeyDisplayPanel.Focus();
        }
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers.
        /// </summary>
        void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    /// <summary>
    /// One sequence entry. Key-down and key-up entries set VKey, ScanCode and Timestamp, while
    /// delay entries set only DelayTime, and Type tells the two kinds apart.
    /// </summary>
    public class KeyInfo
    {
        public Key VKey { get; set; }
        public int Timestamp { get; set; }
        public KeyInfoType Type { get; set; }
        public uint ScanCode { get; set; }
        public int DelayTime { get; set; }
    }
    /// <summary>
    /// A one-way converter from a Visibility to a border brush. Visible gives the brush parsed from
    /// the hex color string, and any other value gives a transparent brush.
    /// </summary>
    public class BorderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BrushConverter conv = new BrushConverter();
            // A value that is not a boxed Visibility makes this unboxing cast throw.
            Visibility v = (Visibility)value;
            if (v == Visibility.Visible) return conv.ConvertFromString("#f9350f");
            else
                return new SolidColorBrush(System.Windows.Media.Colors.Transparent);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}
