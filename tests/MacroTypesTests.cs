using System.Windows.Input;
using MarlinsKeyboard;
using Xunit;

namespace MarlinsKeyboard.Tests
{
    public class MacroTypesTests
    {
        private static KeyInfo Entry(KeyInfoType type, Key key, int delayTime)
        {
            KeyInfo entry = new KeyInfo();
            entry.Type = type;
            entry.VKey = key;
            entry.DelayTime = delayTime;
            return entry;
        }

        [Fact]
        public void DelayChangedInCloneLeavesOriginal()
        {
            KeyCollection keys = new KeyCollection();
            keys.Add(Entry(KeyInfoType.KeyDown, Key.A, 0));
            keys.Add(Entry(KeyInfoType.DelayTime, Key.None, 20));

            KeyCollection clone = (KeyCollection)keys.Clone();
            clone[1].DelayTime += 30;

            Assert.Equal(20, keys[1].DelayTime);
            Assert.Equal(50, clone[1].DelayTime);
            Assert.Equal(Key.A, clone[0].VKey);
        }

        [Fact]
        public void EditingCopyLeavesOriginalMacro()
        {
            CbxItemSrc macro = new CbxItemSrc();
            macro.StrMacroName = "Copy";
            macro.FixedDelay = 40;
            macro.Keys.Add(Entry(KeyInfoType.KeyDown, Key.C, 0));
            macro.UserInputKeys.Add(macro.Keys[0]);

            CbxItemSrc copy = macro.Copy();
            copy.StrMacroName = "Paste";
            copy.Keys[0].VKey = Key.V;
            copy.UserInputKeys.Clear();

            Assert.Equal("Copy", macro.StrMacroName);
            Assert.Equal(Key.C, macro.Keys[0].VKey);
            Assert.Single(macro.UserInputKeys);
            Assert.Equal(40, copy.FixedDelay);
        }
    }
}
