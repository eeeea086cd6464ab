using System;
using System.Collections.Generic;
using System.Windows;
using MarlinsKeyboard;

namespace MarlinsKeyboard.Example
{
    /// <summary>
    /// Plays the host's part: opens the editor on a new macro, writes out what Saved hands over,
    /// then opens the saved macro again.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            new Application().ShutdownMode = ShutdownMode.OnExplicitShutdown;
            List<String> names = new List<String> { "Copy", "Paste" };
            CbxItemSrc saved = Edit(null, names);
            if (saved != null)
            {
                Edit(saved, names);
            }
        }

        private static CbxItemSrc Edit(CbxItemSrc macro, List<String> names)
        {
            CbxItemSrc saved = null;
            WindowMacroKeyEditor editor = new WindowMacroKeyEditor(macro, names);
            editor.Saved += (sender, e, nameChanged) =>
            {
                saved = e.item;
                Console.WriteLine(e.mode + " \"" + e.item.StrMacroName + "\", name changed: " + nameChanged);
                foreach (KeyInfo key in e.item.Keys)
                {
                    Console.WriteLine("  " + key.Type + " " + key.VKey + " " + key.DelayTime);
                }
            };
            editor.Cancel += sender => editor.Close();
            editor.ShowDialog();
            return saved;
        }
    }
}
